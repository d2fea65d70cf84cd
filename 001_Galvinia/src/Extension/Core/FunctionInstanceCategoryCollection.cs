using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using log4net;

using Galvinia.Extension.Common;


namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Represents a serializable collection of function instance categories.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "FunctionTypeCollection")]
    public class FunctionInstanceCategoryCollection
    {
        /// <summary>
        /// Serializes to a FunctionTypeCollection root with one FunctionType element per entry.
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(FunctionInstanceCategoryCollection));

        private List<FunctionInstanceCategory> _FunctionTypes = new List<FunctionInstanceCategory>();

        [XmlElement(Namespace = "", ElementName = "FunctionType")]
        public List<FunctionInstanceCategory> FunctionTypes
        {
            get
            {
                return _FunctionTypes;
            }

            set
            {
                _FunctionTypes = value;
            }
        }

        /// <summary>
        /// Gets or sets the FunctionInstanceCategory specified by the index.
        /// </summary>
        /// <param name="index">Index of the FunctionInstanceCategory in the Collection.</param>
        /// <returns>Return the FunctionInstanceCategory which right behind the index.</returns>
        public FunctionInstanceCategory this[int index]
        {
            get
            {
                // An out-of-range read returns null rather than throwing, but the setter does
                // throw on an out-of-range index.
                if (index < 0 || index >= _FunctionTypes.Count)
                {
                    return null;
                }
                else
                {
                    return (FunctionInstanceCategory)_FunctionTypes[index];
                }
            }
            set
            {
                _FunctionTypes[index] = (FunctionInstanceCategory)value;
            }
        }

        /// <summary>
        /// Adds the specified FunctionInstanceCategory item at the end of the collection.
        /// </summary>
        /// <param name="value">The FunctionInstanceCategory to add to the collection.</param>
        public void Add(FunctionInstanceCategory value)
        {
            // Duplicates are ignored, using the item type's equality; Insert and the setter do not
            // check for them.
            if(!_FunctionTypes.Contains(value))
            {                
                _FunctionTypes.Add(value);
            }
        }

        public int IndexOf(FunctionInstanceCategory value)
        {
            return _FunctionTypes.IndexOf(value);
        }

        /// <summary>
        /// Returns the index of the first category with a matching ID, or -1 if none has it.
        /// </summary>
        public int IndexOf(int FunctionTypeID)
        {
            foreach (FunctionInstanceCategory tmpFunctionType in _FunctionTypes)
            {
                if (tmpFunctionType.ID == FunctionTypeID)
                    return _FunctionTypes.IndexOf(tmpFunctionType);
            }
            return -1;
        }

        public void Insert(int index, FunctionInstanceCategory value)
        {
            _FunctionTypes.Insert(index, value);
        }

        public void Remove(FunctionInstanceCategory value)
        { 
            _FunctionTypes.Remove(value);
        }
        public bool Contains(FunctionInstanceCategory value)
        {
            return _FunctionTypes.Contains(value);
        }
    }
}
