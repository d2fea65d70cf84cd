namespace EPiServer.DemoSite.Pages
{
    public partial class AccommodationProduct
    {
        protected global::EPiServer.DemoSite.UserControls.ImageViewer PhotoViewer;

        protected global::EPiServer.DemoSite.UserControls.FacebookLikeButton FacebookLikeButton;

        protected global::EPiServer.DemoSite.UserControls.CommentList ucBlogComment;
    }
}
