/*
 * Adds an ASP.NET AJAX ScriptManager to the current page only when it has none. Both methods
 * assume the current handler is a Page with a server form.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Galvinia.Extension.Common
{
    public class ScriptUtilities
    {
        public static bool IsScriptManagerRegistered()
        {
            //If the script manager is already existed
            return !(ScriptManager.GetCurrent((System.Web.UI.Page)HttpContext.Current.Handler) == null);
        }

        public static void RegisterScriptManager()
        {
            if (!ScriptUtilities.IsScriptManagerRegistered())
            {
                // Inserted at index 0 of the form so that it comes before any control that needs
                // it.
                ScriptManager scManager = new ScriptManager();
                scManager.EnablePartialRendering = true;
                scManager.ScriptMode = ScriptMode.Release;

                ((System.Web.UI.Page)HttpContext.Current.Handler).Page.Form.Controls.AddAt(0, scManager);
            }
        }
    }
}
