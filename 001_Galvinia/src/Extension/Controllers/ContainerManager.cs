/*
 * Finds and creates the hidden container pages that hold extension data in the EPiServer page
 * tree. The site root container is the start page's shadow page, a container named "S_" plus the
 * start page ID, found under the configured extension data page. The content data, global function
 * and template containers sit beneath it, each identified by the CustomPageType in its serialized
 * ContainerPageSettings. Lookups check the ExtensionCacheManager caches first. On a miss they scan
 * child pages in the master language and publish a new container when none matches. The site-level
 * getters share one lock with a double-checked cache read, so two threads in this process don't
 * both create the same container.
 */
#region Imports
using System;
using System.Linq;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using EPiServer;
using EPiServer.Core;
using Galvinia.Extension.SpecializedProperties;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using static Galvinia.Extension.Core.ExtensionGeneric;
using Galvinia.Extension.UI;
using System.Web.UI;
using EPiServer.DataAccess;
using EPiServer.Security;
#endregion

namespace Galvinia.Extension.Controllers
{
    /// <summary>
    ///  Responsible for container data management
    /// </summary>
    public class ContainerManager
    {

        /// <summary>
        /// Shared logger used by all static members for lookup, creation and failure messages.
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(ContainerManager));

        /// <summary>
        /// Child listings, default page creation and page reads here use the master language, so
        /// finding a container doesn't depend on the request's language.
        /// </summary>
        private static readonly ILanguageSelector CurrentMasterLanguage = LanguageSelector.MasterLanguage();
        /// <summary>
        /// One lock object shared by the site root, content data, global function and template
        /// getters. GetSiteRootContainer is called while another getter already holds it, which
        /// works because Monitor locks can be re-entered on the same thread.
        /// </summary>
        private static object syncRoot = new object();


        #region Extension data root page
        #region Obsolute methods

        /// <summary>
        /// Marked as an error, so any call fails to compile; the body only returns null.
        /// </summary>
        [Obsolete("Use the GetSiteShadowRoot(PageReference startPage", true)]
        public static PageData GetStartShadowPage(PageReference currentPageLink)
        {
            return null;
        }
        [Obsolete("Use GetSiteShadowRoot(PageReference startPage) instead")]
        public static PageData GetContentDataPage(PageReference currentPageLink)
        {
            // The argument is passed to GetSiteRootContainer, which treats it as the start page
            // whose shadow is looked up.
            PageReference siteRootContainer = GetSiteRootContainer(currentPageLink);
            if (!PageReference.IsNullOrEmpty(siteRootContainer))
                return DataFactory.Instance.GetPage(siteRootContainer);
            return null;
        }
        [Obsolete("Use GetGlobalFunctionContainer(PageReference startPage) instead")]
        public static PageData GetGlobalFunctionHolderPage(PageReference startPage)
        {
            // Like the other PageData wrappers, this resolves a reference, loads the page with
            // DataFactory and returns null for an empty reference.
            PageReference globalHolderPageLink = GetGlobalFunctionContainer(startPage);
            if (!PageReference.IsNullOrEmpty(globalHolderPageLink))
                return DataFactory.Instance.GetPage(globalHolderPageLink);
            return null;
        }
        [Obsolete("Use GetTemplateContainer(PageReference startPage) instead")]
        public static PageData GetExtensionTemplateHolderPage(PageReference startPage)
        {
            PageReference templateHolderPageLink = GetTemplateContainer(startPage);
            if (!PageReference.IsNullOrEmpty(templateHolderPageLink))
                return DataFactory.Instance.GetPage(templateHolderPageLink);
            return null;
        }
        #endregion
        #endregion


        #region create method

        /// <summary>
        /// Both CreateShadowPage overloads are compile errors for callers and do nothing beyond
        /// returning an empty or null reference.
        /// </summary>
        [Obsolete("Use DataContainerManager.Instance.AddShadowPage(PageReference pageRef)", true)]
        public static PageReference CreateShadowPage(PageReference parentShadowLink, PageData sourcePage)
        {

            return PageReference.EmptyReference;
        }

        [Obsolete("Use DataContainerManager.Instance.AddShadowPage(PageReference pageRef)", true)]
        private static PageReference CreateShadowPage(PageReference parentShadowLink, PageReference sourcePageLink)
        {
            return null;
        }



        /// <summary>
        /// Gets the shadow page.
        /// </summary>
        /// <param name="containerPageLink">The container page link.</param>
        /// <param name="pageLink">The page link.</param>
        /// <returns></returns>
        internal static PageReference GetShadowPage(PageReference containerPageLink, PageReference pageLink)
        {
            PageReference shadowPageLink = PageReference.EmptyReference;
            // The cache maps a source page to its shadow page, so a hit skips the child scan and
            // creation below.
            shadowPageLink = Cache.ExtensionCacheManager.Instance.ShadowPageCache.Get(pageLink);
            if (!PageReference.IsNullOrEmpty(shadowPageLink))
                return shadowPageLink;

            // Scans only the direct children of containerPageLink in the master language. A match
            // needs both the container page type and the expected name, e.g. source page ID 42
            // matches a child named "S_42".
            PageDataCollection children = DataFactory.Instance.GetChildren(containerPageLink, CurrentMasterLanguage);
            foreach (PageData page in children)
            {
                if (PageDataManager.IsContainerPage(page) && page.PageName == GetShadowPageName(pageLink))
                {
                    shadowPageLink = page.PageLink;
                    break;
                }
            }

            if (PageReference.IsNullOrEmpty(shadowPageLink))
            {
                // The start page's shadow is created directly under containerPageLink as a Shadow
                // container named after the start page. Any other page goes through
                // ShadowPageManager, which picks the parent itself.
                if (pageLink.Equals(PageReference.StartPage))
                {
                    shadowPageLink = CreateContainerPage(containerPageLink, pageLink, ContainerCustomPageType.Shadow, GetShadowPageName(PageReference.StartPage));
                }
                else
                    shadowPageLink = ShadowPageManager.Instance.NewShadowPage(pageLink);
                // Only a newly created reference passes through ResolvePageVersion; a reference
                // found among the children is used as it is.
                shadowPageLink = PageDataManager.ResolvePageVersion(shadowPageLink);
            }

            // Empty results are not cached, so the next call repeats the scan and tries creation
            // again.
            if (!PageReference.IsNullOrEmpty(shadowPageLink))
                Cache.ExtensionCacheManager.Instance.ShadowPageCache.Insert(pageLink, shadowPageLink);
            return shadowPageLink;
        }

        /// <summary>
        /// Gets the name of the shadow page.
        /// </summary>
        /// <param name="pageRef">The page link.</param>
        /// <returns></returns>
        internal static string GetShadowPageName(PageReference pageRef)
        {
            // Uses only the numeric ID, so every version and language of page 42 maps to the same
            // name "S_42".
            return "S_" + pageRef.ID.ToString();
        }
        /// <summary>
        /// Gets the shadow link.
        /// </summary>
        /// <param name="pageLink">The page.</param>
        /// <returns></returns>
        internal static PageReference GetShadowLink(PageReference pageLink)
        {
            // An empty language makes the overload below use the language-neutral
            // ResolvePageVersion.
            return GetShadowLink(pageLink, string.Empty);
        }

        /// <summary>
        /// Gets the shadow link.
        /// </summary>
        /// <param name="pageLink">The page link.</param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        internal static PageReference GetShadowLink(PageReference pageLink, string language)
        {
            // The caller's reference is replaced by the resolved version before anything is
            // loaded; with a language, the language-specific resolve is used.
            pageLink = string.IsNullOrEmpty(language) ? PageDataManager.ResolvePageVersion(pageLink) : PageDataManager.ResolvePageVersion(pageLink, language);
            if (!PageReference.IsNullOrEmpty(pageLink))
            {
                // The shadow ID is read from the ExtensionPageData structure stored for the page.
                // If no structure is stored, the method falls through to an empty reference
                // without logging.
                ExtensionPageData extensionPageData = PageDataManager.LoadPageStruct(pageLink);
                if (extensionPageData != null)
                    return new PageReference(extensionPageData.ShadowPageID);
            }
            else
            {
                // Runs only when resolution gave an empty reference. pageLink already holds that
                // resolved value, so the message shows it and not the caller's input.
                logger.Warn(string.Format("The pagelink {0} doesn't have any shadowPage", pageLink.ToString()));
            }
            return PageReference.EmptyReference;
        }

        /// <summary>
        /// Follows the same path as GetShadowLink without a language, but returns the stored
        /// ShadowGuid, or Guid.Empty when no structure is stored. It checks no empty reference
        /// before loading the structure.
        /// </summary>
        internal static Guid GetShadowGuid(PageReference pageLink)
        {
            pageLink = PageDataManager.ResolvePageVersion(pageLink);
            ExtensionPageData extensionPageData = PageDataManager.LoadPageStruct(pageLink);
            if (extensionPageData != null)
                return extensionPageData.ShadowGuid;
            return Guid.Empty;
        }

        #region Checking  methods
        /// <summary>
        /// The page is Extension Container Page
        /// </summary>
        /// <param name="pageRef"></param>
        /// <returns></returns>
        public static bool IsExtensionSysMandatoryPage(PageReference pageRef)
        {
            // True for the extension data page, the start page's content data, template and global
            // function containers, and any container-type page that is a direct child of the
            // extension data page.
            PropertyCriteriaCollection propertyCriteriaCollection = new PropertyCriteriaCollection();
            // This criterion matches pages whose PageParentLink equals the extension data page ID,
            // i.e. its direct children, and the search starts at that page.
            PropertyCriteria propertycriteriaLang = new PropertyCriteria
            {
                Required = true,
                IsNull = false,
                Name = "PageParentLink",
                Condition = EPiServer.Filters.CompareCondition.Equal,
                Value = GetExtensionDataPage().ID.ToString(),
                Type = PropertyDataType.PageReference,
            };
            propertyCriteriaCollection.Add(propertycriteriaLang);

            // GetExtensionDataPage is called three times here; after one successful load it is
            // served from SpecialPageCache.
            PageDataCollection pageCollection = DataFactory.Instance.FindPagesWithCriteria(GetExtensionDataPage(), propertyCriteriaCollection);

            // The comparisons run left to right and stop at the first match. The container getters
            // they call may create a missing container as a side effect.
            if (pageRef == GetExtensionDataPage() ||
                pageRef == GetContentDataContainer() || pageRef == GetTemplateContainer() || pageRef == GetGlobalFunctionContainer()
                || pageCollection.Any(p => (p.PageLink == pageRef)&& PageDataManager.IsContainerPage(p)))
                return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Gets the container page.
        /// </summary>
        /// <param name="parentLink">The parent link.</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="pageName">Name of the page.</param>
        /// <returns></returns>
        internal static PageReference GetContainerPage(PageReference parentLink, ContainerCustomPageType containerType, string pageName)
        {
            // Returns the first direct child that is a container page whose settings carry the
            // requested CustomPageType, resolved to its master-language version. If none matches,
            // a container named pageName is created and published, except for the name "[Extension
            // data container]", which yields an empty reference.
            logger.Debug(string.Format("Enter GetContainerPage() {0} {1}", parentLink.ID, containerType));
            //Using whenever possible the GetChildren - since FindPagesWithCriteria throw an error in transaction mode!
            PageDataCollection containers = DataFactory.Instance.GetChildren(parentLink, CurrentMasterLanguage);
            PageData pageData = null;


            ContainerPageProperty containerPageProperty;
            foreach (PageData container in containers)
            {
                if (PageDataManager.IsContainerPage(container))
                {
                    // GetContainerPageProperty throws InvalidOperationException when the property
                    // exists with another type, which aborts the whole scan.
                    containerPageProperty = GetContainerPageProperty(container);
                    if (containerPageProperty == null)
                    {
                        logger.Debug(string.Format("Missing ContainerPageProperty for page: {0}", container.PageLink.ID));
                        continue;
                    }
                    else if (containerPageProperty != null && containerPageProperty.ContainerPageSettings == null)
                    {
                        // A property without settings is logged and the loop moves on to the next
                        // child.
                        logger.Debug(string.Format("Missing ContainerPageProperty.ContainerPageSettings for page: {0}", container.PageLink.ID));
                    }
                    else if (containerPageProperty.ContainerPageSettings != null && containerPageProperty.ContainerPageSettings.CustomPageType == containerType)
                    {
                        logger.Debug(string.Format("Found ContianerPage: {0}", container.PageLink.ID));
                        // The first match wins, and any later container of the same type under
                        // this parent is ignored.
                        pageData = container;
                        break;
                    }
                }
            }

            // The found container is replaced by its version in its own master language branch
            // before its PageLink is returned.
            if (pageData != null)
                pageData = PageDataManager.ResolvePageVersion(pageData, pageData.MasterLanguageBranch);

            // For this one name no page is created, so a missing container of that name gives
            // PageReference.EmptyReference.
            if (pageData == null && pageName != "[Extension data container]")
            {
                logger.Debug(string.Format("No ContainerPage found. Creating new page named {0} of type {1} under page {2}", pageName, containerType, parentLink.ID));
                PageReference pageRef = PageReference.EmptyReference;
                pageRef = CreateContainerPage(parentLink, PageReference.EmptyReference, containerType, pageName);
                // The new page is read back in the master language so that its PageLink can be
                // returned below.
                pageData = DataFactory.Instance.GetPage(pageRef, CurrentMasterLanguage);
            }

            if (pageData == null)
                return PageReference.EmptyReference;
            return pageData.PageLink;
        }
        /// <summary>
        /// Creates the container page.
        /// </summary>
        /// <param name="parentLink">The parent link.</param>
        /// <param name="pageLink">The page link.</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="pageName">Name of the page.</param>
        /// <returns></returns>
        internal static PageReference CreateContainerPage(PageReference parentLink, PageReference pageLink, ContainerCustomPageType containerType, string pageName)
        {
            PageReference pageLinksiteRootContainer;
            // A ContentData container with the standard name is always placed under the start
            // page's site root container, whatever parent was passed.
            if (containerType == ContainerCustomPageType.ContentData && pageName == "[Content data container]")
            {
                // The content data will added to under the current site.
                pageLinksiteRootContainer = GetSiteRootContainer();
                if (parentLink != pageLinksiteRootContainer)
                    parentLink = pageLinksiteRootContainer;
            }
            PageData pageData = null;
            try
            {
                // Builds an unsaved page of the container page type under parentLink. It throws
                // PageNotFoundException when that parent no longer exists.
                pageData = DataFactory.Instance.GetDefaultPageData(parentLink, PageTypeManager.ContainerPageType.ID, CurrentMasterLanguage);
            }
            catch (PageNotFoundException)
            {
                logger.Error("The Extension container for storing the current data was deleted!.");
                // Only shadow containers recover here: ShadowPageManager is reset and the page is
                // built under its current data container instead.
                if (containerType == ContainerCustomPageType.Shadow)
                {
                    // So there could be issue when the shadow container is delete
                    ShadowPageManager.Instance.Reset();
                    parentLink = ShadowPageManager.Instance.CurrentPageDataContainer;
                    pageData = DataFactory.Instance.GetDefaultPageData(parentLink, PageTypeManager.ContainerPageType.ID, CurrentMasterLanguage);
                }
            }
            pageData.PageName = pageName;
            // Stamps the PageSaved property with local time before the save.
            pageData["PageSaved"] = DateTime.Now;
            ContainerPageSettings settingContainerPage = new ContainerPageSettings();
            settingContainerPage.CustomPageType = containerType;
            // Records the source page and its GUID. Shared containers pass
            // PageReference.EmptyReference here, while shadow pages pass the page they shadow.
            settingContainerPage.PageLink = new ContainerPageLink(pageLink, pageLink.GetGuid());
            // Stored serialized in the ContainerPageProperty property, where GetContainerPage
            // later reads CustomPageType back to recognise the container.
            pageData["ContainerPageProperty"] = Serializer.Serialize<ContainerPageSettings>(settingContainerPage);

            // Published at once, and AccessLevel.NoAccess keeps the current user's rights from
            // blocking the save.
            PageReference pageRef = DataFactory.Instance.Save(pageData, EPiServer.DataAccess.SaveAction.Publish, AccessLevel.NoAccess);
            logger.Info(string.Format("Create new container ParentLink:{0} | Type: {1} | Name: {2}", parentLink.ToString(), containerType.ToString(), pageName));
            return pageRef;
        }


        /// <summary>
        /// Gets the container page property.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        internal static ContainerPageProperty GetContainerPageProperty(PageData page)
        {
            // Returns the typed property when present and throws when it has another type.
            // Otherwise it returns a new empty ContainerPageProperty, so callers never get null.
            if (page.Property["ContainerPageProperty"] != null)
            {
                ContainerPageProperty containerPageProperty = page.Property["ContainerPageProperty"] as ContainerPageProperty;
                if (containerPageProperty == null)
                    throw new InvalidOperationException(string.Format("Invalid type for property '{0}' on page {1}. Expected {2}",
                                "ContainerPageProperty",
                                page.PageLink.ID, typeof(ContainerPageProperty).FullName));

                return containerPageProperty;
            }
            return new ContainerPageProperty();
        }

        /// <summary>
        /// Gets the last content data container.
        /// </summary>
        /// <returns></returns>
        internal static PageData GetLastContentDataContainer()
        {

            // Returns the last child of the content data container, in GetChildren order.
            PageReference contentDataContainer = ContainerManager.GetContentDataContainer();

            PageDataCollection pageDataCollection = DataFactory.Instance.GetChildren(contentDataContainer);

            // Get the last container
            if (pageDataCollection.Count > 0)
                return pageDataCollection[pageDataCollection.Count - 1];


            // With no children, a new ContentData container named by a fresh GUID is created. That
            // name isn't "[Content data container]", so CreateContainerPage keeps this parent.
            PageReference pageRef = ContainerManager.CreateContainerPage(contentDataContainer, PageReference.EmptyReference, ContainerCustomPageType.ContentData, (Guid.NewGuid()).ToString());
            return DataFactory.Instance.GetPage(pageRef);
        }

        /// <summary>
        /// Moves the shadow page.
        /// </summary>
        /// <param name="shadowPageLink">The shadow page link.</param>
        internal static void MoveShadowPage(PageReference shadowPageLink)
        {
            // Moves the page under ShadowPageManager's current data container; NoAccess on both
            // sides keeps access checks from blocking the move.
            DataFactory.Instance.Move(shadowPageLink, ShadowPageManager.Instance.CurrentPageDataContainer, AccessLevel.NoAccess, AccessLevel.NoAccess);
        }
        /// <summary>
        /// Moves the global function page.
        /// </summary>
        /// <param name="functionPageLink">The function page link.</param>
        internal static void MoveGlobalFunctionPage(PageReference functionPageLink)
        {

            // Calling GetGlobalFunctionContainer may first create the global function container if
            // it is missing.
            DataFactory.Instance.Move(functionPageLink, ContainerManager.GetGlobalFunctionContainer(), AccessLevel.NoAccess, AccessLevel.NoAccess);
        }

        /// <summary>
        /// An instance method, unlike the rest. It returns the configured link directly, with no
        /// cache and no check that the page exists.
        /// </summary>
        public PageReference GetGlobalRootContaner()
        {
            return Common.GlobalSettings.ConfigurationSettings.ExtensionDataPageLink;
        }

        /// <summary>
        /// Gets the extension data page.Upper level of the started point of the site root.
        /// </summary>
        /// <returns></returns>
        public static PageReference GetExtensionDataPage()
        {
            // Served from SpecialPageCache when set. On a miss the configured link is read, and it
            // is cached only once the page loads.
            PageReference extensionDataPage = Cache.ExtensionCacheManager.Instance.SpecialPageCache.ExtensionDataPage;
            if (PageReference.IsNullOrEmpty(extensionDataPage))
            {
                extensionDataPage = Common.GlobalSettings.ConfigurationSettings.ExtensionDataPageLink;
                if (!PageReference.IsNullOrEmpty(extensionDataPage))
                {
                    logger.Info("Find ExtensionDataPageLink: "+extensionDataPage.ToString());
                    try
                    {
                        PageData pd = DataFactory.Instance.GetPage(extensionDataPage);
                        if(pd!=null)
                            Cache.ExtensionCacheManager.Instance.SpecialPageCache.ExtensionDataPage = extensionDataPage;
                    }
                    catch (PageNotFoundException ex)
                    {
                        // When the configured page doesn't exist, the error is logged and the
                        // reference is still returned uncached, so the next call tries the load
                        // again.
                        logger.Error(ex.Message);
                    }
                }
                else
                    logger.Info("ExtensionDataPageLink is null or empty");
                
            }
            return extensionDataPage;
        }

        /// <summary>
        /// Gets the content page of the site root page
        /// </summary>
        /// <returns></returns>

        public static PageReference GetSiteRootContainer()
        {
            // The overloads without arguments all use the current site's start page.
            return GetSiteRootContainer(PageReference.StartPage);
        }
        public static PageReference GetSiteRootContainer(PageReference startPage)
        {
            // The site root container is the start page's shadow under the extension data page. It
            // shares ShadowPageCache, keyed by the start page, with GetShadowPage.
            PageReference siteRootContainer = Cache.ExtensionCacheManager.Instance.ShadowPageCache.Get(startPage);
            if (PageReference.IsNullOrEmpty(siteRootContainer))
            {
                lock (syncRoot)
                {
                    // The cache is read again inside the lock, so a thread that waited doesn't
                    // create a second container.
                    siteRootContainer = Cache.ExtensionCacheManager.Instance.ShadowPageCache.Get(startPage);
                    if (PageReference.IsNullOrEmpty(siteRootContainer))
                    {
                        PageReference extensionDataPage = GetExtensionDataPage();
                        siteRootContainer = GetShadowPage(extensionDataPage, startPage);
                        // Inserts even an empty result; GetShadowPage has already cached any
                        // non-empty one.
                        Cache.ExtensionCacheManager.Instance.ShadowPageCache.Insert(startPage, siteRootContainer);
                    }
                }
            }
            return siteRootContainer;
        }



        /// <summary>
        /// Gets the content data page.
        /// </summary>
        /// <returns></returns>
        public static PageReference GetContentDataContainer()
        {
            return GetContentDataContainer(PageReference.StartPage);
        }
        public static PageReference GetContentDataContainer(PageReference startPage)
        {
            // SpecialPageCache holds one ContentDataPage whatever startPage is, so after the first
            // success the argument is ignored.
            PageReference contentDataContainer = Cache.ExtensionCacheManager.Instance.SpecialPageCache.ContentDataPage;
            if (PageReference.IsNullOrEmpty(contentDataContainer))
            {
                lock (syncRoot)
                {
                    contentDataContainer = Cache.ExtensionCacheManager.Instance.SpecialPageCache.ContentDataPage;
                    if (PageReference.IsNullOrEmpty(contentDataContainer))
                    {
                        // Looks under the site root container first. On a miss CreateContainerPage
                        // puts this standard name under the current start page's site root
                        // container, even when a different startPage was passed.
                        contentDataContainer = GetContainerPage(GetSiteRootContainer(startPage), ContainerCustomPageType.ContentData, "[Content data container]");
                        if (!PageReference.IsNullOrEmpty(contentDataContainer))
                            Cache.ExtensionCacheManager.Instance.SpecialPageCache.ContentDataPage = contentDataContainer;
                    }
                }
            }
            return contentDataContainer;
        }

        /// <summary>
        /// Gets the global function page.
        /// </summary>
        /// <returns></returns>
        public static PageReference GetGlobalFunctionContainer()
        {
            return GetGlobalFunctionContainer(PageReference.StartPage);
        }

        public static PageReference GetGlobalFunctionContainer(PageReference startPage)
        {
            PageReference globalFunctionContainer = Cache.ExtensionCacheManager.Instance.SpecialPageCache.GlobalContainerPage;
            if (PageReference.IsNullOrEmpty(globalFunctionContainer))
            {
                lock (syncRoot)
                {
                    globalFunctionContainer = Cache.ExtensionCacheManager.Instance.SpecialPageCache.GlobalContainerPage;
                    if (PageReference.IsNullOrEmpty(globalFunctionContainer))
                    {
                        // Same double-checked pattern as the content data container. Only a
                        // non-empty result is cached, so a failure is retried on the next call.
                        globalFunctionContainer = GetContainerPage(GetSiteRootContainer(startPage), ContainerCustomPageType.GlobalFunction, "[Global function container]");
                        if (!PageReference.IsNullOrEmpty(globalFunctionContainer))
                            Cache.ExtensionCacheManager.Instance.SpecialPageCache.GlobalContainerPage = globalFunctionContainer;
                    }
                }
            }
            return globalFunctionContainer;
        }

        /// <summary>
        /// Gets the extension template holder page.
        /// </summary>
        /// <returns></returns>
        public static PageReference GetTemplateContainer()
        {
            return GetTemplateContainer(PageReference.StartPage);
        }

        public static PageReference GetTemplateContainer(PageReference startPage)
        {
            PageReference templateContainerPage = Cache.ExtensionCacheManager.Instance.SpecialPageCache.TemplateContainerPage;
            if (PageReference.IsNullOrEmpty(templateContainerPage))
            {
                lock (syncRoot)
                {
                    templateContainerPage = Cache.ExtensionCacheManager.Instance.SpecialPageCache.TemplateContainerPage;
                    if (PageReference.IsNullOrEmpty(templateContainerPage))
                    {
                        // Same pattern again. Its single cached template container also ignores
                        // startPage once it is set.
                        templateContainerPage = GetContainerPage(GetSiteRootContainer(startPage), ContainerCustomPageType.Template, "[Template container]");
                        if (!PageReference.IsNullOrEmpty(templateContainerPage))
                            Cache.ExtensionCacheManager.Instance.SpecialPageCache.TemplateContainerPage = templateContainerPage;
                    }
                }
            }
            return templateContainerPage;
        }
        #endregion

    }
}
