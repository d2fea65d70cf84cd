namespace EPiServer.Templates.DemoSite.Mobile.MasterPages
{
    public partial class MobileMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::EPiServer.Templates.DemoSite.Mobile.UserControls.TopArea top;
        protected global::EPiServer.Templates.DemoSite.Mobile.UserControls.MainMenu mainmenu;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainBodyRegion;
        protected global::System.Web.UI.WebControls.Button RegularSite;
    }
}
