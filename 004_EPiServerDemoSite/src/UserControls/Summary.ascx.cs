/*
 * Registers the summary box script and style and exposes the current page's booking type.
 */
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;

namespace EPiServer.DemoSite.UserControls
{
    public partial class Summary : ControlBase
    {
        protected override void OnLoad(System.EventArgs e)
        {
            Page.RegisterClientScriptFile("jquery.scrollobject.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.scrollobject.js"));
            Page.RegisterCSSFile("summaryBox.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/summaryBox.css"));
        }
        protected BookingType BookingType
        {
            // A missing BookingType property means Conference. Otherwise its text must name a
            // BookingType member, e.g. "Conference", or hold a number, or Enum.Parse throws.
            get
            {
                var typeContentArea = CurrentPage["BookingType"];

                if (typeContentArea == null)
                    return BookingType.Conference;

                return (BookingType)System.Enum.Parse(typeof(BookingType), typeContentArea.ToString());
            }
        }
    }
}
