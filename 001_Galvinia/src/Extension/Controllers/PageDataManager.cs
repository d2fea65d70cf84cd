/*
 * Reads, writes and copies the Extension layout of pages, which is kept as a serialized string in
 * each page's "ExtensionPageProperty" property, and builds the web-control tree that renders it.
 * Load methods deserialize that string into SpecializedExtensionPageData, and save methods
 * serialize it back, clear the local specialized-data cache and save through DataFactory. Copy and
 * language-branch methods rebuild a target layout area by area, duplicating non-global content
 * function pages under the target's shadow page. Rendering recurses between
 * InitContentFunctionControl and InitContentAreaControl and passes a ref flag that reports when
 * the stored structure no longer matches what was rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Security;
using Galvinia.Extension.Common;
using EPiServer.DataAbstraction;
using EPiServer.Core;
using System.Web;
using Galvinia.Extension.UI;
using EPiServer;
using EPiServer.DataAccess;
using System.Data;
using Galvinia.Extension.UI.WebControls;
using System.IO;
using System.Web.UI;
using System.Web.Caching;
using Galvinia.Extension.SpecializedProperties;
using Galvinia.Extension.Core;
using Galvinia.Extension.Cache;
using EPiServer.PlugIn;
using Galvinia.Extension.Core.Personalization;
using System.Web.Script.Serialization;
using static Galvinia.Extension.Common.GlobalSettings;
using EPiServer.Composer.Configuration;

namespace Galvinia.Extension.Controllers
{
	/// <summary>
	/// Stateless helper: every member is static, and the only field is the shared logger.
	/// </summary>
	public class PageDataManager
	{
		/// <summary>
		/// Defaults useComposerWrapperCache to true, so a list already in the cache is reused and
		/// the database is read only on a miss.
		/// </summary>
		public static PageDefinitionCollection PageDefinitionList(Int32 pageTypeId)
		{
            return PageDataManager.PageDefinitionList(pageTypeId, true);
		}
        /// <summary>
        /// Gets the <see cref="PageDefinitionCollection"/> corresponding to this page.
        /// This method wraps the PageDefinition.List to add CacheManager functionality.
        /// </summary>
        /// <param name="pageTypeId">The ID of the page type.</param>
        /// <returns>The <see cref="PageDefinitionCollection"/> corresponding to the page defined by pageTypeId.</returns>
        public static PageDefinitionCollection PageDefinitionList(Int32 pageTypeId,
            Boolean useComposerWrapperCache)
        {
            // The per-page-type key lets each page type's definition list be cached and replaced
            // independently.
            String cachekey = ExtensionCacheManager.GetListPageDefinitionCacheKey(pageTypeId);
            ///To get all.
            String masterKey = "EP:PageDefinitionMaster";

            // The master entry is created here when it is missing, so the key dependency built
            // below has an existing entry to watch; removing the master entry drops every per-type
            // list that depends on it.
            Object cachedMaster = EPiServer.CacheManager.Get(masterKey);
            if (cachedMaster == null)
            {
                EPiServer.CacheManager.Add(masterKey, new PageDefinitionCollection());
            }

            PageDefinitionCollection list = null;

            // Cached path: the cached list is returned when present; otherwise PageDefinition.List
            // is read and stored under the per-type key, tied to the master entry.
            if (useComposerWrapperCache)
            {
                list = EPiServer.CacheManager.Get(cachekey) as PageDefinitionCollection;
                if (list == null)
                {
                    list = PageDefinition.List(pageTypeId);
                    CacheDependency dependency = new CacheDependency(new String[] { }, new String[] { masterKey });
                    EPiServer.CacheManager.RuntimeCacheAdd(cachekey, list, dependency);
                }
            }
            else
            {
                // Uncached path: the database is always read, and the result still overwrites the
                // cached entry, so later cached callers get this fresh list.
                list = PageDefinition.List(pageTypeId);
                CacheDependency dependency = new CacheDependency(new String[] { }, new String[] { masterKey });
                EPiServer.CacheManager.RuntimeCacheAdd(cachekey, list, dependency);
            }
            return list;
        }

        /// <summary>
        /// Get the short name of the page. The default page name prefix is removed.
        /// </summary>
        /// <param name="pageRef"></param>
        /// <returns></returns>
        public static string GetPageName(PageReference pageRef)
        {
            // GetPage errors, such as a missing page, propagate to the caller; TrimPrefix removes
            // the default name prefix from the loaded name.
            PageData page = DataFactory.Instance.GetPage(pageRef);

            return page.PageName.TrimPrefix();
        }

		/// <summary>
		/// Resolve the page version
		/// </summary>
		/// <param name="pageData"></param>
		/// <returns></returns>
		public static PageData ResolvePageVersion(PageData pageData)
		{		
			// Resolves against the branch the page instance was loaded in, not the page's master
			// branch.
			return PageDataManager.ResolvePageVersion(pageData, pageData.LanguageBranch);
		}
		
		/// <summary>
		/// Resolve the page version
		/// </summary>
		/// <param name="pageData"></param>
		/// <param name="languageBranch"></param>
		/// <returns></returns>
		public static PageData ResolvePageVersion(PageData pageData, string languageBranch)
		{
			PageReference pageRef = pageData.PageLink;
			
			if(pageRef.WorkID == 0)
			{
				pageRef = PageDataManager.ResolvePageVersion(pageRef, languageBranch);				
			}
			
			return pageData;
		}

		/// <summary>
		/// Resolve the page version
		/// </summary>
		/// <param name="pageLink"></param>
		/// <returns></returns>
		public static PageReference ResolvePageVersion(PageReference pageLink)
		{
			// Empty or null links short-circuit to EmptyReference without any database access.
			if(PageReference.IsNullOrEmpty(pageLink))
			{
				return PageReference.EmptyReference;
			}
			
			try
			{
			    // The page is loaded only to learn its master language branch, which then selects
			    // the version to resolve.
			    PageData page = DataFactory.Instance.GetPage(pageLink);
				return PageDataManager.ResolvePageVersion(pageLink, page.MasterLanguageBranch);
			}
            catch (PageNotFoundException ex)
            {
                // Only PageNotFoundException is caught and mapped to EmptyReference after logging;
                // any other exception propagates.
                logger.Error(ex.Message);

                return PageReference.EmptyReference;
            }
        }

		/// <summary>
		/// Resolve the page version
		/// </summary>
		/// <param name="pageLink"></param>
		/// <param name="languageBranch"></param>
		/// <returns></returns>
		public static PageReference ResolvePageVersion(PageReference pageLink, string languageBranch)
		{
			// Only links with WorkID 0, which name no particular version, are resolved; a link
			// that already names a version is returned unchanged.
			if(pageLink.WorkID == 0)
			{
                // Lookup order is the PageVersionCache, then the published version, then the last
                // entry of the version list. For example, a page with no published "en" version
                // and three listed versions resolves to the third entry.
                PageVersion version = ExtensionCacheManager.Instance.PageVersionCache.GetPublishVersion(pageLink, languageBranch);
                if (version == null)
                {
                    // An empty languageBranch selects the overloads without a language argument.
                    version = !String.IsNullOrEmpty(languageBranch) ? PageVersion.LoadPublishedVersion(pageLink, languageBranch) : PageVersion.LoadPublishedVersion(pageLink);
                    if (version == null)
                    {
                        PageVersionCollection versionCollect = !String.IsNullOrEmpty(languageBranch) ? PageVersion.List(pageLink, languageBranch) : PageVersion.List(pageLink);

                        if (versionCollect.Count > 0)
                        {
                            version = versionCollect[versionCollect.Count - 1];
                        }
                    }
                    // Only a found version is cached, so a page with no versions at all is looked
                    // up in the database again on the next call.
                    if (version != null)
                    {
                        ExtensionCacheManager.Instance.PageVersionCache.InsertPublishVersion(pageLink, languageBranch, version);
                    }
                }

                // When nothing is found, the original WorkID-0 link falls through and is returned.
                if (version != null)
                {
                    return version.ID;
                }
			}
			
			return pageLink;
		}

        /// <summary>
        /// Shared by all methods of the class for debug, info and error output.
        /// </summary>
        private static readonly Galvinia.Extension.Common.Logger logger = new Galvinia.Extension.Common.Logger(typeof(PageDataManager));

        /// <summary>
        /// Normally pageData.PageLink has the master information. This method for getting the page version for Extension control.
        /// </summary>
        /// <param name="pageLink"></param>
        /// <returns></returns>
        public static PageData GetPageByVersion(PageReference pageLink)
        {
            // The page cache is consulted first and keyed by the full link, so different WorkIDs
            // of the same page are cached separately.
            PageData page = ExtensionCacheManager.Instance.PageVersionCache.GetPage(pageLink);

            if (page == null)
            {
                try
                {
                    // On a cache miss the page is read from DataFactory and stored, so the next
                    // call for the same link is served from the cache.
                    page = DataFactory.Instance.GetPage(pageLink);
                    if (page != null)
                    {
                        ExtensionCacheManager.Instance.PageVersionCache.InsertPage(page);
                    }
                }
                catch (PageNotFoundException ex)
                {
                    // A missing page goes to the common error handler with no function control
                    // attached, and null is returned to the caller.
                    BaseContentFunction.CommonFunctionErrorHandler(null, ex.Message, ex);
                    return null;
                }
            }
            return page;
        }

		/// <summary>
		/// Init the Extension specialize data
		/// </summary>
		/// <param name="pageData"></param>
		public static SpecializedExtensionPageData InitializeSpecializedPageData(PageData pageData)
		{
			// Save with ForceCurrentVersion writes the initial data into the page's current
			// version instead of creating a new one.
			return PageDataManager.InitializeSpecializedPageData(pageData, SaveAction.Save | SaveAction.ForceCurrentVersion);
		}

		/// <summary>
		/// Init the Extension specialize data
		/// </summary>
		/// <param name="pageData"></param>
		/// <param name="action"></param>
		public static SpecializedExtensionPageData InitializeSpecializedPageData(PageData pageData, SaveAction action)
		{
			// The default specialized data is built from the page itself and is then persisted
			// into the page's hidden property.
			SpecializedExtensionPageData data = new SpecializedExtensionPageData(pageData);
					
			//save the page setting to db
			PageDataManager.SaveSpecializedPageData(pageData, data, action);

			//reload the pagedata , the clone is save to db and is the old data
			pageData = DataFactory.Instance.GetPage(pageData.PageLink);

            // The returned object is the one built in memory here, not a copy read back from the
            // database.
            return data;
		}

		/// <summary>
		/// Init the Extension specialize page struct
		/// </summary>
		/// <param name="pageLink"></param>
		public static SpecializedExtensionPageData InitializeSpecializedPageData(PageReference pageLink)
		{
			// Loads the page from its link and delegates to the PageData overload, so the default
			// save action applies.
			PageData pageData = DataFactory.Instance.GetPage(pageLink);

			return PageDataManager.InitializeSpecializedPageData(pageData);
		}

		/// <summary>
		/// load extension data structure from DB
		/// </summary>
		/// <param name="pageId">page id</param>
		/// <param name="workpageId">work page id</param>
		/// <returns></returns>
        [Obsolete("Use LoadSpecializedPageData(PageReference pageLink)", true)]
        public static SpecializedExtensionPageData LoadSpecializedPageData(Int32 pageId, Int32 workpageId)
        {
            // Obsolete as an error, so no code compiles against this overload; the body only
            // forwards a link built from the two IDs.
            return PageDataManager.LoadSpecializedPageData(new PageReference(pageId, workpageId));
        }

        /// <summary>
        /// load extension data structure from DB
        /// </summary>
        /// <param name="pageLink">page link</param>
        /// <returns></returns>
        public static SpecializedExtensionPageData LoadSpecializedPageData(PageReference pageLink)
		{
            // Returns null for an empty link, a page not found, a missing property or a null
            // property value; otherwise it returns the deserialized data.
            logger.Debug("Loading SpecializedExtensionPageData from page id=" + pageLink);
			
			SpecializedExtensionPageData data = null;

			if(PageReference.IsNullOrEmpty(pageLink))
			{
				return data;
			}

			PageData page = null;

			try
			{
			    page = DataFactory.Instance.GetPage(pageLink); 
				
				//Load extension data from hidden property
				PropertyData property = page.Property["ExtensionPageProperty"];
				
				// Both the property's presence and a non-null value are required before the raw
				// string is read through the page indexer.
				if(property != null && property.Value != null)
				{
					String rawdata = page["ExtensionPageProperty"] as String;
					
					logger.Debug("Value loaded SpecializedExtensionPageData" + rawdata);

					// Only PageNotFoundException is caught below, so a deserialization failure
					// propagates to the caller.
					return Serializer.Deserialize<SpecializedExtensionPageData>(rawdata);
				}
			}
			catch(PageNotFoundException)
            {
                // A missing page is logged and ends in the null return below rather than in an
                // exception.
                logger.Error("Could not load SpecializedExtensionPageData from page id=" + pageLink);
			}
			
			return data;
		}

        /// <summary>
        /// Same contract as the overload above, except the page is read in the given language
        /// branch through a LanguageSelector.
        /// </summary>
        internal static SpecializedExtensionPageData LoadSpecializedPageData(PageReference pageLink, String languageBranch)
        {
            logger.Debug("Loading SpecializedExtensionPageData from page id=" + pageLink + "in language=" + languageBranch);

            SpecializedExtensionPageData data = null;

            if (PageReference.IsNullOrEmpty(pageLink))
            {
                return data;
            }

            PageData page = null;

            try
            {
                page = DataFactory.Instance.GetPage(pageLink, new LanguageSelector(languageBranch));

                //Load extension data from hidden property
                PropertyData property = page.Property["ExtensionPageProperty"];

                if (property != null && property.Value != null)
                {
                    String rawdata = page["ExtensionPageProperty"] as String;

                    logger.Debug("Value loaded SpecializedExtensionPageData" + rawdata);

                    // Returns the data stored on that language branch, which can differ from the
                    // master branch's layout.
                    return Serializer.Deserialize<SpecializedExtensionPageData>(rawdata);
                }
            }
            catch (PageNotFoundException)
            {
                logger.Error("Could not load SpecializedExtensionPageData from page id=" + pageLink + "in language=" + languageBranch);
            }

            return data;
        }

        /// <summary>
        /// Save the extension specialize page data
        /// </summary>
        /// <param name="pageLink"></param>
        /// <param name="data"></param>
        public static PageReference SaveSpecializedPageData(PageReference pageLink, SpecializedExtensionPageData data)
        {
            // Plain Save, with no version flag, is used as the default action.
            return PageDataManager.SaveSpecializedPageData(pageLink, data, SaveAction.Save);
        }

        /// <summary>
        /// Save the extension specialize page data
        /// </summary>
        /// <param name="pageLink"></param>
        /// <param name="data"></param>
        /// <param name="saveAction"></param>
        public static PageReference SaveSpecializedPageData(PageReference pageLink, SpecializedExtensionPageData data, SaveAction saveAction)
        {
            // Link and action are logged at Info level, and the full data only at Debug level.
            logger.Info(String.Format("Save specialized page data: {0} , {1}", pageLink.ToString(), saveAction.ToString()));
            logger.Debug(data.ToString());

			PageReference pageLink_return = pageLink;
					
            // The page is loaded so that the PageData overload can clone and save it; when the
            // page is null, the input link is returned unchanged.
            PageData page = DataFactory.Instance.GetPage(pageLink);
			
			//page might not be found.
			if(page != null)
			{
				pageLink_return = PageDataManager.SaveSpecializedPageData(page, data, saveAction);
			}

            return pageLink_return;
		}
			
        /// <summary>
        /// Save the extension specialize page data: generic version and optimized for single-access
        /// </summary>
        /// <param name="pageData"></param>
        /// <param name="data"></param>
        /// <param name="saveAction"></param>
		public static PageReference SaveSpecializedPageData(PageData pageData, SpecializedExtensionPageData data, SaveAction saveAction)
		{

            // This overload does the actual work; the PageReference overload and the initializers
            // all end here.
            logger.Info(String.Format("Save specialized page data: {0} , {1}", pageData.PageLink.ToString(), saveAction.ToString()));
            logger.Debug(data.ToString());		
		
			// Pages from DataFactory may be read-only; a writable clone is made before the
			// property is assigned, and the clone is the instance that gets saved.
			if(pageData.IsReadOnly)
			{
				pageData = pageData.CreateWritableClone();
			}

			//Save extension data in hidden property
			pageData["ExtensionPageProperty"] = data.Serialize();

			//clear the local cache for lazy rendering
			ExtensionCacheManager.Instance.SpecializedDataCache.ClearLocal();

			// The property is written and the local specialized-data cache is cleared before the
			// save. AccessLevel.NoAccess requires no access level of the current user. The
			// returned reference names the saved version, which can differ from the input when the
			// action creates a new version.
			return DataFactory.Instance.Save(pageData, saveAction, AccessLevel.NoAccess);
		}

		/// <summary>
		/// Load the extension page data structure from DB. If not exist null is returned
		/// </summary>
		/// <param name="pageLink"></param>
        /// <returns></returns>
        public static ExtensionPageData LoadPageStruct(PageReference pageLink)
        {
            // Returns null for an empty link or when the page carries no specialized data or no
            // structure.
            if (PageReference.IsNullOrEmpty(pageLink))
            {
                return null;
            }
            
            SpecializedExtensionPageData data = PageDataManager.LoadSpecializedPageData(pageLink);
            if (data != null && data.ExtensionPageData != null)
            {
                // The link passed in, including its WorkID, is stamped on the returned structure,
                // so later saves can target the version it was read from.
                data.ExtensionPageData.PageLink = pageLink;
                return data.ExtensionPageData;
            }

			return null;
		}

        /// <summary>
        /// Language-aware counterpart of LoadPageStruct, built on the internal language overload of
        /// LoadSpecializedPageData.
        /// </summary>
        internal static ExtensionPageData LoadPageStruct(PageReference pageLink, String languageBranch)
        {
            if (PageReference.IsNullOrEmpty(pageLink))
            {
                return null;
            }

            SpecializedExtensionPageData data = PageDataManager.LoadSpecializedPageData(pageLink, languageBranch);
            if (data != null && data.ExtensionPageData != null)
            {
                data.ExtensionPageData.PageLink = pageLink;
                return data.ExtensionPageData;
            }

            return null;
        }

        /// <summary>
        /// Append the dynamically defined content function to corresponding content area
        /// </summary>
        /// <param name="extensionPage">Extension page data</param>
        /// <param name="pageTypeID">The page type id which owns the defined global functions</param>
        /// <param name="pageStruct">Extension page data struct</param>
        public static void AppendDynamicFunctionStruct(PageData extensionPage, Int32 pageTypeID, ExtensionPageData pageStruct)
        {
            // For a page that is not an Extension page, the method does nothing. It changes
            // pageStruct only in memory and does not save it.
            if (IsExtensionPage(extensionPage))
            {
                // Dynamic properties are listed for the page, including values it inherits from
                // ancestors.
                DynamicPropertyCollection allDynamicProps = DynamicProperty.ListForPage(extensionPage.PageLink);

                foreach (DynamicProperty dynaProps in allDynamicProps)
                {
                    PropertyData propData = dynaProps.PropertyValue;

                    // The cast below depends on this check; a dynamic property of any other
                    // definition is skipped.
                    if (PageTypeManager.IsExtensionDynamicContentProperty(propData.PageDefinitionID))
                    {
                        ExtensionDynamicContentProperty dynaContentProp = (ExtensionDynamicContentProperty)propData;

                        // Only dynamic content entries defined for the given page type are
                        // appended.
                        if (dynaContentProp.DynaContentInfo.PageTypeID == pageTypeID)
                        {
                            PageReference globalFunctionLink = new PageReference(dynaContentProp.DynaContentInfo.GlobalFunctionLink.PageID, dynaContentProp.DynaContentInfo.GlobalFunctionLink.WorkPageID);

                            // A page ID of 0 or less means no global function is configured, so
                            // the entry is skipped.
                            if (globalFunctionLink.ID > 0)
                            {
                                // The global function is loaded as seen from this page, using a
                                // reference built from the configured link.
                                ContentFunctionData functionData = ContentFunctionData.Load(extensionPage.PageLink, new ContentFunctionReference(globalFunctionLink));
                                
                                ExtensionGeneric.GlobalFunctionPosition position = dynaContentProp.DynaContentInfo.GlobalFunctionPosition;
                                String strAreaID = dynaContentProp.DynaContentInfo.ContentAreaID;

                                //append to the founded area
                                for (int index = 0; index < pageStruct.AreaCount; ++index)
                                {
                                    // Areas are matched by their string ID against the
                                    // ContentAreaID of the dynamic property.
                                    ContentAreaData area = pageStruct.ContentAreas[index];

                                    if (area.ID == strAreaID)
                                    {
                                        // Top inserts at index 0, ahead of the area's own
                                        // functions; any other position appends at the end.
                                        if (position == ExtensionGeneric.GlobalFunctionPosition.Top)
                                        {
                                            area.ContentFunctions.Insert(0, functionData);
                                        }
                                        else
                                        {
                                            area.ContentFunctions.Add(functionData);
                                        }
                                        // Only the first area with a matching ID receives the
                                        // function.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save the extension page data struct
        /// </summary>
        /// <param name="pageLink"></param>
        /// <param name="pageStruct"></param>
        /// <returns></returns>
        public static PageReference SavePageStruct(PageReference pageLink, ExtensionPageData pageStruct)
        {
            // Plain Save is the default action for the structure.
            return PageDataManager.SavePageStruct(pageLink, pageStruct, SaveAction.Save);
        }

		/// <summary>
		/// Save the extension page data struct
		/// </summary>
		/// <param name="pageLink"></param>
		/// <param name="pageStruct"></param>
		/// <param name="saveAction"></param>
		public static PageReference SavePageStruct(PageReference pageLink, ExtensionPageData pageStruct, SaveAction saveAction)
		{			
			// The existing specialized data is loaded first, so its other fields survive; only the
			// ExtensionPageData part is replaced before saving.
			SpecializedExtensionPageData data = PageDataManager.LoadSpecializedPageData(pageLink);
			data.ExtensionPageData = pageStruct;

			//save the Extension data
			return PageDataManager.SaveSpecializedPageData(pageLink, data, saveAction);
		}

		/// <summary>
		/// Copy a Extension page structure data from another page.
		/// </summary>
		/// <param name="sourcePageLink"></param>
		/// <param name="targetPageLink"></param>
		public static void CopyPageStructAndFunctions(PageReference sourcePageLink, PageReference targetPageLink)
		{
			// Convenience overload that discards the out flag.
			Boolean bSucceed = false;
			PageDataManager.CopyPageStructAndFunctions(sourcePageLink, targetPageLink, out bSucceed);
		}
		
		/// <summary>
		/// Copy a Extension page structure data from another page.
		/// </summary>
		/// <param name="sourcePageLink"></param>
		/// <param name="targetPageLink"></param>
		public static void CopyPageStructAndFunctions(PageReference sourcePageLink, PageReference targetPageLink, out Boolean success)
		{
			success = false;

			// Both structures are read from their pages before the checks, and a null structure on
			// either side ends the copy after logging.
			ExtensionPageData sourcePageStruct = PageDataManager.LoadPageStruct(sourcePageLink);
			ExtensionPageData targetPageStruct = PageDataManager.LoadPageStruct(targetPageLink);
 			
			// New copies of non-global content function pages are created under the target's
			// shadow page.
			PageReference targetShadowPageRef = ContainerManager.GetShadowLink(targetPageLink);

			if(sourcePageStruct == null)
			{
				logger.Error(String.Format("SourcePageData {0} contains empty or invalid Extension data", sourcePageLink.ToString()));
				return;
			}

			if(targetPageStruct == null)
			{
				logger.Error(String.Format("TargetPageData {0} contains empty or invalid Extension data", targetPageLink.ToString()));
				return;
			}

			// Clearing first means the target's old layout is replaced, not merged, with the
			// source's areas.
			targetPageStruct.ContentAreas.Clear();

			// Areas are rebuilt in source order, each through CopyContentArea, which copies its
			// functions and their nested areas.
			for(int ii = 0; ii < sourcePageStruct.AreaCount; ii++)
			{
				ContentAreaData area = sourcePageStruct.ContentAreas[ii];
								
				ContentAreaData area_new = CopyContentArea(sourcePageLink, targetPageLink, area, targetShadowPageRef);
				
				targetPageStruct.ContentAreas.Add(area_new);
			}

			// ForceCurrentVersion writes the rebuilt layout into the target's current version
			// instead of creating another version.
			SavePageStruct(targetPageLink, targetPageStruct, SaveAction.Save | SaveAction.ForceCurrentVersion);

			return;
		}

		/// <summary>
		/// Copy a Extension page structure data from another page.
		/// This method designed both for copying extension page and the new language extension page
		/// </summary>
		/// <param name="sourcePageLink"></param>
		/// <param name="targetPageLink"></param>
        internal static void CopyPageStructAndFunctions(PageReference sourcePageLink, PageReference targetPageLink, ExtensionPageData targetPageData)
        {
            // Unlike the public overload, this fills the supplied structure in memory and does not
            // save it; the caller persists it.
            ExtensionPageData sourcePageStruct = PageDataManager.LoadPageStruct(sourcePageLink);

            // The shadow page comes from the supplied structure's ShadowPageID rather than from
            // ContainerManager.
            PageReference targetShadowPageRef = new PageReference(targetPageData.ShadowPageID);

            if (sourcePageStruct == null)
            {
                logger.Error(String.Format("SourcePageData {0} contains empty or invalid Extension data", sourcePageLink.ToString()));
                return;
            }

            if (targetPageData == null)
            {
                logger.Error(String.Format("TargetPageData {0} contains empty or invalid Extension data", targetPageLink.ToString()));
                return;
            }

            // The supplied structure's areas are cleared, so its old layout is replaced by the
            // source's layout.
            targetPageData.ContentAreas.Clear();

            for (int ii = 0; ii < sourcePageStruct.AreaCount; ii++)
            {
                ContentAreaData area = sourcePageStruct.ContentAreas[ii];

                ContentAreaData area_new = CopyContentArea(sourcePageLink, targetPageLink, area, targetShadowPageRef);

                targetPageData.ContentAreas.Add(area_new);
            }
		}

		/// <summary>
		/// Copy a Extension page structure data from source content are.
		/// The content functions which are not in control of current user will be hiden otherwise copied.
		/// </summary>
		/// <param name="sourceArea"></param>
		private static ContentAreaData CopyContentArea(PageReference sourcePageLink, PageReference targetPageLink, ContentAreaData sourceArea, PageReference targetShadowPageRef)
		{
			// The new area keeps the source area's ID and description, so templates still find it
			// by ID.
			ContentAreaData newArea = new ContentAreaData(sourceArea.ID, sourceArea.Description);

			for(int jj = 0; jj < sourceArea.FunctionCount; jj++)
			{
				ContentFunctionData contentFunctionData = sourceArea.ContentFunctions[jj];

				// The source page link is stamped on the source function data because
				// CopyContentFunction reads it when copying that function's own nested areas.
				contentFunctionData.ExtensionPageLink = sourcePageLink;

				// The function page is fetched before copying, and a function whose page comes
				// back null is left out of the new area.
				PageData contentFunction = DataFactory.Instance.GetPage(contentFunctionData.ContentFunctionLink);
			
				if(contentFunction != null)
				{
					ContentFunctionData functionData = CopyContentFunction(contentFunctionData, targetPageLink, targetShadowPageRef);

                    newArea.ContentFunctions.Add(functionData);
				}
			}

			return newArea;
		}

        /// <summary>
        /// Non-global functions are duplicated as new pages under the target shadow page; global
        /// functions are referenced by ID and not duplicated. Nested areas are copied recursively
        /// in both cases through CopyContentArea.
        /// </summary>
        internal static ContentFunctionData CopyContentFunction(ContentFunctionData sourceContentFunctionData, PageReference targetPageLink, PageReference targetShadowPageRef)
        {
            ContentFunctionData target = null;

            // Data that is not yet loaded is loaded here so that its link, ACL and areas are
            // available.
            if (!sourceContentFunctionData.IsLoaded)
            {
                logger.Info("Load content function");
                sourceContentFunctionData.Load();
            }

            // Returns null when the function has no page link, even after loading.
            if (PageReference.IsNullOrEmpty(sourceContentFunctionData.ContentFunctionLink))
            {
                return null;
            }

            logger.Info(String.Format("{0}", sourceContentFunctionData.ContentFunctionLink.ToString()));
            logger.Info("Is global function:"+ sourceContentFunctionData.IsGlobal.ToString());

            if (!sourceContentFunctionData.IsGlobal)
            {
                // The copy below duplicates the function page under the shadow page, publishes it
                // and passes NoAccess for both access checks.
                logger.Info(String.Format("Copy content function {0}", sourceContentFunctionData.ContentFunctionLink.ToString()));
                logger.Debug(sourceContentFunctionData.ToString());
                //content function
                PageReference target_cf = DataFactory.Instance.Copy(sourceContentFunctionData.ContentFunctionLink,
                    targetShadowPageRef,
                    AccessLevel.NoAccess,
                    AccessLevel.NoAccess,
                    true,
                    false);

                // The new name is derived from the target page and the copied function page.
                string newPageName = ContentFunctionData.GetContentFunctionPageName(targetPageLink, target_cf);

                // The copy is reloaded as function data bound to the target page, so its areas and
                // properties can be set.
                target = ContentFunctionData.Load(targetPageLink, new ContentFunctionReference(target_cf));

                // Made writable before any property is changed.
                target.MakeWritable();

                // The source ACL is set on the in-memory page data and is also saved straight to
                // the new page's access list.
                target.FunctionPageData.ACL = sourceContentFunctionData.ACL;

                new PageAccessControlList(target.FunctionPageLink, sourceContentFunctionData.ACL).Save();

                target.FunctionPageData.PageName = newPageName;

                //crucial!!
                target.VisitorGroupContainerID = sourceContentFunctionData.VisitorGroupContainerID;

                logger.Info(String.Format("New copied content function {0}", targetPageLink.ToString()));
                logger.Debug(target.ToString());

                //inner content areas
                for (int ii = 0; ii < sourceContentFunctionData.AreaCount; ii++)
                {
                    // Each nested area is rebuilt from the source page's layout, and
                    // CopyContentArea calls back into this method, so the whole tree below the
                    // function is copied depth-first.
                    ContentAreaData newArea = CopyContentArea(sourceContentFunctionData.ExtensionPageLink, targetPageLink, sourceContentFunctionData.ContentAreas[ii], targetShadowPageRef);

                    target.ContentAreas.Add(newArea);
                }

                // Publish with ForceCurrentVersion stores the name, visitor group and new areas on
                // the copied page's current version.
                target.Save(SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            else
            {
                // Global functions are loaded by page ID alone, so the WorkID of the source link
                // is dropped. In this branch the object is not saved; the rebuilt areas are
                // carried only in memory.
                target = ContentFunctionData.Load(targetPageLink, new ContentFunctionReference(sourceContentFunctionData.ContentFunctionLink.ID));

                //crucial!!
                target.VisitorGroupContainerID = sourceContentFunctionData.VisitorGroupContainerID;

                //inner content areas
                for (int ii = 0; ii < sourceContentFunctionData.AreaCount; ii++)
                {
                    ContentAreaData newArea = CopyContentArea(sourceContentFunctionData.ExtensionPageLink, targetPageLink, sourceContentFunctionData.ContentAreas[ii], targetShadowPageRef);
                    target.ContentAreas.Add(newArea);
                }
            }

            return target;
        }

        /// <summary>
        /// Create a language branch based on Extension master language branch
        /// </summary>
        /// <param name="sourcePageLink"></param>
        /// <param name="targetLanguage"></param>
        /// <returns></returns>
        public static PageReference CreateLanguageBranch(PageReference sourcePageLink, string targetLanguage)
        {
            // Loads the source page and delegates to the PageData overload.
            PageData sourcePage = DataFactory.Instance.GetPage(sourcePageLink);
            return PageDataManager.CreateLanguageBranch(sourcePage, targetLanguage);
        }
		
		/// <summary>
		/// Create a language branch based on Extension master language branch
		/// </summary>
		/// <param name="sourcePage"></param>
		/// <param name="targetLanguage"></param>
		/// <returns></returns>
		public static PageReference CreateLanguageBranch(PageData sourcePage, string targetLanguage)
		{
			PageData targetPage = null;

			// Check whether the language branch exists 
			targetPage = DataFactory.Instance.GetPage(sourcePage.PageLink, new LanguageSelector(targetLanguage));
					
			//Create a new language branch corresponding to the active language
			if(targetPage == null)
			{
				// A new branch is created only when none exists for the target language.
				targetPage = DataFactory.Instance.CreateLanguageBranch(sourcePage.PageLink, new LanguageSelector(targetLanguage));
			}

            // The page returned by GetPage or CreateLanguageBranch may be read-only, so it is
            // cloned before the name is set.
            if (targetPage.IsReadOnly)
            {
                targetPage = targetPage.CreateWritableClone();

            }

            // The new branch takes the source branch's name.
            targetPage.PageName = sourcePage.PageName;

            // ForceNewVersion creates a fresh version, and its returned link is used as the copy
            // target, so the layout is written into that version.
            PageReference targetPageLink = DataFactory.Instance.Save(targetPage, SaveAction.Save | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
			
			//copy pagestruct and page function
			CopyPageStructAndFunctions(sourcePage.PageLink, targetPageLink);

			return targetPageLink;
		}
		
		/// <summary>
		/// Create a language branch based on Extension source language branch from source language to target language
		/// </summary>
		/// <param name="sourcePageLink">The link of the language branch exists</param>
		/// <param name="targetPageLink">The link of the language branch to create</param>
        /// <returns></returns>
        public static PageReference CreateLanguageBranch(PageReference sourcePageLink, String sourceLanguage,
			PageReference targetPageLink, String targetLanguage, bool forceCreate)
		{
			// Returns the target version link after copying, or EmptyReference when either the
			// source or the target page could not be obtained.
			PageData sourcePage = null;
			PageData targetPage = null;

			//compatible sourcelanguage is same as page link
			sourcePage = DataFactory.Instance.GetPage(sourcePageLink, new LanguageSelector(sourceLanguage));

			// The source link is resolved to the published or latest version in the source
			// language, so the layout is read from that version.
			sourcePageLink = PageDataManager.ResolvePageVersion(sourcePageLink, sourceLanguage);
						
			targetPage = DataFactory.Instance.GetPage(targetPageLink, new LanguageSelector(targetLanguage));

			// A missing target branch is created only when forceCreate is true; otherwise the
			// method ends with EmptyReference.
			if(targetPage == null && forceCreate == true)
			{
				targetPage = DataFactory.Instance.CreateLanguageBranch(targetPageLink, new LanguageSelector(targetLanguage));
            
				// The new branch is saved as a new version, and this save requires Create access
				// of the current user.
				targetPageLink = DataFactory.Instance.Save(targetPage, SaveAction.Save | SaveAction.ForceNewVersion, EPiServer.Security.AccessLevel.Create);
			}
			else if(targetPage != null)
			{
				// An existing target branch is resolved to its published or latest version before
				// the copy.
				targetPageLink = PageDataManager.ResolvePageVersion(targetPage.PageLink, targetLanguage);
			}

			//not null page
			if(sourcePage != null && targetPage != null)
			{
				//copy pagestruct and page function
                CopyPageStructAndFunctions(sourcePageLink, targetPageLink);

				return targetPageLink;
			}
			else
			{
				return PageReference.EmptyReference;
			}
		}

        /// <summary>
        /// Create a language branch based on Extension source language branch from source language to target language
        /// </summary>
        /// <param name="sourcePageLink">The link of the language branch exists</param>
        /// <param name="targetPageLink">The link of the language branch to create</param>
        /// <returns></returns>
        public static PageReference CreateLanguageBranch(PageReference sourcePageLink, string sourceLanguage,
            PageReference targetPageLink, string targetLanguage, bool forceCreate, string newPageName)
        {
            // Same flow as the five-argument overload, except that a created branch is named
            // newPageName and saved with plain Save and NoAccess.
            PageData sourcePage = null;
            PageData targetPage = null;

            sourcePage = DataFactory.Instance.GetPage(sourcePageLink, new LanguageSelector(sourceLanguage));

            sourcePageLink = PageDataManager.ResolvePageVersion(sourcePageLink, sourceLanguage);

            targetPage = DataFactory.Instance.GetPage(targetPageLink, new LanguageSelector(targetLanguage));

            if (targetPage == null && forceCreate == true)
            {
                targetPage = DataFactory.Instance.CreateLanguageBranch(targetPageLink, new LanguageSelector(targetLanguage));

                // The created branch may be read-only, so it is cloned before the name is set.
                if (targetPage.IsReadOnly)
                {
                    targetPage = targetPage.CreateWritableClone();
                }

                targetPage.PageName = newPageName;

                targetPageLink = DataFactory.Instance.Save(targetPage, SaveAction.Save, EPiServer.Security.AccessLevel.NoAccess);
            }
            else if (targetPage != null)
            {
                targetPageLink = PageDataManager.ResolvePageVersion(targetPage.PageLink, targetLanguage);
            }
            //not null page
            if (sourcePage != null && targetPage != null)
            {
                //copy pagestruct and page function
                CopyPageStructAndFunctions(sourcePageLink, targetPageLink);

                // The link returned is the saved branch or the resolved existing version that
                // received the copied layout.
                return targetPageLink;
            }
            else
            {
                return PageReference.EmptyReference;
            }
        }

		/// <summary>
		/// Initialize a ContentFunction
		/// </summary>
		/// <param name="viewMode"></param>
		/// <param name="page"></param>
		/// <param name="contentFunctionData"></param>
        /// <returns></returns>
        public static BaseContentFunction InitContentFunctionControl(Galvinia.Extension.Core.ExtensionGeneric.ViewMode viewMode,
            System.Web.UI.Page page,
			ContentFunctionData contentFunctionData)
		{
            // Public entry point with no page handler; the struct-changed result is discarded.
            Boolean notUsed = false;
            return InitContentFunctionControl(null, viewMode, page, contentFunctionData, ref notUsed);
		}

		/// <summary>
		/// Initialize a ContentFunction
		/// </summary>
		/// <param name="viewMode"></param>
		/// <param name="page"></param>
		/// <param name="contentFunctionData"></param>
        /// <returns></returns>
        internal static BaseContentFunction InitContentFunctionControl(ExtensionPageHandler extensionPageHandler,
            Galvinia.Extension.Core.ExtensionGeneric.ViewMode viewMode,
            System.Web.UI.Page page,
			ContentFunctionData contentFunctionData,
            ref Boolean fStructChanged)
		{
			// Starts as an empty placeholder, so the failure paths have a control to return.
			BaseContentFunction functionPage = new EmptyContentFunction();

			try
			{
                // The page must implement ICurrentPage; otherwise the cast throws and the general
                // catch below handles it.
                EPiServer.Web.PageExtensions.ICurrentPage currentPage = (EPiServer.Web.PageExtensions.ICurrentPage)page;

				//load the content function data
				Boolean loaded = contentFunctionData.IsLoaded || contentFunctionData.Load();

                // Logged after the load attempt, which short-circuits when the data is already
                // loaded.
                logger.Debug("Init content function control type=" + contentFunctionData.FunctionTypeID + " functionlink=" + contentFunctionData.ContentFunctionLink + " viewmode=" + viewMode);

				// The data counts as loaded if it was loaded before or if Load now succeeds.
				if(loaded)
				{
					// The loaded data can report its own structure change; the flag is only raised
					// here, never cleared.
					if(contentFunctionData.PageStructChanged)
					{
						fStructChanged = contentFunctionData.PageStructChanged;
					}

                    //no access or out of scheduling
                    if (!contentFunctionData.AccessFilter(viewMode))
                    {
                        // Filtered functions return null rather than a placeholder, and callers
                        // treat null as nothing to render.
                        logger.Info("No access or expired");
                        return null;
                    }

					// The control renders templateData. For a global function this becomes the
					// shared global data, while contentFunctionData keeps this placement's areas
					// and identity.
					ContentFunctionData templateData = contentFunctionData;
					
					//find the global function
					if(contentFunctionData.IsGlobal)
					{
                        logger.Info("Isglobal function");
						// The global function is loaded by page ID with this placement's visitor
						// group container.
						templateData = ContentFunctionData.LoadGlobalFunction(new ContentFunctionReference(contentFunctionData.ContentFunctionLink.ID), contentFunctionData.VisitorGroupContainerID);

                        // The placement takes the global function's page link so that later
                        // lookups point at the real function page.
                        contentFunctionData.FunctionPageLink = templateData.FunctionPageLink;
					}

					// The function's page type names the user control file that renders it.
					PageType functionPageType = PageType.Load(contentFunctionData.FunctionTypeID);

                    logger.Debug("Loading content function control.. " + functionPageType.FileName);

                    Control ctl = page.LoadControl(functionPageType.FileName);

                    // The cast gives null when the loaded control is not a BaseContentFunction.
                    functionPage = ctl as BaseContentFunction;

                    if (functionPage == null)
                    {
                        // A PartialCachingControl wraps a control with output caching, which this
                        // rendering path rejects by throwing.
                        PartialCachingControl cachingc = ctl as PartialCachingControl;
                        if (cachingc != null)
                        {
                            string pCacheMessage = "Cannot load control for content function {0}. The PartialCaching is enabled and Extension function doen's support Partial Caching. Override SetupCachePolicy() method to modify the caching for the content function.";
                            logger.Error(pCacheMessage);
                            pCacheMessage = String.Format(pCacheMessage, functionPageType.FileName);

                            functionPage = new EmptyContentFunction(pCacheMessage);

                            // This exception is caught by the general catch below, which replaces
                            // the control with an error placeholder.
                            throw new ExtensionException(pCacheMessage);
                        }
                    }

					// A control of any other type leaves functionPage null; setup is then skipped
					// and null is returned.
					if(functionPage != null)
					{
                        //can be empty. It is for edit
                        if (viewMode == ExtensionGeneric.ViewMode.ExtensionEditMode
                            || viewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode)
                        {
					        //if it is personalized function, get the PersonalizationData to contentfunction for initializing upcoming nested contentARea
					        if (contentFunctionData.IsPersonalization
					            && contentFunctionData.HasAccess(EPiServer.Security.PrincipalInfo.CurrentPrincipal, AccessLevel.Edit | AccessLevel.Publish))
					        {
					            // The property holds a JSON list of the visitor group containers
					            // defined in the personalization block.
					            PropertyData personalProp = contentFunctionData.Property["PersonalizationData"];

					            if (personalProp != null)
					            {
					                JavaScriptSerializer jss = new JavaScriptSerializer();
					                String visitorContainersInBlocks = personalProp.Value as String;

					                if (!String.IsNullOrEmpty(visitorContainersInBlocks))
					                {
					                    logger.Debug(String.Format("Synchronizing inner content functions with available visitor group containers of personalization block"));

					                    List<Galvinia.Extension.Core.Personalization.PersonalizationContainer> visitorContainersInBlock =
					                        jss.Deserialize<List<Galvinia.Extension.Core.Personalization.PersonalizationContainer>>(visitorContainersInBlocks);
					                    // A deferred query: each Contains call below enumerates
					                    // the containers again and builds the Guids anew.
					                    IEnumerable<Guid> containerIDs = from container in visitorContainersInBlock
					                                                     select new Guid(container.ContainerID);

                                        // Counts removals across both structures. For example,
                                        // with containers A and B in the block, a nested function
                                        // assigned to container C is removed.
                                        int nNumberOfRemove = 0;
					                    //remove the contentfunctions which are not in any visitor group container in block
					                    templateData.ContentAreas.ForEach(ca =>
					                    {
                                            // Editors who can edit and publish get nested
                                            // functions pruned when their container is no longer
                                            // in the block; the same rule is applied to the
                                            // placement's areas below.
                                            nNumberOfRemove += ca.ContentFunctions.RemoveAll(content => !containerIDs.Contains(content.VisitorGroupContainerID));
					                    });
					                    contentFunctionData.ContentAreas.ForEach(ca =>
					                    {
                                            nNumberOfRemove += ca.ContentFunctions.RemoveAll(content => !containerIDs.Contains(content.VisitorGroupContainerID));
					                    });

					                    //the total number of removed functions
					                    fStructChanged = nNumberOfRemove > 0;
					                }
					            }
					        }
					    }

						// Wires the page, the data to render and the view mode into the control
						// before it reports its areas.
						functionPage.CurrentPage = currentPage.CurrentPage;
						functionPage.ContentFunctionData = templateData;
						functionPage.ViewMode = viewMode;
						
						// The control itself reports which content areas it exposes.
						ContentAreaCollection areas = functionPage.GetAvailableContentAreas();

                        logger.Debug("Rendering nested areas count=" + areas.Count);

                        //Render all the content areas
						foreach(ExtensionContentArea area in areas)
						{
                            // The handler is optional here; when present it can cancel an area
                            // before it is initialized.
                            if (extensionPageHandler != null)
                            {
                                ExtensionPageEventArgs e = new ExtensionPageEventArgs();
                                e.ContentArea = area;
                                e.ContentFunction = functionPage;

                                extensionPageHandler.OnLoadContentArea(e);

                                if (e.Cancel)
                                {
                                    continue;
                                }
                            }

							// Areas are matched by ID in the placement's data, not in the template
							// data.
							ContentAreaData contentArea = contentFunctionData.GetContentAreaById(area.ID);

                            area.ViewMode = viewMode;

							// Existing area data recurses into InitContentAreaControl, which
							// initializes that area's nested functions.
							if(contentArea != null)
							{
								//init the content content area if it exists in the structure of the content function
                                PageDataManager.InitContentAreaControl(extensionPageHandler, viewMode, area, contentArea, functionPage, ref fStructChanged);
							}
							else
							{
								//create a new content area on the fly
								contentArea = new ContentAreaData(area.ID, area.Description);

							    contentFunctionData.ContentAreas.Add(contentArea);   //just in memory, not saved

							    // An area the control exposes but the data lacks is added in
							    // memory, and the structure is marked as changed.
							    fStructChanged = true;
							}
						}
					}
				}
				else
				{
                    //cannot loaded. may be deleted

                    //the container is completely removed. The shadow page of the global function should also been removed
					if(contentFunctionData.Anchor.Category == ExtensionGeneric.ContentFunctionInstanceCategory.Global)
					{
                        // Only functions anchored in the Global category are marked removed;
                        // InitContentAreaControl then drops them from the stored area data.
                        contentFunctionData.IsRemoved = true;
                        fStructChanged = true;
					}

                    // The function page link is put in the message to identify the missing
                    // function.
                    string errInfo = String.Format("Failed when loading function {0}. The function may have been deleted.", contentFunctionData.FunctionPageLink);
                    functionPage = new EmptyContentFunction(errInfo);

                    logger.Error(errInfo);

                    // A function that fails to load returns a placeholder carrying the message,
                    // not null.
                    return functionPage;
				}
			}
            catch (Exception ex)
            {
                // Any failure gives a placeholder control; the common handler decides whether the
                // exception is also rethrown.
                functionPage = new EmptyContentFunction("Error occurred while loading a ContentFunction");

                if (!BaseContentFunction.CommonFunctionErrorHandler(functionPage,
                    "Error occurred while loading a ContentFunction",
                    ex))
                {
                    throw;
                }
            }

			return functionPage;
        }

        /// <summary>
		/// Init ContentFunction of the dynamic defined ExtensionDynamicContentProperty .
		/// </summary>
		/// <param name="viewMode"></param>
		/// <param name="page"></param>
        /// <returns></returns>
        internal static void InitDynamicContentFunction(ExtensionPageHandler extensionPageHandler,
            Galvinia.Extension.Core.ExtensionGeneric.ViewMode viewMode,
            PageData page,
            ref Boolean fStructChanged)
        {
            try
            {
                logger.Info("Init dynamic content functions");

                // Dynamic properties are cached per page link. On a miss the collection is built
                // and cached, and an empty collection is cached too.
                DynamicPropertyCollection allDynamicProps = ExtensionCacheManager.Instance.DynamicPropertyCache.Get(page.PageLink);

                //nullable
                if (allDynamicProps == null)
                {
                    // Only Extension dynamic content definitions are considered.
                    List<PageDefinition> pageDefinitions = PageTypeManager.ListExtensionDynamicDefinition();
                    //init and cache
                    allDynamicProps = new DynamicPropertyCollection();
                    foreach(PageDefinition pageDefinition in pageDefinitions)
                    {
                        //must hv the property. Otherwise an ApplicationException will be thrown by next Load method
                        if (page.Property[pageDefinition.Name] != null)
                        {
                            // Loaded only for definitions that exist on the page, and a null
                            // result is skipped.
                            DynamicProperty tmp = DynamicProperty.Load(page.PageLink, pageDefinition.Name);

                            if (tmp != null)
                            {
                                allDynamicProps.Add(tmp);
                            }
                        }
                    }
                    ExtensionCacheManager.Instance.DynamicPropertyCache.Insert(page.PageLink, allDynamicProps);
                }

                foreach (DynamicProperty dynaProps in allDynamicProps)
                {
                    // The handler is used without a null check, so this method needs a non-null
                    // handler.
                    ExtensionPageEventArgs e = new ExtensionPageEventArgs(dynaProps);

                    // The handler can cancel each dynamic property before it is processed.
                    extensionPageHandler.OnLoadDynamicContentFunction(e);

                    if (e.Cancel)
                    {
                        continue;
                    }

                    logger.Info(String.Format("init dynamic function : {0}, {1}", dynaProps.PropertyValue.Name, dynaProps.Status.ToString()));

					// Unused properties are skipped. A Defined property carries the info directly,
					// while an Inherited one is read from the page that defines it.
					PropertyData propData = dynaProps.PropertyValue;

					if (dynaProps.Status != DynamicPropertyStatus.Unused)
					{
                        DynamicContentPropertyStruct dynaContentProp = new DynamicContentPropertyStruct();

                        if (dynaProps.Status == DynamicPropertyStatus.Defined)
                        {   
                            ExtensionDynamicContentProperty dynamicContentProp = (ExtensionDynamicContentProperty)propData;
                            // The cast is taken to match ExtensionDynamicContentProperty, as
                            // PageTypeManager.ListExtensionDynamicDefinition supplied the
                            // definitions.
                            dynaContentProp = dynamicContentProp.DynaContentInfo;
                        }
                        else if (dynaProps.Status == DynamicPropertyStatus.Inherited)
                        {
                            // For inherited values, the string value is read from the defining
                            // page and deserialized into the struct.
                            String propStrValue = DataFactory.Instance.GetPage(dynaProps.InheritedPageLink)[propData.Name].ToString();
                            dynaContentProp = dynaContentProp.Deserialize(propStrValue);
                        }

						// Applies only to non-empty entries defined for this page's type that name
						// a target area.
						if (!dynaContentProp.IsEmpty && dynaContentProp.PageTypeID == page.PageTypeID && dynaContentProp.ContentAreaID != null)
						{
                            // The area must exist among the handler's areas and a global function
                            // must be set (page ID above 0).
                            ExtensionContentArea area = extensionPageHandler.GetContentAreaById(dynaContentProp.ContentAreaID);

							if (area != null
                                && dynaContentProp.GlobalFunctionLink.PageID > 0)
							{
                                PageReference globalFunctionLink = new PageReference(dynaContentProp.GlobalFunctionLink.PageID, dynaContentProp.GlobalFunctionLink.WorkPageID);

                                ExtensionGeneric.GlobalFunctionPosition position = dynaContentProp.GlobalFunctionPosition;

                                BaseContentFunction function = null;
								try
								{
									// The global function is loaded with Guid.Empty as its visitor
									// group container.
									ContentFunctionData templateData = ContentFunctionData.LoadGlobalFunction(new ContentFunctionReference(globalFunctionLink.ID),
									    Guid.Empty);

                                    if (templateData != null)
                                    {
                                        // The global function goes through full control
                                        // initialization, including its nested areas, and is
                                        // marked as dynamic.
                                        function = InitContentFunctionControl(extensionPageHandler, viewMode, extensionPageHandler.Page, templateData, ref fStructChanged);
                                        if (function != null)
                                        {
                                            function.ContentFunctionData.IsDynamicFunction = true;
                                        }
                                    }
                                    else if (viewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode
                                        || viewMode == ExtensionGeneric.ViewMode.ExtensionEditMode)
                                    {
                                        //return a blank function tips editors to check
                                        String errInfo = String.Format("The global function from the dynamic property {0} may may have been deleted.", globalFunctionLink);
                                        logger.Debug(errInfo);
                                        function = new EmptyContentFunction(errInfo);
                                    }

                                    if (function != null)
                                    {
                                        // Top puts the function first among the area's controls;
                                        // otherwise it is appended.
                                        if (position == ExtensionGeneric.GlobalFunctionPosition.Top)
                                        {
                                            area.Controls.AddAt(0, function);
                                        }
                                        else
                                        {
                                            area.Controls.Add(function);
                                        }
                                    }

                                    //It must be behind of adding the global function to ExtensionContentArea.
                                    e = new ExtensionPageEventArgs(area, function);
                                    // The load event is raised after the function is added to the
                                    // area, and also when no function was created.
                                    extensionPageHandler.OnLoadContentFunction(e);
								}
                                catch (AccessDeniedException ex)
								{
									//could not load the content py ref
									logger.Error("InitDynamicContentFunction - current user has no read access", ex);
								}
                                catch (EPiServerException ex)
                                {
                                    // EPiServer errors are only logged, and the loop continues
                                    // with the next dynamic property.
                                    logger.Error(ex.Message);
                                }
							}
						}
					}
				}
            }
            catch (Exception ex)
            {
                // The outer catch lets the common handler decide whether the exception is
                // rethrown.
                if (!BaseContentFunction.CommonErrorHandler(typeof(PageDataManager),
                   "Error occurred while loading a dynamic ContentFunction",
                   ex))
                {
                    throw;
                }
            }
        }

		/// <summary>
		/// Init ContentAreaControl
		/// </summary>
		/// <param name="viewMode"></param>
		/// <param name="contentAreaControl"></param>
		/// <param name="contentArea"></param>
        internal static void InitContentAreaControl(ExtensionPageHandler extensionPageHandler,
            ExtensionGeneric.ViewMode viewMode,
            ExtensionContentArea contentAreaControl,
			ContentAreaData contentArea,
			BaseContentFunction parentContentFunction,
             ref Boolean fStructChanged)
		{
            // Renders each nested function of the area into its holder and afterwards removes
            // functions marked removed from the stored area data.
            logger.Debug("Init content area control id=" + contentArea.ID  + " viewmode=" + viewMode);
			
            List<ContentFunctionData> nestedFunctions = contentArea.ContentFunctions;

            logger.Debug("Rendering nested content functions count=" + nestedFunctions.Count);
			
			//personalization custom
            if (viewMode == ExtensionGeneric.ViewMode.ExtensionNormalMode
                || viewMode == ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode)
			{
				// Personalization filtering applies only in normal and version-preview modes, for
				// an area named PersonalizationArea (case-insensitive) inside a personalization
				// function.
				if (contentArea.ID.Equals("PersonalizationArea", StringComparison.OrdinalIgnoreCase)
					&& parentContentFunction != null && parentContentFunction.ContentFunctionData.IsPersonalization)
				{
					PropertyData personalProp = parentContentFunction.ContentFunctionData.Property["PersonalizationData"];

					if (personalProp != null
						&& !String.IsNullOrEmpty(personalProp.Value as String))
					{
						JavaScriptSerializer jss = new JavaScriptSerializer();
						VisitorGroupHelper vgHelper = new VisitorGroupHelper();

						String visitorContainersInBlocks = personalProp.Value as String;

						List<Galvinia.Extension.Core.Personalization.PersonalizationContainer> visitorContainersInBlock =
							jss.Deserialize<List<Galvinia.Extension.Core.Personalization.PersonalizationContainer>>(visitorContainersInBlocks);

						// Picks the container that matches the current principal's visitor groups.
						Core.Personalization.PersonalizationContainer container = PersonalizeFunctionManager.Instance.FindMatchedContainer(visitorContainersInBlock, vgHelper, PrincipalInfo.CurrentPrincipal);

						if (container != null)
						{
                            logger.Debug(String.Format("Init personalization function, matched group: {0}", container.ContainerID));
							
							Guid matchedId = new Guid(container.ContainerID);

							// Filters a new list, so the stored area keeps all its functions. For
							// example, three functions with two in the matched container render
							// two. Without a match, all are kept.
							nestedFunctions = nestedFunctions.Where(cf => cf.VisitorGroupContainerID == matchedId).ToList();

                            logger.Debug(String.Format("Init personalization function, number of matched content function: {0}", nestedFunctions.Count));
						}
					}
				}
			}

			//nested content functions
			for(int ii = 0; ii < nestedFunctions.Count; ii++)
            {                
				ContentFunctionData functionData = nestedFunctions[ii];

                logger.Debug(functionData.ToString());

                // True when the parent renders the configured global function edit page (WorkID
                // ignored), so editors there see the stored structure and not a reload.
                bool isViewingGlobalFunction = parentContentFunction != null
                    && parentContentFunction.CurrentPage != null
                    && ComposerSection.Instance.EditGlobalFunctionPageLink != null
                    && parentContentFunction.CurrentPage.PageLink.CompareToIgnoreWorkID(ComposerSection.Instance.EditGlobalFunctionPageLink);

                if (!isViewingGlobalFunction && functionData.IsGlobal && functionData.ContentAreas.Count > 0)
                {
                    //update content area structure if it was changed in old global function 
                    functionData = ContentFunctionData.LoadGlobalFunction(new ContentFunctionReference(functionData.ContentFunctionLink.ID),
                        functionData.VisitorGroupContainerID);
                }

                // Recursion: each nested function is initialized like a top-level one, so areas
                // inside it are rendered in turn.
                BaseContentFunction function = PageDataManager.InitContentFunctionControl(extensionPageHandler,
                    viewMode,
                    contentAreaControl.Page,
                    functionData,
                    ref fStructChanged);

                ExtensionPageEventArgs e = new ExtensionPageEventArgs(contentAreaControl, function);

                // With a handler, the event can cancel the function or replace it through
                // e.ContentFunction.
                if (extensionPageHandler != null)
                {
                    extensionPageHandler.OnLoadContentFunction(e);

                    if (e.Cancel)
                    {
                        continue;
                    }

                    function = e.ContentFunction;
                }

                if (function != null)
                {
                    // Index is the holder's control count before adding, so the first function
                    // added gets 0 and the next 1. Empty placeholders get an index but are not
                    // added.
                    function.Index = contentAreaControl.Holder.Controls.Count;

                    if (!(function is EmptyContentFunction))
                    {
                        contentAreaControl.Holder.Controls.Add(function);
                        logger.Info(String.Format("Add content function (index {0}) to content area: {1}", function.Index, contentAreaControl.ID));
                    }
                }
			}
			//remove sth. to keep data consistency
			for (int ii = nestedFunctions.Count - 1; ii >= 0; --ii)
			{
				// IsRemoved is set during initialization for failed Global-anchored functions;
				// only functions in the list that was rendered are checked.
				if(nestedFunctions[ii].IsRemoved)
				{
					// Removal changes the stored area data, and the raised flag marks the
					// structure as changed.
					contentArea.RemoveContentFunction(nestedFunctions[ii]);

					fStructChanged = true;
				}
			}
		}

        /// <summary>
        /// Generate the url link of a given page. This will also append necessary query string.
        /// </summary>
        /// <param name="pageData"></param>
        /// <param name="viewMode"></param>
        /// <returns></returns>
        public static string BuildExtensionPageLink(PageData pageData, ExtensionGeneric.ViewMode viewMode)
        {
	        // Builds the link with no extra query.
	        return PageDataManager.BuildExtensionPageLink(pageData, viewMode, String.Empty);
        }

        /// <summary>
        /// Generate the url link of a given page. This will also append necessary <paramref name="query"/>
        /// </summary>
        /// <param name="pageData"></param>
        /// <param name="viewMode"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static string BuildExtensionPageLink(PageData pageData,
			ExtensionGeneric.ViewMode viewMode,
			String query)
		{
		    // Seeded from the clock; its value is appended as DE_RND, so successive links differ.
		    Random r = new Random((int)DateTime.Now.Ticks);
		    // The page link is resolved to the published or latest version in the page's branch,
		    // and that reference is used for both id and DE_LNK.
		    String pageRefStr = ResolvePageVersion(pageData.PageLink, pageData.LanguageBranch).ToString();
		    string link = pageData.StaticLinkURL;

		    link = link.AppendQuery("id", pageRefStr);
		    link = link.AppendQuery("epslanguage", pageData.LanguageID);
		    link = link.AppendQuery("idkeep", System.Boolean.TrueString);
		    // The view mode is sent as the enum's integer value in decimal form.
		    link = link.AppendQuery("DE_VM", ((Int32)viewMode).ToString("D"));
		    link = link.AppendQuery("DE_LNK", pageRefStr);
		    link = link.AppendQuery("DE_RND", r.Next().ToString());

		    // The extra query is appended raw after '&', so it must be non-null, already encoded
		    // and without a leading '&', such as "a=1&b=2".
		    if (query.Length > 0)
		    {
		        link += "&" + query;
		    }

		    //normalize
		    string siteUrl = EPiServer.Configuration.Settings.Instance.SiteUrl.ToString();

		    if (siteUrl.EndsWith("/") && link.StartsWith("/"))
		    {
		        link = link.Substring(1);
		    }

		    UrlBuilder builder = new UrlBuilder(siteUrl + link);

		    // The builder is rewritten in place to its external form using UTF-8.
		    EPiServer.Global.UrlRewriteProvider.ConvertToExternal(builder, pageData.PageLink, System.Text.Encoding.UTF8);

		    link = builder.ToString();

		    // id is appended again after the rewrite, so the version reference is present in the
		    // final URL.
		    link = link.AppendQuery("id", pageRefStr);


		    // Edit and preview modes go through the secure-URL helper; normal mode keeps the URL
		    // as built.
		    switch (viewMode)
		    {
		        case ExtensionGeneric.ViewMode.ExtensionEditMode:
		        case ExtensionGeneric.ViewMode.ExtensionEditOnPageMode:
		        case ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode:
		            link = RequestUtilities.GetSecureUrlIfEnabled(link);
                    break;
		    }

		    return link;
		}

        /// <summary>
        /// Check if the specify page is a valid Extension page.
        /// </summary>
        /// <param name="pageData"></param>
        /// <returns></returns>
        public static bool IsExtensionPage(PageData pageData)
		{
			// A page counts as an Extension page if it carries the Extension property or if its
			// page type is an Extension type.
			return GetExtensionPageProperty(pageData) != null || PageTypeManager.IsExtensionPageType(pageData.PageTypeID);
        }

		/// <summary>
		/// Checks if the page is a Extension Page.
		/// </summary>
		/// <param name="pageLink"></param>
        /// <returns></returns>
        public static bool IsExtensionPage(PageReference pageLink)
		{	
			// Loads the page and applies the same two checks.
			PageData page = DataFactory.Instance.GetPage(pageLink);
			
			return IsExtensionPage(page);
		}

        /// <summary>
        /// Save the extension page data struct
        /// </summary>
        /// <param name="pageLink"></param>
        /// <param name="pageStruct"></param>
        /// <returns></returns>
        public static PageReference SaveExtensionPage(PageReference pageLink, ExtensionPageData pageStruct)
        {
            // Loads the page and saves with plain Save.
            PageData page = DataFactory.Instance.GetPage(pageLink);

            return SaveExtensionPage(page, pageStruct, SaveAction.Save);
        }

        /// <summary>
        /// Save the extension page data struct
        /// </summary>
        /// <param name="pageData"></param>
        /// <param name="pageStruct"></param>
        /// <returns></returns>
        public static PageReference SaveExtensionPage(PageData pageData, ExtensionPageData pageStruct)
        {
            return PageDataManager.SaveExtensionPage(pageData, pageStruct, SaveAction.Save);
        }

        /// <summary>
        /// Save the extension page data struct
        /// </summary>
        /// <param name="pageData"></param>
        /// <param name="pageStruct"></param>
        /// <param name="saveAction"></param>
        public static PageReference SaveExtensionPage(PageData pageData, ExtensionPageData pageStruct, SaveAction saveAction)
        {
            logger.Debug("Begin saving");
            logger.Debug("pageData.PageLink.ID: " + pageData.PageLink.ID);

            // Without the Extension property nothing is saved, and the page's own link is
            // returned.
            ExtensionPageProperty property = PageDataManager.GetExtensionPageProperty(pageData);

            if (property == null)
            {
                logger.Debug("property is null");
            }

            if (property != null)
            {
                SpecializedExtensionPageData data = PageDataManager.LoadSpecializedPageData(pageData.PageLink);

                logger.Debug("data.GetType(): " + data.GetType().ToString());

                // A page that has the property but no stored structure raises ExtensionException
                // instead of being initialized.
                if (data.ExtensionPageData == null)
                {
                    logger.Error("data.ExtensionPageData is null");
                    throw new ExtensionException("The page " + pageData.PageLink.ID + " does not " + "contain any ExtensionData. It it an Extension page and is it saved?");
                }

                logger.Debug("data.ExtensionPageData.ShadowPageID: " + data.ExtensionPageData.ShadowPageID.ToString());

                // The incoming structure is trimmed and takes the stored ShadowPageID, so this
                // path cannot change the shadow page.
                pageStruct.Trim();
                pageStruct.ShadowPageID = data.ExtensionPageData.ShadowPageID;
                data.ExtensionPageData = pageStruct;

                // With indexing enabled, the layout's index text is stored alongside it.
                if (ConfigurationSettings.IndexContent)
                {
                    data.ExtensionPageContent = data.ExtensionPageData.GetIndexText();
                }

                // The returned link names the version written by SaveSpecializedPageData.
                return PageDataManager.SaveSpecializedPageData(pageData.PageLink, data, saveAction);
            }

            logger.Debug("End of saving");

            return pageData.PageLink;
        }
          
        /// <summary>
        /// Update shadowpage id.
        /// Extension creates a shadow page on the fly when a content and its structure are saved.
        /// </summary>
        /// <param name="extensionPage">extension page</param>
        /// <param name="shadowPageLink">shadow page reference</param>
        public static void UpdateShadowPageID(PageData extensionPage, PageReference shadowPageLink)
		{
			// Load, change and save with ForceCurrentVersion, so the new shadow page ID lands in
			// the current version.
			ExtensionPageData pageStruct = PageDataManager.LoadPageStruct(extensionPage.PageLink);
			pageStruct.ShadowPageID = shadowPageLink.ID;
			PageDataManager.SavePageStruct(extensionPage.PageLink, pageStruct, SaveAction.Save | SaveAction.ForceCurrentVersion);
        }

		/// <summary>
		/// Update shadow guid.
		/// </summary>
		/// <param name="extensionPage">extension page</param>
		/// <param name="shadowPageLink">shadow page reference</param>
        public static void UpdateShadowGuid(PageData extensionPage, PageReference shadowPageLink)
		{
            // Nothing is saved when the page has no structure or the shadow page is not found.
            ExtensionPageData extensionPageStruct = PageDataManager.LoadPageStruct(extensionPage.PageLink);

            if (extensionPageStruct != null)
            {
                PageData shadowPage = DataFactory.Instance.GetPage(shadowPageLink);

                if (shadowPage != null)
                {
                    // The shadow page's GUID is recorded on the structure and saved into the
                    // current version.
                    extensionPageStruct.ShadowGuid = shadowPage.PageGuid;
                    PageDataManager.SavePageStruct(extensionPage.PageLink, extensionPageStruct, SaveAction.Save | SaveAction.ForceCurrentVersion);
                }
            }
		}

        /// <summary>
        /// Update extension page struct
        /// </summary>
        /// <param name="pageData"></param>
        /// <param name="pageStruct"></param>
        public static void UpdatePageStruct(PageData pageData, ExtensionPageData pageStruct)
        {
            // Unlike the save methods, this writes the serialized data into the property in memory
            // and does not save the page.
            logger.Info(String.Format("Update extension specialize data for page: {0}", pageData.PageLink.ToString()));
            logger.Debug("Input: " + pageStruct.ToString());

            pageStruct.Trim();

            SpecializedExtensionPageData data = PageDataManager.LoadSpecializedPageData(pageData.PageLink);

            ExtensionPageProperty property = PageDataManager.GetExtensionPageProperty(pageData);

            // ShadowPageID and Guid are taken from the stored data, and PageLink from the page, so
            // the caller's structure cannot change them.
            pageStruct.ShadowPageID = data.ExtensionPageData.ShadowPageID;
            pageStruct.Guid = data.ExtensionPageData.Guid;
            pageStruct.PageLink = pageData.PageLink;

            String indexContents = String.Empty;

            data.ExtensionPageData = pageStruct;

            // With indexing enabled, the index text is refreshed from the new structure.
            if (ConfigurationSettings.IndexContent)
            {
                indexContents = pageStruct.GetIndexText();
                data.ExtensionPageContent = indexContents;
            }

            if (property.IsReadOnly)
            {
                property = property.CreateWritableClone() as ExtensionPageProperty;
            }

            // Stores the serialized specialized data, including the new structure, as the property
            // value.
            property.Value = data.Serialize();
            
            logger.Debug("Output: " + property.Value);
        }

        /// <summary>
        /// Set a new page page name
        /// </summary>
        /// <param name="page"></param>
        /// <param name="newName"></param>
        public static PageReference Rename(PageData page, string newName)
        {
            // The writable clone, not the original instance, receives the name and is saved.
            if (page.IsReadOnly)
            {
                page = page.CreateWritableClone();
            }

            page.PageName = newName;

            // Saved into the current version through the save overload without an access level
            // argument.
            return DataFactory.Instance.Save(page, SaveAction.Save | SaveAction.ForceCurrentVersion);
        }

        /// <summary>
        /// Set a new page page name
        /// </summary>
        /// <param name="pageLink"></param>
        /// <param name="newName"></param>
        public static PageReference Rename(PageReference pageLink, string newName)
        {
            // Loads the page and delegates to the PageData overload.
            PageData page = DataFactory.Instance.GetPage(pageLink);

            return Rename(page, newName);
        }

        /// <summary>
		/// List the templates for create a page
		/// </summary>
		/// <returns></returns>
        [Obsolete("Use the method TemplateManager.ListTemplatesForCreate()", true)]
        public static DataSet ListTemplatesForCreate(PageReference pageLink)
        {
            // Obsolete stubs marked as errors do nothing and return null, false or EmptyReference;
            // no code compiles against them.
            return null;
        }

        /// <summary>
        /// List templates which bind to the EpiServer4 PageType
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.ListTemplatesAll()", true)]
        public static DataSet ListTemplatesAll()
        {
            return null;
        }

        /// <summary>
        /// List all the Extension page templates.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.ListExtensionTemplates()", true)]
        public static PageDataCollection ListExtensionTemplates()
        {
            return null;
        }

		/// <summary>
		/// Delete a template
		/// </summary>
		/// <param name="templateLink"></param>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.DeleteTemplate()", true)]
        public static Boolean DeleteTemplate(PageReference templateLink)
        {
            return false;
        }

        /// <summary>
        /// SaveAs to Template Page
        /// </summary>
        /// <param name="pageLink"></param>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.SaveAsTemplatePage()", true)]
        public static PageReference SaveAsTemplatePage(PageReference pageLink,
            String name,
            String desc,
            String iconUrl,
            Boolean enabled)
        {
            return PageReference.EmptyReference;
        }
        /// <summary>
        /// Get the Template Page setting
        /// </summary>
        /// <param name="pageData"></param>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.GetTemplatePageSetting()", true)]
        public static TemplatePageSetting GetTemplatePageSetting(PageData pageData)
        {
            return null;
        }

        /// <summary>
        /// Update the template page. save to extensiontemplate table
        /// </summary>
        /// <param name="pageData"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="iconUrl"></param>
        /// <param name="enabled"></param>
        /// <returns>status</returns>
        [Obsolete("Use the method TemplateManager.UpdateTemplatePage()", true)]
        public static PageReference UpdateTemplatePage(PageData pageData,
            String name,
            String description,
            String iconUrl,
            Boolean enabled)
        {
            return PageReference.EmptyReference;
        }

        /// <summary>
        /// Create a page from a template
        /// </summary>
        /// <param name="parentLink"></param>
        /// <param name="templateID">id of extensiontemplate</param>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.CreatePageFromTemplate()", true)]
        public static PageReference CreatePageFromTemplate(PageReference parentLink, Int32 templateID)
        {
            return PageReference.EmptyReference;
        }

        /// <summary>
        /// Clear all the page template status.
        /// pagestruct.IsTemplatePage = false;
		///	pagestruct.IsTemplateHolderPage = false; 
        /// </summary>
        /// <param name="pageLink"></param>
        [Obsolete("Use the method TemplateManager.ClearTemplateStatus()", true)]
        internal static void ClearTemplateStatus(PageReference pageLink)
        {
        }

        /// <summary>
        /// Checks if the page is the Template holder.
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.IsTemplateHolderPage()")]
        public static Boolean IsTemplateHolderPage(PageData page)
        {
            // Obsolete without the error flag, so these forwarders still compile and delegate to
            // TemplateManager.
            return TemplateManager.IsTemplateHolderPage(page);
        }

        /// <summary>
        /// Checks if the page is the Template holder.
        /// </summary>
        /// <param name="pageLink"></param>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.IsTemplateHolderPage()")]
        public static Boolean IsTemplateHolderPage(PageReference pageLink)
        {
            return TemplateManager.IsTemplateHolderPage(pageLink);
        }

        /// <summary>
        /// Checks if the page is the Template.
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        [Obsolete("Use the method TemplateManager.IsTemplatePage()")]
        public static Boolean IsTemplatePage(PageData page)
        {
            return TemplateManager.IsTemplatePage(page);
        }

        public static Boolean IsContainerPage(PageData pageData)
        {
            // A container page is identified only by its page type ID matching ContainerPageType.
            return (PageTypeManager.ContainerPageType.ID == pageData.PageTypeID);
        }

        public static Boolean IsContainerPage(PageReference pageLink)
        {
            PageData page = DataFactory.Instance.GetPage(pageLink);
            return IsContainerPage(page);
        }

        public static ExtensionPageProperty GetExtensionPageProperty(PageReference pageLink)
        {
            PageData page = DataFactory.Instance.GetPage(pageLink);

            return GetExtensionPageProperty(page);
        }

        /// <summary>
        /// Returns null when the property is missing or is not an ExtensionPageProperty.
        /// </summary>
        public static ExtensionPageProperty GetExtensionPageProperty(PageData page)
        {
            if (page.Property["ExtensionPageProperty"] != null)
            {
                return page.Property["ExtensionPageProperty"] as ExtensionPageProperty;
            }
            return null;
        }

        /// <summary>
        /// Load the specify rootLink data struct from DB, then cache it.
        /// </summary>
        /// <param name="rootLink"></param>
        public static SpecializedExtensionCommonData LoadSpecializedCommonData(PageReference rootLink)
        {
            // All callers share one data page from ContainerManager; rootLink is checked for
            // emptiness and passed to the save method, which does not use it.
            if (PageReference.IsNullOrEmpty(rootLink))
            {
                return null;
            }

            PageReference extensionPage = ContainerManager.GetExtensionDataPage();

            if (extensionPage == null)
            {
                return null;
            }

            // The cache is keyed by the data page, and a cached entry is returned without any
            // database read.
            SpecializedExtensionCommonData data = ExtensionCacheManager.Instance.SpecializedDataCache.GetSpecializedExtensionCommonData(extensionPage);

            if (data == null)
            {
                PageData page = DataFactory.Instance.GetPage(extensionPage);

                ContainerPageProperty property = ContainerManager.GetContainerPageProperty(page);
                // Stored data lives in the container page settings of the data page.
                if (property != null && property.ContainerPageSettings != null)
                {
                    data = Serializer.Deserialize<SpecializedExtensionCommonData>(property.ContainerPageSettings.SpecializedData);
                }
                // With nothing stored, default data is created and saved at once, so the first
                // read writes and publishes the data page.
                if (data == null)
                {
                    data = new SpecializedExtensionCommonData();
                    SaveSpecializedCommonData(rootLink, data);
                }

                // The loaded or newly created data is cached under the data page.
                ExtensionCacheManager.Instance.SpecializedDataCache.StoreSpecializedExtensionCommonData(extensionPage, data);
            }

            return data;
        }


        /// <summary>
        /// Uses the start page as rootLink.
        /// </summary>
        public static SpecializedExtensionCommonData LoadSpecializedCommonData()
        {
            return PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
        }

        public static void SaveSpecializedCommonData(PageReference rootLink, SpecializedExtensionCommonData data)
        {
            PageReference extensionPage = ContainerManager.GetExtensionDataPage();

            // A read-only page is cloned, and the clone is the instance that is saved.
            PageData page = DataFactory.Instance.GetPage(extensionPage);
            
            if(page.IsReadOnly)
            {
                page = page.CreateWritableClone();
            }

            ContainerPageProperty property = ContainerManager.GetContainerPageProperty(page);
            // The settings are serialized into the container property, saved through the property,
            // and then the page is published into its current version.
            property.ContainerPageSettings.SpecializedData = data.Serialize();
            property.SaveContainerPageSettings();

            DataFactory.Instance.Save(page, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

            // The cache entry is removed after the save, so the next load reads the stored data
            // again.
            ExtensionCacheManager.Instance.SpecializedDataCache.Remove(extensionPage);
        }

        public static ExtensionGeneric.ErrorHandlingLevel GetErrorHandlingLevel()
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (data != null)
            {
                return data.ErrorHandlingLevel;
            }
            else
            {
                // Without common data the level falls back to AlwaysShow.
                return ExtensionGeneric.ErrorHandlingLevel.AlwaysShow;
            }
        }

        public static void SetErrorHandlingLevel(ExtensionGeneric.ErrorHandlingLevel level)
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (data != null)
            {
                // Load, change and save: each call writes and publishes the shared data page.
                data.ErrorHandlingLevel = level;

                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, data);
            }
            else
            {
                // Only logged when no common data could be loaded, and nothing is saved.
                logger.Error("Error when saving ErrorHandleLevel");
            }
        }

        public static void SetAllowedProperties(String allowedProperties)
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (data != null)
            {
                // Same load, change and save pattern, applied to the allowed edit properties.
                data.AllowedPropertiesForEdit = allowedProperties;

                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, data);
            }
            else
            {
                logger.Error("Error when saving SetAllowedProperties");
            }
        }

        public static void SetAllowedBuildinProperties(String allowedBuildinProperties)
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (data != null)
            {
                // Same pattern for the allowed built-in edit properties.
                data.AllowedBuildinPropertiesForEdit = allowedBuildinProperties;

                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, data);
            }
            else
            {
                logger.Error("Error when saving SetAllowedBuildinProperties");
            }
        }

        internal static PageData GetFetchedPageData(PageData page)
        {
            // Acts only when the page's shortcut type property holds 4. The fetched page replaces
            // this page only when its link is set, this page has no inner content functions, and
            // the fetched page exists with the same page type.
            if (page.Property["PageShortcutType"] != null && page.Property["PageShortcutType"].Value != null
                && (Int32)(page.Property["PageShortcutType"].Value) == 4)
            {
                PageReference fetchedLink = page["PageShortcutLink"] as PageReference;

                if (!PageReference.IsNullOrEmpty(fetchedLink))
                {
                    // Fetching applies only when this page has no content functions of its own.
                    List<ContentFunctionData> allFunctions = Global.GetAllInnerContentFunctions(page.PageLink, true);

                    if (allFunctions.Count == 0)   //If Extension local content is empty
                    {
                        PageData fetchedPage = DataFactory.Instance.GetPage(fetchedLink);

                        if (fetchedPage != null)
                        {
                            if (fetchedPage.PageTypeID != page.PageTypeID)
                            {
                                String errorMessage = "The Extension page {0} is configured to fetch data from page {1}, but the target page doesn't have the same type of the original page.";
                                logger.Error(String.Format(errorMessage, page.PageLink.ToString(), fetchedLink.ToString()));

                                // A type mismatch is logged, and the original page is returned.
                                return page;
                            }

                            logger.Debug(String.Format("Fetch data from page: {0}", fetchedLink.ToString()));

                            return fetchedPage;
                        }
                    }
                }
            }

            return page;
        }

        /// <summary>
        /// Copy a page, it could be copy and publish simultaneously.
        /// This overrides the original copy and initializes the Extension data into DB.
        /// </summary>
        /// <param name="sourcePageLink">Extension page, which needs to be copied</param>
        /// <param name="destinationPageLink">Page that we want destination page to be placed below</param>
        /// <param name="requiredSourceAccess">Required access on destinationPage based on user</param>
        /// <param name="requiredDestinationAccess">Required access on destinationPage</param>
        /// <param name="publishOnDestination">True if the new page should be published</param>
        /// <param name="allowThreading">If. false copy will execute in main thread.</param>
        /// <returns>Page link of the copied page.</returns>
        public static PageReference Copy(PageReference sourcePageLink,
            PageReference destinationPageLink,
            AccessLevel requiredSourceAccess,
            AccessLevel requiredDestinationAccess,
            bool publishOnDestination,
            bool allowThreading)
        {
            // The copy is done by DataFactory; the extra Extension steps below run only when there
            // is no current HttpContext.
            PageReference target = DataFactory.Instance.Copy(sourcePageLink, destinationPageLink, requiredSourceAccess, requiredDestinationAccess, publishOnDestination, allowThreading);

            //Copy will not copy the extension special data into the Extension page, if it is not executed in a HttpContext
            if (HttpContext.Current == null)
            {
                PageData page = DataFactory.Instance.GetPage(target).CreateWritableClone();
                // The copied page first gets default specialized data written into its current
                // version.
                SpecializedExtensionPageData data = new SpecializedExtensionPageData(page);
                SaveSpecializedPageData(target, data, SaveAction.Save | SaveAction.ForceCurrentVersion);

                // Then the source layout is copied onto the new page, duplicating its non-global
                // functions under the new page's shadow page.
                CopyPageStructAndFunctions(sourcePageLink, target);

                // The page is read again, so the save keeps the extension data just stored.
                page = DataFactory.Instance.GetPage(target).CreateWritableClone();
                // The saved page instance is the one read after the layout copy.
                DataFactory.Instance.Save(page, SaveAction.Save | SaveAction.ForceCurrentVersion);
            }

            return target;
        }
	}
}
