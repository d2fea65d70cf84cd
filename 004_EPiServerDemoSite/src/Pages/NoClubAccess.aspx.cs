/*
 * Shows the no-access message for a club. It also supplies a link back to the club page, or to the
 * start page when no club page is set, carrying over the "clubid" query value.
 */
using System;

using EPiServer;
using EPiServer.Core;
using EPiServer.DemoSite;
using EPiServer.Web;

namespace EPiServer.DemoSite.Pages
{
    public class NoClubAccess : ComposerPageBase
    {
        protected EPiServer.DemoSite.UserControls.ClubUserControls.NoClubAccess NoAccess;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected string GetRedirectLink()
        {
            PageData clubPage = PageBase.ClubPage == null ? PageBase.StartPage : PageBase.ClubPage;
            string linkUrl = clubPage.LinkURL;

            // Only a non-empty clubid is forwarded. When friendly URLs are enabled, the link is
            // converted against the chosen page.
            if (!string.IsNullOrEmpty(this.Request.QueryString["clubid"]))
            {
                linkUrl = UriSupport.AddQueryString(linkUrl, "clubid", this.Request.QueryString["clubid"]);
            }

            if (UrlRewriteProvider.IsFurlEnabled)
            {
                UrlBuilder href = new UrlBuilder(linkUrl);
                Global.UrlRewriteProvider.ConvertToExternal(href, clubPage.PageLink, System.Text.Encoding.UTF8);
                linkUrl = href.ToString();
            }

            return linkUrl;
        }
    }
}
