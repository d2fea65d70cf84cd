/*
 * Club start page with a news feed filter and the club's info and file panels. On a first request
 * with no resolved club, all three are hidden.
 */
using System;

using EPiServer;
using EPiServer.DemoSite.Extensions;
using EPiServer.Community.Club;

namespace EPiServer.DemoSite.Pages
{
    public class ClubHome : ClubPageBase
    {
        protected EPiServer.DemoSite.UserControls.ClubUserControls.NewsFeedFilter Filter;
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubInfo clubInfo;
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubFile filePanel;

        protected string ClubName
        {
            get
            {
                // Returns the header shortened and HTML-encoded, or an empty string when no club
                // resolves.
                if (CurrentClub != null)
                    return CurrentClub.Header.ToShorten().ToHtmlEncoded();

                return string.Empty;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack && CurrentClub == null)
            {
                clubInfo.Visible = false;
                filePanel.Visible = false;
                Filter.Visible = false;
            }
        }
    }
}
