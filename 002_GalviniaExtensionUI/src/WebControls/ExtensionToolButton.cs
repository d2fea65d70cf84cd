/*
 * Subclasses ToolButton without adding or overriding any members.
 */
using EPiServer.UI.WebControls;

namespace Galvinia.Extension.UI.WebControls
{
    public class ExtensionToolButton : ToolButton
    {
    }
}
