/*
 * XML-serializable record that tags a content function type, by ID or by GUID, with a
 * ContentFunctionInstanceCategory. It is written under a FunctionType root element.
 */
using System;
using static Galvinia.Extension.Core.ExtensionGeneric;
using System.Xml.Serialization;
using Galvinia.Extension.Common;
using EPiServer.DataAbstraction;
using EPiServer.Security;

namespace Galvinia.Extension.Core
{
    [Serializable]
    [XmlRoot(Namespace="", ElementName="FunctionType")]
    public class FunctionInstanceCategory
    {
        private static readonly Logger logger = new Logger(typeof(FunctionInstanceCategory));

        /// <summary>
        /// XmlSerializer needs this constructor and then fills the properties from the attributes.
        /// </summary>
        public FunctionInstanceCategory() {}

        /// <summary>
        /// Leaves GUID at Guid.Empty; the GUID overload leaves ID at 0, so each of these sets only
        /// one identifier.
        /// </summary>
        public FunctionInstanceCategory(int id, ContentFunctionInstanceCategory type)
        {
            this.ID = id;
            this.Type = type;
        }
        public FunctionInstanceCategory(Guid guid, ContentFunctionInstanceCategory type)
        {
            this.GUID = guid;
            this.Type = type;
        }

        /// <summary>
        /// Type keeps the enum's default value.
        /// </summary>
        public FunctionInstanceCategory(int id)
        {
            this.ID = id;
        }

        [XmlAttribute(Namespace = "")]
        public Guid GUID { get; set; }

        [XmlAttribute(Namespace="", AttributeName="ID")]
        public int ID { get; set; }

        [XmlAttribute(Namespace = "", AttributeName = "Type")]
        public ExtensionGeneric.ContentFunctionInstanceCategory Type { get; set; }
    }
}
