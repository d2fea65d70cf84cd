/*
 * Derives from BaseContentFunction and adds no members, so all its behavior comes from the base
 * class.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class Divider_33_33_33 : BaseContentFunction
    {
    }
}
