/*
 * Same setup as the accommodation page, except the booking link is built for an activity; the
 * comment list is bound to the page GUID only on the first request.
 */
using System;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.Pages
{
    public partial class ActivityProduct : ProductPageBase
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PhotoViewer.ImageUrlCollection = this.ImageUrlCollection;

            PhotoViewer.ProductDetailsLinkUrl = this.CurrentPage.LinkURL;

            PhotoViewer.BookingPageLinkUrl = this.GetBookingPageLinkURL(BookingType.Activity, this.CurrentPage);

            if (!IsPostBack)
                ucBlogComment.EntityID = this.CurrentPage.PageGuid.ToString();
        }

    }
}
