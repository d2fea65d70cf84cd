namespace Galvinia.Extension.UI.Edit
{
    public partial class EditGlobalFunction
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl linkContainer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl messageContainer;

        protected global::System.Web.UI.WebControls.HiddenField fid;

        protected global::System.Web.UI.WebControls.HiddenField fwid;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl actionLinks;
    }
}
