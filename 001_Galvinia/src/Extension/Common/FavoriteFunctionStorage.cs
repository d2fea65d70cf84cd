/*
 * An XML-serializable list of favourite block type ids. Each entry is written as a "FunctionType"
 * element with a TypeId attribute, and the list count is written as an attribute. ToString returns
 * the XML form. Deserialize builds a new object from XML and leaves the current one unchanged.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.Common
{
    [System.Serializable]
    public class FavoriteFunctionStorage : IObjectStore<FavoriteFunctionStorage>
    {
        private static Logger logger = new Logger(typeof (FavoriteFunctionStorage));

        private List<FavoriteFunctionType> _functionTypes;

        public FavoriteFunctionStorage()
        {
            _functionTypes = new List<FavoriteFunctionType>();
        }

        /// <summary>
        /// Add more FunctionTypes
        /// </summary>
        public void Add(FavoriteFunctionType fft)
        {
            _functionTypes.Add(fft);
        }
        /// <summary>
        /// FavoriteFunctionType does not override Equals, so only the same instance that was added
        /// is removed.
        /// </summary>
        public void Remove(FavoriteFunctionType fft)
        {
            _functionTypes.Remove(fft);
        }


        /// <summary>
        /// Does a linear search and returns the first entry with the given TypeId, or null if none
        /// matches. It is excluded from XML.
        /// </summary>
        [XmlIgnore]
        public FavoriteFunctionType this[int id]
        {
            get
            {
                foreach (var type in _functionTypes)
                {
                    if (type.TypeId == id)
                    {
                        return type;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Get the counter of FunctionTypes
        /// </summary>
        [XmlAttribute]
        public int  Count
        {
            get { return _functionTypes.Count; }
        }

        /// <summary>
        /// Get the functionTypes of FunctionType
        /// </summary>
        [XmlElement(ElementName = "FunctionType")]
        public List<FavoriteFunctionType> FunctionTypes
        {
            get
            {
                return _functionTypes;
            }
            set { _functionTypes = value; }
        }

        public override string ToString()
        {
            return Serialize();
        }

        #region IObjectStore<FavoriteFunctionStorage> Members

         
        /// <summary>
        /// Returns a separate instance built from the XML; this object's list is not changed.
        /// </summary>
        public FavoriteFunctionStorage Deserialize(string xml)
        {
            return Serializer.Deserialize<FavoriteFunctionStorage>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize(this);
        }

        #endregion
    }

    /// <summary>
    /// A block type kept among the favorites.
    /// </summary>
    [System.Serializable]
    public class FavoriteFunctionType
    {
        [XmlAttribute]
        public int TypeId { get; set; }
    }
}
