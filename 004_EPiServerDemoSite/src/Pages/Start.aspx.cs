/*
 * Start page type with no members beyond ComposerPageBase.
 */
namespace EPiServer.DemoSite.Pages
{
    public class Start : ComposerPageBase
    {
    }
}
