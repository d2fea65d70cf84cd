/*
 * Base page for product pages, giving typed access to page properties and to the page's entity.
 * CurrentPageEntity is looked up by page GUID through the cache. When none exists yet, a
 * ProductPageEntity for the current site is created and stored. The first view of a product page
 * therefore adds its entity row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common;
using EPiServer.DemoSite.PageEntity;
using EPiServer.Mail.Core.Site;

namespace EPiServer.DemoSite.Pages
{
    public class ProductPageBase : ComposerPageBase
    {
        private PageEntity.PageEntity _currentPageEntity;

        public string Heading { get { return CurrentPage["Heading"] as string; } }
        public string MainBody { get { return CurrentPage["MainBody"] as string; } }
        public List<string> ImageUrlCollection
        {
            get
            {
                var imageUrlCollection = new List<string>();
                var images = CurrentPage["Images"] as EPiServer.SpecializedProperties.LinkItemCollection;
                if (images != null && images.Count() > 0)
                {
                    // Each image link is mapped to its href; a missing or empty collection gives
                    // an empty list, never null.
                    imageUrlCollection.AddRange(images.Select(image => image.GetMappedHref()));
                }

                return imageUrlCollection;
            }
        }

        /// <summary>
        /// Direct casts, so an empty or mistyped property throws when read.
        /// </summary>
        public DateTime AvailableFrom { get { return (DateTime)CurrentPage["AvailableFrom"]; } }
        public DateTime AvailableTo { get { return (DateTime)CurrentPage["AvailableTo"]; } }
        public float Price { get { return (float)CurrentPage["Price"]; } }

        public PageEntity.PageEntity CurrentPageEntity
        {
            get
            {
                if (_currentPageEntity == null)
                {
                    _currentPageEntity = PageEntityHandler.GetPageEntityByGUID(
                        CurrentPage.PageGuid);

                    if (_currentPageEntity == null)
                    {
                        // No entity is stored for this page yet, so a new one is built for the
                        // current site.
                        _currentPageEntity = new ProductPageEntity(
                            CurrentPage.PageGuid,
                            SiteHandler.Instance.CurrentSite);

                        // The stored entity returned by the handler replaces the unsaved one, so
                        // the field holds the committed instance with its new ID.
                        _currentPageEntity = PageEntityHandler.AddPageEntity(_currentPageEntity);
                    }
                }

                return _currentPageEntity;
            }
            private set
            {
                _currentPageEntity = value;
            }
        }
    }
}
