/*
 * Declares a self-typed control reference and an integer function page type ID.
 */
namespace Galvinia.Extension.UI.Admin.Controls
{
    public interface IFunctionTypeControl
    {
        IFunctionTypeControl FunctionTypeControlRef { get; set; }
        int CurrentFunctionPageTypeID { get; set; }
    }
}
