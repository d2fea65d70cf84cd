/*
 * Bundles the extension's site-wide settings into one XML-serializable object for transfer:
 * content-area rules, access settings for function and page types, categories, function-type
 * categories, default access and admin groups, error-handling level and editable-property lists.
 * The constructor creates every collection and default object up front, so a new instance holds
 * empty objects rather than nulls. Readers need only guard against null values supplied later by a
 * setter or by deserialization. Serialize and Deserialize pass through the Serializer helper by
 * way of IObjectStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Xml.Serialization;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// A class used for transmitting the Extension's part of XML common data
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "SpecializedExtensionCommonData")]
    public class SpecializedExtensionCommonData : IObjectStore<SpecializedExtensionCommonData>
    {/// <summary>
        /// Logger
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(SpecializedExtensionCommonData));      
        private RuleContentAreaCollection _ruleContentAreaCollection;
        private AccessFunctionTypeCollection _accessFunctionTypeCollection;
        private AccessPageTypeCollection _accessPageTypeCollection;
        private ExtensionCategoryCollection _categoryDataCollection;
        private FunctionInstanceCategoryCollection _functionTypeCollection;
        private DefaultAccessPageType _defaultAccessPageType;
        private DefaultAccessFunctionType _defaultAccessFunctionType;
        private DefaultExtensionAdminGroups _defaultExtensionAdminGroups;


        /// <summary>
        /// Not set by the constructor, so a new instance holds the enum's default value.
        /// </summary>
        private ExtensionGeneric.ErrorHandlingLevel _errorHandlingLevel;
        /// <summary>
        /// Every collection and default object starts empty, so callers can add to them without
        /// null checks.
        /// </summary>
        public SpecializedExtensionCommonData()
        {
            _ruleContentAreaCollection = new RuleContentAreaCollection();
            _accessFunctionTypeCollection = new AccessFunctionTypeCollection();
            _accessPageTypeCollection = new AccessPageTypeCollection();
            _categoryDataCollection = new ExtensionCategoryCollection();
            _functionTypeCollection = new FunctionInstanceCategoryCollection();
            _defaultAccessFunctionType = new DefaultAccessFunctionType();
            _defaultAccessPageType = new DefaultAccessPageType();
            _defaultExtensionAdminGroups = new DefaultExtensionAdminGroups();
        }
        public ExtensionGeneric.ErrorHandlingLevel ErrorHandlingLevel
        {
            get
            {
                return _errorHandlingLevel;
            }

            set
            {
                _errorHandlingLevel = value;
            }
        }
  
        [XmlElement(ElementName = "RuleContentAreaCollection", Namespace = "")]
        public RuleContentAreaCollection RuleContentAreaCollection
        {
            get { return _ruleContentAreaCollection; }
            set { _ruleContentAreaCollection = value; }
        }

        [XmlElement(ElementName = "AccessFunctionTypeCollection", Namespace = "")]
        public AccessFunctionTypeCollection AccessFunctionTypeCollection
        {
            get { return _accessFunctionTypeCollection; }
            set { _accessFunctionTypeCollection = value; }
        }

        [XmlElement(ElementName = "AccessPageTypeCollection", Namespace = "")]
        public AccessPageTypeCollection AccessPageTypeCollection
        {
            get { return _accessPageTypeCollection; }
            set { _accessPageTypeCollection = value; }
        }

        [XmlElement(ElementName = "CategoryDataCollection", Namespace = "")]
        public ExtensionCategoryCollection ExtensionCategoryCollection
        {
            get { return _categoryDataCollection; }
            set { _categoryDataCollection = value; }
        }

        [XmlElement(ElementName = "FunctionTypeCollection", Namespace = "")]
        public FunctionInstanceCategoryCollection FunctionTypeCollection
        {
            get { return _functionTypeCollection; }
            set { _functionTypeCollection = value; }
        }

        [XmlElement(ElementName = "DefaultAccessFunctionType", Namespace = "")]
        public DefaultAccessFunctionType DefaultAccessFunctionType
        {
            get { return _defaultAccessFunctionType; }
            set { _defaultAccessFunctionType = value; }
        }

        [XmlElement(ElementName = "DefaultAccessPageType", Namespace = "")]
        public DefaultAccessPageType DefaultAccessPageType
        {
            get { return _defaultAccessPageType; }
            set { _defaultAccessPageType = value; }
        }

        [XmlElement(ElementName = "DefaultExtensionAdminGroups", Namespace = "")]
        public DefaultExtensionAdminGroups DefaultExtensionAdminGroups
        {
            get { return _defaultExtensionAdminGroups; }
            set { _defaultExtensionAdminGroups = value; }
        }

        /// <summary>
        /// Stored exactly as given, unlike the built-in list below, which is normalized.
        /// </summary>
        private string _allowedPropertiesForEdit = string.Empty;
        public string AllowedPropertiesForEdit
        {
            get { return _allowedPropertiesForEdit; }
            set { _allowedPropertiesForEdit = value; }
        }

        private string _allowedBuildinPropertiesForEdit = string.Empty;
        public string AllowedBuildinPropertiesForEdit
        {
            get { return _allowedBuildinPropertiesForEdit; }
            // Normalizes a comma-separated list. For example, "a, b,,c " becomes "a,b,c", because
            // empty pieces are dropped and the rest are trimmed.
            set
            {
                // Null and empty values are stored unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    _allowedBuildinPropertiesForEdit = value;
                    return;
                }

                // RemoveEmptyEntries drops only zero-length pieces. A piece made only of spaces
                // passes this step and becomes an empty string after trimming.
                string[] allowedPropertyNames = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> listItems = new List<string>();
                allowedPropertyNames.ToList().ForEach(delegate(string s)
                {
                    listItems.Add(s.Trim());
                });
                _allowedBuildinPropertiesForEdit = string.Join(",", listItems.ToArray());
            }
        }

        #region Serialization
        /// <summary>
        /// Returns a separate object parsed from the XML and leaves this instance as it is.
        /// </summary>
        public SpecializedExtensionCommonData Deserialize(string xml)
        {
            return Serializer.Deserialize<SpecializedExtensionCommonData>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<SpecializedExtensionCommonData>(this);
        }
        #endregion
    }
}
