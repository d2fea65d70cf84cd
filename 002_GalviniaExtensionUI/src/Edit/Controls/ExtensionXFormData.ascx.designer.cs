namespace Galvinia.Extension.UI.Edit.Controls
{
    public partial class ExtensionXFormData
    {
        protected global::EPiServer.Web.WebControls.InputDate BeginDate;

        protected global::EPiServer.UI.WebControls.ToolButton DeleteButton;

        protected global::EPiServer.UI.WebControls.ToolButton DeleteFoundPostings;

        protected global::EPiServer.Web.WebControls.InputDate EndDate;

        protected global::EPiServer.UI.WebControls.ToolButton ExportasXML;

        protected global::EPiServer.UI.WebControls.ToolButton ExportToExcelButton;

        protected global::System.Web.UI.WebControls.DataGrid Grid;

        protected global::System.Web.UI.WebControls.Literal HitsCount;

        protected global::System.Web.UI.WebControls.RangeValidator HitsPerPageRangeValidator;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator HitsPerPageRequiredValidator;

        protected global::System.Web.UI.WebControls.TextBox PagingSize;

        protected global::System.Web.UI.WebControls.RangeValidator RangeValidator1;

        protected global::EPiServer.UI.WebControls.ToolButton SearchButton;

        protected global::System.Web.UI.WebControls.DropDownList SelectForm;

        protected global::System.Web.UI.WebControls.CheckBox ShowResultFromAllPages;

        protected global::EPiServer.Web.WebControls.XFormPostings Statistics;

        protected global::EPiServer.Web.WebControls.Translate Translate1;
    }
}
