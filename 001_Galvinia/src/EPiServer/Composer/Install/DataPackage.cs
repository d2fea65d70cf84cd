/*
 * Bundles function-type and page-type definitions into one XML document for moving types between
 * sites. Each Add method builds a definition from a type ID and appends it. The definition's
 * constructor loads that type's current data from the site. Create and Serialize turn the whole
 * package into XML through Serializer, and Read and Deserialize build a new package from such XML.
 * Both lists start empty, so a new package never serializes null lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Galvinia.Extension.Core;

namespace EPiServer.Composer.Install
{
    [Serializable()]
    [XmlRoot(Namespace = "", ElementName = "DataPackage")]
    public class DataPackage : IObjectStore<DataPackage>
    {
        private List<FunctionTypeDefinition> _functionTypes;
        private List<PageTypeDefinition> _pageTypes;

        public DataPackage()
        {
            _functionTypes = new List<FunctionTypeDefinition>();
            _pageTypes = new List<PageTypeDefinition>();
        }

        public List<FunctionTypeDefinition> FunctionTypeDefinitions
        {
            get
            {
                return _functionTypes;
            }
            set
            {
                _functionTypes = value;
            }
        }

        public List<PageTypeDefinition> PageTypeDefinitions
        {
            get
            {
                return _pageTypes;
            }
            set
            {
                _pageTypes = value;
            }
        }

        public void AddFunctionTypeDefintion(int typeId)
        {
            // The definition reads the function type, access rights and categories from the site
            // during construction, before it is appended.
            FunctionTypeDefinitions.Add(new FunctionTypeDefinition(typeId));
        }

        public void AddPageTypeDefintion(int typeId)
        {
            PageTypeDefinitions.Add(new PageTypeDefinition(typeId));
        }

        #region Read XML

        public static DataPackage Read(string xml)
        {
            return Serializer.Deserialize<DataPackage>(xml);
        }

        #endregion
        #region Write XML
        public string Create()
        {
            return Serialize();
        }

        /// <summary>
        /// Instance form of Read: it ignores this instance's data and returns a separate package
        /// built from the XML.
        /// </summary>
        public DataPackage Deserialize(string xml)
        {
            return Serializer.Deserialize<DataPackage>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<DataPackage>(this);
        }
        #endregion
    }

}
