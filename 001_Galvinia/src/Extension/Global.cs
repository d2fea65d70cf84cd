/*
 * Static entry point that forwards list requests to the template, page type, global function and
 * content function type managers, exposes the shared cache manager, and gathers content functions
 * out of pages. The gathering walks each content area of a page, or of a parent function, through
 * AddInnerContentFunction. That method recurses into the areas of every function it meets and
 * fills one shared result list. GetReferencedPages goes the other way: from a global function's
 * page it follows soft links back to every language version of the pages whose XHTML properties
 * reference it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.DataAbstraction;
using EPiServer.Core;
using EPiServer.DataAccess;
using Galvinia.Extension.Common;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.SpecializedProperties;

namespace Galvinia.Extension
{
    public static class Global
    {
        /// <summary>
        /// Lists the extension page types.
        /// </summary>
        /// <returns></returns>
        public static PageTypeCollection ListExtensionPageTypes()
        {
            return PageTypeManager.List();
        }

        /// <summary>
        /// Lists the templates.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use the method ListExtensionTemplates()", true)]
        public static PageDataCollection ListTemplates()
        {
            // Marked obsolete as an error, so any call fails to compile; the body only returns
            // null.
            return null;
        }

        public static List<ExtensionTemplate> ListExtensionTemplates()
        {
            return TemplateManager.List();
        }


        public static IList<ContentFunctionData> ListGlobalFunctions()
        {
            return GlobalFunctionManager.ListAvailableGlobalFunctions();
        }

        /// <summary>
        /// Lists the global functions.
        /// </summary>
        /// <param name="excludeDeleted">if set to <c>true</c> [exclude deleted].</param>
        /// <returns></returns>
        public static IList<ContentFunctionData> ListGlobalFunctions(bool excludeDeleted)
        {
            // true goes to ListAvailableGlobalFunctions, the same list the parameterless overload
            // returns; false goes to ListGlobalFunctions.
            return (excludeDeleted == true) ? GlobalFunctionManager.ListAvailableGlobalFunctions() : GlobalFunctionManager.ListGlobalFunctions();
        }

        public static IList<ContentFunctionType> ListContentFunctionTypes(int categoryID)
        {
            return ContentFunctionTypeManager.List();
        }

        public static IList<ContentFunctionType> ListContentFunctionTypes()
        {
            return ContentFunctionTypeManager.List();
        }

        public static ExtensionCacheManager CacheManager
        {
            get
            {
                return ExtensionCacheManager.Instance;
            }
        }

        #region
        /// <summary>
        /// Non-global functions are always added, and global ones only when includeGlobal is true
        /// and they are not removed. Child areas are walked for every function, including skipped
        /// ones, and a parent is added before its children. Example: area A holds global G, whose
        /// area holds non-global F. With includeGlobal false the list gets [F]; with true and G not
        /// removed it gets [G, F].
        /// </summary>
        internal static void AddInnerContentFunction(List<ContentFunctionData> contentFunctions, ContentAreaData contentArea, bool includeGlobal)
        {
            foreach (ContentFunctionData cf in contentArea.ContentFunctions)
            {
                if ((includeGlobal == true && cf.IsGlobal == true && cf.IsRemoved == false) || cf.IsGlobal == false)
                {
                    cf.Load(); // need to force reload of contentarea associated with this function, to ensure we get any changes (important when uploading)
                    contentFunctions.Add(cf);
                }

                foreach (ContentAreaData ca in cf.ContentAreas)
                {
                    Global.AddInnerContentFunction(contentFunctions, ca, includeGlobal);
                }
            }
        }

        /// <summary>
        /// Returns all the contentfunctions that are contained in a page.
        /// This includes functions that are contained in content areas in the page, and also
        /// functions that are contained as children to other functions.
        /// </summary>
        public static List<ContentFunctionData> GetAllInnerContentFunctions(PageReference pageRef)
        {
           // Public overload that leaves out global functions.
           return Global.GetAllInnerContentFunctions(pageRef, false);
        }

        internal static List<ContentFunctionData> GetAllInnerContentFunctions(PageReference pageRef, string languageBranch)
        {
           return Global.GetAllInnerContentFunctions(pageRef, false, languageBranch);
        }
        #endregion

        public static List<ContentFunctionData> GetAllInnerContentFunctions(PageReference pageRef, bool includeGlobalFunction)
        {
            List<ContentFunctionData> contentFunctions = new List<ContentFunctionData>();

            ExtensionPageData page = PageDataManager.LoadPageStruct(pageRef);

            // Callers can iterate the result without a null check even when the page struct does
            // not load.
            if (page == null) return contentFunctions; // return empty list

            foreach (ContentAreaData containerArea in page.ContentAreas)
            {
                Global.AddInnerContentFunction(contentFunctions, containerArea, includeGlobalFunction);
            }

            return contentFunctions;
        }

        internal static List<ContentFunctionData> GetAllInnerContentFunctions(PageReference pageRef, bool includeGlobalFunction, string languageBranch)
        {
            List<ContentFunctionData> contentFunctions = new List<ContentFunctionData>();

            // Same walk as the overload above, but the page struct is loaded for the given
            // language branch.
            ExtensionPageData page = PageDataManager.LoadPageStruct(pageRef, languageBranch);

            if (page == null) return contentFunctions; // return empty list

            foreach (ContentAreaData containerArea in page.ContentAreas)
            {
                Global.AddInnerContentFunction(contentFunctions, containerArea, includeGlobalFunction);
            }

            return contentFunctions;
        }

        public static PageDataCollection GetReferencedPages(ContentFunctionData globalFunction)
        {
            EPiServer.LazyIndexer.IndexNow();
            PageDataCollection referencedPages = new PageDataCollection();

            // A null function yields an empty collection instead of an exception.
            if (globalFunction == null)
            {
                return referencedPages;
            }

            // Each soft link names an owner page. Every language version of that page is loaded
            // and kept only if its own XHTML properties reference the function. A page therefore
            // appears once per matching language, and once more for each further link from the
            // same owner.
            var referencingLinks = SoftLink.LoadReferencing(globalFunction.FunctionPageLink);

            PageData referencingPage;
            foreach (SoftLink link in referencingLinks)
            {
                foreach (string language in EPiServer.DataFactory.Instance.GetPage(link.OwnerPageLink).PageLanguages)
                {
                    referencingPage =
                        EPiServer.DataFactory.Instance.GetPage(link.OwnerPageLink, new LanguageSelector(language));
                    if (referencingPage.IsReferenced(globalFunction))
                    {
                        referencedPages.Add(referencingPage);
                    }
                }                
            }
            return referencedPages;
        }

        private static bool IsReferenced(this PageData languagePage, ContentFunctionData globalFunction)
        {
            // Matches on the permanent-link GUID of the function's page and checks only XHTML
            // string properties, so references held in other property types are not found.
            Guid globalFunctionId = globalFunction.FunctionPageLink.GetGuid();
            return languagePage.Property.OfType<EPiServer.SpecializedProperties.PropertyXhtmlString>()
                                            .Any(composerContent => composerContent.ReferencedPermanentLinkIds.Contains(globalFunctionId));
        }

        public static List<ContentFunctionData> GetAllInnerContentFunctions(ContentFunctionData parentFunction, bool includeGlobalFunction)
        {
            List<ContentFunctionData> contentFunctions = new List<ContentFunctionData>();

            // The parent itself is never in the result; only functions inside its areas and their
            // descendants are.
            if (parentFunction == null) return contentFunctions;

            foreach (ContentAreaData containerArea in parentFunction.ContentAreas)
            {
                Global.AddInnerContentFunction(contentFunctions, containerArea, includeGlobalFunction);
            }

            return contentFunctions;
        }
    }
}
