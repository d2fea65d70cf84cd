/*
 * Describes which groups get which access on one page type, as XML-serializable data: an
 * AccessFunctionType identified by page type ID and GUID holds an array of AccessGroup entries.
 * Each entry is a group name, an integer access value and a security entity type. Constructors
 * given an ID or a GUID load the page type to fill in the other identifier. Parameterless
 * constructors and public setters let XmlSerializer rebuild objects, and Serialize and Deserialize
 * round-trip through the shared Serializer helper.
 */
using System;
using System.Xml.Serialization;
using Galvinia.Extension.Common;
using EPiServer.DataAbstraction;
using EPiServer.Security;

namespace Galvinia.Extension.Core
{
    [Serializable]
    [XmlRoot(Namespace="", ElementName="Item")]
    public class AccessGroup
    {
        public AccessGroup() {}

        /// <summary>
        /// Type keeps the default SecurityEntityType value when this overload is used.
        /// </summary>
        public AccessGroup(string groupName, int accessValue)
        {
            this.GroupName = groupName;
            this.AccessValue = accessValue;
        }    

        public AccessGroup(string groupName, int accessValue, SecurityEntityType securityType)
        {
            this.GroupName = groupName;
            this.AccessValue = accessValue;
            this.Type = securityType;
        }

        [XmlAttribute(Namespace="", AttributeName="Name")]
        public string GroupName { get; set; }

        [XmlAttribute(Namespace="", AttributeName="Value")]
        public int AccessValue { get; set; }

        [XmlAttribute(Namespace="", AttributeName="SecurityEntityType")]
        public SecurityEntityType Type { get; set; }
    }

    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "AccessFunctionType")]
    public class AccessFunctionType : IObjectStore<AccessFunctionType>
    {
        private int _id;
        private AccessGroup[] _accessGroups;
        private Guid _guid;

        public AccessFunctionType() { }

        public AccessFunctionType(int ID, AccessGroup[] accessGroups)
        {
            _id = ID;
            // Loads the page type so GUID matches the given ID; the GUID overload does the
            // reverse.
            _guid = PageType.Load(_id).GUID;
            _accessGroups = accessGroups;
        }

        public AccessFunctionType(Guid guid, AccessGroup[] accessGroups)
        {
            _guid = guid;
            _id = PageType.Load(guid).ID;
            _accessGroups = accessGroups;
        }

        /// <summary>
        /// Leaves the group array null, so AccessGroups then reads as an empty array.
        /// </summary>
        public AccessFunctionType(int ID)
        {
            _id = ID;
            _guid = PageType.Load(_id).GUID;
        }

        [XmlAttribute(Namespace = "")]
        public Guid GUID
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [XmlElement(Namespace = "", ElementName = "AccessGroup")]
        public AccessGroup[] AccessGroups
        {
            get
            {
                // A fresh empty array is returned on each read and is not stored, so callers never
                // see null, but changing that array does not change this object.
                if (_accessGroups == null) return new AccessGroup[0];
                return _accessGroups;
            }
            set
            {
                _accessGroups = value;
            }
        }

        [XmlAttribute(Namespace = "")]
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private static readonly Logger logger = new Logger(typeof(AccessFunctionType));

        /// <summary>
        /// Returns a new object built from the XML and leaves this instance unchanged.
        /// </summary>
        public AccessFunctionType Deserialize(string xml)
        {
            return Serializer.Deserialize<AccessFunctionType>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<AccessFunctionType>(this);
        }
    }
}
