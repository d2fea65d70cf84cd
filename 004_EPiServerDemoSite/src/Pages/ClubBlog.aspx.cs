/*
 * Shows a club's blog together with the club info and file panels, and registers the blog
 * stylesheet after the base load. When no current club resolves on the first request, the three
 * club controls are hidden.
 */
using System;

using EPiServer;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.Pages
{
    public class ClubBlog : ClubPageBase
    {
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubBlog Blogs;
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubInfo clubInfo;
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubFile filePanel;

        protected string ClubHeader
        {
            get
            {
                // Returns an empty header when no club is resolved, so the markup can bind it
                // without a check.
                if (CurrentClub != null)
                    return CurrentClub.Header;

                return string.Empty;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.Page.RegisterCSSFile("BlogStyles.css", EPiServer.UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/BlogStyles.css"));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only checked on the first request; postbacks leave control visibility as it is.
            if (!Page.IsPostBack && CurrentClub == null)
            {
                clubInfo.Visible = false;
                filePanel.Visible = false;
                Blogs.Visible = false;
            }
        }
    }
}
