/*
 * Import helpers: list the site's page definition types and create or update a page definition
 * from a PageProperty.
 */
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Composer.Install
{
    public class Utils
    {
        #region Page Definition

        /// <summary>
        /// Calls PageDefinitionType.List() on each access instead of holding the result.
        /// </summary>
        public static PageDefinitionTypeCollection PageDefinitionTypes
        {
            get
            {
                return PageDefinitionType.List();
            }
        }

        public static PageDefinition GetPageDefinition(int pageTypeId, string name)
        {
            var definitions = PageDefinition.List(pageTypeId);
            // Exact, case-sensitive name match; null when the type has no property of that name.
            return definitions.Where(pd => pd.Name == name).FirstOrDefault();
        }

        public static PageDefinition GetPageDefinition(int pageTypeId, PageProperty property, PageDefinitionType pageDefinitionType)
        {
            // An existing definition with the same name is reused, so importing twice updates the
            // property instead of adding a second one. Only a new definition gets its name and
            // page type ID set here.
            var newPageDefinition = GetPageDefinition(pageTypeId, property.Name);
            if (newPageDefinition == null)
            {
                newPageDefinition = new PageDefinition();
                newPageDefinition.Name = property.Name;
                newPageDefinition.PageTypeID = pageTypeId;
            }
            newPageDefinition.HelpText = property.HelpText;
            newPageDefinition.Type = pageDefinitionType;
            newPageDefinition.EditCaption = property.EditHeading;
            newPageDefinition.LanguageSpecific = property.LanguageSpecific;
            newPageDefinition.Searchable = property.Searchable;
            newPageDefinition.Required = property.Required;
            newPageDefinition.FieldOrder = property.SortOrder;

            // Every imported property goes on the extension tab, whatever PageProperty.EditTab
            // holds.
            newPageDefinition.Tab = Galvinia.Extension.Controllers.PageTypeManager.LoadExtensionTab();

            // The definition is persisted here, so callers receive an already saved object.
            newPageDefinition.Save();
            return newPageDefinition;
        }

        #endregion
    }
}
