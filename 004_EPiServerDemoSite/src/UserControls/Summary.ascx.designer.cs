namespace EPiServer.DemoSite.UserControls
{
    public partial class Summary
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl SmartBannerIdentifier;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl SummaryContainer;
    }
}
