/*
 * Registers an always-enabled, non-visual TinyMCE plugin whose init options let the editor keep
 * iframe elements with the listed attributes, plus ul and li.
 */
using EPiServer.Editor.TinyMCE;

namespace EPiServer.Templates.DemoSite.Plugins
{
     [TinyMCEPluginNonVisual(PlugInName = "ExtendedValidElements",
        Description = "Extend more valid elements", AlwaysEnabled = true,
		EditorInitConfigurationOptions = "{ extended_valid_elements: 'iframe[class|src|frameborder=0|alt|title|width|height|align|name],ul,li' }")]
     public class TinyMCEPlugin
    {
    }
}
