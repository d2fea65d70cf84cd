/*
 * Describes one page property in serializable form, written as XML attributes. The PageDefinition
 * constructor copies a source definition's settings and records its type by name.
 * Utils.GetPageDefinition turns the values back into a saved PageDefinition on import.
 */
using System;
using System.Xml.Serialization;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Composer.Install
{
    [Serializable()]   
    public class PageProperty
    {
        public PageProperty()
        {
        }

        public PageProperty(PageDefinition definition)
        {
            Name = definition.Name;
            EditHeading = definition.EditCaption;
            LanguageSpecific = definition.LanguageSpecific;
            // Always "Extension" regardless of the source tab; the import itself places properties
            // on the tab from PageTypeManager.LoadExtensionTab.
            EditTab = "Extension";
            HelpText = definition.HelpText;
            Required = definition.Required;
            Searchable = definition.Searchable;
            SortOrder = definition.FieldOrder;
            // Stored by name because type IDs differ between sites; FunctionTypeDefinition.Import
            // checks it against the target site's types.
            PageDefinitionType = definition.Type.Name;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string PageDefinitionType { get; set; }

        [XmlAttribute]
        public bool LanguageSpecific { get; set; }

        [XmlAttribute]
        public string EditHeading { get; set; }

        [XmlAttribute]
        public string EditTab { get; set; }

        [XmlAttribute]
        public string HelpText { get; set; }

        [XmlAttribute]
        public bool Required { get; set; }

        [XmlAttribute]
        public bool Searchable { get; set; }

        /// <summary>
        /// Not in the XML; filled during import from the matched definition type.
        /// </summary>
        [XmlIgnore()]
        public PropertyDataType PropertyDataType { get; set; }

        [XmlAttribute]
        public int SortOrder { get; set; }
    }
}
