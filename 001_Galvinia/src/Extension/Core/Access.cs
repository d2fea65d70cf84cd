using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Galvinia.Extension.Common;
using EPiServer.Security;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// XML-serialized list of per-page-type group permissions, with one AccessPageType element for
    /// each entry. Lookups by page type ID go through IndexOf(int).
    /// </summary>
    [Serializable()]
    public class AccessPageTypeCollection
    {
        private static readonly Logger logger = new Logger(typeof(AccessPageTypeCollection));

        private List<AccessPageType> _AccessPageTypes = new List<AccessPageType>();

        /// <summary>
        /// Gets or sets the access page types.
        /// </summary>
        /// <value>The access page types.</value>
        [XmlElement(Namespace = "", ElementName = "AccessPageType")]
        public List<AccessPageType> AccessPageTypes { get { return _AccessPageTypes; } set { _AccessPageTypes = value; } }

        /// <summary>
        /// Gets or sets the <see cref="Galvinia.Extension.Core.AccessPageType"/> with the specified index.
        /// </summary>
        public AccessPageType this[int index]
        {
            // An out-of-range index reads as null instead of throwing, and callers test for that
            // null. The setter does not check the index the same way, so writing out of range
            // still throws.
            get { return index >= 0 && index < _AccessPageTypes.Count ? _AccessPageTypes[index] : null; }
            set { _AccessPageTypes[index] = value; }
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Add(AccessPageType value)
        {
            _AccessPageTypes.Add(value);
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="value">The value.</param>
        public int IndexOf(AccessPageType value)
        {
            return _AccessPageTypes.IndexOf(value);
        }

        /// <summary>
        /// Indexes the of the pageTypeId.
        /// </summary>
        /// <param name="pageTypeId">The page type id.</param>
        public int IndexOf(int pageTypeId)
        {
            // Returns the first entry whose ID matches. If an ID is stored more than once, the
            // later entries are never found and never updated by the save methods.
            foreach (var accessPageType in _AccessPageTypes)
            {
                // A null element in the list would throw here.
                if (accessPageType.ID == pageTypeId)
                {
                    return _AccessPageTypes.IndexOf(accessPageType);
                }
            }
            return -1;
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        public void Insert(int index, AccessPageType value)
        {
            _AccessPageTypes.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Remove(AccessPageType value)
        {
            _AccessPageTypes.Remove(value);
        }


        /// <summary>
        /// Determines whether [contains] [the specified value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///     <c>true</c> if [contains] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(AccessPageType value)
        {
            return _AccessPageTypes.Contains(value);
        }
    }


    /// <summary>
    /// One stored permission entry. ID and GUID are written as XML attributes and each group as an
    /// AccessGroup element. The parameterless constructor is needed by XmlSerializer.
    /// </summary>
    [Serializable()]
    [XmlRoot(Namespace = "", ElementName = "AccessPageType")]
    public class AccessPageType
    {
        private static readonly Logger logger = new Logger(typeof(AccessPageType));

        public AccessPageType()
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessPageType"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="accessGroups">The access groups.</param>
        public AccessPageType(int id, AccessGroup[] accessGroups)
        {
            ID = id;
            AccessGroups = accessGroups;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessPageType"/> class.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="accessGroups">The access groups.</param>
        public AccessPageType(Guid guid, AccessGroup[] accessGroups)
        {
            GUID = guid;
            AccessGroups = accessGroups;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessPageType"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public AccessPageType(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Gets or sets the access groups.
        /// </summary>
        /// <value>The access groups.</value>
        [XmlElement(Namespace = "", ElementName = "AccessGroup")]
        public AccessGroup[] AccessGroups { get; set; }

        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        [XmlAttribute(Namespace = "")]
        public Guid GUID { get; set; }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute(Namespace = "")]
        public int ID { get; set; }

    }
}
