/*
 * Extension helpers for Web Forms control trees. All yields every descendant depth-first.
 * FindControlRecursive tries FindControl on a control and then on each ancestor in turn.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace EPiServer.Composer.Extensions
{
    public static class ControlCollectionExtensions
    {
        public static IEnumerable<Control> All(this ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                // A control's own descendants are yielded before the control itself, so deeper
                // controls come first.
                foreach (Control grandChild in control.Controls.All())
                    yield return grandChild;

                yield return control;
            }
        }

        public static Control FindControlRecursive(this Control control, string id)
        {
            if (control == null)
            return null;
            Control returnValue = control.FindControl(id);
            if (returnValue != null)
                return returnValue;
            else if (control.Parent != null)
                return FindControlRecursive(control.Parent, id);
            // Reached only when the top of the tree has no match.
            return null;
        }
    }
}
