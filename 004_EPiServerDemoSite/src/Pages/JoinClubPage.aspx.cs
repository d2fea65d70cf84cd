/*
 * Handles a club join link. The club comes from the "clubid" query value, and on the first request
 * the link is accepted only when its "code" equals the hash of the "username" value, the club id
 * and the seed. A valid link adds the signed-in user to the club and redirects to the club's page.
 * Every failure shows a translated message in errorMessage. GetRedirectLink rebuilds the same link
 * from the current query values.
 */
using System;
using System.Text;
using System.Web;
using EPiServer.Community.Club;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;
using EPiServer.Common.Security;

namespace EPiServer.DemoSite.Pages
{
    public class JoinClubPage : ComposerPageBase
    {
        private const string SecuritySeed = Utilities.DefaultSettings.SECURITY_SEED;

        protected System.Web.UI.WebControls.Label errorMessage;

        protected string Email
        {
            get
            {
                // A missing value becomes an empty string, which JoinClub treats as allowing any
                // signed-in user.
                return Request.QueryString["username"] ?? string.Empty;
            }
        }

        private string SecurityCode
        {
            get
            {
                return Request.QueryString["code"] ?? string.Empty;
            }
        }
        
        protected Club CurrentClub
        {
            get
            {
                int id;
                // A missing or non-numeric id leaves id at 0, which is passed to GetClub as is.
                // The club is fetched again on every access.
                int.TryParse(Request.QueryString["clubid"], out id);
                return ClubHandler.Instance.GetClub(id);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Checked on every request, before the postback test, so IsValidLink and JoinClub
            // never run without a club.
            if (CurrentClub == null)
            {
                errorMessage.Visible = true;
                errorMessage.Text = Translate("/club/clubnotfound");
                return;
            }

            if (!Page.IsPostBack)
            {
                if (IsValidLink())
                {
                    JoinClub(this.CurrentClub, Email);
                }
                else
                {
                    errorMessage.Visible = true;
                    errorMessage.Text = Translate("/club/invalidlinkerror");
                }
            }
        }

        protected bool IsValidLink()
        {
            // For example, username x and club 7 hash the text "x7" followed by the seed. The
            // comparison is case-sensitive, and an empty code always fails.
            var key = string.Format("{0}{1}{2}", Email, CurrentClub.ID, SecuritySeed).GetMD5Hash();
            return !string.IsNullOrEmpty(SecurityCode) && SecurityCode.Equals(key, StringComparison.Ordinal);
        }

        private void JoinClub(Club club, string email)
        {
            if (CurrentUser == null)
            {
                errorMessage.Visible = true;
                errorMessage.Text = Translate("/club/notloggedinjoinclub");
                return;
            }

            // An empty e-mail lets any signed-in user join; otherwise the user's e-mail must
            // match, ignoring case.
            if (string.IsNullOrEmpty(email) || string.Equals(CurrentUser.EMail, email, StringComparison.OrdinalIgnoreCase))
            {
                JoinMemberToClub(club, CurrentUser);
                this.Response.Redirect(club.GetClubUri().ToString());
            }
            else
            {
                errorMessage.Visible = true;
                errorMessage.Text = Translate("/club/wrongemail");
            }
        }

        private void JoinMemberToClub(Club club, IUser currentUser)
        {
            // A null club or an existing member is left unchanged, so repeated visits add no
            // duplicate membership.
            if (club == null || club.IsClubMember(currentUser))
            {
                return;
            }

            Membership membership = new Membership(CurrentUser, club);

            // Private clubs get a pending membership; other clubs keep the type set by the
            // Membership constructor.
            if (club.SecurityStatus == SecurityStatus.Private)
            {
                membership.MembershipType = MembershipType.Pending;
            }

            ClubHandler.Instance.AddMembership(membership);
        }

        protected string GetRedirectLink()
        {
            string linkUrl = PageBase.JoinClubPage.LinkURL;

            int currentClubID = this.CurrentClub.ID;
            linkUrl = UriSupport.AddQueryString(linkUrl, "clubid", currentClubID.ToString());

            // The username value is added when it is present, or when a user is signed in even if
            // it is empty.
            if (!string.IsNullOrEmpty(Email) || CurrentUser != null)
            {
                linkUrl = UriSupport.AddQueryString(linkUrl, "username", Email);
            }
            if (SecurityCode != null)
            {
                linkUrl = UriSupport.AddQueryString(linkUrl, "code", SecurityCode);
            }

            UrlBuilder href = new UrlBuilder(linkUrl);
            // Converted to a friendly URL against the join page when friendly URLs are enabled;
            // otherwise the built URL is returned as is.
            if (UrlRewriteProvider.IsFurlEnabled)
            {
                Global.UrlRewriteProvider.ConvertToExternal(href, PageBase.JoinClubPage.PageLink, Encoding.UTF8);
            }

            return href.ToString();
        }
    }
}
