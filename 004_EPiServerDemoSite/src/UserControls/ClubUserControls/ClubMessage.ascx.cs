/*
 * Builds a club news feed on the first request and binds it to a repeater. Four sources are merged
 * into one list: wall messages, product comments, recent images and newly joined members. The
 * merged list is ordered newest first and cut to ItemPerPage. Markup helpers then render each
 * item. Image items become generated image markup, other items use their stored HTML, and product
 * comments also get a link to their page. Separate predicates decide, per item, whether the abuse
 * and remove buttons show.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using EPiServer.DemoSite;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Services;
using EPiServer.Web;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class for club news feed.
    /// </summary>
    public class ClubMessage : ControlBase
    {
        private const int DefaultImagePerRow = 5;
        private const int DefaultItemPerPage = 32767;
        private int _itemPerPage;
        private int _imagePerRow;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected Repeater FeedList;

        /// <summary>
        /// Gets or sets item per page.
        /// </summary>
        public int ItemPerPage
        {
            get
            {
                // If this is left unset, 32767 is returned.
                return (_itemPerPage <= 0)
                            ? DefaultItemPerPage
                            : _itemPerPage;
            }
            set { _itemPerPage = value; }
        }

        /// <summary>
        /// Gets or sets image per row.
        /// </summary>
        public int ImagePerRow
        {
            get
            {
                // If this is left unset, 5 is returned. The value is passed to the image source as
                // its per-row count.
                return (_imagePerRow <= 0)
                            ? DefaultImagePerRow
                            : _imagePerRow;
            }
            set { _imagePerRow = value; }
        }

        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Register javascript file to page.
            Page.RegisterClientScriptFile("jquery.blockUI.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.blockUI.js"));
            Page.RegisterClientScriptFile("jquery.club.message.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.message.js"));

            // Register css to page.
            Page.RegisterCSSFile("CommentList.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/CommentList.css"));

            // The feed is built only on the first request, not on postbacks.
            if (!IsPostBack)
            {
                DataBind();
            }
        }

        /// <summary>
        /// Binds all element in this user control.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();

            // Check whether it is valid to get latest wall messages from club.
            if (CurrentClub != null) // Valid
            {
                // Wall messages, images and members are each capped at ItemPerPage. Product
                // comments are fetched without a cap.
                IEnumerable<ClubNewsFeedItem> wallMessages = CurrentClub.GetMostRecentWallMessages(ItemPerPage, CurrentUser);
                List<ClubNewsFeedItem> productComments = CurrentClub.GetProductComments(CurrentUser);
                IEnumerable<ClubNewsFeedItem> images = CurrentClub.GetMostRecentImages(ItemPerPage, ImagePerRow);
                // Union drops items that ClubNewsFeedItem's equality treats as equal. The result
                // is sorted by PostedDateObject, newest first, and cut to ItemPerPage. The query
                // is deferred and runs when FeedList binds. For example, with ItemPerPage 10, 10
                // messages, 3 image items, 2 members and 4 comments give 19 items, and the 10
                // newest are kept.
                IEnumerable<ClubNewsFeedItem> members = CurrentClub.GetMostRecentMembers(ItemPerPage);

                // Union all items and sort by descreasing
                IEnumerable<ClubNewsFeedItem> union = wallMessages
                    .Union(images)
                    .Union(members)
                    .Union(productComments)
                    .OrderByDescending(item => item.PostedDateObject)
                    .Take(ItemPerPage);


                // Get news feed of current club.
                FeedList.DataSource = union; // current club wall messages
                // Bind to data.
                FeedList.DataBind();
            }
        }

        /// <summary>
        /// Gets current club url.
        /// </summary>
        protected string CurrentClubUrl
        {
            get 
            {
                // Joins the site root with the raw request path and query, giving the absolute URL
                // of the current page.
                return UriSupport.Combine(UriSupport.SiteUrl.AbsoluteUri, Request.RawUrl);
            }
        }

        /// <summary>
        /// Determines whether it is able to display abuse button for each single feed item.
        /// </summary>
        /// <param name="item">Item is checked.</param>
        /// <returns>True if we are able to display.</returns>
        protected bool IsDisplayAbuseButton(ClubNewsFeedItem item)
        {
            // Requires a signed-in user who is an admin or a club member. Only message and
            // product-comment items qualify; every other case returns false.
            if (CurrentUser != null && (CurrentUser.IsAdmin() || CurrentClub.IsClubMember(CurrentUser)) && item != null)
            {
                return item.ItemType == FeedItemType.Message
                    || item.ItemType == FeedItemType.ProductComment;
            }

            return false;
        }

        /// <summary>
        /// Determines whether it is able to display remove button for each single feed item.
        /// </summary>
        /// <param name="item">Item is checked.</param>
        /// <returns>True if we are able to display.</returns>
        protected bool IsDisplayRemoveButton(ClubNewsFeedItem item)
        {
            // Relies entirely on the item's own flag and expects a non-null item.
            return item.HasRemoveAccessRight;
        }

        /// <summary>
        /// Gets feed item content to display.
        /// </summary>
        /// <param name="item">Item is to display.</param>
        /// <returns>Content of feed item.</returns>
        protected string GetFeedItemContent(ClubNewsFeedItem item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            string content;
            // Only Image items are rendered differently. Messages and every other type use
            // HtmlContent as it is.
            switch (item.ItemType)
            {
                case FeedItemType.Image:
                    content = GenerateImageTags(item.Images);
                    break;
                case FeedItemType.Message:                    
                    content = item.HtmlContent;
                    break;
                default:                    
                    content = item.HtmlContent;
                    break;
            }
            
            return content;
        }

        

        private static string GenerateImageTags(IEnumerable<EPiServer.DemoSite.Services.Image> images)
        {
            // A null or empty image list yields an empty string.
            if (images == null || images.Count() < 1)
            {
                return string.Empty;
            }

            string output = string.Empty;

            // Each image becomes one div. For example, image 7 titled "A&B" gives imageId='7' with
            // alt and title "A&amp;B". Only the title goes through HtmlAttributeEncode; the URL is
            // inserted as it is.
            images.ToList().ForEach(image =>
                                        {
                                            output += string.Format("<div class='newsFeedUserImage' imageId='{2}'><img class='newsFeedPhoto' src='{0}' alt='{1}' title='{1}' /></div>",
                                                                    image.Url, System.Web.HttpUtility.HtmlAttributeEncode(image.Title), image.ID);
                                        });
            return output;
        }

        protected string GenerateLinkToProduct(ClubNewsFeedItem clubNewsFeedItem)
        {
            // Only product-comment items get a link; everything else yields an empty string.
            if (clubNewsFeedItem == null || clubNewsFeedItem.ItemType != FeedItemType.ProductComment)
            {
                return string.Empty;
            }

            // PageName serves as both the link's title and its text.
            return string.Format("<a href='{0}' title='{1}'>{1}</a>", clubNewsFeedItem.PageLink, clubNewsFeedItem.PageName);
        }
    }
}
