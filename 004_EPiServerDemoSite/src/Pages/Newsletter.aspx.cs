/*
 * Renders a newsletter page listing related product activities. Page_Load sets the title to the
 * page name and site name joined by " - ", then BindProducts resolves each link in "ProductPages"
 * to a page. Each page's heading, first image, main body and link are bound to the
 * RelatedActivities repeater. GetBookingUrl builds an absolute booking link with default guest
 * counts, pointing at the page's "BookingPage" or, when there is none, at the page itself.
 */
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DemoSite.Utilities;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Configuration;

namespace EPiServer.DemoSite.Pages
{
    public class Newsletter : PageBase
    {
        private const string TitleSeparator = " - ";
        /// <summary>
        /// Values placed in the booking query: one adult for ordinary bookings, the text "0-10" for
        /// conferences, and no children.
        /// </summary>
        private const string DefaultNumberOfAdults = "1";
        private const string DefaultAdultsRange = "0-10";
        private const int DefaultNumberOfChildren = 0;

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected System.Web.UI.WebControls.Repeater RelatedActivities;

        protected LinkItemCollection ProductPages
        {
            get { return this.CurrentPage["ProductPages"] as LinkItemCollection; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.Title = string.Format("{0}{1}{2}", CurrentPage.Property["PageName"].ToWebString(), TitleSeparator, Settings.Instance.SiteDisplayName);

            BindProducts();
        }

        protected string GetBookingUrl()
        {
            string result;
            BookingType currentBookingType = BookingType.None;
            object pageBookingType = CurrentPage["BookingType"];
            if (pageBookingType != null) 
            {
                // Any non-null property value is parsed through its string form; text that names
                // no BookingType member makes Enum.Parse throw.
                currentBookingType = (BookingType)Enum.Parse(typeof(BookingType), pageBookingType.ToString());
            }

            string currentNumberOfAdults = DefaultNumberOfAdults;
            if (currentBookingType == BookingType.Conference)
            {
                currentNumberOfAdults = DefaultAdultsRange;
            }

            PageReference bookingPageReference = this.CurrentPage["BookingPage"] as PageReference;
            if (bookingPageReference == null || PageReference.IsNullOrEmpty(bookingPageReference))
            {
                // Without a booking page reference on the current page,
                // the link points to the current page instead.
                result = HyperlinkAppender.Instance.ModifyHyperLink(new Uri(Settings.Instance.SiteUrl, CurrentPage.LinkURL).ToString(),
                    string.Format("checkindate={0:MM/dd/yyyy}&checkoutdate={1:MM/dd/yyyy}&adults={2}&children={3}",
                    DateTime.Now, DateTime.Now, currentNumberOfAdults, DefaultNumberOfChildren));
            }
            else
            {
                // The reference is known to be non-empty on this branch.
                PageData databookingPage = DataFactory.Instance.GetPage(bookingPageReference);
                // Both branches append the same query. For a conference page, checkindate and
                // checkoutdate are both today in MM/dd/yyyy, with adults=0-10 and children=0. The
                // "/" in the format is culture-sensitive, so the date separator follows the
                // current culture.
                result = HyperlinkAppender.Instance.ModifyHyperLink(new Uri(Settings.Instance.SiteUrl, databookingPage.LinkURL).ToString(),
                    string.Format("checkindate={0:MM/dd/yyyy}&checkoutdate={1:MM/dd/yyyy}&adults={2}&children={3}",
                    DateTime.Now, DateTime.Now, currentNumberOfAdults, DefaultNumberOfChildren));
            }

            return result;
        }

        private void BindProducts()
        {
            // Without the property, the repeater is not bound at all.
            if (ProductPages == null)
            {
                return;
            }

            var products = new PageDataCollection();
            foreach (LinkItem item in ProductPages)
            {
                string pagelink;
                // Items whose href cannot be mapped, or that map to an empty link or an empty page
                // reference, are skipped silently.
                if (PermanentLinkMapStore.TryToMapped(item.Href, out pagelink))
                {
                    if (!string.IsNullOrEmpty(pagelink))
                    {
                        PageReference p = PageReference.ParseUrl(pagelink);
                        if (!PageReference.IsNullOrEmpty(p))
                        {
                            PageData product = DataFactory.Instance.GetPage(p);
                            // Only pages that exist and have a "CommunityCategory" property are
                            // listed, in the order of the link collection.
                            if (product != null && product.Property["CommunityCategory"] != null)
                            {
                                products.Add(product);
                            }
                        }
                    }
                }
            }

            // The projection is lazy and runs when DataBind enumerates it; MainBody is passed
            // through as stored.
            RelatedActivities.DataSource =
                products.Select(product =>
                    new
                        {
                            heading = product["Heading"] as string,
                            image = GetFirstImage(product["Images"] as LinkItemCollection),
                            shortMessage = product["MainBody"] as string,
                            linkUrl = product.LinkURL
                        });
            RelatedActivities.DataBind();
        }

        private string GetFirstImage(LinkItemCollection images)
        {
            // Returns the first image's mapped href, or a placeholder thumbnail path when the
            // collection is null or empty.
            if (images != null && images.Count > 0)
            {
                return images[0].GetMappedHref();
            }

            return UriSupport.Combine("/Templates/DemoSite/Styles/Images/", "/noThumbnail-medium.png");
        }
    }
}
