/*
 * Shows a club's latest news blog entries as a composer content function. CurrentClub picks the
 * club, trying these sources in order: the function's "clubid" property, the hosting club page,
 * then the request's "clubid" query value. Page_Load fetches the newest published entries on the
 * first load only, while assets are registered on every request. Heading, ClubBlogUrl,
 * GetEntryNavigateUrl and ShowAllNotices feed the markup, and the URL builders add club and entry
 * ids before converting to friendly URLs when those are enabled.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;

using EPiServer.Community.Blog;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.DemoSite.CustomProperties;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.Enterprise;
using EPiServer.Security;
using EPiServer.Web;
using Galvinia.Extension.Core;
namespace EPiServer.DemoSite.ComposerFunctions.ClubBlogs
{
  using PageBase = EPiServer.DemoSite.Pages.PageBase;
  public partial class ClubBlogs : BaseContentFunction
  {
    private const string NumberOfItem = "NumOfItem";
    private const string ShowAllNoticesProperty = "ShowAllNotices";
    private const int DefaultNumOfItem = 2;

    /// <summary>
    /// Holds a club resolved from the query string. Clubs found through the function property or
    /// the club page are returned without being stored here, so those paths run again on each
    /// access.
    /// </summary>
    private Club _currentClub;

    protected Club CurrentClub
    {
      get
      {
        if (_currentClub == null)
        {
          // Check club id item in ContentFunctionData  first
          int clubId = 0;
          if (ContentFunctionData.Property["clubid"] != null)
          {
            // The property value must be a string holding a positive number. Anything else falls
            // through to the next source.
            int.TryParse(ContentFunctionData.Property["clubid"].Value as string, out clubId);
            if (clubId > 0)
            {
              return ClubHandler.Instance.GetClub(clubId);
            }
          }

          // If the page is a club page, return its current club
          ClubPageBase clubPage = Page as ClubPageBase;
          if (clubPage != null)
          {
            return clubPage.CurrentClub;
          }

          // Otherwise use the club id from the query string
          int.TryParse(Request.QueryString["clubid"], out clubId);
          _currentClub = ClubHandler.Instance.GetClub(clubId);
        }

        return _currentClub;
      }
    }

    /// <summary>
    /// A non-empty "Heading" property wins. Otherwise, a club that is not public gets the
    /// "information" text and a public club gets the "blogs" text. With no club, the heading is an
    /// empty string.
    /// </summary>
    protected string Heading
    {
      get
      {
        if (ContentFunctionData["Heading"] != null && ContentFunctionData.Property["Heading"].Value != null)
        {
          string headingTexture = ContentFunctionData.Property["Heading"].Value as string;
          if (!string.IsNullOrEmpty(headingTexture))
          {
            return headingTexture;
          }
        }

        if (CurrentClub != null)
        {
          if (CurrentClub.SecurityStatus != SecurityStatus.Public)
          {
            return Translate("/club/clubblogcontentfunction/information");
          }
          else
          {
            return Translate("/club/clubblogcontentfunction/blogs");
          }
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// Returns an empty string when no club blog page is configured. Otherwise it returns that
    /// page's link with the club id appended, in external form when friendly URLs are on.
    /// </summary>
    protected string ClubBlogUrl
    {
      get
      {
        if (PageBase.ClubBlogPage == null)
        {
          return string.Empty;
        }

        PageData clubBlogPage = PageBase.ClubBlogPage;
        string url = clubBlogPage.LinkURL;

        // Add Club id to ClubBlogPage URL
        if (CurrentClub != null)
        {
          url = UriSupport.AddQueryString(url, "clubid", CurrentClub.ID.ToString());
        }

        if (UrlRewriteProvider.IsFurlEnabled)
        {
          var urlBuilder = new UrlBuilder(url);
          Global.UrlRewriteProvider.ConvertToExternal(urlBuilder, clubBlogPage.PageLink, System.Text.Encoding.UTF8);
          url = urlBuilder.ToString();
        }
          return url;

      }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      if (!IsPostBack)
      {
        if (CurrentClub != null && CurrentClub.NewsBlog != null)
        {
          // Items to show: a NumOfItem of "5" gives 5, while "abc", "0" or a negative number all
          // give the default of 2.
          int count = DefaultNumOfItem;
          if (ContentFunctionData[NumberOfItem] != null && ContentFunctionData.Property[NumberOfItem].Value != null)
          {
            if (!int.TryParse(ContentFunctionData.Property[NumberOfItem].Value.ToString(), out count))
            {
              count = DefaultNumOfItem;
            }
          }

          if (count <= 0)
          {
            count = DefaultNumOfItem;
          }

          int totalRows;
          // Asks for page 1 of published, active entries in the club's news blog, newest first,
          // with count entries per page. The total row count is not used.
          var entries = BlogHandler.Instance.GetEntries(CurrentClub.NewsBlog,
                                                        EntryPublishState.Published,
                                                        EPiServer.Common.EntityStatus.Active, 1,
                                                        count,
                                                        out totalRows,
                                                        new EntrySortOrder(EntrySortField.CreatedDate, EPiServer.Common.Sorting.SortingDirection.Descending));
          ListBlogs.DataSource = entries;
          ListBlogs.DataBind();
        }
      }

      // In debug mode only the unminified stylesheet is registered. Otherwise the merged script
      // and merged stylesheet are registered.
      if (MinifiedHelper.Instance.DEBUG_FLAG)
      {
        this.Page.RegisterCSSFile("ComposerFunctions.ClubBlogs.Styles.ClubBlogs.css", "/Templates/DemoSite/ComposerFunctions/ClubBlogs/Styles/ClubBlogs.css");
      }
      else
      {
        this.Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js",
              UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
        this.Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css",
          UriSupport.ResolveUrlBySettings(
            "/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
      }
    }

    /// <summary>
    /// Appends clubid (when a club is known) and then entryid to the blog entry page link. For
    /// example, club 7 and entry 42 give "?clubid=7&amp;entryid=42" before any friendly-URL
    /// conversion. With no blog entry page configured, it returns an empty string.
    /// </summary>
    protected string GetEntryNavigateUrl(int entryId)
    {
      if (PageBase.BlogEntryPage == null)
      {
        return string.Empty;
      }

      string url = PageBase.BlogEntryPage.LinkURL;

      // Add Club id to BlogEntryPage URL
      if (CurrentClub != null)
      {
        url = UriSupport.AddQueryString(url, "clubid", CurrentClub.ID.ToString());
      }

      url = UriSupport.AddQueryString(url, "entryid", entryId.ToString());

      if (UrlRewriteProvider.IsFurlEnabled)
      {
        var urlBuilder = new UrlBuilder(url);
        Global.UrlRewriteProvider.ConvertToExternal(urlBuilder, PageBase.BlogEntryPage.PageLink, System.Text.Encoding.UTF8);
        url = urlBuilder.ToString();
      }

      return url;
    }

    /// <summary>
    /// Returns a CSS class name rather than a flag. Property text that parses as true gives
    /// "olh-latestBlogsShowAll". A missing, empty, unparsable or false value gives "hidden".
    /// </summary>
    protected string ShowAllNotices
    {
      get
      {
        var property = ContentFunctionData.Property[ShowAllNoticesProperty];
        if (property != null && !string.IsNullOrEmpty(property.ToString()))
        {
          bool isChecked;
          if (bool.TryParse(property.ToString(), out isChecked))
          {
            if (isChecked)
            {
              return "olh-latestBlogsShowAll";
            }
          }
        }
        return "hidden";
      }
    }
  }
}
