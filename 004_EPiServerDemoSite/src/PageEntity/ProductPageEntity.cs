/*
 * Page entity for product pages, with the entity type fixed to Product both for new entities built
 * from a site and for ones rebuilt from a stored ID and site ID.
 */
using System;
using EPiServer.Mail.Core.Site;

namespace EPiServer.DemoSite.PageEntity
{
    public class ProductPageEntity : PageEntity
    {
        public ProductPageEntity(Guid pageGuid, ISite site)
            : base(pageGuid, site, PageEntityTypes.Product) { }

        public ProductPageEntity(int id, int siteId, Guid pageGuid)
            : base(id, siteId, pageGuid, PageEntityTypes.Product) { }
    }
}
