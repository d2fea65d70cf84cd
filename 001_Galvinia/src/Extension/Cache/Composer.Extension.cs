/*
 * Provides a family of named caches over the ASP.NET runtime cache, tied together by cache-key
 * dependencies. Each cache has a namespace string. A marker entry stored under that namespace
 * depends on a master entry stored under the shared prefix, and items stored through the default
 * Insert depend on the namespace marker. Removing a marker therefore evicts that namespace's
 * items, and removing the master evicts every marker. ExtensionCacheManager is a singleton that
 * holds one instance of each cache and routes cache-removal keys to the matching cache. A small
 * ComposerSetting data class is declared at the end under another namespace.
 */
namespace Galvinia.Extension.Cache
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Caching;
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.DataAbstraction;

    /// <summary>
    /// Item keys are the shared prefix, then the namespace, then the caller's key. For example, the
    /// user key "editor" in the function bar namespace is stored as
    /// "Galvinia::Plugin::Extension::Composer::FunctionBar::editor".
    /// </summary>
    public class BaseCache
    {
        /// <summary>
        /// Set once by the constructor. It is both the middle part of every item key and the key of
        /// this namespace's marker entry, without the shared prefix.
        /// </summary>
        private string CACHE_KEY_NS = string.Empty;
        /// <summary>
        /// Also used alone as the key of the master entry that every namespace marker depends on.
        /// </summary>
        public const string CACHE_KEY_PREFIX = "Galvinia::Plugin::Extension::";
        /// <summary>
        /// Static, so one lock is shared by every cache instance and subclass.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Creates the master and namespace markers up front, so items inserted later have live
        /// dependencies.
        /// </summary>
        protected BaseCache(string cacheNameSpace)
        {
            this.CACHE_KEY_NS = cacheNameSpace;
            this.CreateLocalCacheDependency();
        }

        /// <summary>
        /// Removing the marker evicts all items that depend on it. The marker is then re-created
        /// because ASP.NET treats a dependency on a missing key as already changed, so new items
        /// would be dropped at once.
        /// </summary>
        public void ClearLocal()
        {
            lock (syncRoot)
            {
                CacheManager.Remove(this.CACHE_KEY_NS);
                this.CreateLocalCacheDependency();
            }
        }

        /// <summary>
        /// Walks every entry in HttpRuntime.Cache and removes those whose key starts with prefix
        /// plus namespace plus keyPrefix. An empty keyPrefix therefore matches every item of this
        /// namespace.
        /// </summary>
        protected void ClearByPrefix(string keyPrefix)
        {
            IDictionaryEnumerator enumerator = HttpRuntime.Cache.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Key.ToString().StartsWith(CACHE_KEY_PREFIX + CACHE_KEY_NS + keyPrefix))
                {
                    CacheManager.RuntimeCacheRemove(enumerator.Key.ToString()); 
                }
            }
        }

        /// <summary>
        /// Checks each marker again inside the lock so that concurrent callers add it once. The
        /// namespace marker is inserted with a dependency on the master key, which is what lets
        /// ExtensionCacheManager.Clear empty every namespace at once.
        /// </summary>
        protected void CreateLocalCacheDependency()
        {
            CacheDependency dependency;
            if (CacheManager.RuntimeCacheGet(CACHE_KEY_PREFIX) == null)
            {
                lock (syncRoot)
                {
                    if (CacheManager.RuntimeCacheGet(CACHE_KEY_PREFIX) == null)
                    {
                        CacheManager.RuntimeCacheAdd(CACHE_KEY_PREFIX, new object());
                    }
                }
            }
            if (CacheManager.Get(this.CACHE_KEY_NS) == null)
            {
                lock (syncRoot)
                {
                    if (CacheManager.RuntimeCacheGet(this.CACHE_KEY_NS) == null)
                    {
                        dependency = new CacheDependency(null, new string[] { CACHE_KEY_PREFIX });
                        if (CacheManager.RuntimeCacheGet(this.CACHE_KEY_NS) == null)
                        {
                            CacheManager.RuntimeCacheInsert(this.CACHE_KEY_NS, new object(), dependency);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null on a miss. Typed callers cast with `as`, which also gives null for an
        /// object of another type.
        /// </summary>
        protected object Get(string key)
        {
            string str = CACHE_KEY_PREFIX + this.CACHE_KEY_NS + key;
            return CacheManager.RuntimeCacheGet(str);
        }

        /// <summary>
        /// A link with WorkID 0 is replaced by the reference PageDataManager.ResolvePageVersion
        /// returns before it becomes a key. Links that already carry a WorkID are used as they are.
        /// </summary>
        protected string GetPageKey(PageReference pageLink)
        {
            if (pageLink.WorkID == 0)
            {
                return Controllers.PageDataManager.ResolvePageVersion(pageLink).ToString();
            }
            return pageLink.ToString();
        }

        /// <summary>
        /// Same as ClearLocal, but goes through CacheManager.RemoveLocalOnly. It is virtual, and
        /// ExtensionCacheManager calls it when routing removal events.
        /// </summary>
        public virtual void RemoveLocalOnly()
        {
            lock (syncRoot)
            {
                CacheManager.RemoveLocalOnly(this.CACHE_KEY_NS);
                this.CreateLocalCacheDependency();
            }
        }

        /// <summary>
        /// Re-creates the markers first, because a marker evicted by a master removal would
        /// otherwise void the new item immediately.
        /// </summary>
        protected void Insert(string key, object value)
        {
            this.CreateLocalCacheDependency();
            this.Insert(key, value, new CacheDependency(null, new string[] { this.CACHE_KEY_NS }));
        }

        /// <summary>
        /// Also depends on the namespace marker, but unlike the two-argument overload it does not
        /// re-create the markers first.
        /// </summary>
        protected void Insert(string key, object value, TimeSpan slidingExpiration)
        {
            string str = CACHE_KEY_PREFIX + this.CACHE_KEY_NS + key;
            CacheManager.RuntimeCacheInsert(str, value, new CacheDependency(null, new string[] { this.CACHE_KEY_NS }), System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration);
        }

        /// <summary>
        /// The caller's dependencies replace the namespace dependency. The item outlives ClearLocal
        /// unless those dependencies include the namespace key.
        /// </summary>
        protected void Insert(string key, object value, CacheDependency dependencies)
        {
            string str = CACHE_KEY_PREFIX + this.CACHE_KEY_NS + key;
            CacheManager.RuntimeCacheInsert(str, value, dependencies);
        }

        protected void Insert(string key, object value, CacheDependency dependencies, TimeSpan slidingExpiration)
        {
            string str = CACHE_KEY_PREFIX + this.CACHE_KEY_NS + key;
            CacheManager.RuntimeCacheInsert(str, value, dependencies, System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration);
        }

        protected void Remove(string key)
        {
            string cacheKey = CACHE_KEY_PREFIX + this.CACHE_KEY_NS + key;
            CacheManager.RuntimeCacheRemove(cacheKey);
        }

        /// <summary>
        /// Uses the same full key as Remove, but calls CacheManager.RemoveLocalOnly.
        /// </summary>
        protected void RemoveLocalOnly(string key)
        {
            string cacheKey = CACHE_KEY_PREFIX + this.CACHE_KEY_NS + key;
            CacheManager.RemoveLocalOnly(cacheKey);
        }

        public string CacheDomainPrefixKey
        {
            get
            {
                return this.CACHE_KEY_NS;
            }
        }
    }

    /// <summary>
    /// Caches a DynamicPropertyCollection per page version. Entries also depend on two keys outside
    /// this namespace, so a change to either of them evicts all of these entries.
    /// </summary>
    public class DynamicPropertyCache : BaseCache
    {
        private static string _masterCacheKey1 = "EP:PageType";
        private static string _masterCacheKey2 = "EP:PageDefinition:0";
        public const string CachePrefixKey = "Composer::DynamicDefinition::";
        private static object syncRoot = new object();

        public DynamicPropertyCache() : base("Composer::DynamicDefinition::")
        {
        }

        /// <summary>
        /// Returns null when the entry is missing or is not a DynamicPropertyCollection.
        /// </summary>
        public DynamicPropertyCollection Get(PageReference pageLink)
        {
            return base.Get(this.GetPageKey(pageLink)) as DynamicPropertyCollection;
        }

        /// <summary>
        /// Only builds a key string, for example 12 gives
        /// "Galvinia::Plugin::Extension::DynamicProperty::12". Get and Insert here do not use it.
        /// </summary>
        public string GetExtensionDynamicPropertyCacheKey(int pageDefinitionId)
        {
            return ("Galvinia::Plugin::Extension::DynamicProperty::" + pageDefinitionId.ToString());
        }

        /// <summary>
        /// The dependency list includes this cache's own marker key, so ClearLocal still evicts
        /// these entries. The markers are re-created first so that this dependency exists.
        /// </summary>
        public void Insert(PageReference pageLink, DynamicPropertyCollection properties)
        {
            this.CreateLocalCacheDependency();
            CacheDependency dependencies = new CacheDependency(null, new string[] { _masterCacheKey1, _masterCacheKey2, "Composer::DynamicDefinition::" });
            this.Insert(this.GetPageKey(pageLink), properties, dependencies);
        }
    }

    /// <summary>
    /// A process-wide singleton that owns one instance of each cache and maps namespace strings
    /// back to those instances.
    /// </summary>
    public class ExtensionCacheManager
    {
        private FunctionBarCache _functionBarCache;
        private SpecializedDataCache _specializedDataCache;
        private SpecialPageCache _specialPageCache;
        private ShadowPageCache _shadowPageCache;
        private FunctionInstanceCategoryCache _functionInstanceCategoryCache;
        private PageVersionCache _pageVersionCache;
        private GlobalFunctionCache _globalFunctionCache;
        private DynamicPropertyCache _dynamicPropertyCache;
        private static ExtensionCacheManager _instance;
        private static object syncRoot = new object();

        /// <summary>
        /// Double-checked lock: the second null check inside the lock prevents two concurrent first
        /// readers from each building a manager.
        /// </summary>
        public static ExtensionCacheManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ExtensionCacheManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each cache constructor creates its own namespace marker, so all markers exist once the
        /// manager is built.
        /// </summary>
        private ExtensionCacheManager()
        {
            this._functionBarCache = new FunctionBarCache();
            this._shadowPageCache = new ShadowPageCache();
            this._specialPageCache = new SpecialPageCache();
            this._specializedDataCache = new SpecializedDataCache();
            this._functionInstanceCategoryCache = new FunctionInstanceCategoryCache();
            this._pageVersionCache = new PageVersionCache();
            this._globalFunctionCache = new GlobalFunctionCache();
            this._dynamicPropertyCache = new DynamicPropertyCache();
        }

        /// <summary>
        /// Removing the master key evicts every namespace marker and, through them, the items that
        /// depend on those markers. The markers come back on the next Insert(key, value) or
        /// ClearLocal.
        /// </summary>
        public static void Clear()
        {
            CacheManager.Remove("Galvinia::Plugin::Extension::");
        }

        /// <summary>
        /// DataFactoryCache.ResolveCacheKey splits the key into a prefix and a number. Language
        /// data for a positive page id is handled first: if the id is the extension data page, the
        /// specialized data cache and the extension categories are reset; otherwise, if it is an
        /// extension page, every cached version of that page is dropped. Any other key that passes
        /// IsComposerCacheObject is looked up as a namespace and cleared locally.
        /// </summary>
        public void CacheEventHandle(string cacheKey)
        {
            int num;
            string str = DataFactoryCache.ResolveCacheKey(cacheKey, out num);
            BaseCache cacheObject;
            if ((str == "EPLanguageData:") && (num > 0))
            {
                if (num == Controllers.ContainerManager.GetExtensionDataPage().ID)
                {
                    Galvinia.Extension.Global.CacheManager.SpecializedDataCache.RemoveLocalOnly();
                    Controllers.CategoryManager.ExtensionCategories = null;
                }
                else if (Controllers.PageDataManager.IsExtensionPage(new PageReference(num)))
                {
                    Galvinia.Extension.Global.CacheManager.PageVersionCache.RemoveLocalOnly(num);
                }
            }
            else if (Galvinia.Extension.Global.CacheManager.IsComposerCacheObject(cacheKey))
            {
                cacheObject = Galvinia.Extension.Global.CacheManager.GetCacheObject(cacheKey);
                if (cacheObject != null)
                {
                    cacheObject.RemoveLocalOnly();
                }
            }
        }

        /// <summary>
        /// Matches whole namespace strings only. A prefixed item key such as
        /// "Galvinia::Plugin::Extension::..." passes IsComposerCacheObject but returns null here,
        /// so CacheEventHandle then does nothing.
        /// </summary>
        public BaseCache GetCacheObject(string cacheKey)
        {
            switch (cacheKey)
            {
                case "Composer::DynamicDefinition::":
                {
                    return this.DynamicPropertyCache;
                }
                case "Composer::FunctionBar::":
                {
                    return this.FunctionBarCache;
                }
                case "Composer::FunctionInstanceCategory::":
                {
                    return this.FunctionInstanceCategoryCache;
                }
                case "Composer::GlobalFunctionList::":
                {
                    return this.GlobalFunctionCache;
                }
                case "Composer::PageVersion::":
                {
                    return this.PageVersionCache;
                }
                case "Composer::ShadowPage::":
                {
                    return this.ShadowPageCache;
                }
                case "Composer::SpecializedData::":
                {
                    return this.SpecializedDataCache;
                }
                case "Composer::SpecialPageCache::":
                {
                    return this.SpecialPageCache;
                }
            }
            return null;
        }

        /// <summary>
        /// For example, page type 7 gives "Galvinia::Plugin::Extension::ListPageDefinition::7".
        /// </summary>
        public static string GetListPageDefinitionCacheKey(int pageTypeId)
        {
            return ("Galvinia::Plugin::Extension::ListPageDefinition::" + pageTypeId.ToString());
        }

        public bool IsComposerCacheObject(string cacheKey)
        {
            return (cacheKey.StartsWith("Galvinia::Plugin::Extension::") || cacheKey.StartsWith("Composer::"));
        }

        public FunctionBarCache FunctionBarCache
        {
            get
            {
                return this._functionBarCache;
            }
        }

        public FunctionInstanceCategoryCache FunctionInstanceCategoryCache
        {
            get
            {
                return this._functionInstanceCategoryCache;
            }
        }

        public GlobalFunctionCache GlobalFunctionCache
        {
            get
            {
                return this._globalFunctionCache;
            }
        }

        public PageVersionCache PageVersionCache
        {
            get
            {
                return this._pageVersionCache;
            }
        }

        public SpecializedDataCache SpecializedDataCache
        {
            get
            {
                return this._specializedDataCache;
            }
        }

        public SpecialPageCache SpecialPageCache
        {
            get
            {
                return this._specialPageCache;
            }
        }

        public ShadowPageCache ShadowPageCache
        {
            get
            {
                return this._shadowPageCache;
            }
        }

        public DynamicPropertyCache DynamicPropertyCache
        {
            get
            {
                return this._dynamicPropertyCache;
            }
        }
    }

    /// <summary>
    /// Stores one string per user name. Entries go through the default Insert, so they depend on
    /// this namespace's marker.
    /// </summary>
    public class FunctionBarCache : BaseCache
    {
        public const string CachePrefixKey = "Composer::FunctionBar::";

        public FunctionBarCache() : base("Composer::FunctionBar::")
        {
        }

        public string GetByUser(string userName)
        {
            return (base.Get(userName) as string);
        }

        public void Insert(string userName, string data)
        {
            base.Insert(userName, data);
        }

        public void RemoveByUser(string userName)
        {
            base.Remove(userName);
        }
    }

    /// <summary>
    /// Holds a single list under one fixed key, and Clear evicts the whole namespace.
    /// </summary>
    public class GlobalFunctionCache : BaseCache
    {
        private static string _localCacheKey = "ListGlobalFunctions";
        public const string CachePrefixKey = "Composer::GlobalFunctionList::";

        public GlobalFunctionCache() : base("Composer::GlobalFunctionList::")
        {
        }

        public void AddList(List<Galvinia.Extension.Core.ContentFunctionData> list)
        {
            base.Insert(_localCacheKey, list);
        }

        public void Clear()
        {
            base.ClearLocal();
        }

        public List<Galvinia.Extension.Core.ContentFunctionData> LoadList()
        {
            return (base.Get(_localCacheKey) as List<Galvinia.Extension.Core.ContentFunctionData>);
        }
    }

    /// <summary>
    /// Stores PageData per page version, and the published PageVersion per page id and language
    /// branch, in one namespace.
    /// </summary>
    public class PageVersionCache : BaseCache
    {
        public const string CachePrefixKey = "Composer::PageVersion::";

        public PageVersionCache()
            : base("Composer::PageVersion::")
        {
        }

        /// <summary>
        /// A null or empty link returns null without touching the cache.
        /// </summary>
        public PageData GetPage(PageReference pageLink)
        {
            if (!PageReference.IsNullOrEmpty(pageLink))
            {
                return (base.Get(base.GetPageKey(pageLink)) as PageData);
            }
            return null;
        }

        /// <summary>
        /// The returned key already starts with the shared prefix, and Get and Insert prepend
        /// prefix plus namespace again. Page 5 with "en" is therefore stored under
        /// "Galvinia::Plugin::Extension::Composer::PageVersion::Galvinia::Plugin::Extension::PublishedPageVersion::5::en".
        /// Only the page ID is used, so all work versions of a page share this entry.
        /// </summary>
        public string GetPublicVersionKey(PageReference pageLink, string languageBranch)
        {
            return (CACHE_KEY_PREFIX + string.Format("PublishedPageVersion::{0}::{1}", pageLink.ID.ToString(), languageBranch));
        }

        public PageVersion GetPublishVersion(PageReference pageRef, string languageBranch)
        {
            return (base.Get(this.GetPublicVersionKey(pageRef, languageBranch)) as PageVersion);
        }

        /// <summary>
        /// A null page is ignored.
        /// </summary>
        public void InsertPage(PageData page)
        {
            if (page != null)
            {
                base.Insert(base.GetPageKey(page.PageLink), page);
            }
        }

        public void InsertPublishVersion(PageReference pageRef, string languageBranch, PageVersion version)
        {
            base.Insert(this.GetPublicVersionKey(pageRef, languageBranch), version);
        }

        public void Remove(PageReference pageLink)
        {
            if (!PageReference.IsNullOrEmpty(pageLink))
            {
                base.Remove(base.GetPageKey(pageLink));
            }
        }

        /// <summary>
        /// Lists the page's versions and, for each one, removes its page-data entry and its
        /// published-version entry through the local-only path. Ids of zero or less do nothing.
        /// </summary>
        public void RemoveAllPageVersions(int pageId)
        {
            if (pageId > 0)
            {
                PageVersionCollection pageVersions = PageVersion.List(new PageReference(pageId));
                foreach (PageVersion version in pageVersions)
                {
                    this.RemoveLocalOnly(base.GetPageKey(version.ID));
                    this.RemoveLocalOnly(this.GetPublicVersionKey(version.ID, version.LanguageBranch));
                }
            }
        }

        /// <summary>
        /// Goes through the PageVersionCache held by the global cache manager rather than through
        /// this instance.
        /// </summary>
        public void RemoveLocalOnly(int pageId)
        {
            Galvinia.Extension.Global.CacheManager.PageVersionCache.RemoveAllPageVersions(pageId);
        }

        public void RemovePublishVersion(PageReference pageRef, string languageBranch)
        {
            base.Remove(this.GetPublicVersionKey(pageRef, languageBranch));
        }
    }
}

namespace Galvinia.Extension.Core
{
    using System;

    /// <summary>
    /// A plain holder for an id and three flags recording which setup steps have been done.
    /// </summary>
    public class ComposerSetting
    {
        public System.Guid Id
        {
            get;
            set;
        }

        public bool IsPersonalizationDataImported
        {
            get;
            set;
        }

        public bool IsComposerAdminsConfigured
        {
            get;
            set;
        }

        public bool IsDefaultAccessRightConfigured
        {
            get;
            set;
        }
    }
}
