/*
 * Cached entry point for page entities. Each read passes CacheHandler.GetCachedObject a delegate
 * bound to the matching PageEntityFactory method, its arguments and a cache key. The database is
 * therefore reached only when the cache misses. Each write calls the factory and then evicts the
 * affected keys. Add and remove evict the shared list key; update and remove evict the entity's
 * own entry.
 */
using System;
using EPiServer.Common;
using EPiServer.Common.Cache;

namespace EPiServer.DemoSite.PageEntity
{
    public class PageEntityHandler
    {
        internal delegate PageEntity GetPageEntityByIDDelegate(int id);

        internal delegate PageEntity GetPageEntityByGUIDDelegate(Guid guid);

        internal delegate PageEntityCollection GetPageEntityListDelegate();

        /// <summary>
        /// Static delegates that the cache layer calls on a miss. The ID and GUID delegates bind to
        /// the two PageEntityFactory.GetPageEntity overloads, chosen by their signatures.
        /// </summary>
        internal static GetPageEntityByIDDelegate _getPageEntityByIDDelegate =
            new GetPageEntityByIDDelegate(PageEntityFactory.GetPageEntity);
        internal static GetPageEntityByGUIDDelegate _getPageEntityByGUIDDelegate =
            new GetPageEntityByGUIDDelegate(PageEntityFactory.GetPageEntity);
        internal static GetPageEntityListDelegate _getPageEntityListDelegate =
            new GetPageEntityListDelegate(PageEntityFactory.GetPageEntities);

        /// <summary>
        /// Combined with the "PageEntity" segment to make the list key; eviction must use the same
        /// two-part key, or the cached list stays.
        /// </summary>
        internal const string PAGE_ENTITY_LIST_CACHE_KEY = "PageEntityList";

        public static PageEntity GetPageEntityByGUID(Guid guid)
        {
            // An empty GUID returns null at once, without reaching the cache or the database.
            if (guid.Equals(Guid.Empty))
            {
                return null;
            }
            return (PageEntity)CacheHandler.Instance.GetCachedObject(
                (Delegate)(_getPageEntityByGUIDDelegate),
                new object[] { guid },
                PageEntity.ConstructCacheKey(guid));
        }

        public static PageEntity GetPageEntity(Int32 id)
        {
            // An ID the validator rejects returns null and runs no query.
            if (EntityValidator.IsValidId(id))
            {
                return (PageEntity)CacheHandler.Instance.GetCachedObject(
                    (Delegate)(_getPageEntityByIDDelegate),
                    new object[] { id },
                    PageEntity.ConstructCacheKey(id));
            }
            return null;
        }

        public static PageEntityCollection GetPageEntities()
        {
            // The list is cached under one shared key with no arguments, so every caller gets the
            // same collection until an add or remove evicts it.
            return (PageEntityCollection)CacheHandler.Instance.GetCachedObject(
                 (Delegate)(_getPageEntityListDelegate),
                 new object[] { },
                 new string[] { "PageEntity", PAGE_ENTITY_LIST_CACHE_KEY });
        }

        /// <summary>
        /// Only the list key is evicted here; the factory reads the new entity back through
        /// GetPageEntity, which caches it under its ID key.
        /// </summary>
        internal static PageEntity AddPageEntity(PageEntity pageEntity)
        {
            // validate
            EntityValidator.ValidateIsNotNull(pageEntity, "pageEntity");

            // add it
            PageEntity _pageEntity = PageEntityFactory.AddPageEntity(pageEntity);

            // remove from cache
            CacheHandler.Instance.RemoveCachedObject(new string[] { "PageEntity", PAGE_ENTITY_LIST_CACHE_KEY });

            return _pageEntity;
        }

        /// <summary>
        /// Evicts only the entity's own cache entry; the list key is left as it is.
        /// </summary>
        internal static void UpdatePageEntity(PageEntity pageEntity)
        {
            // validate
            EntityValidator.ValidateIsCommittedEntity(pageEntity, "pageEntity");

            // update it
            PageEntityFactory.UpdatePageEntity(pageEntity);

            // remove from cache
            CacheHandler.Instance.RemoveCachedObject(pageEntity);
        }

        internal static void RemovePageEntity(PageEntity pageEntity)
        {
            // validate
            EntityValidator.ValidateIsCommittedEntity(pageEntity, "pageEntity");

            // Remove it
            PageEntityFactory.RemovePageEntity(pageEntity);

            // remove from cache
            CacheHandler.Instance.RemoveCachedObject(pageEntity);
            // The list is evicted as well, so the next GetPageEntities call rebuilds it from the
            // database without the removed entity.
            CacheHandler.Instance.RemoveCachedObject(new string[] { "PageEntity", PAGE_ENTITY_LIST_CACHE_KEY });
        }
    }
}
