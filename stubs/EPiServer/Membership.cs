// Stand-in for the CMS's membership of the plain sign-in: the users are those that web.config's
// forms credentials name (the access-rights dialogs list them); they are not changed at run time.
using System;
using System.Linq;
using System.Web.Configuration;
using System.Web.Security;

namespace EPiServer.Security
{
    /// <summary>The users of system.web/authentication/forms/credentials.</summary>
    public class ConfigMembershipProvider : MembershipProvider
    {
        private static FormsAuthenticationUserCollection Users
        {
            get { return ((AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication")).Forms.Credentials.Users; }
        }

        private MembershipUser ToUser(string name)
        {
            return new MembershipUser(Name, name, name, null, null, null, true, false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
        }

        private MembershipUserCollection Collect(Func<string, bool> match, int pageIndex, int pageSize, out int totalRecords)
        {
            var names = Users.Cast<FormsAuthenticationUser>().Select(u => u.Name).Where(match).OrderBy(n => n).ToList();
            totalRecords = names.Count;
            var users = new MembershipUserCollection();
            foreach (string name in names.Skip(pageIndex * pageSize).Take(pageSize))
            {
                users.Add(ToUser(name));
            }
            return users;
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { return Collect(n => true, pageIndex, pageSize, out totalRecords); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { return Collect(n => n.IndexOf(usernameToMatch.Trim('%'), StringComparison.OrdinalIgnoreCase) >= 0, pageIndex, pageSize, out totalRecords); }
        public override MembershipUser GetUser(string username, bool userIsOnline) { return Users[username] == null ? null : ToUser(Users[username].Name); }
        public override bool ValidateUser(string username, string password) { return FormsAuthentication.Authenticate(username, password); }
        public override int GetNumberOfUsersOnline() { return 0; }

        public override string ApplicationName { get; set; }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override int MaxInvalidPasswordAttempts { get { return 0; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override int MinRequiredPasswordLength { get { return 0; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Clear; } }
        public override string PasswordStrengthRegularExpression { get { return string.Empty; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }

        /// <summary>The users are those of the config.</summary>
        private static NotSupportedException Fixed() { return new NotSupportedException("Users are named in the site's config."); }
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) { throw Fixed(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw Fixed(); }
        public override string GetPassword(string username, string answer) { throw Fixed(); }
        public override bool ChangePassword(string username, string oldPassword, string newPassword) { throw Fixed(); }
        public override string ResetPassword(string username, string answer) { throw Fixed(); }
        public override void UpdateUser(MembershipUser user) { throw Fixed(); }
        public override bool UnlockUser(string userName) { throw Fixed(); }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { return GetUser(providerUserKey as string, userIsOnline); }
        public override string GetUserNameByEmail(string email) { return null; }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw Fixed(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { totalRecords = 0; return new MembershipUserCollection(); }
    }
}
