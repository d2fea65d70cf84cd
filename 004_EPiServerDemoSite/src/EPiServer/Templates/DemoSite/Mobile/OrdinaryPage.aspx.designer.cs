namespace EPiServer.Templates.DemoSite.Mobile
{
    public partial class OrdinaryPage
    {
        protected global::EPiServer.Web.WebControls.Property Property2;
        protected global::System.Web.UI.HtmlControls.HtmlImage OrdinaryImage;
        protected global::EPiServer.Web.WebControls.PageList PagesList;
    }
}
