/*
 * Empty PageBase subclass; BookingAction derives from it, so members added here also reach that
 * page.
 */
using EPiServer.Core;
using EPiServer.Web.WebControls;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Security;
using EPiServer.Community.Club;
using EPiServer.Community.Calendar;
using EPiServer.Common.Security;

namespace EPiServer.DemoSite.Pages
{
    public class SimplePage : PageBase
    {
    }
}
