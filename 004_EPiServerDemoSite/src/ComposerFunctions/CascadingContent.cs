/*
 * Declares an empty class with no members and no base type beyond object, so it carries no state
 * and no behavior.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;
using Galvinia.Extension.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.PlugIn;
using EPiServer.Shell;
using Galvinia.Extension.SpecializedProperties;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class CascadingContent
    {

    }
}
