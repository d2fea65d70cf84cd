/*
 * Holds where one global function is placed on pages of one page type: the page type, a content
 * area id, a position and a link to the function's container page. It converts itself to and from
 * text through Serializer, under the root element ExtensionDynamicPropertyStruct.
 * ExtensionDynamicContentProperty keeps this text in its LongString and reads IsEmpty to decide
 * whether to store anything.
 */
using System;
using System.Xml.Serialization;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "ExtensionDynamicPropertyStruct")]
    public class DynamicContentPropertyStruct : IObjectStore<DynamicContentPropertyStruct>
    {
        private static readonly Logger logger = new Logger(typeof(DynamicContentPropertyStruct));

        public Guid PageTypeGuid { get; set; }

        public int PageTypeID { get; set; }

        public string PageTypeName { get; set; }

        public string ContentAreaID { get; set; }


        public ExtensionGeneric.GlobalFunctionPosition GlobalFunctionPosition { get; set; }

        public ContainerPageLink GlobalFunctionLink { get; set; }


        public DynamicContentPropertyStruct()
        {
            // A new instance has a non-null link and position None, so callers can read
            // GlobalFunctionLink without a null check.
            this.GlobalFunctionLink = new ContainerPageLink();
            this.GlobalFunctionPosition = ExtensionGeneric.GlobalFunctionPosition.None;
        }
        
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            return this.Serialize();
        }

        public bool IsEmpty
        {
            get
            {
                // Only PageTypeID and ContentAreaID decide emptiness, so a set link or position
                // does not count. An empty-string ContentAreaID counts as set.
                return this.PageTypeID == 0 && this.ContentAreaID == null;
            }
        }

        #region IObjectStore<DynamicContentPropertyStruct> Members

        public DynamicContentPropertyStruct Deserialize(string xml)
        {
            return Serializer.Deserialize<DynamicContentPropertyStruct>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<DynamicContentPropertyStruct>(this);
        }

        #endregion
    }
}
