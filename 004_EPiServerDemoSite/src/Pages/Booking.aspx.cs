/*
 * Supplies the booking page's input. The product id and free parameters come from the query
 * string, and the booking type comes from the page's "BookingType" property. On load the booking
 * type is written into a client script variable so the page script can branch on it.
 */
using System;
using EPiServer;
using EPiServer.DemoSite;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.Pages
{
    public class Booking : ComposerPageBase
    {
        private const string _productId = "productId";

        protected int ParamProductId
        {
            get
            {
                // Missing, empty or non-integer values all yield 0, so 0 also means "no product".
                if (string.IsNullOrEmpty(Request.QueryString[_productId]))
                {
                    return 0;
                }

                int result;
                string temp = Request.QueryString[_productId];
                if (!int.TryParse(temp, out result))
                {
                    return 0;
                }

                return result;
            }
        }

        public BookingType BookingType
        {
            get
            {
                string bookingTypeText = this.CurrentPage["BookingType"] as string;
                if (string.IsNullOrEmpty(bookingTypeText))
                {
                    return BookingType.None;
                }

                // Enum.Parse throws when the text names no BookingType member; only empty text
                // maps to None.
                return (BookingType)Enum.Parse(typeof(BookingType), bookingTypeText.ToString());
            }
        }

        protected string GetParam(string paramName)
        {
            string vlue = Request.QueryString[paramName];
            if (!string.IsNullOrEmpty(vlue))
            {
                return vlue;
            }

            return string.Empty;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.Page.RegisterClientScriptFile("jquery.ui.datepicker.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.datepicker.js"));

            // The script receives the enum's integer value, not its name. The block is registered
            // with script tags under a fixed type and key, so it is emitted once per page.
            string initScriptBlock = "DemoSite.Booking.BookingType = " + (int)this.BookingType; 

            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "DemoSite.Booking.BookingType", initScriptBlock, true);
        }
    }
}
