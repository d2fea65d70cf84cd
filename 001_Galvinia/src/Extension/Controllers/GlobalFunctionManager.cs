/*
 * Identifies, lists, creates, updates and deletes global functions. A content function counts as
 * global when its page sits directly under the site's global function container, or when its
 * extension property carries the Global category. Listing goes through the global function cache,
 * and the create and update methods clear that cache afterwards so the next ListGlobalFunctions
 * call rebuilds it from the container's children. Creation copies an existing function into the
 * container, then runs the same update path as editing, which sets name, description, language,
 * visibility and categories and publishes the page. UpdateNestedGlobalFunction replaces nested
 * functions that are not yet site-global with copies placed in the container.
 */
using System;
using System.Collections.Generic;
using Galvinia.Extension.Core;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Filters;
using EPiServer;
using EPiServer.Security;
using EPiServer.Web;
using System.Collections;
using System.Web.UI;
using System.Web;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Common;
using static Galvinia.Extension.Common.GlobalSettings;
using Galvinia.Extension.SpecializedProperties;

namespace Galvinia.Extension.Controllers
{
    public class GlobalFunctionManager
    {
        private static readonly Logger logger = new Logger(typeof(GlobalFunctionManager));
        
        public static bool IsGlobalFunction(PageReference pageLink)
        {
            if (PageReference.IsNullOrEmpty(pageLink))
            {
                return false;
            }
            try
            {
                // The page is fetched by ID alone, so a versioned reference resolves to the page's
                // current version rather than the given work version.
                PageData page = DataFactory.Instance.GetPage(new PageReference(pageLink.ID));
                return IsGlobalFunction(page);
            }
            catch (PageNotFoundException ex)
            {
                // A missing page is reported through the shared function error handler and treated
                // as not global instead of being rethrown.
                BaseContentFunction.CommonFunctionErrorHandler(null, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// A page parented by the container counts as global without looking at its property.
        /// Otherwise the extension function property must exist, must have settings, and must have
        /// the Global type.
        /// </summary>
        public static bool IsGlobalFunction(PageData page)
        {
            if (IsSiteGlobalFunction(page))
            {
                return true;
            }

            ExtensionFunctionProperty eFuncProp = ContentFunctionDataManager.GetExtensionFunctionProperty(page);

            return eFuncProp != null
                && eFuncProp.ContentFunctionSettings != null
                && eFuncProp.ContentFunctionSettings.Type == ExtensionGeneric.ContentFunctionInstanceCategory.Global;
        }

        public static bool IsSiteGlobalFunction(PageData page)
        {
            if (page == null)
            {
                return false;
            }
            // Only the parent ID is compared with the container resolved from the start page, so a
            // function nested deeper inside the container is not site-global.
            return ContainerManager.GetGlobalFunctionContainer(PageReference.StartPage).ID == page.ParentLink.ID;
        }

        public static bool IsEditGlobalFunctionPage(Page page)
        {
            if (page == null)
            {
                return false;
            }

            // Matches on the base type's full name because ASP.NET compiles each page into a
            // generated subclass of its code-behind class. The base type is therefore the
            // code-behind class itself.
            return "Galvinia.Extension.UI.Edit.EditGlobalFunction".Equals(page.GetType().BaseType.FullName);
        }

        public static IList<ContentFunctionData> ListGlobalFunctions()
        {
            // A null result means nothing is cached yet and triggers a rebuild. A cached empty
            // list is returned as it is.
            List<ContentFunctionData> result = Global.CacheManager.GlobalFunctionCache.LoadList();

            if (result == null)
            {

                PageReference globalContainer = ContainerManager.GetGlobalFunctionContainer(PageReference.StartPage);
                result = new List<ContentFunctionData>();
                foreach (PageData pg in DataFactory.Instance.GetChildren(globalContainer))
                {
                    // Only children of an extension function type are considered. Among those,
                    // functions that fail to load, whose category is not Global, or that are
                    // flagged NeverUsed are left out.
                    if (ContentFunctionTypeManager.IsExtensionFunctionType(pg.PageTypeID))
                    {
                        ContentFunctionData cfd = ContentFunctionData.LoadGlobalFunction(new ContentFunctionReference(pg.PageLink), Guid.Empty);

                        if (cfd != null && cfd.FunctionType == ExtensionGeneric.ContentFunctionInstanceCategory.Global && !cfd.NeverUsed)
                        {
                            result.Add(cfd);
                        }
                    }
                }

                PageData pageData = DataFactory.Instance.GetPage(globalContainer);
                // The container's PageChildOrderRule value is parsed by name into FilterSortOrder.
                // Only the alphabetical rule reorders the list, using culture-sensitive CompareTo
                // on the global function names, so "Banner" comes before "Footer". Any other rule
                // keeps the order from GetChildren.
                FilterSortOrder sortOrder = (FilterSortOrder)Enum.Parse(typeof(FilterSortOrder), pageData["PageChildOrderRule"].ToString());
                if (sortOrder == FilterSortOrder.Alphabetical)
                {
                    result.Sort(delegate(ContentFunctionData f1, ContentFunctionData f2)
                    {
                        return f1.GlobalFunction.Name.CompareTo(f2.GlobalFunction.Name);
                    });
                }

                // The rebuilt list is cached, even when empty, so later calls skip the container
                // scan until an update or creation clears the cache.
                Global.CacheManager.GlobalFunctionCache.AddList(result);

            }


            return result;
        }

        public static IList<ContentFunctionData> ListAvailableGlobalFunctions()
        {
            // ToList yields a List<T>, which lets Load below cast the result and call Find on it.
            IEnumerable<ContentFunctionData> availableFunc =
                 from gf in ListGlobalFunctions() where gf.NeverUsed == false select gf;

            return availableFunc.ToList();
        }

        public static bool IsExist(string name)
        {
            // Names are compared after upper-casing both sides, so "News" and "NEWS" count as the
            // same name. The name argument must not be null.
            IEnumerable<ContentFunctionData> existFuncs = from gf in ListAvailableGlobalFunctions()
                                                          where gf.GlobalFunction.Name.ToUpper().Equals(name.ToUpper())
                                                          select gf;

            return existFuncs.ToList().Count > 0;
        }

        public static bool IsExist(string name, ContentFunctionReference functionLink)
        {
            // Same check, but the function with the given page ID is ignored. Keeping a function's
            // own current name while editing it is therefore not reported as a duplicate.
            IEnumerable<ContentFunctionData> existFuncs = from gf in ListAvailableGlobalFunctions()
                                                          where gf.GlobalFunction.Name.ToUpper().Equals(name.ToUpper())
                && gf.FunctionPageLink.ID != functionLink.ID
                                                          select gf;

            return existFuncs.ToList().Count > 0;
        }

        public static ContentFunctionData Load(ContentFunctionReference functionLink)
        {
            // Returns null when no available global function has that page ID. Only IDs are
            // compared, so the version in the reference does not matter.
            return (ListAvailableGlobalFunctions() as List<ContentFunctionData>)
                        .Find(delegate(ContentFunctionData function)
                        {
                            return function.FunctionPageLink.ID == functionLink.ID;
                        });
        }

        public static ContentFunctionReference UpdateGlobalFunction(ContentFunctionData contentFunction, string name, string description, bool isEnabled)
        {
            return UpdateGlobalFunction(contentFunction, name, description, isEnabled, contentFunction.GlobalFunction.Language);
        }

        public static ContentFunctionReference UpdateGlobalFunction(ContentFunctionData contentFunction, string name, string description, bool isEnabled, string lang)
        {
            return UpdateGlobalFunction(contentFunction, name, description, isEnabled, lang, string.Empty);
        }

        public static ContentFunctionReference UpdateGlobalFunction(ContentFunctionData contentFunction, string name, string description, bool isEnabled, string lang, string categories)
        {
            // A read-only instance is made writable before any of its properties are set.
            if (contentFunction.IsReadOnly)
            {
                contentFunction.MakeWritable();
            }

            contentFunction.GlobalFunction = new GlobalFunctionInfo(name, description, lang);
            contentFunction.NeverUsed = false;

            contentFunction.FunctionType = ExtensionGeneric.ContentFunctionInstanceCategory.Global;
            contentFunction.VisibleInMenu = isEnabled;
            // The function is published with AccessLevel.NoAccess as the level to check. All of
            // its category links are then removed and one link is added for each ID in the
            // comma-separated list. For example, "3,,7" adds categories 3 and 7 because empty
            // entries are dropped, and an empty string leaves the function in no category. A
            // non-numeric entry makes int.Parse throw after the page is already published.
            ContentFunctionReference link = contentFunction.Save(SaveAction.Publish, AccessLevel.NoAccess);
            CategoryManager.RemoveGlobalFunction(contentFunction.ContentFunctionLink.ID);

            if (!string.IsNullOrEmpty(categories))
            {
                foreach (string c in categories.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    CategoryManager.AddGlobalFunctionToCategory(contentFunction.ContentFunctionLink.ID, int.Parse(c));
                }
            }

            // The cache is cleared after the save so the next listing picks up the new name,
            // visibility and categories.
            ExtensionCacheManager.Instance.GlobalFunctionCache.Clear();

            return link;
        }

        public static void UpdateGlobalFunction(ContentFunctionReference globalFunctionLink, string name, string description, bool isEnabled)
        {
            // The function is loaded with an empty extension page link, then edited through the
            // overload that keeps its current language.
            ContentFunctionData data = ContentFunctionData.Load(PageReference.EmptyReference, globalFunctionLink);
            UpdateGlobalFunction(data, name, description, isEnabled);
            ExtensionCacheManager.Instance.GlobalFunctionCache.Clear();
        }

        public static ContentFunctionReference CreateGlobalFunction(ContentFunctionData contentFunction, string name, string description, bool isEnabled)
        {
            // Passes an empty language, unlike the matching update overload, which keeps the
            // function's existing language.
            return CreateGlobalFunction(contentFunction, name, description, isEnabled, string.Empty);
        }

        public static ContentFunctionReference CreateGlobalFunction(ContentFunctionData contentFunction, string name, string description, bool isEnabled, string lang)
        {
            return CreateGlobalFunction(contentFunction, name, description, isEnabled, lang, string.Empty);
        }

        public static ContentFunctionReference CreateGlobalFunction(ContentFunctionData contentFunction, string name, string description, bool isEnabled, string lang, string categories)
        {

            // The copy is placed in the global function container, which makes it site-global by
            // its parent before the update publishes it.
            PageReference globalContainer = ContainerManager.GetGlobalFunctionContainer();
            ContentFunctionData globalFunction = PageDataManager.CopyContentFunction(contentFunction, globalContainer, globalContainer);
            ContentFunctionReference link = UpdateGlobalFunction(globalFunction, name, description, isEnabled, lang, categories);
            ExtensionCacheManager.Instance.GlobalFunctionCache.Clear();
            return link;
        }

        public static void DeleteGlobalFunctionWithChildren(ContentFunctionData function)
        {
            // Deletes depth-first: every function in each content area is removed recursively
            // before the function that contains it.
            foreach (ContentFunctionData child in from area in function.ContentAreas from areaFunction in area.ContentFunctions select areaFunction)
            {
                DeleteGlobalFunctionWithChildren(child);
            }

            // Delete runs only when Load returns true, so a function that can no longer be loaded
            // is skipped.
            if (function.Load())
            {
                ContentFunctionData.Delete(function.ContentFunctionLink);
            }
        }

        /// <summary>
        /// Walks the content areas of a global function. A child whose page is not directly under
        /// the container is swapped, at the same index, for a copy placed there. A child that is
        /// already site-global is walked recursively with its own area as the parent area. A
        /// function with no areas that is not site-global is swapped for a copy in parentArea. When
        /// a swap happens at this level, the function passed in is published as the current
        /// version.
        /// </summary>
        public static void UpdateNestedGlobalFunction(ContentFunctionData global, ContentAreaData parentArea)
        {
            PageReference globalContainer = ContainerManager.GetGlobalFunctionContainer();
            bool isChanged = false;

            if (global.ContentAreas.Count > 0)
            {
                foreach (ContentAreaData area in global.ContentAreas)
                {
                    for (int i = 0; i < area.ContentFunctions.Count; i++)
                    {
                        ContentFunctionData child = area.ContentFunctions[i];
                        if (!IsSiteGlobalFunction(child.FunctionPageData))
                        {
                            ContentFunctionData newGlobal = PageDataManager.CopyContentFunction(child, globalContainer, globalContainer);
                            // The copy takes the child's position and the loop moves on to the
                            // next slot, so the copy itself is not walked.
                            int index = area.ContentFunctions.IndexOf(child);
                            area.ContentFunctions.RemoveAt(index);
                            area.ContentFunctions.Insert(index, newGlobal);
                            isChanged = true;
                        }
                        else
                        {
                            UpdateNestedGlobalFunction(child, area);
                        }
                    }
                }
            }
            else if (!IsSiteGlobalFunction(global.FunctionPageData) && parentArea != null)
            {
                ContentFunctionData newGlobal = PageDataManager.CopyContentFunction(global, globalContainer, globalContainer);
                int index = parentArea.ContentFunctions.IndexOf(global);
                parentArea.ContentFunctions.RemoveAt(index);
                parentArea.ContentFunctions.Insert(index, newGlobal);
                isChanged = true;
            }

            if (isChanged)
            {
                global.Save(SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
        }

        public static string GetGlobalBlockEditUrl(int pageId, int workId)
        {
            string globalUrl = string.Empty;
            // Returns an empty string when no edit page for global functions is configured.
            if (!PageReference.IsNullOrEmpty(ConfigurationSettings.EditGlobalFunctionPageLink))
            {
                PageData globalPageData = DataFactory.Instance.GetPage(ConfigurationSettings.EditGlobalFunctionPageLink);
                string globalEditUrlPrefix = UriSupport.AbsoluteUrlFromUIBySettings("edit/");
                string globalEditUrlSuffix = PageDataManager.BuildExtensionPageLink(globalPageData, Galvinia.Extension.Core.ExtensionGeneric.ViewMode.ExtensionEditOnPageMode);
                // Builds an absolute edit-mode URL to viewmodetransfer.aspx. Its epUrl parameter
                // is the URL-encoded extension edit link with pid and wid appended; for example,
                // pageId 12 and workId 3 append "&pid=12&wid=3" before encoding.
                globalUrl = string.Format("{0}viewmodetransfer.aspx?epUrl={1}", globalEditUrlPrefix, HttpUtility.UrlEncode(string.Format("{0}&pid={1}&wid={2}", globalEditUrlSuffix, pageId, workId)));
            }
            return globalUrl;
        }
    }
}
