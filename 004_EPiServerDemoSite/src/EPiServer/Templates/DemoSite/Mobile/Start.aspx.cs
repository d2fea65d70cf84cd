using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.Web.WebControls;

namespace EPiServer.Templates.DemoSite.Mobile
{
    public partial class Start : PageBase
    {
    }
}
