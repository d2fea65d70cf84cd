/*
 * Shows one club blog entry with its title, body, author, posting age, visit count, a report-abuse
 * link and a comment list keyed to the entry. The entry comes from CurrentEntry, which loads it
 * lazily from the entryid request value unless a caller sets it. DataBind copies the entry into
 * the controls. GetBlogUrl builds the link back to the club blog page for the club in the clubid
 * query value.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.Web;
using EPiServer.Common;
using EPiServer.Common.Visits;
using EPiServer.Common.Security;
using EPiServer.Community.Blog;
using EPiServer.Common.Reporting;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    using PageBase = EPiServer.DemoSite.Pages.PageBase;
    public class BlogEntry : ControlBase
    {
        protected HtmlGenericControl backLink;
        protected LinkButton lbReportEntry;
        protected Literal litEntryTitle;
        protected Literal litEntryContent;
        protected CommentList ucBlogComment;

        Entry _currentEntry = null;
        public Entry CurrentEntry
        {
            get
            {
                // Loaded once per control instance; a non-numeric entryid leaves entryId at 0 and
                // that ID is still looked up, and a null result is looked up again on the next
                // read.
                if (_currentEntry == null && Request["entryid"] != null)
                {
                    int entryId;
                    int.TryParse(Request["entryid"], out entryId);

                    _currentEntry = BlogHandler.Instance.GetEntry(entryId);
                }

                return _currentEntry;
            }
            set
            {
                _currentEntry = value;
                // Stores the entry's ID, or null when clearing, in view state alongside the cached
                // entry.
                ViewState["entryid"] = value != null ? value.ID : (int?)null;
            }
        }

        public string PostedDate
        {
            get
            {
                return CurrentEntry.Created.FormatDateTimeSince();
            }
        }

        public string NumViews
        {
            get
            {
                return VisitHandler.Instance.GetNumVisits(CurrentEntry).ToString();
            }
        }

        public string AuthorName
        {
            get
            {
                if (CurrentEntry == null)
                    return string.Empty;

                IAuthor author;
                // Entries written by a guest author show the name of the blog's own author
                // instead.
                if (CurrentEntry.Author is GuestAuthor)
                {
                    author = CurrentEntry.Blog.Author;
                }
                else
                {
                    author = CurrentEntry.Author;
                }
                
                return author.GetPresentationName(150, true);
            }
        }

        public override void DataBind()
        {
            // Without a configured club blog page there is nowhere to link back to, so the back
            // link is hidden.
            if (PageBase.ClubBlogPage == null)
            {
                backLink.Visible = false;
            }

            if (CurrentEntry != null)
            {
                // The header is HTML-encoded, while the body is output as HTML after passing
                // through StripJavaScriptCode.
                litEntryTitle.Text = HttpUtility.HtmlEncode(CurrentEntry.Header);
                litEntryContent.Text = CurrentEntry.Body.StripJavaScriptCode();

                // The report link appears only for a signed-in user who does not own the entry.
                lbReportEntry.Visible = CurrentUser != null && !CurrentEntry.BelongsToUser(CurrentUser);

                ucBlogComment.EntityID = CurrentEntry.ID.ToString();
                ucBlogComment.Visible = true;
            }
            else
            {
                ucBlogComment.Visible = false;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // add CSS file
            Page.RegisterCSSFile("BlogStyles.css",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/BlogStyles.css"));
        }

        protected void ReportEntity_Command(object sender, CommandEventArgs e)
        {
            // Acts only on the "entry" command with both a user and an entry; the report records
            // the absolute URL of the current request, built from the site URL and the raw URL.
            if (e.CommandName == "entry" && CurrentUser != null && CurrentEntry != null)
            {
                var url = UriSupport.Combine(UriSupport.SiteUrl.AbsoluteUri, Request.RawUrl);
                var report = new Report(CurrentEntry, new UserAuthor(CurrentUser), Translate("/general/abusereportedmessage"))
                                { Url = url };
                ReportHandler.Instance.AddReport(report);
            }
        }

        protected string GetBlogUrl()
        {
            var url = string.Empty;
            var page = PageBase.ClubBlogPage;
            if (page != null)
            {
                // Build the URL to the Club page
                url = page.LinkURL;
                // The club ID comes from CurrentClub, which ControlBase reads from the clubid
                // query value.
                url = UriSupport.AddQueryString(url, "clubid", CurrentClub.ID.ToString());

                // If FURL is enabled on the website, let's do an encoding...
                if (UrlRewriteProvider.IsFurlEnabled)
                {
                    var urlBuilder = new UrlBuilder(url);
                    Global.UrlRewriteProvider.ConvertToExternal(urlBuilder, page.PageLink, System.Text.Encoding.UTF8);

                    url = urlBuilder.ToString();
                }
            }

            return url;

        }

    }
}
