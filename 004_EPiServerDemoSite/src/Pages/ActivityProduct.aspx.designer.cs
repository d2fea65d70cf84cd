namespace EPiServer.DemoSite.Pages
{
    public partial class ActivityProduct
    {
        protected global::EPiServer.DemoSite.UserControls.ImageViewer PhotoViewer;

        protected global::EPiServer.DemoSite.UserControls.FacebookLikeButton FacebookLikeButton;

        protected global::EPiServer.DemoSite.UserControls.CommentList ucBlogComment;
    }
}
