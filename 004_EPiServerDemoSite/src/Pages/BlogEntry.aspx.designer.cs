namespace EPiServer.DemoSite.Pages
{
    public partial class BlogEntry
    {
        protected global::EPiServer.DemoSite.UserControls.ClubUserControls.BlogEntry ucBlogEntry;
    }
}
