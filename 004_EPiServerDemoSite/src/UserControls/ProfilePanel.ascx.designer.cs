namespace EPiServer.DemoSite.UserControls
{
    public partial class ProfilePanel
    {
        protected global::EPiServer.DemoSite.UserControls.InstantChangeImage instantChangeImage;
        protected global::EPiServer.DemoSite.UserControls.InstantChangeTextarea InterestsControl;
    }
}
