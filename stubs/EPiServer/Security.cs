// Stand-in for the CMS's access control (EPiServer.Security): access lists of users and roles, and
// the current principal as ASP.NET gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Security;
using EPiServer.Core;

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        NoAccess = 0,
        Read = 1,
        Create = 2,
        Edit = 4,
        Delete = 8,
        Publish = 16,
        Administer = 32,
        FullAccess = 63,
        Undefined = 1073741824
    }

    public enum SecurityEntityType { User, Role, VisitorGroup }

    public interface ISecurityDescriptor
    {
        bool HasAccess(IPrincipal principal, AccessLevel access);
    }

    [Serializable]
    public class AccessControlEntry
    {
        public AccessControlEntry(string name, AccessLevel access) : this(name, access, SecurityEntityType.Role) { }

        public AccessControlEntry(string name, AccessLevel access, SecurityEntityType entityType)
        {
            Name = name;
            Access = access;
            EntityType = entityType;
        }

        public string Name { get; private set; }
        public AccessLevel Access { get; private set; }
        public SecurityEntityType EntityType { get; private set; }

        /// <summary>Whether the entry is about the principal: its user name, or a role it has ("Everyone" is every principal's).</summary>
        public bool Applies(IPrincipal principal)
        {
            if (EntityType == SecurityEntityType.User)
            {
                return principal != null && principal.Identity != null && string.Equals(principal.Identity.Name, Name, StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(Name, "Everyone", StringComparison.OrdinalIgnoreCase)
                || (principal != null && principal.Identity != null && principal.Identity.IsAuthenticated && string.Equals(Name, "Authenticated", StringComparison.OrdinalIgnoreCase))
                || (principal != null && principal.IsInRole(Name));
        }
    }

    /// <summary>The entries of a page's (or another item's) access list, by user or role name.</summary>
    [Serializable]
    public class AccessControlList : Dictionary<string, AccessControlEntry>, ISecurityDescriptor
    {
        public AccessControlList() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>A list read back from view state.</summary>
        protected AccessControlList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>The page the list belongs to; Save stores the list on it.</summary>
        public PageReference PageLink { get; set; }

        public void Add(AccessControlEntry entry)
        {
            this[entry.Name] = entry;
        }

        /// <summary>The language key of an access level's name.</summary>
        public static string TranslatableString(AccessLevel access)
        {
            return "/admin/security/" + access.ToString().ToLowerInvariant();
        }

        public bool Exists(string name)
        {
            return ContainsKey(name);
        }

        /// <summary>The access that the list gives the principal through all its entries together.</summary>
        public AccessLevel GetAccessLevel(IPrincipal principal)
        {
            return Values.Where(e => e.Applies(principal)).Aggregate(AccessLevel.NoAccess, (access, e) => access | e.Access);
        }

        public bool QueryDistinctAccess(IPrincipal principal, AccessLevel access)
        {
            return access == AccessLevel.NoAccess || (GetAccessLevel(principal) & access) == access;
        }

        public bool QueryDistinctAccess(AccessLevel access)
        {
            return QueryDistinctAccess(PrincipalInfo.CurrentPrincipal, access);
        }

        public bool HasAccess(IPrincipal principal, AccessLevel access)
        {
            return QueryDistinctAccess(principal, access);
        }

        public AccessControlList Copy()
        {
            var copy = new AccessControlList { PageLink = PageLink };
            foreach (var entry in Values)
            {
                copy.Add(entry);
            }
            return copy;
        }

        public AccessControlList CreateWritableClone() { return Copy(); }

        /// <summary>Stores the list as the access list of its page.</summary>
        public void Save()
        {
            if (PageReference.IsNullOrEmpty(PageLink))
            {
                throw new EPiServerException("The access list belongs to no page.");
            }
            lock (Store.Instance)
            {
                PageNode node = Store.Instance.Node(PageLink.ID);
                if (node == null)
                {
                    throw new PageNotFoundException(PageLink);
                }
                // Changed in place: the pages read before hold this list.
                var entries = Values.ToList();
                node.ACL.Clear();
                entries.ForEach(node.ACL.Add);
                Store.Instance.Save();
            }
        }
    }

    public class PrincipalInfo
    {
        private readonly IPrincipal _principal;

        public PrincipalInfo(IPrincipal principal)
        {
            _principal = principal;
        }

        public IPrincipal Principal { get { return _principal; } }
        public string Name { get { return _principal == null || _principal.Identity == null ? string.Empty : _principal.Identity.Name; } }

        public static IPrincipal CurrentPrincipal
        {
            get
            {
                IPrincipal principal = HttpContext.Current != null ? HttpContext.Current.User : Thread.CurrentPrincipal;
                return principal ?? new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);
            }
        }

        public static PrincipalInfo Current { get { return new PrincipalInfo(CurrentPrincipal); } }

        /// <summary>Whether the current user is an editor or administrator.</summary>
        public static bool HasEditAccess
        {
            get { return new[] { "WebEditors", "WebAdmins", "Administrators" }.Any(CurrentPrincipal.IsInRole); }
        }

        public static bool HasAdminAccess
        {
            get { return new[] { "WebAdmins", "Administrators" }.Any(CurrentPrincipal.IsInRole); }
        }

        /// <summary>A principal for the user with the roles that the site's role provider gives him.</summary>
        public static IPrincipal CreatePrincipal(string userName)
        {
            string[] roles = Roles.Enabled ? Roles.GetRolesForUser(userName) : new string[0];
            return new GenericPrincipal(new GenericIdentity(userName, "Forms"), roles);
        }
    }
}

namespace EPiServer.Security
{
    /// <summary>
    /// The sign-in stand-in's roles: named in the site's config, as the provider's "roles" attribute
    /// "Role=user,user;Role=user". Users sign in through forms authentication with the credentials
    /// in the same config.
    /// </summary>
    public class ConfigRoleProvider : RoleProvider
    {
        private readonly Dictionary<string, string[]> _roles = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            base.Initialize(name, new System.Collections.Specialized.NameValueCollection());
            foreach (string role in (config["roles"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = role.Split('=');
                _roles[parts[0].Trim()] = parts.Length > 1 ? parts[1].Split(',').Select(u => u.Trim()).Where(u => u.Length > 0).ToArray() : new string[0];
            }
        }

        public override string[] GetAllRoles() { return _roles.Keys.ToArray(); }
        public override bool RoleExists(string roleName) { return _roles.ContainsKey(roleName); }
        public override string[] GetUsersInRole(string roleName) { string[] users; return _roles.TryGetValue(roleName, out users) ? users : new string[0]; }
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) { return GetUsersInRole(roleName).Where(u => u.IndexOf(usernameToMatch, StringComparison.OrdinalIgnoreCase) >= 0).ToArray(); }
        public override bool IsUserInRole(string username, string roleName) { return GetUsersInRole(roleName).Contains(username, StringComparer.OrdinalIgnoreCase); }
        public override string[] GetRolesForUser(string username) { return _roles.Where(r => r.Value.Contains(username, StringComparer.OrdinalIgnoreCase)).Select(r => r.Key).ToArray(); }

        /// <summary>The roles are those of the config; they are not changed at run time.</summary>
        public override void CreateRole(string roleName) { throw new NotSupportedException("Roles are named in the site's config."); }
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) { throw new NotSupportedException("Roles are named in the site's config."); }
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException("Roles are named in the site's config."); }
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException("Roles are named in the site's config."); }
    }
}
