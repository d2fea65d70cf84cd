/*
 * Offers a club invitation link, and shows the control only to the club owner or an administrator.
 * The link points at the join-club page named by the start page's JoinClubPage property. It
 * carries the club ID and a code, which is an MD5 hash of the ID followed by a settings seed. With
 * friendly URLs enabled, the link is converted to its external form.
 */
#region

using System;
using EPiServer.Common.Security;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class for 'SendInvitation' user control.
    /// </summary>
    public class SendInvitation : ControlBase
    {
        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Register javascript file to page.
            Page.RegisterClientScriptFile("jquery.club.filter.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.filter.js"));

            // Visibility is decided only on the first request.
            if (!Page.IsPostBack)
            {
                Visible = IsAdminOrOwner(CurrentUser);
            }

        }

        /// <summary>
        /// Gets invitation link url.
        /// </summary>
        /// <returns>Invitation link url.</returns>
        protected string GetInvitationLink()
        {
            // Returns an empty string when the start page, the current club or the join page
            // cannot be found.
            PageData startPage = DataFactory.Instance.GetPage(PageReference.StartPage);
            if (startPage != null && CurrentClub != null)
            {
                PageData joinClubPage = DataFactory.Instance.GetPage(startPage["JoinClubPage"] as PageReference);
                if (joinClubPage != null)
                {
                    string url = UriSupport.AbsoluteUrlFromUIBySettings(joinClubPage.LinkURL);
                    url = UriSupport.AddQueryString(url, "clubid", CurrentClub.ID.ToString());
                    // The empty first argument adds nothing, so the input is the club ID followed
                    // by the seed. For club 12, that is "12" followed by the seed.
                    string securityCode = string.Format("{0}{1}{2}", string.Empty, CurrentClub.ID, Utilities.DefaultSettings.SECURITY_SEED);
                    string securityHash = securityCode.GetMD5Hash();
                    // The hash is added as the code query value, next to clubid.
                    url = UriSupport.AddQueryString(url, "code", securityHash);

                    UrlBuilder builder = new UrlBuilder(url);
                    // The same builder is returned whether or not the friendly-URL conversion
                    // runs.
                    if (UrlRewriteProvider.IsFurlEnabled)
                    {
                        Global.UrlRewriteProvider.ConvertToExternal(builder, joinClubPage.PageLink, System.Text.Encoding.UTF8);
                    }

                    return builder.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks whether user is admin or owner of current club or not.
        /// </summary>
        /// <param name="user">User is checked.</param>
        /// <returns>True if 'user' is admin or owner of current club; otherwise, returns false.</returns>
        private bool IsAdminOrOwner(IUser user)
        {
            // Requires an authenticated request. Then either the user's ID matches the club
            // owner's ID, or the current user is an admin.
            return Request.IsAuthenticated
                && ((user != null && CurrentClub != null && CurrentClub.Owner != null && user.ID == CurrentClub.Owner.ID)
                    || CurrentUser.IsAdmin());
            
        }
    }
}
