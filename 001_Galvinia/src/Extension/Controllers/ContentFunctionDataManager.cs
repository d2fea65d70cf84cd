using System;
using System.Collections;
using System.Collections.Generic;
using EPiServer;
using EPiServer.BaseLibrary;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Web;
using Galvinia.Extension.Core;
using Galvinia.Extension.SpecializedProperties;
using EPiServer.Security;
using Galvinia.Extension.Common;
namespace Galvinia.Extension.Controllers
{
	/// <summary>
	/// Static entry point for creating content function instances on extension pages, resolving
	/// extension function properties and finding pages that reference a function. The global
	/// function members below only forward to GlobalFunctionManager.
	/// </summary>
	public sealed class ContentFunctionDataManager
	{
		#region // -- Class Member(s) -- //

		private static readonly Logger logger = new Logger(typeof(ContentFunctionDataManager));
		/// <summary>
		/// Context flag set only around the first page save in CreateContentFunctionData, so a save
		/// with required properties still empty is not rejected by validation.
		/// </summary>
		internal readonly static string SkipValidateRequiredKey = "PageSaveDB:SkipValidateRequired";

		#endregion


        #region Public Methods

        /// <summary>
		/// Returns True if the page has been specified as a GlobalFunction.
		/// </summary>
		/// <param name="pageLink">The page link of the page to check.</param>
		/// <returns>True if the page has been specified as a GlobalFunction, otherwise it returns false.</returns>
        [Obsolete("Use GlobalFunctionManager.IsGlobalFunction()", true)]
		public static bool IsGlobalFunction(PageReference pageLink)
		{
			// Obsolete with error set to true, so any call fails at compile time; the body only
			// forwards.
			return GlobalFunctionManager.IsGlobalFunction(pageLink);
		}

		/// <summary>
		/// Returns True if the page has been specified as a GlobalFunction.
		/// </summary>
		/// <param name="page">The page to check.</param>
		/// <returns>True if the page has been specified as a GlobalFunction, otherwise it returns false.</returns>
        [Obsolete("Use GlobalFunctionManager.IsGlobalFunction()", true)]
        public static bool IsGlobalFunction(PageData page)
		{
			return GlobalFunctionManager.IsGlobalFunction(page);
		}
		
		/// <summary>
		/// List the global functions inside your global function folder.
		/// </summary>
		/// <returns>A list of ContentFunctionData objects representing the global functions.</returns>
        [Obsolete("Use GlobalFunctionManager.ListGlobalFunctions()", true)]
		public static IList<ContentFunctionData> ListGlobalFunctions()
		{
			return GlobalFunctionManager.ListGlobalFunctions();
		}

		/// <summary>
		/// List the global functions which are available, that is, those which is not the "NeverUsed".
		/// </summary>
		/// <returns>A list of ContentFunctionData objects representing the global functions.</returns>
        [Obsolete("Use GlobalFunctionManager.ListAvailableGlobalFunctions()", true)]
		public static IList<ContentFunctionData> ListAvailableGlobalFunctions()
		{
			return GlobalFunctionManager.ListAvailableGlobalFunctions();
		}
		
		/// <summary>
		/// Updates the global function with the given name and description
		/// </summary>
		/// <param name="contentFunction">The function to set the global data for</param>
		/// <param name="name">The new name of the global function</param>
		/// <param name="description">the new description of the global function</param>
		/// <returns>A reference to the new content function link.</returns>
        [Obsolete("Use GlobalFunctionManager.UpdateGlobalFunction()", true)]
		public static ContentFunctionReference UpdateGlobalFunction(ContentFunctionData contentFunction, string name, string description,bool isEnabled)
		{
			return GlobalFunctionManager.UpdateGlobalFunction(contentFunction, name, description, isEnabled);
		}

		/// <summary>
		/// Updates the global function with the given name and description
		/// </summary>
		/// <param name="globalFunctionLink">The link to the function to edit.</param>
		/// <param name="name">The new name of the global function</param>
		/// <param name="description">the new description of the global function</param>
        [Obsolete("Use GlobalFunctionManager.UpdateGlobalFunction()", true)]
		public static void UpdateGlobalFunction(ContentFunctionReference globalFunctionLink, string name, string description,bool isEnabled)
		{
			GlobalFunctionManager.UpdateGlobalFunction(globalFunctionLink, name, description, isEnabled);
		}
		
		/// <summary>
		/// Creates a new global function with the given name and description
		/// </summary>
		/// <param name="contentFunction">The function to transform to a global function.</param>
		/// <param name="name">The new name of the global function</param>
		/// <param name="description">the new description of the global function</param>
		/// <returns>A reference to the newly created global function.</returns>
        [Obsolete("Use GlobalFunctionManager.CreateGlobalFunction()", true)]
		public static ContentFunctionReference CreateGlobalFunction(ContentFunctionData contentFunction, string name, string description, bool isEnabled)
		{
			return GlobalFunctionManager.CreateGlobalFunction(contentFunction, name, description, isEnabled);
		}

		/// <summary>
		/// Creates a new instance of the ContentFunctionData class and persists it.
		/// </summary>
		/// <param name="extensionPageLink"></param>
		/// <param name="contentFunctionTypeId"></param>
		/// <returns></returns>
		public static ContentFunctionData CreateContentFunctionData(PageReference extensionPageLink, int contentFunctionTypeId)
		{
			// Defaults to AccessLevel.NoAccess, which is passed unchanged to both saves in the
			// overload below.
			return CreateContentFunctionData(extensionPageLink, contentFunctionTypeId, AccessLevel.NoAccess);
		}

		/// <summary>
		/// Creates a new instance of the ContentFunctionData class and persists it.
		/// </summary>
		/// <param name="extensionPageLink"></param>
		/// <param name="contentFunctionTypeId"></param>
		/// <param name="accessLevel"></param>
		/// <returns></returns>
		public static ContentFunctionData CreateContentFunctionData(PageReference extensionPageLink, int contentFunctionTypeId, AccessLevel accessLevel)
		{
			// let's begin our magic :)
			PageType contentFuncPageType = PageType.Load(contentFunctionTypeId);
			// Throws if the extension page cannot be loaded; there is no catch here, unlike
			// IsExtensionFunction.
			PageData extensionPage = DataFactory.Instance.GetPage(extensionPageLink);
			// Stays null when the page is not an extension page type, so callers must handle a
			// null result.
			PageData ret = null;

			// Only extension page types get a function; every other page type falls through to the
			// final return null.
			if (PageTypeManager.IsExtensionPageType(extensionPage.PageTypeID))
			{
				// if we've got Extension page here
				ExtensionPageData pePageInfo = PageDataManager.LoadPageStruct(extensionPageLink);

				// and now we have Transformation page where new content function will be placed
				PageReference storeForNewFunction = new PageReference(pePageInfo.ShadowPageID);

				// The new function page is created under the shadow page of the extension page,
				// not under the extension page itself.
				ret = DataFactory.Instance.GetDefaultPageData(storeForNewFunction, contentFunctionTypeId);
				// The link string is only a temporary name and URL segment; the second save
				// replaces the page name with one derived from the saved link.
				ret.PageName = extensionPageLink.ToString();
				ret.URLSegment = ret.PageName;
													
				// Setting the flag and clearing it in finally keeps it from leaking into later
				// saves in the same context, even when Save throws.
				Context.Current[SkipValidateRequiredKey] = true;
				PageReference savedPage;
				try
				{
					// ForceNewVersion makes the first save create a new version, and savedPage is
					// the link used for all later loads.
					savedPage = DataFactory.Instance.Save(ret, SaveAction.Save | SaveAction.ForceNewVersion, accessLevel);
				}
				finally
				{
					Context.Current[SkipValidateRequiredKey] = null;
				}

				// now we can create new Content Function and store it to worcspace page
				string newFunctionName = ContentFunctionData.GetContentFunctionPageName(extensionPageLink, savedPage);
				// The page must exist before this step, because the function name and the load
				// both need the link returned by the save.
				ContentFunctionData newContentFunc = ContentFunctionData.Load(extensionPageLink,
						new ContentFunctionReference(savedPage));
				// Status New, FunctionType, NeverUsed and the final name are applied to a writable
				// copy and stored with ForceCurrentVersion, so no second new version is created.
				newContentFunc.Load(ContentFunctionData.FunctionStatus.New);
				newContentFunc.FunctionType = ContentFunctionTypeManager.
						GetFunctionInstanceCategory(new ContentFunctionType(contentFuncPageType));
				// MakeWritable must come before the property changes below, or they cannot be set
				// on the loaded object.
				newContentFunc.MakeWritable();
				// NeverUsed keeps the new function out of ListGlobalFunctions until
				// UpdateGlobalFunction clears it.
				newContentFunc.NeverUsed = true;
				newContentFunc.FunctionPageData.PageName = newFunctionName;
				newContentFunc.Save(SaveAction.Save | SaveAction.ForceCurrentVersion, accessLevel);

				// since it's new funtion let's assign Editor and Administrator rights for it (only for Author who is creating it :) )
				UserManager.UpdateNewFunctionACLForCreator(newContentFunc, extensionPage);

				// Loaded again after the ACL update so the returned object reflects the saved
				// state, not the copy that was edited.
				newContentFunc = ContentFunctionData.Load(extensionPageLink, new ContentFunctionReference(savedPage));
				return newContentFunc;
			}

			return null;
		}

		/// <summary>
		/// Makes sure the link references the current version.
		/// </summary>
		/// <param name="functionLink">The old link (which may be versioned)</param>
		/// <returns>The new link, referncing the current version</returns>
		public static ContentFunctionReference ResolveGlobalFunctionVersion(ContentFunctionReference functionLink)
		{
			// Drops any version part of the link so it points at the current version of the
			// function page.
			PageReference newReference = PageDataManager.ResolvePageVersion(functionLink);
			return new ContentFunctionReference(newReference);
		}

		
		#region Extension functions

		/// <summary>
		/// True when the page carries the extension function property or has an extension function
		/// page type; either test is enough.
		/// </summary>
		public static bool IsExtensionFunction(PageData page)
		{
			return (GetExtensionFunctionProperty(page) != null || ContentFunctionTypeManager.IsExtensionFunctionType(page.PageTypeID));
		}

		/// <summary>
		/// A missing page is logged and reported as false instead of throwing.
		/// </summary>
		public static bool IsExtensionFunction(PageReference pageLink)
		{
			try
			{
				PageData page = DataFactory.Instance.GetPage(pageLink);
				return IsExtensionFunction(page);
			}
			catch (PageNotFoundException ex)
			{
				logger.Error(ex.Message);
				return false;//keep going during transition period
			}
		}
		#endregion

		#region ExtensionFunctionProperty for ASC

		public static ExtensionFunctionProperty GetExtensionFunctionProperty(PageReference pageLink)
		{
			PageData page = DataFactory.Instance.GetPage(pageLink);
			return GetExtensionFunctionProperty(page);
		}

		/// <summary>
		/// Returns the extension function property of the page, or null if the page has none.
		/// </summary>
		/// <param name="page"></param>  
		/// <returns></returns>
		public static ExtensionFunctionProperty GetExtensionFunctionProperty(PageData page)
		{
			// The property lookup is done twice; the as-cast still gives null when the property
			// has another type.
			if (page.Property["ExtensionContentFunctionProperty"] != null)
			{
				return page.Property["ExtensionContentFunctionProperty"] as ExtensionFunctionProperty;
			}
			return null;
		}

		#endregion
		#region Helper functions

		public static PropertyDataCollection GetContentFunctionOriginalProperties(ContentFunctionData cfd)
		{
			// Returns an empty collection instead of null when the function or its page data is
			// missing, so callers can enumerate the result directly.
			if (cfd != null && cfd.FunctionPageData != null)
			{
				return cfd.FunctionPageData.Property;
			}
			return new PropertyDataCollection();
		}

		#endregion

		#region Update function occurrence in page


		/// <summary>
		/// Collects every page that holds a soft link to the function, leaving out pages marked as
		/// deleted.
		/// </summary>
		public static PageDataCollection UsedInPages(PageReference functionLink)
		{
			SoftLinkCollection links = SoftLink.LoadReferencing(functionLink);

			PageDataCollection pageResult = new PageDataCollection();

			foreach (SoftLink link in links)
			{
				// A referencing page that no longer exists makes GetPage throw here, which stops
				// the whole listing.
				PageData page = DataFactory.Instance.GetPage(link.OwnerPageLink);
				if (!page.IsDeleted)
				{
					pageResult.Add(page);
				}
			}

			return pageResult;
		}
		#endregion


		#endregion //Public Methods
	}
}
