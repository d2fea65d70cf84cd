/*
 * Finishes OpenID sign-in for a claimed identifier with no linked account by having the user
 * confirm an email address. The host fills the form through SetClaimedIdentifier,
 * SetFriendlyIdentifierForDisplay and SetEmailAddress. The claimed identifier is also kept in view
 * state for the confirm postback. On confirm, the claimed identifier serves as the user name. If
 * no such user exists, a new account is created with a random password and the OpenID attached.
 * Otherwise the OpenID is added to the existing user. Both paths issue a session cookie and
 * redirect to the start page. An empty or taken email hides the control and raises
 * ConfirmCanceled.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EPiServer.Common.Data;
using DotNetOpenAuth.OpenId;
using DotNetOpenAuth.OpenId.RelyingParty;
using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;
using EPiServer.Core;
using EPiServer.Common.Security;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Utilities;

namespace EPiServer.DemoSite.UserControls
{
    /// <summary>
    /// Represents show confirm box control
    /// </summary>
    public class OpenIDConfirm : UserControlBase
    {
        protected Panel panelOpenIdLogin;
        protected TextBox txtEmail;
        protected RequiredFieldValidator openidValidator;
        protected RegularExpressionValidator valEmail;
        protected Button btnLoginOpenID;
        protected HiddenField txtClaimedIdentifier;
        protected HiddenField txtFriendlyIdentifier;

        #region Protect method
        /// <summary>
        /// onload event
        /// </summary>
        /// <param name="e">event argument</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Page.RegisterClientScriptFile("jquery.openid.js", UriSupport.ResolveUrlBySettings(Styles.ScriptRoot + "jquery.openid.js"));
            Page.RegisterClientScriptFile("jquery.ui.mouse.js", UriSupport.ResolveUrlBySettings(Styles.ScriptRoot + "jquery.ui.mouse.js"));
            Page.RegisterClientScriptFile("jquery.ui.draggable.js", UriSupport.ResolveUrlBySettings(Styles.ScriptRoot + "jquery.ui.draggable.js"));
            Page.RegisterClientScriptFile("jquery.ui.droppable.js", UriSupport.ResolveUrlBySettings(Styles.ScriptRoot + "jquery.ui.droppable.js"));
            Page.RegisterCSSFile("smoothness.jquery.ui.dialog.css", UriSupport.ResolveUrlBySettings(Styles.JQUIThemeRoot + "smoothness/jquery.ui.dialog.css"));
            Page.RegisterCSSFile("openid.css", UriSupport.ResolveUrlBySettings(Styles.StyleRoot + "openid.css"));
        }

        #endregion

        #region Public Method

        /// <summary>
        ///  indicator for confirm box
        /// </summary>
        public bool ShowConfirmDialog { get; set; }


        /// <summary>
        /// set claim to claimed value
        /// </summary>
        /// <param name="claimedIdentifier"></param>
        public void SetClaimedIdentifier(string claimedIdentifier)
        {
            this.txtClaimedIdentifier.Value = claimedIdentifier;
            // The click handler reads the identifier from this view state entry, not from the
            // hidden field.
            ViewState["ClaimedIdentifier"] = claimedIdentifier;
        }

        /// <summary>
        /// set indentifier to display
        /// </summary>
        /// <param name="friendlyIdentifierForDisplay"></param>
        public void SetFriendlyIdentifierForDisplay(string friendlyIdentifierForDisplay)
        {
            // Only the hidden field holds this value. The click handler reads it back from the
            // posted field as alias and OpenID display name.
            this.txtFriendlyIdentifier.Value = friendlyIdentifierForDisplay;
        }

        /// <summary>
        /// set email address for confirm
        /// </summary>
        /// <param name="email"></param>
        public void SetEmailAddress(string email)
        {
            this.txtEmail.Text = email;
        }

        #endregion

        #region Events

        /// <summary>
        /// click login with open id 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnLoginOpenID_Click(object sender, EventArgs e)
        {
            // Stops if any validator on the page failed.
            if (!Page.IsValid)
                return;
            string claimedIdentifier = ViewState["ClaimedIdentifier"] as string;
            // Without an identifier from an earlier SetClaimedIdentifier call, there is no account
            // to create or link.
            if (string.IsNullOrEmpty(claimedIdentifier))
            {
                return;
            }
            // Because the claimed identifier doubles as the user name, the lookup below finds an
            // account made by an earlier confirm for the same identifier.
            string userName = claimedIdentifier;
            string alias = this.txtFriendlyIdentifier.Value;

            IUser user = EPiServer.Community.CommunitySystem.CurrentContext.DefaultSecurity.GetUserByUserName(userName);

            if (user == null)
            {

                if (string.IsNullOrEmpty(txtEmail.Text) || SecurityHandler.Instance.GetUsersByEMail(txtEmail.Text.Trim()).Any())
                {
                    //email not valid or already in use
                    txtEmail.Text = string.Empty;
                    // The email box is cleared and the control hidden before ConfirmCanceled lets
                    // the host react.
                    this.Visible = false;
                    OnConfirmCanceled(sender, e);
                    return;
                }
                // User creation, the OpenID link and the cookie all run inside one database
                // transaction.
                DatabaseHandler.Instance.RunInTransaction(() =>
                {

                    user = Community.CommunitySystem.CurrentContext.DefaultSecurity.NewUser;
                    user.UserName = userName;
                    user.EMail = txtEmail.Text;
                    // The account gets a random 10-character password, since this sign-in comes
                    // through OpenID.
                    user.Password = RandomPassword(10);
                    // Without an alias, the text before '@' in the email becomes the given name,
                    // so a mailbox named sam yields sam.
                    user.GivenName = !string.IsNullOrEmpty(alias) ? alias : user.EMail.Substring(0, user.EMail.IndexOf("@"));
                    user.SurName = string.Empty;
                    // The alias is the given name passed through ToShorten with a limit of 15.
                    user.Alias = user.GivenName.ToShorten(15);
                    user.BirthDate = DefaultSettings.DefaultUserBirthdate;
                    user.OpenIDs.Add(new EPiServer.Common.Security.OpenID.OpenID(claimedIdentifier, txtFriendlyIdentifier.Value));
                    // AddUser's returned instance replaces the local one, and its user name goes
                    // into the cookie.
                    user = Community.CommunitySystem.CurrentContext.DefaultSecurity.AddUser(user);
                    FormsAuthentication.SetAuthCookie(user.UserName, false);
                });

                // Response.Redirect ends the request, so the final redirect is not reached on this
                // path.
                Response.Redirect(DataFactory.Instance.GetPage(PageReference.StartPage).LinkURL);
                return;
            }
            else
            {
                // The OpenID is added to a clone of the found user, and the clone is saved with
                // UpdateUser.
                user = (EPiServer.Common.Security.IUser)(user.Clone());
                user.OpenIDs.Add(new EPiServer.Common.Security.OpenID.OpenID(claimedIdentifier, this.txtFriendlyIdentifier.Value));
                SecurityHandler.Instance.UpdateUser(user);
                FormsAuthentication.SetAuthCookie(user.UserName, false);
            }

            Response.Redirect(DataFactory.Instance.GetPage(PageReference.StartPage).LinkURL);
        }

        private string GetValueOrDefault(TextBox field, string defaultValue)
        {
            if (!string.IsNullOrEmpty(field.Text))
                return field.Text;
            return defaultValue;
        }

        private string GetValueOrDefault(HiddenField field, string defaultValue)
        {
            if (!string.IsNullOrEmpty(field.Value))
                return field.Value;
            return defaultValue;
        }

        #endregion

        #region Static Method

        /// <summary>
        /// Generate password randomly
        /// </summary>
        /// <param name="passwordLength">new password length</param>
        /// <returns>a new random password</returns>
        static string RandomPassword(int passwordLength)
        {
            // The set has 72 characters: 10 digits, 26 upper-case letters, 26 lower-case letters
            // and 10 symbols.
            const string allowedChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!@#$%^_-+.";
            byte[] data = new byte[passwordLength];
            // Fills one random byte per password character from the cryptographic generator.
            RandomNumberGenerator.Create().GetBytes(data);
            string s = "";
            foreach (byte item in data)
            {
                // Each byte picks a character by its remainder; for example, byte 200 gives 200 %
                // 72 = 56, which is 'u'.
                s += allowedChars[item % allowedChars.Length];
            }
            return s;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when confirmation is abandoned because the email is empty or already registered.
        /// </summary>
        public event EventHandler ConfirmCanceled;
        /// <summary>
        /// invode confirm cancelled event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnConfirmCanceled(object sender, EventArgs e)
        {
            // The null check covers the case where no handler is attached.
            if (ConfirmCanceled != null)
            {
                ConfirmCanceled(sender, e);
            }
        }
        #endregion
    }
}
