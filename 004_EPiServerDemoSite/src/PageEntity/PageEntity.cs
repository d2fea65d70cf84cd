using System;
using EPiServer.Common;
using EPiServer.Common.Data;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.Mail.Core.Site;
using EPiServer.Web;

namespace EPiServer.DemoSite.PageEntity
{
    public abstract class PageEntity : FrameworkEntityBase, EPiServer.Mail.Core.Site.ISiteAssignable
    {
        private const string _moduleName = "DemoSite";
        private const string _entityName = "PageEntity";

        /// <summary>
        /// Built once in the constructor, because the cache key is read at least once per request.
        /// </summary>
        private readonly string[] _cacheKey;

        /// <summary>
        /// Initializes a new instance of the PageEntity class for create operations. 
        /// </summary>
        public PageEntity(PageReference pageReference, ISite site)
            : this(pageReference, site, PageEntityTypes.Undefined)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PageEntity class for create operations. 
        /// </summary>
        public PageEntity(PageReference pageReference, ISite site, PageEntityTypes entityType)
            : this(-1, site == null ? -1 : site.ID, PermanentLinkUtility.FindGuid(pageReference), entityType)
        { }

        /// <summary>
        /// Initializes a new instance of the PageEntity class for create operations. 
        /// </summary>
        public PageEntity(Guid pageGuid, ISite site)
            : this(pageGuid, site, PageEntityTypes.Undefined)
        { }

        /// <summary>
        /// Initializes a new instance of the PageEntity class for create operations. 
        /// </summary>
        public PageEntity(Guid pageGuid, ISite site, PageEntityTypes entityType)
            : this(-1, site == null ? -1 : site.ID, pageGuid, entityType)
        { }


        /// <summary>
        /// This field is never assigned in the class shown.
        /// </summary>
        private PageReference _pageLink = PageReference.EmptyReference;


        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the PageEntity class. 
        /// </summary>
        protected internal PageEntity(int id, int siteID, Guid pageGuid, PageEntityTypes entityType)
            : base(id)
        {
            SiteID = siteID;
            PageGUID = pageGuid;
            EntityType = entityType;
            _cacheKey = ConstructCacheKey(id);
        }

        /// <summary>
        /// Initializes a new instance of the PageEntity class for data store initialization.
        /// </summary>
        protected internal PageEntity()
            : base(-1)
        {

        }

        #endregion

        #region FrameworkEntityBase override members

        /// <summary>
        /// Performance tuplee. CacheKey is needed at least once per request and therefore this is cached. 
        /// </summary>
        public override string[] CacheKey
        {
            // The array itself is returned, so a caller could change the cached key.
            get { return _cacheKey; }
        }

        #endregion

        public Guid PageGUID { get; private set; }

        public PageEntityTypes EntityType { get; set; }

        public int SiteID { get; set; }

        /// <summary>
        /// For an id of 5 the key is ["DemoSite", "PageEntity", "5"].
        /// </summary>
        internal static string[] ConstructCacheKey(int id)
        {
            return new[] { _moduleName, _entityName, id.ToString() };
        }

        /// <summary>
        /// The GUID form has the same prefix, so id keys and GUID keys share one namespace.
        /// </summary>
        internal static string[] ConstructCacheKey(Guid guid)
        {
            return new[] { _moduleName, _entityName, guid.ToString() };
        }

        /// <summary>
        /// Gets the Site that the entity is bound to.
        /// </summary>
        public ISite Site
        {
            // The site is looked up on every access, with nothing cached.
            get { return SiteHandler.Instance.GetSite(SiteID); }
        }
    }

    public class PageEntityCollection : EPiServer.Common.Cache.CacheableCollectionBase<PageEntity, PageEntityCollection>
    { }
}
