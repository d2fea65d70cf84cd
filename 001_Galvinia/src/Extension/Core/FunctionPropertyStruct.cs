/*
 * An XML-serializable record of a content function. It holds the function's name, description,
 * note, language, categories and type, and embeds its ContentFunctionData. The XML element names
 * are lowercase, under the root extensionfunctionpropertystruct. Serialize and ToString both
 * return that XML. Deserialize ignores the instance it is called on and returns a new object
 * parsed from the given string.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

using log4net;

using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "extensionfunctionpropertystruct")]
    public class FunctionPropertyStruct : IObjectStore<FunctionPropertyStruct>
    {
        private static readonly Logger logger = new Logger(typeof(FunctionPropertyStruct));

        private string _name;        
        private string _description;        
        private bool _neverUsed;
        private ContentFunctionData _functionData;
        private bool _isExported;
        private string[] _categories;
        /// <summary>
        /// A new instance has the Content category until a value is set or deserialized.
        /// </summary>
        private ExtensionGeneric.ContentFunctionInstanceCategory _contentFunctionType = ExtensionGeneric.ContentFunctionInstanceCategory.Content;
        /// <summary>
        /// Note starts as an empty string, but it returns null if null is assigned, unlike Name and
        /// Description.
        /// </summary>
        private string _note = string.Empty;

        public FunctionPropertyStruct()
        {
        }


        /// <summary>
        /// Type of an exported function property structure
        /// </summary>
        [XmlElement(Namespace = "", ElementName = "type")]
        public ExtensionGeneric.ContentFunctionInstanceCategory Type
        {
            get { return _contentFunctionType; }
            set { _contentFunctionType = value; }
        }
        
        [XmlAttribute(AttributeName = "isExported")]
        public bool IsExported
        {
            get { return _isExported; }
            set { _isExported = value; }
        }

        /// <summary>
        /// Gets and sets identification whether the function is in use.
        /// </summary>
        [XmlElement(Namespace = "", ElementName = "neverused")]
        public bool NeverUsed
        {
            get
            {
                return _neverUsed;
            }
            set
            {
                _neverUsed = value;
            }
        }
        
        /// <summary>
        /// Gets and sets name of the function.
        /// </summary>
        [XmlElement(Namespace = "", ElementName = "name")]
        public string Name
        {
            get
            {
                // A null value is still stored, but the getter never returns null.
                if (_name == null)
                {
                    return string.Empty;
                }

                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// With XmlElement on an array, each category is written as a sibling &lt;Categories&gt;
        /// element with no wrapping element; for example two categories give two &lt;Categories&gt;
        /// elements.
        /// </summary>
        [XmlElement("Categories")]
        public string[] Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                _categories = value;
            }
        }
        
        /// <summary>
        /// Gets and sets description of the function.
        /// </summary>
        [XmlElement(Namespace = "", ElementName = "description")]
        public string Description
        {
            get
            {
                if (_description == null)
                {
                    return string.Empty;
                }

                return _description;
            }
            set
            {
                _description = value;
            }
        }
        
        [XmlElement(Namespace = "", ElementName = "note")]
        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
            }
        }

        [XmlElement(Namespace = "", ElementName = "language")]
        public string Language { get; set; }
        
        /// <summary>
        /// Struct and FunctionData read and write the same field, so setting either one changes
        /// both.
        /// </summary>
        [Obsolete("Use FunctionPropertyStruct.FunctionData instead")]
        public ContentFunctionData Struct
        {
            get
            {
                return _functionData;
            }
            set
            {
                _functionData = value;
            }
        }

        [XmlElement(Namespace = "", ElementName = "contentfunctionstruct")]
        public ContentFunctionData FunctionData
        {
            get
            {
                return _functionData;
            }
            set
            {
                _functionData = value;
            }
        }

        /// <summary>
        /// Method to overwrite ToString of object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString returns the full XML, so logging or string formatting an instance
            // serializes it.
            return Serialize();
        }

        #region IObjectStore Members

        /// <summary>
        /// The instance's own state is not used or changed; callers must use the returned object.
        /// </summary>
        public FunctionPropertyStruct Deserialize(string xml)
        {
            return Serializer.Deserialize<FunctionPropertyStruct>(xml);
        }
               
        public string Serialize()
        {
            return Serializer.Serialize<FunctionPropertyStruct>(this);
        }

        #endregion

    }
}
