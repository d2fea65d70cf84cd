/*
 * Exposes the current club's header and ID to the control's markup, builds a blog-entry URL
 * template, and registers the blog script on every load. The template keeps the literal tokens
 * {CLUB_ID} and {ENTRY_ID} in its query string, so one URL pattern serves every club and entry.
 * Both club values fall back to fixed defaults when no club is current.
 */
#region

using System;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.Web;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    using PageBase = EPiServer.DemoSite.Pages.PageBase;
    /// <summary>
    /// Class that contain logic of club's blog management.
    /// </summary>
    public class ClubBlog : ControlBase
    {
        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected EditBlogEntry MyBlogEntry;

        /// <summary>
        /// Gets club name which is current one.
        /// </summary>
        protected string ClubHeader
        {
            // Yields an empty string rather than null when no club is current, so the markup
            // renders nothing.
            get { return (CurrentClub != null ? CurrentClub.Header : string.Empty); }
        }

        /// <summary>
        /// Gets club id which is current one.
        /// </summary>
        protected int ClubID
        {
            // Returns -1 when no club is current, which callers can test for.
            get { return (CurrentClub != null ? CurrentClub.ID : -1); }
        }

        /// <summary>
        /// Gets URL pattern of blog entry page.
        /// </summary>
        protected string BlogEntryPageUrlPattern
        {
            get
            {
                string url = PageBase.BlogEntryPage.LinkURL;
                // The query values are the literal tokens, not real IDs, and they must be replaced
                // before the URL is followed.
                url = UriSupport.AddQueryString(url, "clubid", "{CLUB_ID}");
                url = UriSupport.AddQueryString(url, "entryid", "{ENTRY_ID}");
                // With friendly URLs enabled, the internal URL is converted to its external form
                // against the blog entry page's link, and the token query values go through that
                // conversion as well.
                if (UrlRewriteProvider.IsFurlEnabled)
                {
                    UrlBuilder builder = new UrlBuilder(url);
                    Global.UrlRewriteProvider.ConvertToExternal(
                        builder, PageBase.BlogEntryPage.PageLink, System.Text.Encoding.UTF8);
                    url = builder.ToString();
                }
                return url;
            }
        }

        /// <summary>
        /// Handles 'Page_Load' event of usercontrol.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on postbacks too, so the script is present on every render.
            Page.RegisterClientScriptFile("jquery.club.blog.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.blog.js")); // Register javascript file to page.
        }
    }
}
