/*
 * Runs the community bar. On every load it registers its stylesheet and script, then checks the
 * OpenID result. A known account is signed in. An authenticated identity with no account has its
 * claims handed to the confirm and register controls, and the confirm dialog is shown. A failure
 * reopens the login dialog. Logging out marks the user offline, signs out of forms authentication
 * and redirects to the same page. Cancelling the confirm dialog shows the OpenID register form.
 */
#region

using System;
using System.Web.Security;
using System.Web.UI.WebControls;
using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;
using EPiServer.Community.OnlineStatus;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;

#endregion

namespace EPiServer.DemoSite.UserControls
{
    /// <summary>
    /// Class for communitybar.
    /// </summary>
    public class CommunityBar : ControlBase
    {
        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected ProfilePanel ProfileSettingPanel;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected Button ForgotButton;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected Panel LoginPanel;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected Button LoginButton;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected Panel RegisterPanel;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected Button RegisterButton;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected LinkButton logOutButton;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected OpenIDAuthentication ucOpenIDAuthentication;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected OpenIDConfirm ucOpenIDConfirm;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected OpenIDLoginRegister ucOpenIDRegister;

        /// <summary>
        /// Indicates current state of communitybar. (Maximize/Minimize)
        /// </summary>
        public bool IsMaximize { get; set; }

        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Register css to page.
            Page.RegisterCSSFile("CommunityBarStyle.css", 
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/CommunityBarStyle.css"));

            // Register javascript file to page.
            Page.RegisterClientScriptFile("jquery.communitybar.js", 
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.communitybar.js"));
        }

        /// <summary>
        /// Raises the 'Load' event.
        /// </summary>
        /// <param name="e">An 'System.EventArgs' object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises Load, so Page_Load's registrations happen before the OpenID
            // check.
            base.OnLoad(e);

            // Check b.c openID service.
            CheckOpenIDAuthentication();
        }

        #region Process openID service

        /// <summary>
        /// OpenID authenticate service.
        /// </summary>
        protected void CheckOpenIDAuthentication()
        {
            // Get result b.c authenticate action.
            ucOpenIDAuthentication.OpenIDAuthenticate();

            // The status is read after OpenIDAuthenticate. Any status other than the three handled
            // here leaves all dialogs unchanged.
            if (ucOpenIDAuthentication.Status == OpenIDAuthStatus.Authenticated)
            {
                // Authenticated
                ucOpenIDAuthentication.LoginAuthenticatedUser();
            }
            else if (ucOpenIDAuthentication.Status == OpenIDAuthStatus.AuthenticatedNoAccount)
            {
                // The register control receives the claims, the claimed identifier and its display
                // form, so the register form shown after a cancelled confirm already has them.
                ucOpenIDRegister.SetClaimsResponse(ucOpenIDAuthentication.ClaimsResponse);
                ucOpenIDRegister.SetClaimedIdentifier(ucOpenIDAuthentication.ClaimedIdentifier);
                ucOpenIDRegister.SetFriendlyIdentifierForDisplay(ucOpenIDAuthentication.FriendlyIdentifierForDisplay);

                // Identifier is valid but email is not valid. 
                // At that time, it is required to confirm or update email for new account.
                ucOpenIDConfirm.SetClaimedIdentifier(ucOpenIDAuthentication.ClaimedIdentifier);
                // The confirm control gets the same identifiers but not the full claims.
                ucOpenIDConfirm.SetFriendlyIdentifierForDisplay(ucOpenIDAuthentication.FriendlyIdentifierForDisplay);
                
                // When no Simple Registration claims came back, no email is set on the confirm
                // control.
                if (ucOpenIDAuthentication.ClaimsResponse != null)
                {
                    // Email can be null but EPi not allow
                    ucOpenIDConfirm.SetEmailAddress(ucOpenIDAuthentication.ClaimsResponse.Email ?? string.Empty);
                }

                // Show confirm box
                ucOpenIDConfirm.ShowConfirmDialog = true;
            }
            else if (ucOpenIDAuthentication.Status == OpenIDAuthStatus.Failed)
            {
                // Identifier is invalid. Required to login again or register new account
                ucOpenIDAuthentication.ShowLoginDialog = true;
            }
        }

        /// <summary>
        /// Logout user.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void logOutButton_OnClick(object sender, EventArgs e)
        {
            // Does nothing when no user is signed in.
            if (CurrentUser != null)
            {
                // Online status is cleared while the user is still known, and only then is the
                // authentication cookie removed.
                OnlineStatusHandler.Instance.LogOffUser(CurrentUser);
                FormsAuthentication.SignOut();
                // Redirects to the absolute URL of the same page, which ends the response so the
                // page reloads as anonymous.
                Response.Redirect(UriSupport.Combine(UriSupport.SiteUrl.AbsoluteUri, Request.RawUrl));
            }
        }

        /// <summary>
        /// Process "Cancel" action of confirm box.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void ucOpenIDConfirm_ConfirmCanceled(object sender, EventArgs e)
        {
            // Shows the register form, which holds whatever claims CheckOpenIDAuthentication
            // passed on in the no-account case.
            ucOpenIDRegister.ShowOpenIdRegister = true;
        }

        #endregion

       
    }
}
