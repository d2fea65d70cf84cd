/*
 * Keeps the list of ExtensionCategory entries together with three root category ids, and
 * serializes as a Categories element whose children are the Category entries and whose attributes
 * are the root ids. Categories are found by a linear search on ID. The pair-based methods locate a
 * category by ID and then hand off to that category's own function-type or global-function list.
 * Lookups that miss return null, false or -1, and removals that miss do nothing. Add(categoryID,
 * ...) and AddGlobalFunction create the category on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Represents the collection of categories registered within SmartPage Extension
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace="", ElementName="Categories")]
    public class ExtensionCategoryCollection : IObjectStore<ExtensionCategoryCollection>
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionCategoryCollection));

        #region Constructors

        public ExtensionCategoryCollection()
        { 
        
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the list of categories registered
        /// </summary>
        /// <value>The list of the categories APIs</value>
        private List<ExtensionCategory> _categories = new List<ExtensionCategory>();
        [XmlElement(Namespace = "", ElementName = "Category")]
        public List<ExtensionCategory> Categories
        {
            get { return this._categories; }
            set { this._categories = value; }
        }

        private int _rootCategoryID;
        [XmlAttribute(Namespace="", AttributeName="RootCategoryID")]
        public int RootCategoryID
        {
            get { return this._rootCategoryID; }
            set { this._rootCategoryID = value; }
        }

        /// <summary>
        /// These are plain stored ids; nothing in this class reads them.
        /// </summary>
        [XmlAttribute(Namespace = "", AttributeName = "GlobalBlockRootCategoryID")]
        public int GlobalBlockRootCategoryID { get; set; }
        

        [XmlAttribute(Namespace = "", AttributeName = "LayoutContentBlockRootCategoryID")]
        public int LayoutContentBlockRootCategoryID { get; set; }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Gets the number of categories registered
        /// </summary>
        /// <value>The integer value</value>
        [XmlIgnore]
        public int Count
        {
            get { return this._categories.Count; }
        }

        /// <summary>
        /// Out-of-range reads return null instead of throwing, and out-of-range writes are ignored.
        /// GetExtCategoryByID relies on the read side, passing -1 for an unknown ID.
        /// </summary>
        public ExtensionCategory this[int index]
        {
            get
            {
                if (index < 0 || index >= this._categories.Count)
                    return null;
                return this._categories[index];
            }
            set
            {
                if (index >= 0 && index < this._categories.Count)
                    this._categories[index] = value;
            }
        }

        /// <summary>
        /// Returns null when no category has this ID, because IndexOf yields -1 and the indexer
        /// maps -1 to null; callers must check the result.
        /// </summary>
        public ExtensionCategory GetExtCategoryByID(int categoryID)
        {
            return this[this.IndexOf(categoryID)];
        }

        public bool ContainsKey(int categoryID)
        {
            return this._categories.Any(ext => ext.ID == categoryID);
        }

        /// <summary>
        /// Gets the index of a particular category within the extension store
        /// </summary>
        /// <param name="categoryID">The category identifier to be identified</param>
        /// <returns>The index value</returns>
        public int IndexOf(int categoryID)
        {
            // Returns the first match in list order. If Add(ExtensionCategory) has put two entries
            // with the same ID, every ID-based method here reaches only the first.
            for (int i = 0; i < this._categories.Count; ++i)
            {
                if (this._categories[i].ID == categoryID)
                    return i;
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Checks if the category collection already contains a certain function type
        /// </summary>
        /// <param name="categoryID">The category identifier</param>
        /// <param name="functionID">The function type identifier</param>
        /// <returns>TRUE if the store already contains the function type identifier into the category</returns>
        public bool Contains(int categoryID, int functionID)
        {
            int index = this.IndexOf(categoryID);
            if (index < 0)
                return false;

            return this[index].Contains(functionID);
        }

        /// <summary>
        /// An unknown category yields false rather than creating anything.
        /// </summary>
        public bool ContainsGlobalFunction(int categoryID, int globalFunctionID)
        {
            int index = this.IndexOf(categoryID);
            if (index < 0)
                return false;

            return this[index].ContainsGlobalFunction(globalFunctionID);
        }

        /// <summary>
        /// Does nothing when the category is unknown, and the category itself stays even if its
        /// list empties.
        /// </summary>
        public void Remove(int categoryID, int functionID)
        {
            int index = this.IndexOf(categoryID);
            if (index >= 0)
                this[index].Remove(functionID);
        }

        public void RemoveGlobalFunction(int categoryID, int globalFunctionID)
        {
            int categoryIndex = this.IndexOf(categoryID);
            if (categoryIndex >= 0)
                this[categoryIndex].RemoveGlobalFunction(globalFunctionID);
        }

        /// <summary>
        /// Removes by reference. ExtensionCategory does not override Equals, so a different
        /// instance with the same ID is not removed.
        /// </summary>
        public void Remove(ExtensionCategory cd)
        {
            this._categories.Remove(cd);
        }

        /// <summary>
        /// Strips the function type from every category but leaves categories that become empty in
        /// the list.
        /// </summary>
        public void RemoveAll(int functionID)
        {
            foreach (ExtensionCategory cat in this._categories)
            {
                cat.Remove(functionID);
            }
        }

        public void RemoveAllFromGlobalFunction(int globalFunctionID)
        {
            this._categories.ForEach(cat => cat.RemoveGlobalFunction(globalFunctionID));    
        }

        /// <summary>
        /// Appends without checking for an existing ID.
        /// </summary>
        public void Add(ExtensionCategory category)
        {
            this._categories.Add(category);
        }

        /// <summary>
        /// Adds a new function type identifier in the collection of the function types registered into the category
        /// </summary>
        /// <param name="categoryID">The category identifier</param>
        /// <param name="functionID">The function type identifier</param>
        public void Add(int categoryID, int functionID)
        {
            // Example: with categories [5, 9], Add(7, 42) finds no 7, appends a new category 7 at
            // index 2 and adds 42 to it. Repeating the call finds index 2 and adds nothing, since
            // ExtensionCategory.Add skips IDs it already holds.
            int index = this.IndexOf(categoryID);
            if (index == -1)
            {
                ExtensionCategory cat = new ExtensionCategory();
                cat.ID = categoryID;
                this._categories.Add(cat);
                index = this._categories.Count - 1;
            }

            this[index].Add(functionID);
        }

        public void AddGlobalFunction(int categoryID, int globalFunctionID)
        {
            // Same create-on-demand rule as Add(categoryID, functionID), applied to the category's
            // global function list.
            int index = this.IndexOf(categoryID);
            if (index == -1)
            {
                ExtensionCategory cat = new ExtensionCategory();
                cat.ID = categoryID;
                this._categories.Add(cat);
                index = this._categories.Count - 1;
            }

            this[index].AddGlobalFunction(globalFunctionID);
        }

        public List<int> ListCategoriesContainsFunctionType(int functionTypeID)
        {
            // IDs come back in the order the categories sit in the list; an empty list means no
            // category holds the function type.
            return this._categories.Where(extCat => extCat.Contains(functionTypeID))
                                    .Select(extCat => extCat.ID).ToList();
        }

        public List<int> ListCategoriesContainsGlobalFunction(int globalFunctionID)
        {
            return this._categories.Where(extCat => extCat.ContainsGlobalFunction(globalFunctionID))
                                    .Select(extCat => extCat.ID).ToList();
        }


        public bool IsFunctionCategorized(int functionTypeID)
        {
            // Same test as a non-empty ListCategoriesContainsFunctionType result, but stops at the
            // first category that matches.
            return this._categories.Any(extCat => extCat.Contains(functionTypeID));
        }

        public bool IsGlobalFunctionCategorized(int globalFunctionID)
        {
            return this._categories.Any(extCat => extCat.ContainsGlobalFunction(globalFunctionID));
        }

        #region IObjectStore<ExtensionCategoryCollection> Members

        public ExtensionCategoryCollection Deserialize(string xml)
        {
            return Serializer.Deserialize<ExtensionCategoryCollection>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<ExtensionCategoryCollection>(this);
        }

        #endregion
    }
}
