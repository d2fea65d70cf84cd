/*
 * Derives from BaseContentFunction and only declares two content-area fields.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;
using Galvinia.Extension.UI.WebControls;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class Divider_75_25 : BaseContentFunction
    {
        /// <summary>
        /// The class never assigns either field, so any value must come from outside it.
        /// </summary>
        protected ExtensionContentArea LeftArea;
        protected ExtensionContentArea RightArea;
    }
}
