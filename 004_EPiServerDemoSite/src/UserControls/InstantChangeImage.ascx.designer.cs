namespace EPiServer.DemoSite.UserControls
{
    public partial class InstantChangeImage
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl UploadContainer;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divUpload;
    }
}
