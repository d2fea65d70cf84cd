namespace Galvinia.Extension.UI.Edit.Reports
{
    public partial class FunctionPickerReport
    {
        protected global::EPiServer.UI.WebControls.SortedGridView ReportView;
    }
}
