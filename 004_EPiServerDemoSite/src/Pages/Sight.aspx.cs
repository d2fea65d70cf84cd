/*
 * Sight page type with no logic beyond ComposerPageBase.
 */
using EPiServer.DemoSite;
using EPiServer.Community.Club;
using EPiServer.DemoSite.Extensions;
namespace EPiServer.DemoSite.Pages
{
    public class Sight : ComposerPageBase
    {
    }
}
