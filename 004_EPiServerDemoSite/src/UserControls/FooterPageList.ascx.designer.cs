namespace EPiServer.DemoSite.UserControls
{
    public partial class FooterPageList
    {
        protected global::EPiServer.Web.WebControls.PageList epiPageList;
    }
}
