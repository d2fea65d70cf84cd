/*
 * Contact page code-behind that declares the content areas for the booking form, the banner, two
 * navigation blocks and the right menu; it has no logic of its own.
 */
using EPiServer;
using EPiServer.Security;
using EPiServer.Community.Club;

using EPiServer.DemoSite.Extensions;
using Galvinia.Extension.UI.WebControls;

namespace EPiServer.DemoSite.Pages
{
    public class Contact : ComposerPageBase
    {
        protected ExtensionContentArea BookingFormArea;
        protected ExtensionContentArea BannerArea;
        protected ExtensionContentArea Navigation01Area;
        protected ExtensionContentArea Navigation02Area;
        protected ExtensionContentArea RightMenu;
    }
}
