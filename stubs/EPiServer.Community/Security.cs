// Stand-in for the community module's users and groups (EPiServer.Common.Security), kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Common.Cache;
using EPiServer.Common.Data;
using EPiServer.Common.Queries;

namespace EPiServer.Common.Security
{
    public interface IGroup : IEntity
    {
        string Name { get; }
    }

    public class Group : FrameworkEntityBase, IGroup
    {
        public Group(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public class GroupCollection : CacheableCollectionBase<IGroup, GroupCollection> { }

    public class OpenIDCollection : List<OpenID.OpenID> { }

    public interface IUser : IEntity, Attributes.IAttributeExtendableEntity, ICloneable
    {
        string UserName { get; set; }
        string Password { get; set; }
        string GivenName { get; set; }
        string SurName { get; set; }
        string EMail { get; set; }
        DateTime BirthDate { get; set; }
        CultureInfo Culture { get; set; }
        string Alias { get; set; }
        EntityStatus Status { get; }
        GroupCollection Groups { get; }
        OpenIDCollection OpenIDs { get; }
        string GetPresentationName(int maxLength);
    }

    /// <summary>A user who may sign in with OpenID or a password, kept hashed with its salt.</summary>
    public interface IOpenIdUser : IUser
    {
        string PasswordSalt { get; }
    }

    public class User : ExtendableEntityBase, IOpenIdUser
    {
        private GroupCollection _groups = new GroupCollection();
        private OpenIDCollection _openIDs = new OpenIDCollection();

        public User(string userName, string password, string givenName, string surName, string email,
            DateTime birthDate, CultureInfo culture, string alias, EntityStatus status)
        {
            UserName = userName;
            Password = password;
            GivenName = givenName;
            SurName = surName;
            EMail = email;
            BirthDate = birthDate;
            Culture = culture;
            Alias = alias;
            Status = status;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string PasswordSalt { get; set; }
        public string GivenName { get; set; }
        public string SurName { get; set; }
        public string EMail { get; set; }
        public DateTime BirthDate { get; set; }
        public CultureInfo Culture { get; set; }
        public string Alias { get; set; }
        public GroupCollection Groups { get { return _groups; } }
        public OpenIDCollection OpenIDs { get { return _openIDs; } }

        /// <summary>The alias, else the given and surname, else the user name; cut to at most maxLength characters.</summary>
        public string GetPresentationName(int maxLength)
        {
            string fullName = ((GivenName ?? string.Empty) + " " + (SurName ?? string.Empty)).Trim();
            string name = !string.IsNullOrEmpty(Alias) ? Alias : fullName.Length > 0 ? fullName : UserName ?? string.Empty;
            return name.Length > maxLength ? name.Substring(0, maxLength) : name;
        }

        public override object Clone()
        {
            var clone = (User)base.Clone();
            clone._groups = new GroupCollection();
            clone._groups.AddRange(_groups);
            clone._openIDs = new OpenIDCollection();
            clone._openIDs.AddRange(_openIDs);
            return clone;
        }
    }

    public class UserCollection : CacheableCollectionBase<IUser, UserCollection> { }

    /// <summary>Selects every stored user.</summary>
    public class UserQuery : QueryBase
    {
        protected internal override IEnumerable Execute()
        {
            return SecurityHandler.Instance.Users.Find<UserCollection>(u => true);
        }
    }

    public class SecurityHandler : IEntityProvider
    {
        internal readonly EntityList<IUser> Users = new EntityList<IUser>();
        private readonly EntityList<IGroup> _groups = new EntityList<IGroup>();

        public static readonly SecurityHandler Instance = new SecurityHandler();

        /// <summary>The stored user whose name the request is signed in under, or null.</summary>
        public IUser CurrentUser
        {
            get
            {
                var context = System.Web.HttpContext.Current;
                var identity = context == null || context.User == null ? null : context.User.Identity;
                var user = identity == null || !identity.IsAuthenticated ? null : GetUserByUserName(identity.Name);
                if (user != null)
                {
                    Community.OnlineStatus.OnlineStatusHandler.Instance.LogOnUser(user);
                }
                return user;
            }
        }

        /// <summary>A new user, not stored, to fill in and add; he is active (the site joins only active users to clubs).</summary>
        public IUser NewUser
        {
            get { return new User(null, null, null, null, null, DateTime.MinValue, CultureInfo.CurrentCulture, null, EntityStatus.Active); }
        }

        /// <summary>User names match regardless of case; null when there is no such user.</summary>
        public IUser GetUserByUserName(string userName)
        {
            return FirstOf(Users.Find<UserCollection>(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase)));
        }

        public IGroup GetGroupByName(string name)
        {
            return FirstOf(_groups.Find<GroupCollection>(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Stores the user, and first each of his groups that is not stored yet.</summary>
        public IUser AddUser(IUser user)
        {
            foreach (var group in user.Groups)
            {
                Store.EnsureSaved(group);
            }
            ((User)user).SaveMetadata();
            return Users.Add(user);
        }

        public void UpdateUser(IUser user)
        {
            foreach (var group in user.Groups)
            {
                Store.EnsureSaved(group);
            }
            ((User)user).SaveMetadata();
            Users.Update(user);
        }

        public UserCollection GetUsersByEMail(string email)
        {
            return Users.Find<UserCollection>(u => string.Equals(u.EMail, email, StringComparison.OrdinalIgnoreCase));
        }

        public IUser GetUser(int id)
        {
            return FirstOf(Users.Find<UserCollection>(u => u.ID == id));
        }

        /// <summary>The user of an OpenID, by its claimed identifier.</summary>
        public IUser GetUserByOpenIDClaimedIdentifier(string claimedIdentifier)
        {
            return FirstOf(Users.Find<UserCollection>(u => u.OpenIDs.Any(o => string.Equals(o.ClaimedIdentifier, claimedIdentifier, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>True, with the user, when the name and password are those of an approved user.</summary>
        public bool AuthenticateUser(string userName, string password, out IUser user)
        {
            var candidate = GetUserByUserName(userName) as User;
            user = candidate != null && candidate.Password == password && (candidate.Status & EntityStatus.Approved) != 0 ? candidate : null;
            return user != null;
        }

        public IGroup AddGroup(IGroup group)
        {
            return _groups.Add(group);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return entity is IGroup ? (IEntity)AddGroup((IGroup)entity) : AddUser((IUser)entity);
        }


        /// <summary>
        /// The real handler builds a user or group from the current row of the data reader it is
        /// given; this stub always throws NotSupportedException, because its users and groups are
        /// kept only in memory.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }

        private static T FirstOf<T>(IList<T> items) where T : class
        {
            return items.Count > 0 ? items[0] : null;
        }
    }
}

namespace EPiServer.Common.Security.OpenID
{
    /// <summary>An OpenID identifier linked to a user.</summary>
    [Serializable]
    public class OpenID
    {
        public OpenID(string claimedIdentifier, string friendlyIdentifierForDisplay)
        {
            ClaimedIdentifier = claimedIdentifier;
            FriendlyIdentifierForDisplay = friendlyIdentifierForDisplay;
        }

        public string ClaimedIdentifier { get; private set; }
        public string FriendlyIdentifierForDisplay { get; private set; }
    }
}
