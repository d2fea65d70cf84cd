/*
 * Declares a self-typed control reference and an integer current page type ID.
 */
namespace Galvinia.Extension.UI.Admin.Controls
{
    public interface IPageTypeControl
    {
        IPageTypeControl PageTypeControlRef { get; set; }
        int CurrentPageTypeID { get; set; }
    }
}
