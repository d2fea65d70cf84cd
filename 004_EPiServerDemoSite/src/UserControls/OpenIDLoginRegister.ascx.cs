/*
 * Completes sign-up for a visitor arriving from an OpenID login. The hosting page passes in the
 * claimed and friendly identifiers and the provider's Simple Registration response, which prefill
 * the name and e-mail boxes and the hidden fields. On a valid Register click, a user name or
 * e-mail already in use is rejected. Otherwise the community user is created inside a database
 * transaction, the OpenID is attached, the user is signed in with a forms cookie and redirected to
 * the start page.
 */
#region Imports

using System;
using System.Linq;
using System.Security.Cryptography;

using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;

using EPiServer.Common.Data;
using EPiServer.Common.Security;
using EPiServer.Common.Security.OpenID;
using EPiServer.Community;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Utilities;
using System.Web.UI.WebControls;
using System.Web.Security;

#endregion

namespace EPiServer.DemoSite.UserControls
{
    public partial class OpenIDLoginRegister : ControlBase
    {
        #region Properties

        public bool ShowOpenIdRegister { get; set; }

        #endregion

        #region Page events

        /// <summary>
        /// Validator messages are set on every init, so they are in place before postback
        /// validation runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            OpenIDRegisterDataBind();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.Page.RegisterClientScriptFile("jquery.openid.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.openid.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.mouse.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.mouse.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.draggable.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.draggable.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.droppable.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.droppable.js"));
            this.Page.RegisterCSSFile("smoothness.jquery.ui.dialog.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.dialog.css"));
            this.Page.RegisterCSSFile("openid.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/openid.css"));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the box text, or defaultValue when the text is null or empty; the HiddenField
        /// overload below does the same with Value.
        /// </summary>
        private string GetValueOrDefault(TextBox field, string defaultValue)
        {
            if (!String.IsNullOrEmpty(field.Text))
            {
                return field.Text;
            }
            return defaultValue;
        }

        private string GetValueOrDefault(HiddenField field, string defaultValue)
        {
            if (!string.IsNullOrEmpty(field.Value))
            {
                return field.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Builds a password of passwordLength characters from cryptographic random bytes. Each
        /// byte, taken modulo the size of the character set, picks one character. It becomes the
        /// password of each user created below.
        /// </summary>
        private static string RandomPassword(int passwordLength)
        {
            const string passwordChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!@#$%^_-+.";
            var data = new byte[passwordLength];
            var crypto = RandomNumberGenerator.Create();
            crypto.GetBytes(data);
            var password = String.Empty;

            foreach (byte b in data)
            {
                password += passwordChars[b % passwordChars.Length];
            }
            return password;
        }

        /// <summary>
        /// The identifier goes into both a hidden field and ViewState, and btnRegister_Click reads
        /// only the ViewState copy. It must therefore be set on an earlier request than the
        /// register postback. An empty value makes the e-mail the user name.
        /// </summary>
        public void SetClaimedIdentifier(string claimedIdentifier)
        {
            this.hdfClaimedIdentifier.Value = claimedIdentifier;
            ViewState["ClaimedIdentifier"] = claimedIdentifier;
        }

        /// <summary>
        /// Stored the same way. The OpenID is attached to the new user only when both this and the
        /// claimed identifier are non-empty.
        /// </summary>
        public void SetFriendlyIdentifierForDisplay(string friendlyIdentifierForDisplay)
        {
            this.hdfFriendlyIdentifier.Value = friendlyIdentifierForDisplay;
            ViewState["FriendlyIdentifier"] = friendlyIdentifierForDisplay;
        }

        public void OpenIDRegisterDataBind()
        {
            valFirstName.ErrorMessage = Translate("/registration/firstnamemissing");
            valLastName.ErrorMessage = Translate("/registration/lastnamemissing");
            valRequiredEmail.ErrorMessage = Translate("/registration/emailmissing");
            valEmail.ErrorMessage = Translate("/registration/emailwrongformat");
        }

        /// <summary>
        /// Copies the provider's claims into the form, trimming text values. The birth date is
        /// written as yyyy/MM/dd HH:mm:ss, the exact format btnRegister_Click parses back, so the
        /// two must change together. A null response leaves every field as it was.
        /// </summary>
        public void SetClaimsResponse(ClaimsResponse cr)
        {
            if (cr != null)
            {
                this.txtFirstName.Text = cr.FullName != null ? cr.FullName.Trim() : string.Empty;
                this.txtEmail.Text = cr.Email != null ? cr.Email.Trim() : string.Empty;
                this.hdfBirthDate.Value = cr.BirthDate.HasValue ? cr.BirthDate.Value.ToString("yyyy/MM/dd HH:mm:ss") : string.Empty;
                this.hdfCountry.Value = cr.Country != null ? cr.Country.Trim() : cr.Country;
                this.hdfGender.Value = cr.Gender.HasValue ? cr.Gender.ToString().Trim() : string.Empty;
                this.hdfLanguage.Value = cr.Language != null ? cr.Language.Trim() : string.Empty;
                this.hdfNickname.Value = cr.Nickname != null ? cr.Nickname.Trim() : string.Empty;
                this.hdfPostalCode.Value = cr.PostalCode != null ? cr.PostalCode.Trim() : string.Empty;
                this.hdfTimeZone.Value = cr.TimeZone != null ? cr.TimeZone.Trim() : string.Empty;
            }
        }

        #endregion

        #region Event handlling

        protected void btnRegister_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                TransactionCode tc = null;
                // Both identifiers fall back to empty when the setters were never called.
                var claimedIdentifier = ViewState["ClaimedIdentifier"] as string ?? string.Empty;
                var friendlyIdentifier = ViewState["FriendlyIdentifier"] as string ?? string.Empty;
                var user = CommunitySystem.CurrentContext.DefaultSecurity.GetUserByUserName(txtEmail.Text);
                // Proceeds only when no user has the e-mail as user name and no user has the
                // trimmed e-mail as address; otherwise the duplicate branch below runs.
                if (user == null && !SecurityHandler.Instance.GetUsersByEMail(txtEmail.Text.Trim()).Any())
                {
                    var databaseHandler = DatabaseHandler.Instance;
                    if (tc == null)
                    {
                        // The user writes are wrapped in one TransactionCode, which
                        // RunInTransaction runs inside a database transaction.
                        tc = new TransactionCode(() =>
                        {
                            user = CommunitySystem.CurrentContext.DefaultSecurity.NewUser;

                            // The claimed identifier becomes the user name when present, else the
                            // e-mail. The alias joins the given name and surname, e.g. "Ann Lee".
                            user.UserName = string.IsNullOrEmpty(claimedIdentifier) ? txtEmail.Text : claimedIdentifier;
                            user.EMail = txtEmail.Text;
                            user.Password = RandomPassword(10);
                            user.GivenName = txtFirstName.Text.Trim();
                            user.SurName = txtLastName.Text.Trim();
                            user.Alias = string.Format("{0} {1}", user.GivenName, user.SurName);
                            // Without a provider birth date, the site default is used.
                            user.BirthDate = !string.IsNullOrEmpty(this.hdfBirthDate.Value) ? DateTime.ParseExact(this.hdfBirthDate.Value, "yyyy/MM/dd HH:mm:ss", null) : DefaultSettings.DefaultUserBirthdate;
                            if (!string.IsNullOrEmpty(hdfCulture.Value))
                                user.Culture = new System.Globalization.CultureInfo(this.hdfCulture.Value);

                            user = CommunitySystem.CurrentContext.DefaultSecurity.AddUser(user);
                            // Attributes, the OpenID and the final update are applied to a clone
                            // of the user returned by AddUser.
                            user = (IUser)user.Clone();
                            // IsMale is true only for a case-insensitive "Male". Any other
                            // non-empty gender sets false, and an empty value leaves the attribute
                            // unset.
                            if (!string.IsNullOrEmpty(hdfGender.Value))
                            {
                                if (hdfGender.Value.Equals("Male", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    user.SetAttributeValue<bool>("IsMale", true);
                                }
                                else
                                {
                                    user.SetAttributeValue<bool>("IsMale", false);
                                }
                            }

                            if (!string.IsNullOrEmpty(this.hdfCountry.Value))
                            {
                                user.SetAttributeValue<string>("LivesIn", this.hdfCountry.Value);
                            }

                            if (!string.IsNullOrEmpty(claimedIdentifier) && !string.IsNullOrEmpty(friendlyIdentifier))
                                user.OpenIDs.Add(new OpenID(claimedIdentifier, friendlyIdentifier));

                            SecurityHandler.Instance.UpdateUser(user);

                            // The forms cookie is non-persistent and is issued inside the
                            // transaction work, after the update.
                            FormsAuthentication.SetAuthCookie(user.UserName, false);
                        });
                    }

                    databaseHandler.RunInTransaction(tc);

                    // The redirect to the start page's URL runs after the transaction.
                    Response.Redirect(DataFactory.Instance.GetPage(PageReference.StartPage).LinkURL);
                }
                else
                {
                    // A taken e-mail or user name is reported through the e-mail format validator
                    // with the duplicate message, and ShowOpenIdRegister is set to true.
                    valEmail.IsValid = false;
                    valEmail.Text = Translate("/registration/duplicateemail");

                    ShowOpenIdRegister = true;
                }
            }
        }

        #endregion
    }
}
