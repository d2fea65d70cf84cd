/*
 * Caches each page's shadow page reference, keyed by the page's numeric ID under this class's
 * prefix.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace Galvinia.Extension.Cache
{
    public class ShadowPageCache : BaseCache
    {
        public const string CachePrefixKey = "Composer::ShadowPage::";

        public ShadowPageCache() : base(CachePrefixKey)
        { }

        public PageReference Get(PageReference pageLink)
        {
            // Only the ID forms the key, so references that differ only in version share one
            // entry.
            return Get(pageLink.ID.ToString()) as PageReference;
        }

        public void Insert(PageReference pageLink, PageReference shadowPageLink)
        {
            base.Insert(pageLink.ID.ToString(), shadowPageLink);
        }
    }
}
