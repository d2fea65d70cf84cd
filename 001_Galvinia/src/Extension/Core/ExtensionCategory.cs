using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using EPiServer.Core;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Represents a category entity in content reference collection
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "Category")]
    public class ExtensionCategory : IObjectStore<ExtensionCategory>
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionCategory));
        #region Fields
        /// <summary>
        /// The identifier value of the category
        /// </summary>
        private int _id;
        /// <summary>
        /// The path to the icon to be shown on this category
        /// </summary>
        private string _iconUrl;

        /// <summary>
        /// Serialized under the attribute name IsFavourite, which is the name of its public
        /// property.
        /// </summary>
        private bool _isFavorite;

        /// <summary>
        /// The category object ( we save the id reference, not the instance ) 
        /// </summary>
        private EPiServer.DataAbstraction.Category _epCategory;

        /// <summary>
        /// Filled by Load from the CMS category; it is also written to and read from the XML as an
        /// attribute.
        /// </summary>
        private string _name;

        /// <summary>
        /// The list of found identifiers
        /// </summary>
        private List<int> _functionTypeIdList = new List<int>();
        /// <summary>
        /// Field initializers and the default constructor both create empty lists, so after default
        /// construction neither list is null.
        /// </summary>
        private List<int> _globalFunctionIdList = new List<int>();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of category entity
        /// </summary>
        public ExtensionCategory()
        {
            this._functionTypeIdList = new List<int>();
            this._globalFunctionIdList = new List<int>();
        }

        /// <summary>
        /// Creates an instance of category entity
        /// </summary>
        /// <param name="id">The identifier of the category</param>
        /// <param name="iconUrl">The path to the icon representing this category</param>
        /// <param name="functionPageTypes">The list of the content function types</param>
        public ExtensionCategory(int id, string iconUrl, List<int> functionPageTypes)
            : this(id, iconUrl, functionPageTypes, new List<int>()){
            
        }

        /// <summary>
        /// The lists are stored as passed, not copied, so later changes to them by the caller show
        /// up in this category; a null list makes Contains and Add throw.
        /// </summary>
        public ExtensionCategory(int id, string iconUrl, List<int> functionPageTypes, List<int> globalFunctions)
        {
            this._id = id;
            this._iconUrl = iconUrl;
            this._functionTypeIdList = functionPageTypes;
            this._globalFunctionIdList = globalFunctions;
        }
        #endregion

        /// <summary>
        /// Looks the CMS category up only once; when none is found, Name keeps its current value
        /// and a later call retries the lookup.
        /// </summary>
        public void Load()
        {
            if (this._epCategory == null)
            {
                this._epCategory = EPiServer.DataAbstraction.Category.Find(this._id);

                if (this._epCategory != null)
                {
                    this._name = this._epCategory.Name;
                }
            }
        }

        [XmlAttribute(Namespace = "")]
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        [XmlAttribute(Namespace = "")]
        public bool IsFavourite
        {
            get { return this._isFavorite; }
            set { this._isFavorite = value; }
        }

        /// <summary>
        /// Gets or sets the list of identifiers of associated function types
        /// </summary>
        /// <value>The list of object identifiers to be stored</value>
        [XmlElement(Namespace = "", ElementName = "FunctionTypeID")]
        public List<int> FunctionTypeIDs
        {
            get { return this._functionTypeIdList; }
            set { this._functionTypeIdList = value; }
        }

        /// <summary>
        /// The element name is plural although each entry holds a single ID; renaming it would stop
        /// existing stored XML from loading.
        /// </summary>
        [XmlElement(Namespace = "", ElementName = "GlobalFunctionIDs")]
        public List<int> GlobalFunctionIDs
        {
            get { return this._globalFunctionIdList; }
            set { this._globalFunctionIdList = value; }
        }

        /// <summary>
        /// Gets or sets the path to the icon representing this category entity
        /// </summary>
        /// <value>The path to the icon to be represented</value>
        [XmlAttribute(Namespace = "")]
        public string IconUrl
        {
            get { return this._iconUrl; }
            set { this._iconUrl = value; }
        }

        /// <summary>
        /// Gets or sets the identifier of this category store
        /// </summary>
        /// <value>The object identifier value</value>
        [XmlAttribute(Namespace = "")]
        public int ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// Gets or sets the category object this category entity is associated to
        /// </summary>
        /// <value>The category object to be store and represent</value>
        [XmlIgnore]
        public EPiServer.DataAbstraction.Category EPCategory
        {
            get { return this._epCategory; }
            set { this._epCategory = value; }
        }

        /// <summary>
        /// Same backing field as EPCategory; both names read and write the one value.
        /// </summary>
        [XmlIgnore]
        [Obsolete]
        public EPiServer.DataAbstraction.Category EPiCategory
        {
            get { return this._epCategory; }
            set { this._epCategory = value; }
        }

        /// <summary>
        /// Checks current function type identifiers store if the functionTypeID is already contained
        /// </summary>
        /// <param name="functionTypeID">The id to be searched</param>
        /// <returns>TRUE if the function type identifier is contained within the category store</returns>
        public bool Contains(int functionTypeID)
        {
            return this._functionTypeIdList.Contains(functionTypeID);
        }

        /// <summary>
        /// add functiontype identifier to current category store
        /// </summary>
        /// <param name="functionTypeID">The identifier to be added - This id represents content function type in CMS</param>
        public void Add(int functionTypeID)
        {
            // Adding skips IDs already present, so the list holds no duplicates when it is filled
            // only through Add.
            if (!this.Contains(functionTypeID))
                this._functionTypeIdList.Add(functionTypeID);
        }

        /// <summary>
        /// Removes an identifier from the category store
        /// </summary>
        /// <param name="functionTypeID">The identifier to be removed - This id represents content function type in CMS</param>
        public void Remove(int functionTypeID)
        {
            // List.Remove drops only the first match, so duplicates loaded from XML would survive
            // a single call.
            if (this.Contains(functionTypeID))
                this._functionTypeIdList.Remove(functionTypeID);
        }

        public bool ContainsGlobalFunction(int globalFunctionID)
        {
            return this._globalFunctionIdList.Contains(globalFunctionID);
        }

        public void AddGlobalFunction(int globalFunctionID)
        {
            if (!this.ContainsGlobalFunction(globalFunctionID))
                this._globalFunctionIdList.Add(globalFunctionID);
        }

        public void RemoveGlobalFunction(int globalFunctionID)
        {
            if (this.ContainsGlobalFunction(globalFunctionID))
                this._globalFunctionIdList.Remove(globalFunctionID);
        }

        #region IObjectStore<ExtensionCategory> Members

        public ExtensionCategory Deserialize(string xml)
        {
            return Serializer.Deserialize<ExtensionCategory>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<ExtensionCategory>(this);
        }
        #endregion
    }
}
