/*
 * XML-serializable list of AccessGroup entries under a DefaultAccessPageType root element, with
 * each entry written as an AccessGroup element.
 */
using System.Xml.Serialization;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    [System.Serializable()]
    [XmlRoot(Namespace = "", ElementName = "DefaultAccessPageType")]
    public class DefaultAccessPageType
    {
        private static readonly Logger logger = new Logger(typeof(DefaultAccessPageType));

        private AccessGroup[] _AccessGroups;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild the object.
        /// </summary>
        public DefaultAccessPageType() { }

        public DefaultAccessPageType(AccessGroup[] accessGroups)
        {
            _AccessGroups = accessGroups;
        }

        [XmlElement(Namespace = "", ElementName = "AccessGroup")]
        public AccessGroup[] AccessGroups
        {
            get
            {
                // Replaces a null array with an empty one and keeps it, so later reads return that
                // same array.
                if (_AccessGroups == null) _AccessGroups = new AccessGroup[0];
                return _AccessGroups;
            }
            set
            {
                _AccessGroups = value;
            }
        }

    }
}
