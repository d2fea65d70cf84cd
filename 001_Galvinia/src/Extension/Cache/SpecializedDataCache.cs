/*
 * Caches per-page common and page extension data, with each entry keyed by GetPageKey of the page
 * link. Every method ignores a null or empty page link: reads return null, and stores and removes
 * do nothing.
 */
using System;

using EPiServer.Core;

namespace Galvinia.Extension.Cache
{
    public class SpecializedDataCache : BaseCache
    {
        public const string CachePrefixKey = "Composer::SpecializedData::";

        public SpecializedDataCache() : base(CachePrefixKey)
        {

        }

        public Core.SpecializedExtensionCommonData GetSpecializedExtensionCommonData(PageReference pageLink)
        {
            if (PageReference.IsNullOrEmpty(pageLink))
            {
                return null;
            }
            // Common and page data share the same key for a given link. Whichever was stored last
            // stays, and reading it as the other type returns null through the as cast.
            Core.SpecializedExtensionCommonData data = Get(GetPageKey(pageLink)) as Core.SpecializedExtensionCommonData;

            return data;
        }

        public void StoreSpecializedExtensionCommonData(PageReference pageLink, Core.SpecializedExtensionCommonData data)
        {
            if (data == null || PageReference.IsNullOrEmpty(pageLink))
            {
                return;
            }
            Insert(GetPageKey(pageLink), data);
        }

        public Core.SpecializedExtensionPageData GetSpecializedExtensionPageData(PageReference pageLink)
        {
            if (PageReference.IsNullOrEmpty(pageLink))
            {
                return null;
            }
            return Get(GetPageKey(pageLink)) as Core.SpecializedExtensionPageData;
        }

        public void StoreSpecializedExtensionPageData(PageReference pageLink, Core.SpecializedExtensionPageData data)
        {
            // Null or empty page data is skipped, and any entry already held for the link is left
            // as it is.
            if (data == null || data.IsEmpty || PageReference.IsNullOrEmpty(pageLink))
            {
                return;
            }

            Insert(GetPageKey(pageLink), data);
        }

        public void Remove(PageReference pageLink)
        {
            if (PageReference.IsNullOrEmpty(pageLink))
            {
                return;
            }
            base.Remove(GetPageKey(pageLink));
        }

        /// <summary>
        /// Kept for existing callers and only forwards to Remove.
        /// </summary>
        [Obsolete("Use Remove(PageReference pageLink)")]
        public void ClearCache(PageReference pageLink)
        {
            Remove(pageLink);
        }
    }
}
