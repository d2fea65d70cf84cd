namespace EPiServer.DemoSite.MasterPages
{
    public partial class Site
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl HtmlElement;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
        protected global::EPiServer.DemoSite.UserControls.Header Header;
        protected global::EPiServer.DemoSite.UserControls.CommunityBar CommunityBar;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder BookingFormRegion;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder BannerRegion;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder NavigationRegion;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainRegion;
        protected global::EPiServer.DemoSite.UserControls.Footer Footer;
    }
}
