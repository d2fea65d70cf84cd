namespace EPiServer.Templates.DemoSite.Mobile.UserControls
{
    public partial class MainMenu
    {
        protected global::EPiServer.Web.WebControls.PageList Menu;
    }
}
