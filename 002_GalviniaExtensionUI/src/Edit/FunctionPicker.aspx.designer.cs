namespace Galvinia.Extension.UI.Edit
{
    public partial class FunctionPicker
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TreeView pageTree;

        protected global::System.Web.UI.WebControls.TreeView functionTree;
    }
}
