using EPiServer.DemoSite.Extensions;

namespace EPiServer.Templates.DemoSite.Mobile.UserControls
{
    public partial class Footer : UserControlBase
    {
    }
}
