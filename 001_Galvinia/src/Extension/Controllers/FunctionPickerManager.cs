/*
 * Locates function picker properties and the pages that use them, through one eagerly created
 * instance exposed as Instance. LoadFunctionPickerDefinition finds the property definition type
 * for FunctionPickerProperty. FindUniqueFunctionPickerPropertyNames uses that type to collect the
 * names of matching properties across all page types. A name from that list can then be passed to
 * FindCascadingContentFunctionPages, which searches below the configured extension data page for
 * pages whose property of that name contains "<functionpicker".
 */
using System;
using System.Collections.Generic;
using EPiServer;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Filters;
using Galvinia.Extension.SpecializedProperties;
using static Galvinia.Extension.Common.GlobalSettings;

/// <summary>
/// Get all functionpicker by propertyName
/// </summary>

namespace Galvinia.Extension.Controllers
{
    public class FunctionPickerManager
    {
        private static FunctionPickerManager _instance = new FunctionPickerManager();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FunctionPickerManager));

        public static FunctionPickerManager Instance
        {
            get {return _instance;}
        }

        private FunctionPickerManager()
        {

        }

        /// <summary>
        /// Load all pagedefintion's corresponding type
        /// </summary>
        public PageDefinitionType LoadFunctionPickerDefinition()
        {
            var pageTypeList = PageDefinitionType.List();
            // Matches on the full type name string, so the type is found only while
            // FunctionPickerProperty keeps its namespace and name.
            return pageTypeList.Find(pd => pd.TypeName == typeof(FunctionPickerProperty).FullName);
        }

        /// <summary>
        /// Find property name by functionpicker
        /// </summary>
        /// <returns></returns>
        public List<string> FindUniqueFunctionPickerPropertyNames()
        {
            var returnList = new List<string>();

            PageDefinitionType functionPickerType = LoadFunctionPickerDefinition();
            var pageTypeList = PageType.List();

            foreach (var pageType in pageTypeList)
            {
                PageDefinitionCollection definitionList = PageDefinition.List(pageType.ID);

                var allnames = from def in definitionList
                               where def.Type.ID == functionPickerType.ID
                               select def.Name;

                foreach (var name in allnames)
                {
                    // Removes duplicate names while keeping first-seen order. Two page types that
                    // each have a "MainArea" picker property give a single "MainArea" entry.
                    if (!returnList.Contains(name))
                    {
                        returnList.Add(name);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Create search criteria by property text
        /// </summary>
        /// <returns></returns>
        public PropertyCriteria CreateFunctionPickerSearchCriteria(string propertyName)
        {
            PropertyCriteria criteria0 = new PropertyCriteria();
            // Contained is a substring match on the long string value, so any page whose named
            // property holds "<functionpicker" anywhere qualifies.
            criteria0.Condition = CompareCondition.Contained;
            criteria0.Type = PropertyDataType.LongString;
            criteria0.Value = "<functionpicker";
            criteria0.Name = propertyName;
            return criteria0;
        }

        /// <summary>
        /// Find pages based on the search criteria
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public PageDataCollection FindCascadingContentFunctionPages(string propertyName)
        {
            PropertyCriteriaCollection propertyCriterias = new PropertyCriteriaCollection();
            propertyCriterias.Add(this.CreateFunctionPickerSearchCriteria(propertyName));

            // The new reference carries only the ID of the configured link, and
            // FindPagesWithCriteria searches the pages beneath it.
            var funcDataLink = new PageReference(ConfigurationSettings.ExtensionDataPageLink.ID);
            return DataFactory.Instance.FindPagesWithCriteria(funcDataLink, propertyCriterias);
        }
    }
}
