/*
 * Builds a booking-page URL from the content function's settings when its button is clicked, then
 * redirects the browser there. The click handler reads the stored BookingType and BookingPage
 * values and picks the adult count. It appends a fixed query of today's dates, the adults value
 * and zero children to either the chosen booking page or the current page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.Configuration;
using Galvinia.Extension.Core;
using EPiServer.DemoSite.Utilities;

namespace EPiServer.DemoSite.ComposerFunctions.BookingFilter
{
    public class BookingFilter : BaseContentFunction
    {
        private const string DefaultAdults = "1";
        private const string DefaultAdultsRange = "0-10";
        private const int DefaultChildren = 0;

        protected LinkButton btnGo;

        protected string ButtonText
        {
            get { return Translate("/book/reservations"); }
        }      

        protected void btnGo_Click(object sender, EventArgs e)
        {
			var bookingTypeValue = ContentFunctionData["BookingType"];
			// Enum.Parse throws if the stored value is not a BookingType name.
			var bookingType = (BookingType)Enum.Parse(typeof(BookingType), bookingTypeValue.ToString());

			string adults = DefaultAdults;
			// Guest bookings send the range string, so the query carries adults=0-10 instead of
			// adults=1.
			if (bookingType == BookingType.Guest)
			{
				adults = DefaultAdultsRange;
			}

			PropertyPageReference bookingPage = (PropertyPageReference)ContentFunctionData["BookingPage"];
			string url;
			// Without a configured booking page, the query goes on the current page's URL, made
			// absolute against the site URL; check-in and check-out are both today in MM/dd/yyyy
			// form.
			if (bookingPage == null || bookingPage.IsNull)
			{
				url = HyperlinkAppender.Instance.ModifyHyperLink(new Uri(Settings.Instance.SiteUrl, CurrentPage.LinkURL).ToString(),
																string.Format("checkindate={0:MM/dd/yyyy}&checkoutdate={1:MM/dd/yyyy}&adults={2}&children={3}",
																				DateTime.Now, DateTime.Now, adults, DefaultChildren));
			}
			else
			{
				PageData bookingPageData = DataFactory.Instance.GetPage(bookingPage.PageLink);
				url = HyperlinkAppender.Instance.ModifyHyperLink(new Uri(Settings.Instance.SiteUrl, bookingPageData.LinkURL).ToString(),
																string.Format("checkindate={0:MM/dd/yyyy}&checkoutdate={1:MM/dd/yyyy}&adults={2}&children={3}",
																				DateTime.Now, DateTime.Now, adults, DefaultChildren));
			}

			Response.Redirect(url);
        }
    }
}
