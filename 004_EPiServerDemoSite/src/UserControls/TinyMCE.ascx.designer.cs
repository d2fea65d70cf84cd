namespace EPiServer.DemoSite.UserControls
{
    public partial class TinyMCE
    {
        protected global::System.Web.UI.WebControls.TextBox tinyMceTextArea;
    }
}
