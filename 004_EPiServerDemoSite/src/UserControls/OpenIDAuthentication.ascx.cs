/*
 * Handles the relying-party side of OpenID sign-in in two phases. On the button click,
 * btnLoginOpenID_Click builds a request for the entered identifier and redirects to the provider.
 * The start page serves as realm and return address, and the request asks for email as required
 * and for name, birth date and nickname as optional. When the provider replies, OpenIDAuthenticate
 * reads the response and sets Status. A claimed identifier with a linked account stores that user
 * name in view state, while an unknown one keeps the claims and identifiers for account setup.
 * LoginAuthenticatedUser then issues the forms cookie for the stored name and goes to the start
 * page.
 */
using System;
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
    /// Status and ShowLoginDialog are plain fields that start over as NotAuthenticated and false on
    /// each request. Only AuthenticatedUserName is kept in view state.
    /// </summary>
    public class OpenIDAuthentication : UserControlBase
    {
        protected Panel panelOpenIdLogin;
        protected TextBox txtOpenID;
        protected CustomValidator openidValidator;
        protected Button btnLoginOpenID;
        /// <summary>
        /// These hidden fields receive the matched user's name and ID so that they are rendered
        /// into the page.
        /// </summary>
        protected HiddenField txtUsername;
        protected HiddenField txtUserID;

        #region Protected Method

        /// <summary>
        /// onload event, register js file, open id css.
        /// </summary>
        /// <param name="e"></param>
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
        /// login user
        /// </summary>
      
            public void LoginAuthenticatedUser()
            {
                // Nothing happens unless OpenIDAuthenticate has already stored a user name for
                // this control.
                string userName = AuthenticatedUserName;
                if (!string.IsNullOrEmpty(userName))
                {
                    // The cookie is not persistent, so the sign-in lasts only for the browser
                    // session.
                    FormsAuthentication.SetAuthCookie(userName, false);
                    // Response.Redirect ends the request here, so no later code runs.
                    Response.Redirect(DataFactory.Instance.GetPage(PageReference.StartPage).LinkURL);
                }
            }

        /// <summary>
        /// The name is kept in view state so that it survives between OpenIDAuthenticate and a
        /// later LoginAuthenticatedUser call.
        /// </summary>
        private string AuthenticatedUserName
        {
            get { return ViewState["AuthenticatedUserName"] as string; }
            set { ViewState["AuthenticatedUserName"] = value; }
        }


        /// <summary>
        /// login with open id 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnLoginOpenID_Click(object sender, EventArgs e)
        {
            // If validation fails, the login dialog stays open so the user can correct the
            // identifier.
            if (!Page.IsValid)
            {
                ShowLoginDialog = true;
                return;
            }

            // An empty identifier does nothing: no request is built and ShowLoginDialog keeps its
            // value.
            if (!string.IsNullOrEmpty(txtOpenID.Text))
            {
                IAuthenticationRequest request = null;
                try
                {
                    using (OpenIdRelyingParty openid = new OpenIdRelyingParty())
                    {
                        // The start page's absolute URL is both realm and return address, so the
                        // provider sends the user back there with its response.
                        string returnUrl = UriSupport.AbsoluteUrlBySettings(DataFactory.Instance.GetPage(PageReference.StartPage).LinkURL);
                        Realm realm = new Realm(returnUrl);

                        request = openid.CreateRequest(txtOpenID.Text, realm, new Uri(returnUrl));


                        // These are Simple Registration claims. Email is required and the others
                        // are optional; the values come back later through ClaimsResponse.
                        request.AddExtension(new ClaimsRequest
                        {
                            Email = DemandLevel.Require,
                            FullName = DemandLevel.Request,
                            BirthDate = DemandLevel.Request,
                            Nickname = DemandLevel.Request
                        });
                    }

                    // This line is reached only when building the request threw nothing.
                    ShowLoginDialog = false;
                }
                catch (Exception ex)
                {
                    // Any exception from building the request is shown through the validator, and
                    // the dialog is reopened.
                    openidValidator.Text = ex.Message;
                    openidValidator.IsValid = false;
                    ShowLoginDialog = true;
                }

                // The redirect to the provider happens only after a request was built without
                // error.
                if (!ShowLoginDialog && request != null)
                {
                    request.RedirectToProvider();
                }
            }

        }

        /// <summary>
        /// verify open id auth and perform the redirect
        /// </summary>
        public void OpenIDAuthenticate()
        {
            OpenIdRelyingParty rp = new OpenIdRelyingParty();
            // GetResponse yields null when the current request carries no OpenID response, and
            // that case sets NotAuthenticated below.
            var response = rp.GetResponse();

            if (response != null)
            {
                switch (response.Status)
                {
                    case AuthenticationStatus.Authenticated:
                        // Looks for an existing account already linked to this claimed identifier.
                        EPiServer.Common.Security.IUser user = EPiServer.Common.Security.SecurityHandler.Instance.GetUserByOpenIDClaimedIdentifier(response.ClaimedIdentifier);
                        if (user != null)
                        {
                            txtUserID.Value = user.ID.ToString();
                            txtUsername.Value = user.UserName;
                            AuthenticatedUserName = user.UserName;
                            SetAuthenticated();
                        }
                        else
                        {
                            // With no linked account, the provider's claims (null if none came
                            // back) and both identifiers are kept for the caller, which uses them
                            // to create or link an account.
                            ClaimsResponse crClaims = response.GetExtension<ClaimsResponse>();

                            m_claimsResponse = crClaims;
                            m_claimedIdentifier = response.ClaimedIdentifier;
                            m_friendlyIdentifierForDisplay = response.FriendlyIdentifierForDisplay;
                            m_status = OpenIDAuthStatus.AuthenticatedNoAccount;
                        }

                        break;
                    // Cancellation only sets the status. A failure also shows the translated
                    // auth-failed message through the validator.
                    case AuthenticationStatus.Canceled:
                        m_status = OpenIDAuthStatus.Cancelled;
                        break;
                    case AuthenticationStatus.Failed:
                        m_status = OpenIDAuthStatus.Failed;
                        openidValidator.Text = this.Translate("/openid/authfailed");
                        openidValidator.IsValid = false;
                        break;
                    // Other statuses leave Status at its starting NotAuthenticated value.
                    default:
                        break;
                }
            }
            else
            {
                m_status = OpenIDAuthStatus.NotAuthenticated;
            }
        }

        private void SetAuthenticated()
        {
            m_status = OpenIDAuthStatus.Authenticated;
        }

        #endregion

        #region Property

        DotNetOpenAuth.OpenId.Extensions.SimpleRegistration.ClaimsResponse m_claimsResponse;

        public DotNetOpenAuth.OpenId.Extensions.SimpleRegistration.ClaimsResponse ClaimsResponse
        {
            get { return m_claimsResponse; }
            set { m_claimsResponse = value; }
        }

        private string m_claimedIdentifier;

        /// <summary>
        /// claimed id
        /// </summary>
        public string ClaimedIdentifier
        {
            get { return m_claimedIdentifier; }
        }

        private string m_friendlyIdentifierForDisplay;

        /// <summary>
        /// identifier for display
        /// </summary>
        public string FriendlyIdentifierForDisplay
        {
            get { return m_friendlyIdentifierForDisplay; }
        }

        private OpenIDAuthStatus m_status = OpenIDAuthStatus.NotAuthenticated;

        public OpenIDAuthStatus Status
        {
            get { return m_status; }
        }

        private bool _showLoginDialog = false;
        /// <summary>
        /// indicator of showing login dialog
        /// </summary>
        public bool ShowLoginDialog
        {
            get { return _showLoginDialog; }
            set { _showLoginDialog = value; }
        }

        #endregion
    }
}
