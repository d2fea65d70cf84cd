/*
 * Conference product page. It feeds the photo viewer the product images, the page link and a
 * conference booking link, and binds the comment list to this page's GUID.
 */
using System;

using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.Pages
{
    public class ConferenceProduct : ProductPageBase
    {
        private const string NumberOfAdultsProperty = "NumberOfAdults";

        protected EPiServer.DemoSite.UserControls.ImageViewer PhotoViewer;
        protected EPiServer.DemoSite.UserControls.FacebookLikeButton FacebookLikeButton;
        protected EPiServer.DemoSite.UserControls.CommentList ucBlogComment;

        public int NumberOfAdults
        {
            get
            {
                // Unboxing the property throws when it is unset or not an int.
                return (int)this.CurrentPage[NumberOfAdultsProperty];
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            PhotoViewer.ImageUrlCollection = this.ImageUrlCollection;
            PhotoViewer.ProductDetailsLinkUrl = this.CurrentPage.LinkURL;
            PhotoViewer.BookingPageLinkUrl = this.GetBookingPageLinkURL(BookingType.Conference, this.CurrentPage);
            
            // The comment entity id is set only on the first request, not on postbacks.
            if (!Page.IsPostBack)
            {
                ucBlogComment.EntityID = this.CurrentPage.PageGuid.ToString();
            }
        }
    }
}
