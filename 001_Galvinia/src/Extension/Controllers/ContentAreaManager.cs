/*
 * Lists the content areas an extension page offers as ContentAreaData entries, each with an ID and
 * a description. The areas come from one of three sources: the ExtensionContentArea fields of a
 * live control found by reflection, ExtensionPageData XML stored as custom data for a page type's
 * template file, or a page type's property definitions of the content area definition type. The
 * overloads that take a page type ID load the PageType and delegate. The last pair also attaches a
 * given ExtensionPageData to each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using System.Web.UI;
using System.Reflection;
using Galvinia.Extension.UI;

namespace Galvinia.Extension.Controllers
{
    /// <summary>
    /// Responsible for managing and storing the data of content ares composed on an extension page.
    /// </summary>
    public class ContentAreaManager
    {
        private static readonly Logger logger = new Logger(typeof(ContentAreaManager));

        public static ExtensionPageData GetPageAvailableContentAreas(Page page)
        {
            // Returns a new ExtensionPageData whose ContentAreas list holds one entry per area
            // field found on the page, copying its ID and Description.
            ExtensionPageData extensionPageData = new ExtensionPageData();
            ContentAreaCollection contentAreas = GetAvailableContentAreasViaReflection(page);
            List<ContentAreaData> listConentAreas = new List<ContentAreaData>();
            ContentAreaData contentAreaData;

            foreach(ExtensionContentArea area in contentAreas)
            {
                contentAreaData = new ContentAreaData(area.ID, area.Description);
                extensionPageData.ContentAreas.Add(contentAreaData);
            }
            return extensionPageData;
        }

        internal static ContentAreaCollection GetAvailableContentAreasViaReflection(System.Web.UI.Control extensionControl)    
        {
            // Fields are matched by exact full type name, so a field declared with a subclass of
            // ExtensionContentArea is not collected. GetFields with these flags returns no private
            // fields declared on base classes.
            Type contentAreaType = typeof(ExtensionContentArea);
            ContentAreaCollection list = new ContentAreaCollection();
            Type controlType = extensionControl.GetType();
            System.Reflection.FieldInfo[] fi = controlType.GetFields(BindingFlags.Instance|BindingFlags.Public | BindingFlags.NonPublic
                                                                | BindingFlags.CreateInstance| BindingFlags.GetField);

            foreach (System.Reflection.FieldInfo fie in fi)
            {
                if (fie.FieldType.FullName == contentAreaType.FullName)
                {
                    // A field that is still null at this point is skipped.
                    var area = fie.GetValue(extensionControl) as ExtensionContentArea;
                    if (area != null)
                        list.Add(area);
                }
            }
                return list;
        }
        #region Content area Static method

        /// <summary>
        /// Gathet all available content areas heading
        /// </summary>
        /// <returns></returns>
        internal static List<ContentAreaData> GetAvailableContentAreas(String xml)
        {

            // When deserialization gives null, a warning is logged and an empty list is returned.
            ExtensionPageData extensionPageData = Serializer.Deserialize<ExtensionPageData>(xml);
            if (extensionPageData != null)
                return extensionPageData.ContentAreas;
            else
            {
                logger.Warn("Parsing Extension Data");
            }

            return new List<ContentAreaData>();
        }

        /// <summary>
        /// Gets the available content areas.
        /// </summary>
        /// <param name="pageTypeID">The page type ID.</param>
        /// <returns></returns>
        public static List<ContentAreaData> GetAvailableContentAreas(int pageTypeID)
        {
            PageType pageType = PageType.Load(pageTypeID);
            return GetAvailableContentAreas(pageType);
        }

        /// <summary>
        /// Extract available ExtensionContentArea on a template object.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        /// <returns>List of predefined tabs</returns>
        public static List<ContentAreaData> GetAvailableContentAreas(PageType pageType)
        {
            logger.Info("Get content area definitions from page template...");

            // Get the Control path by mapping a page type name to a control name
            string filePath = pageType.FileName;

            // Custom data is looked up by the template file name of the page type; with none, an
            // empty list is returned without deserializing.
            string s = PageCustomData.GetCustomPageData(filePath);

            if (string.IsNullOrEmpty(s))
                return new List<ContentAreaData>();

            List<ContentAreaData> contentAreas = GetAvailableContentAreas(s);
            

            logger.Info(String.Format("Detect {0} areas", contentAreas.Count.ToString()));
            return contentAreas;

        }

        public static List<ContentAreaData> GetAvailableContentAreasViaProperty(int pageTypeID)
        {
            PageType pageType = PageType.Load(pageTypeID);
            return GetAvailableContentAreasViaProperty(pageType);
        }

        public static List<ContentAreaData> GetAvailableContentAreasViaProperty(PageType pageType)
        {
            logger.Info("Get content area definitions from page type...");

            List<ContentAreaData> contentAreas = new List<ContentAreaData>();
            PageDefinitionCollection pageDefinition = pageType.Definitions;
            ContentAreaData contentAreaData;
            foreach( PageDefinition definition in pageDefinition)
            {
                // Only definitions whose property type is the content area definition type become
                // areas. The definition name becomes the ID and its help text the description.
                if(definition.Type.ID == ContentFunctionTypeManager.ContentAreaDefinitionType.ID)
                {
                    contentAreaData = new ContentAreaData();
                    contentAreaData.ID = definition.Name;
                    contentAreaData.Description = definition.HelpText; 
                    contentAreas.Add(contentAreaData);
                }
            }
            logger.Info(String.Format("Detect {0} areas", contentAreas.Count.ToString()));
            return contentAreas;

        }

        internal static List<ContentAreaData> GetAvailableContentAreasViaProperty(int pageTypeID, ExtensionPageData extensionPageData)
        {
            PageType pageType = PageType.Load(pageTypeID);
            return GetAvailableContentAreasViaProperty(pageType, extensionPageData);
        }

        internal static List<ContentAreaData> GetAvailableContentAreasViaProperty(PageType pageType, ExtensionPageData extensionPageData)
        {
            List<ContentAreaData> contentAreas = GetAvailableContentAreasViaProperty(pageType);
            foreach(ContentAreaData cad in contentAreas)
            {
                // Every returned entry gets a reference to the same ExtensionPageData instance.
                cad.ExtensionPageData = extensionPageData;
            }
            return contentAreas;
        }

        #endregion
    }
}
