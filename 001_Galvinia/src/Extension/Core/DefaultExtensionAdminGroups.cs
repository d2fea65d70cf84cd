using System.Linq;
using System.Web.Security;
using System.Xml.Serialization;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// The roles whose members count as extension administrators.
    /// </summary>
    [System.Serializable()]
    [XmlRoot(Namespace = "", ElementName = "DefaultExtensionAdminGroups")]
    public class DefaultExtensionAdminGroups
    {
        private static readonly Logger logger = new Logger(typeof(DefaultExtensionAdminGroups));

        private string[] _AdminGroups;
        public DefaultExtensionAdminGroups() { }

        public DefaultExtensionAdminGroups(string[] adminGroups)
        {
            _AdminGroups = adminGroups;
        }

        [XmlElement(Namespace = "", ElementName = "AdminGroups")]
        public string[] AdminGroups
        {
            get
            {
                // Never returns null to callers; the field itself can still be null, and
                // IsExtensionAdmin checks for that.
                if (_AdminGroups == null) return new string[0];
                return _AdminGroups;
            }
            set
            {
                _AdminGroups = value;
            }
        }

        /// <summary>
        /// Determines whether the current user is a member of the extension administrator role.
        /// </summary>
        /// <returns><c>true</c> if current user is extension admin; otherwise, <c>false</c>.</returns>
        public bool IsExtensionAdmin()
        {
            return IsExtensionAdmin(null);
        }

        /// <summary>
        /// Determines whether the user is a member of the extension administrator role.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns><c>true</c> if the user is extension admin; otherwise, <c>false</c>.</returns>
        public bool IsExtensionAdmin(string username)
        {
            string[] roles;
            // A null or empty name means the user on the current request.
            if (string.IsNullOrEmpty(username))
            {
                roles = Roles.GetRolesForUser();
            }
            else
            {
                roles = Roles.GetRolesForUser(username);
            }
            
            // With no roles or no admin groups configured, nobody is an admin, so there is no
            // fallback.
            if (roles.Length == 0 || _AdminGroups == null || _AdminGroups.Length == 0)
            {
                return false;
            }

            // Role names are compared with the default string comparer, which is case-sensitive.
            return roles.Intersect(_AdminGroups).Any();
        }
    }
}
