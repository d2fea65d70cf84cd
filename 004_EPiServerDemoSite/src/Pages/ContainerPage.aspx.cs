/*
 * Empty page type for product containers; it adds nothing to PageBase.
 */
using EPiServer.Core;
using EPiServer.DemoSite;

namespace EPiServer.DemoSite.Pages
{
    public class ProductContainer : PageBase
    {
    }
}
