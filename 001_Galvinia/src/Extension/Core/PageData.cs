/*
 * Holds one extension page's stored state (its page structure, template settings and content
 * markup) as an XML-serializable object that round-trips through the Serializer helper via
 * IObjectStore. An instance made with the parameterless constructor has no page structure and
 * reports IsEmpty until ExtensionPageData is assigned or deserialized. The page-based constructor
 * builds that structure from a platform page. TemplatePageSetting carries a name, description and
 * icon URL, and the icon defaults to a resolved built-in image.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "specializedextensionpagedata")]
    public class SpecializedExtensionPageData : IObjectStore<SpecializedExtensionPageData>
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(SpecializedExtensionPageData));

        /// <summary>
        /// Null means the page data has not been loaded, and IsEmpty reports exactly this.
        /// </summary>
        private ExtensionPageData _extensionPageData = null;
        private TemplatePageSetting _templatePageSetting = null;
        /// <summary>
        /// Placeholder markup is kept until real content is assigned.
        /// </summary>
        private string _extensionPageContent = "<!-- Empty -->";

        
        public SpecializedExtensionPageData() { }

        public SpecializedExtensionPageData(EPiServer.Core.PageData page) 
        {
            // create new extension page data structures
            _extensionPageData = new ExtensionPageData(page); 
        }

        /// <summary>
        /// Each access creates a new instance, so changes to one never reach the next, and every
        /// such instance is IsEmpty.
        /// </summary>
        public static SpecializedExtensionPageData Empty { get { return new SpecializedExtensionPageData(); } }

        // for debug purpose
        public override string ToString() { return this.Serialize(); }

        /// <summary>
        /// this is true when the pageData haven't been loaded
        /// </summary>
        [XmlIgnore]
        internal bool IsEmpty { get { return _extensionPageData == null; } }

        // page structure
        [XmlElement(ElementName = "pagestructure", Namespace = "")]
        public ExtensionPageData ExtensionPageData
        {
            get { return _extensionPageData; }
            set { _extensionPageData = value; }
        }

        [XmlElementAttribute(ElementName = "templatesettings", Namespace = "")]
        public TemplatePageSetting TemplatePageSetting
        {
            get { return _templatePageSetting; }
            set { _templatePageSetting = value; }
        }

        // content
        [XmlElement(ElementName = "content", Namespace = "")]
        public string ExtensionPageContent
        {
            get { return _extensionPageContent; }
            set { _extensionPageContent = value; }
        }

        #region Serialization
        /// <summary>
        /// Returns a separate object parsed from the XML and assigns nothing to this instance.
        /// </summary>
        public SpecializedExtensionPageData Deserialize(string xml)
        {
            return Serializer.Deserialize<SpecializedExtensionPageData>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<SpecializedExtensionPageData>(this);
        }
        #endregion
    }

    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "templatepagesetting")]
    public class TemplatePageSetting
    {
        private string _name = string.Empty;
        private string _description = string.Empty;
        /// <summary>
        /// Resolved through the platform's URL settings when the object is constructed.
        /// </summary>
        private string _imageUrl = EPiServer.UriSupport.ResolveUrlBySettings("~/galvinia/plugin/extension/ui/images/text_rich.png");

        public TemplatePageSetting() { }

        [XmlAttribute(Namespace = "", AttributeName = "name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlAttribute(Namespace = "", AttributeName = "description")]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [XmlAttribute(Namespace = "", AttributeName = "imageurl")]
        public string ImageUrl
        {
            get 
            {
                // Only an empty string brings back the default; null is returned as is. For
                // example, after ImageUrl = "" the next read resolves the built-in image again and
                // stores it.
                if (_imageUrl == string.Empty)
                {
                    _imageUrl = EPiServer.UriSupport.ResolveUrlBySettings("~/galvinia/plugin/extension/ui/images/text_rich.png");
                }
                return _imageUrl;
            }
            set { _imageUrl = value; }
        }
    }
}
