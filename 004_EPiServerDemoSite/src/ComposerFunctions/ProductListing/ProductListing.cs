/*
 * Renders a composer function that lists the child pages of a chosen container page, each through
 * an ImageViewer with its images, a details link and, when configured, a booking link. OnLoad
 * returns early without a container, registers either the single stylesheet or the merged script
 * and stylesheet, then binds the repeater to the children, optionally filtered to special offers
 * and cut to NumberOfItem. For each data item, SearchResult_ItemDataBound fills the viewer from
 * the page, reading the function's BookingType property again.
 */
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Galvinia.Extension.Core;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.Pages;
using EPiServer.Filters;
using EPiServer.SpecializedProperties;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.UserControls;

namespace EPiServer.DemoSite.ComposerFunctions.ProductListing
{
    /// <summary>
    /// PageType for product container function
    /// </summary>
    public class ProductListing : BaseContentFunction
    {
        /// <summary>
        /// Product container page 
        /// </summary>
        private const string ProductContainerPageProperty = "ProductContainerPage";

        /// <summary>
        /// The booking type to render   
        /// </summary>
        private const string ProductListingPropertyBookingType = "BookingType";

        /// <summary>
        /// The number of products to display
        /// </summary>
        private const string ProductListingPropertyNumberOfItem = "NumberOfItem";

        /// <summary>
        /// If need to display special offer only
        /// </summary>
        private const string DisplaySpecialOfferProperty = "DisplaySpecialOffer";
        
        //Gets the image property
        private const string ImagesProperty = "Images";

        #region controls

        protected HtmlGenericControl ContainerArea;

        /// <summary>
        /// Each repeater item must contain an ImageViewer with ID PhotoViewer, which the item
        /// handler finds and casts.
        /// </summary>
        protected Repeater SearchResult;

        #endregion

        #region properties

        /// <summary>
        /// Container page property
        /// </summary>
        private PageReference ProductContainerPage
        {
            // A value that is not a PageReference gives null, which OnLoad treats as no container.
            get { return ContentFunctionData.Property[ProductContainerPageProperty].Value as PageReference; }
        }

        /// <summary>
        /// Product list function property
        /// </summary>
        private int NumberOfItem
        {
            get
            {
                // Defaults to 10 when unset; a value that does not parse gives 0, because TryParse
                // writes 0 on failure, so no products are listed.
                int result = 10;
                if (ContentFunctionData.Property[ProductListingPropertyNumberOfItem] != null
                    && ContentFunctionData.Property[ProductListingPropertyNumberOfItem].Value != null)
                {
                    int.TryParse(ContentFunctionData.Property[ProductListingPropertyNumberOfItem].Value.ToString(), out result);
                }
                return result;
            }
        }

        /// <summary>
        /// Get the booking type to render.
        /// </summary>
        private BookingType BookingType
        {
            get
            {
                string displaySpecialOffer = ContentFunctionData.Property[ProductListingPropertyBookingType].Value as string;

                if (displaySpecialOffer == null)
                {
                    return BookingType.None;
                }
                // Only null maps to None; an empty string or a name that is not a BookingType
                // member makes Enum.Parse throw, and matching is case-sensitive.
                return (BookingType)Enum.Parse(typeof(BookingType), displaySpecialOffer);
            }
        }

        /// <summary>
        /// Get the whether need to special offer.
        /// </summary>
        private bool DisplaySpecialOffer
        {
            get
            {
                if (ContentFunctionData.Property[DisplaySpecialOfferProperty] == null)
                {
                    return false;
                }

                // Only a string value is read; a value of any other type gives null here and so
                // false.
                string specialOffer = ContentFunctionData.Property[DisplaySpecialOfferProperty].Value as string;

                if (string.IsNullOrEmpty(specialOffer))
                {
                    return false;
                }
                bool result;
                // Accepts 'true' or 'false' in any letter case; any other text gives false.
                if (bool.TryParse(specialOffer, out result))
                {
                    return result;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"/> event during the page request.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Without a container page, nothing is registered or bound.
            if (PageReference.IsNullOrEmpty(ProductContainerPage))
            {
                return;
            }
                    
            // Debug mode registers only the unmerged stylesheet; otherwise the merged script and
            // stylesheet are registered.
            if (MinifiedHelper.Instance.DEBUG_FLAG)
            {
                this.Page.RegisterCSSFile("ComposerFunctions.ProductListing.Styles.ProductListing.css", "/Templates/DemoSite/ComposerFunctions/ProductListing/Styles/ProductListing.css");
            }
            else
            {
                this.Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
                this.Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
            }
        
            var searchResultElements = DataFactory.Instance.GetChildren(ProductContainerPage).ToList();
            if (DisplaySpecialOffer)
            {
                // Keeps children whose own DisplaySpecialOffer property exists, is non-null and
                // converts to true; Convert.ToBoolean throws on a string other than 'true' or
                // 'false'.
                searchResultElements = searchResultElements.Where(page => page.Property[DisplaySpecialOfferProperty] != null
                    && (object)page[DisplaySpecialOfferProperty] != null && Convert.ToBoolean((object)page[DisplaySpecialOfferProperty])).ToList();
            }
            // Take runs after the filter, so NumberOfItem 3 with eight children, five of them
            // offers, gives the first three offers; the query is lazy and is evaluated in
            // DataBind.
            SearchResult.DataSource = searchResultElements.Take(NumberOfItem);
            SearchResult.DataBind();
        }

        protected void SearchResult_ItemDataBound(object source, RepeaterItemEventArgs e)
        {

            // Header, footer and separator items have no PhotoViewer and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ImageViewer photoViewer = (ImageViewer)e.Item.FindControl("PhotoViewer");
                PageData pageData = e.Item.DataItem as PageData;
                // Each viewer gets the mapped hrefs of the page's Images links, in link order.
                photoViewer.ImageUrlCollection = GetImageUrlCollection(pageData);
                if (pageData != null)
                    photoViewer.ProductDetailsLinkUrl = pageData.LinkURL;

                PageBase pageBase = Page as PageBase;
                // No booking link is set when the booking type is None or the host page is not a
                // PageBase.
                if (pageBase != null && BookingType != BookingType.None)
                {
                    photoViewer.BookingPageLinkUrl = pageBase.GetBookingPageLinkURL(BookingType, pageData);
                }
            }
        }

        //hepler method for gets the images from page
        private List<string> GetImageUrlCollection(PageData pageData)
        {
            //Gets the image url from the page
            var imageList = new List<string>();
            var images = pageData[ImagesProperty] as LinkItemCollection;
            // An Images property that is absent or is not a LinkItemCollection gives an empty
            // list.
            if (images != null && images.Count() > 0)
            {
                imageList.AddRange(images.Select(image => image.GetMappedHref()));
            }
            return imageList;
        }
    }
}
