/*
 * Base page for club pages. CurrentClub is read from the clubid query value. During init, the club
 * is serialized to JSON for client script, along with the club and blog service URLs and the club
 * script file. During load, unless an editor is previewing, a closed club sends anyone who is
 * neither a member nor an admin to the no-access page, or to the start page when none is set, with
 * the club ID added to the URL.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Services;
using EPiServer.Security;
using EPiServer.Web;

namespace EPiServer.DemoSite.Pages
{
    public class ClubPageBase : ComposerPageBase
    {
        protected const string PARAM_CLUB_ID = "clubid";

        private Community.Club.Club _currentClub;
        public Community.Club.Club CurrentClub
        {
            get
            {
                if (_currentClub == null)
                {
                    //set current club.
                    int clubId = 0;
                    // An absent or unparseable value leaves clubId at 0. Only a club that was
                    // found stays cached in the field, so a null result is fetched again on every
                    // access.
                    int.TryParse(Request.QueryString[PARAM_CLUB_ID], out clubId);
                    _currentClub = ClubHandler.Instance.GetClub(clubId);
                }
                return _currentClub;
            }
            protected set
            {
                _currentClub = value;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            //send data to client.
            string jsonCurrentClub = this.ToJSON(this.ToDtoClub(this.CurrentClub));

            // The JSON goes inside single quotes and is parsed on the client, where the club is
            // available as DemoSite.CurrentClub.
            string script = "DemoSite.CurrentClub = JSON.parse('{0}');";
            string scriptCurrentClub = string.Format(script, jsonCurrentClub);
            // Each block is keyed by page type and name, so registering the same key again on this
            // page adds nothing.
            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "DemoSite.CurrentClub", scriptCurrentClub, true);

            string scriptClubService
                = "jQuery.fn.club = {};jQuery.fn.club.serviceUrl = '/Templates/DemoSite/Services/ClubService.svc/';";
            // This block creates jQuery.fn.club, so it must be registered before the blog block
            // that adds a property to it.
            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "jQuery.fn.club", scriptClubService, true);
            scriptClubService
                = "jQuery.fn.club.blog = {};jQuery.fn.club.blog.serviceUrl = '/Templates/DemoSite/Services/BlogService.svc/';";
            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "jQuery.fn.club.blog", scriptClubService, true);

            this.Page.RegisterClientScriptFile("jquery.club.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.js"));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Enum.Parse ignores case but throws on a DE_VM value that names no view mode.
            if (!string.IsNullOrEmpty(Request.QueryString["DE_VM"]))
            {
                Galvinia.Extension.Core.ExtensionGeneric.ViewMode viewMode =
                    (Galvinia.Extension.Core.ExtensionGeneric.ViewMode)
                        Enum.Parse(typeof(Galvinia.Extension.Core.ExtensionGeneric.ViewMode), Request.QueryString["DE_VM"], true);
                // Preview by a user with edit rights on the page skips the access check entirely.
                if (viewMode == Galvinia.Extension.Core.ExtensionGeneric.ViewMode.Preview
                    && CurrentPage.QueryDistinctAccess(AccessLevel.Edit))
                {
                    //not check anything in PE mode.
                    return;
                }
            }

            // Pages where no club is found are never redirected.
            if (CurrentClub != null && !IsAdminOrMember(CurrentUser) && CurrentClub.SecurityStatus == SecurityStatus.Closed)
            {
                //redirect to no access page.
                PageData noAccessPage = NoAccessPage ?? StartPage;
                string queryUrl = noAccessPage.LinkURL;
                queryUrl = UriSupport.AddQueryString(queryUrl, PARAM_CLUB_ID, CurrentClub.ID.ToString());

                // With friendly URLs turned on, the no-access URL is converted to its external
                // form using the no-access page's link and UTF-8.
                if (UrlRewriteProvider.IsFurlEnabled)
                {
                    //convert to url with friendly format if possible
                    UrlBuilder accessDeniedUrl = new UrlBuilder(queryUrl);
                    Global.UrlRewriteProvider.ConvertToExternal(accessDeniedUrl, noAccessPage.PageLink, System.Text.UTF8Encoding.UTF8);
                    queryUrl = accessDeniedUrl.ToString();
                }

                // The one-argument Redirect ends the response, so nothing after it runs.
                Response.Redirect(queryUrl);
            }
        }

        protected bool IsAdminOrMember(EPiServer.Common.Security.IUser user)
        {
            // Membership is checked against CurrentClub, so a club must already be found; a null
            // user counts as not an admin.
            bool isMember = CurrentClub.IsClubMember(user);
            bool isAdmin = user != null && user.IsAdmin();
            return isAdmin || isMember;
        }
    }
}
