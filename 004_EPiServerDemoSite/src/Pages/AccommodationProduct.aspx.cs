/*
 * Code-behind for an accommodation product page. On load it gives the photo viewer the page's
 * images, the page's own URL and an accommodation booking link. On the first request it ties the
 * comment list to the page GUID.
 */
using System;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.UserControls;

namespace EPiServer.DemoSite.Pages
{
    public partial class AccommodationProduct : ProductPageBase
    {
        private const string NumberOfAdultsProperty = "NumberOfAdults";
        private const string NumberOfChildrenProperty = "NumberOfChildren";

        /// <summary>
        /// Direct casts, so a missing or non-integer property value throws when read.
        /// </summary>
        public int NumberOfAdults { get { return (int)CurrentPage[NumberOfAdultsProperty]; } }
        public int NumberOfChildren { get { return (int)CurrentPage[NumberOfChildrenProperty]; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PhotoViewer.ImageUrlCollection = this.ImageUrlCollection;
            PhotoViewer.ProductDetailsLinkUrl = this.CurrentPage.LinkURL;


            PhotoViewer.BookingPageLinkUrl = this.GetBookingPageLinkURL(BookingType.Accommodation, this.CurrentPage);

            // Set only on the first request; on postbacks EntityID keeps whatever the control
            // already holds.
            if (!IsPostBack)
                ucBlogComment.EntityID = this.CurrentPage.PageGuid.ToString();
        }
    }
}
