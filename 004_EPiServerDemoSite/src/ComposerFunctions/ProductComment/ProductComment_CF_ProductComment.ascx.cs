namespace EPiServer.DemoSite.ComposerFunctions.ProductComment
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Galvinia.Extension.Core;

    using EPiServer.Common;
    using EPiServer.Common.Comments;
    using EPiServer.Common.Sorting;
    using EPiServer.Core;
    using EPiServer.DemoSite.Extensions;
    using EPiServer.DemoSite.PageEntity;
    using EPiServer.Filters;
    using EPiServer.UI;
    using EPiServer.DataAbstraction;

    using Comment = EPiServer.DemoSite.Services.DTO.Comment;

    /// <summary>
    /// Composer function listing the latest comments on product pages.
    /// </summary>
    public class ProductComment : BaseContentFunction
    {
        #region Private constants

        /// <summary>
        /// Cache Time Limit.
        /// </summary>
        private const double DefaultCacheTime = 30;

        /// <summary>
        /// Number of Item property.
        /// </summary>
        private const string NumberOfItemProperty = "NumOfItem";

        /// <summary>
        /// Root page property.
        /// </summary>
        private const string RootPageProperty = "RootPage";

        /// <summary>
        /// Default number of item.
        /// </summary>
        private const int DefaultNumOfItem = 3;

        /// <summary>
        /// The page type id.
        /// </summary>
        private const string PageTypeId = "PageTypeID";

        /// <summary>
        /// The conference page file path.
        /// </summary>
        private const string ConferencePageFileName = "/Templates/DemoSite/Pages/ConferenceProduct.aspx";

        /// <summary>
        /// The activity page file path.
        /// </summary>
        private const string ActivityPageFileName = "/Templates/DemoSite/Pages/ActivityProduct.aspx";

        /// <summary>
        /// The accommodation page file path.
        /// </summary>
        private const string AccomodationPageFileName = "/Templates/DemoSite/Pages/AccommodationProduct.aspx";
        #endregion

        protected System.Web.UI.WebControls.Repeater ListComments;

        #region Public Method
        /// <summary>
        /// Override the parent data bind function,
        /// and process data from parameter or cache for bind the control.
        /// </summary>
        public override void DataBind()
        {
            // Comments are bound only on the first request; postbacks keep the repeater as it is.
            if (!(IsPostBack))
            {
                var productsComments = this.GetProductsComments();

                if (productsComments != null)
                {
                    // The full sorted list is cached, and the item count is applied only here. A
                    // change to NumOfItem therefore takes effect without waiting for the cache to
                    // expire.
                    this.ListComments.DataSource = productsComments.Take(this.NumberOfItems);
                    this.ListComments.DataBind();
                }
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Override onLoad Method of user control
        /// </summary>
        /// <param name="e">EventArgs information</param>
        protected override void OnLoad(EventArgs e)
        {
            if (MinifiedHelper.Instance.DEBUG_FLAG)
            {
                Page.RegisterCSSFile("ComposerFunctions.ProductComment.Styles.ProductComment.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/ProductComment/Styles/ProductComment.css"));
            }
            else
            {
                Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
                Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
            }

            // DataBind is called from OnLoad on every load, but it does nothing on postback.
            this.DataBind();
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the number of item for displaying the latest comment.
        /// </summary>
        protected int NumberOfItems
        {
            get
            {
                int numOfItems;
                // A missing, unparsable, zero or negative value all fall back to 3.
                if (this.ContentFunctionData.Property[NumberOfItemProperty] != null && this.ContentFunctionData.Property[NumberOfItemProperty].Value != null)
                {
                    if (!int.TryParse(this.ContentFunctionData.Property[NumberOfItemProperty].Value.ToString(), out numOfItems))
                    {
                        numOfItems = ProductComment.DefaultNumOfItem;
                    }

                    if (numOfItems <= 0)
                    {
                        numOfItems = ProductComment.DefaultNumOfItem;
                    }
                }
                else
                {
                    numOfItems = ProductComment.DefaultNumOfItem;
                }

                return numOfItems;
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Retrieve pages that are based on the pageTypeId and pageLink given
        /// </summary>
        /// <param name="pageTypeId">the id of the page type</param>
        /// <param name="pageLink">the pagelink for the children page retrieval</param>
        /// <returns>Page data list</returns>
        private static IEnumerable<PageData> GetPageDataCollection(int pageTypeId, PageReference pageLink)
        {
            // Matches pages of exactly one page type under pageLink. Required means every result
            // must meet this criterion.
            var criterias = new PropertyCriteriaCollection
            {
                new PropertyCriteria
                {
                    Required = true,
                    Type = PropertyDataType.PageType,
                    Name = ProductComment.PageTypeId,
                    Condition = CompareCondition.Equal,
                    Value = pageTypeId.ToString()
                }
            };

            return DataFactory.Instance.FindPagesWithCriteria(pageLink, criterias);
        }

        /// <summary>
        /// Retrieve a list of comments for the conference, accommodation and activity products.
        /// </summary>
        /// <returns>List of Comments</returns>
        private IEnumerable<Comment> GetProductsComments()
        {
            // Without a root page nothing is bound; the caller treats null as "show nothing".
            var rootPageProperty = this.ContentFunctionData.Property[ProductComment.RootPageProperty];
            if (rootPageProperty == null || rootPageProperty.Value == null)
            {
                return null;
            }

            var comments = new List<Comment>();
            // The cache key depends only on the hosting page. Two instances of this function on
            // one page with different root pages share one cache entry.
            var cacheKey = string.Format("LatestComments{0}", this.CurrentPage.PageGuid);
            var cacheValue = this.Cache[cacheKey];

            // A miss rebuilds the full list. A cached list is reused until the 30-second absolute
            // expiry set below.
            if (cacheValue == null)
            {
                var pageTypes = PageType.List().Cast<PageType>();
                var conferencePageTypeId = -1;
                var activityPageTypeId = -1;
                var accommodationPageTypeId = -1;

                foreach (var pageType in pageTypes)
                {
                    // Page types are matched by template file path, and the first match wins if
                    // several types share a file. If no match is found, the id stays -1 and the
                    // search for that type is still run.
                    if (pageType.FileName.Equals(ProductComment.ConferencePageFileName) && conferencePageTypeId < 0)
                    {
                        conferencePageTypeId = pageType.ID;
                    }

                    if (pageType.FileName.Equals(ProductComment.ActivityPageFileName) && activityPageTypeId < 0)
                    {
                        activityPageTypeId = pageType.ID;
                    }

                    if (pageType.FileName.Equals(ProductComment.AccomodationPageFileName) && accommodationPageTypeId < 0)
                    {
                        accommodationPageTypeId = pageType.ID;
                    }
                }

                var pageLink = (PageReference)rootPageProperty.Value;
                var conferencePages = GetPageDataCollection(conferencePageTypeId, pageLink);
                var activityPages = GetPageDataCollection(activityPageTypeId, pageLink);
                var accommodationPages = GetPageDataCollection(accommodationPageTypeId, pageLink);
                // Union removes pages that come back from more than one search.
                var pages = conferencePages.Union(activityPages).Union(accommodationPages);
                var pageList = pages.ToList();

                // Get the comments to the conference, accommodation and activity pages
                pageList.ForEach(delegate(PageData page)
                {
                    var commentList = GetCommentsByPage(page);
                    if (commentList != null)
                    {
                        // comments starts as an empty list and is never null here, so Union is
                        // used every time. Union also drops comments that compare equal.
                        comments = comments == null ? commentList : comments.Union(commentList).ToList();
                    }
                });

                // Sort the comments by posted date
                comments = comments.OrderByDescending(c => c.PostDate).ToList();

                // Cache the comments
                this.InsertCacheData(cacheKey, comments, ProductComment.DefaultCacheTime);
            }
            else
            {
                // Stored data that is not a List<Comment> makes the cast yield null, and null then
                // hides the widget.
                comments = cacheValue as List<Comment>;
            }

            return comments;
        }

        /// <summary>
        /// Get the comment list by page object 
        /// </summary>
        /// <param name="page">The page object.</param>
        /// <returns>List of comments</returns>
        private static List<Comment> GetCommentsByPage(PageData page)
        {
            if (page != null)
            {
                // Pages without a community entity have no comments and yield null, which the
                // caller skips.
                var pageEntity = page.GetPageEntity();
                if (pageEntity != null)
                {
                    int count;
                    // All enabled comments up to now are fetched in one page of int.MaxValue
                    // items, with no paging limit.
                    var pageComments = CommentHandler.Instance.GetComments(pageEntity, null, DateTime.MinValue, DateTime.Now, EntityStatus.Enabled, 1, int.MaxValue, out count, new CommentSortOrder[] { new CommentSortOrder(CommentSortField.Created, SortingDirection.Descending) });
                    var commentList = pageComments.Select(c => c.ToDtoComment()).ToList();
                    commentList.ForEach(c =>
                        {
                            // Each comment is tagged with its page's name and URL so the list can
                            // link back to the product.
                            c.PageName = page.PageName;
                            c.PageLink = page.LinkURL;
                        });

                    return commentList;
                }
            }

            return null;
        }

        /// <summary>
        /// Insert the comments into the Cache
        /// </summary>
        /// <param name="cacheKey">cache key</param>
        /// <param name="cacheData">cache data</param>
        /// <param name="cacheTime">cache time limit</param>
        private void InsertCacheData(string cacheKey, object cacheData, double cacheTime)
        {
            // Absolute expiry: the entry is dropped DefaultCacheTime seconds after insertion, no
            // matter how often it is read.
            this.Cache.Insert(cacheKey, cacheData, null, DateTime.Now.AddSeconds(cacheTime), System.Web.Caching.Cache.NoSlidingExpiration);
        }

        #endregion
    }
}
