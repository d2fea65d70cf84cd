/*
 * Shows a club event with the club's info and file panels. The club header is exposed both raw and
 * as a shortened, HTML-encoded name. On a first request that resolves no club, the club controls
 * are hidden.
 */
using System;

using EPiServer;
using EPiServer.DemoSite.Extensions;
using EPiServer.Community.Club;

namespace EPiServer.DemoSite.Pages
{
    public class ClubEvent : ClubPageBase
    {
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubEvent ClubEventControl;
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubInfo clubInfo;
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubFile filePanel;

        protected string ClubHeader
        {
            get
            {
                if (CurrentClub != null)
                    return CurrentClub.Header;

                return string.Empty;
            }
        }

        protected string ClubName
        {
            get
            {
                // ClubName shortens the header with ToShorten and HTML-encodes it, while
                // ClubHeader returns it unchanged; both are empty when there is no club.
                if (CurrentClub != null)
                    return CurrentClub.Header.ToShorten().ToHtmlEncoded();

                return string.Empty;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Hides the club controls only on the first request when no club resolves.
            if (!Page.IsPostBack && CurrentClub == null)
            {
                clubInfo.Visible = false;
                ClubEventControl.Visible = false;
                filePanel.Visible = false;
            }
        }
    }
}
