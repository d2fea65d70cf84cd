namespace EPiServer.Templates.DemoSite.Mobile.UserControls
{
    public partial class TopArea
    {
        protected global::System.Web.UI.WebControls.HyperLink StartLink;
    }
}
