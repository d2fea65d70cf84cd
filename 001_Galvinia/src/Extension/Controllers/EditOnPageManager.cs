namespace Galvinia.Extension.Controllers
{
	using System.Collections.Specialized;
	using System.Web;
	using Galvinia.Extension.Common;
	using Galvinia.Extension.Core;
    using Galvinia.Extension.UI;
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.Security;
    using EPiServer.Web;
    using EPiServer.Web.PageExtensions;

	/// <summary>
	/// The class <c>EditOnPageManager</c> implements the manangement of the "Edit on page" menu.
	/// </summary>
	internal class EditOnPageManager
	{

		private string EDIT_MODE_NAME = "EditMode";
		private string OPE_EDIT_COMMAND_NAME = "DopeEdit";
		private string OPE_SAVE_COMMAND_NAME = "DopeSave";
		private string OPE_CANCEL_COMMAND_NAME = "DopeCancel";

		/// <summary>
		/// Construct new instance of the manager.
		/// </summary>
        public EditOnPageManager()
		{
			_bInit = false;
		}

		/// <summary>
		/// Construct new instance of the manager.
		/// </summary>
		/// <param name="viewMode">The current view-mode of the extension page.</param>
		public EditOnPageManager(ExtensionGeneric.ViewMode viewMode)
			: this()
		{
			_viewMode = viewMode;
		}

		private static Logger logger = new Logger(typeof(EditOnPageManager));
		private PageBase pageBase;
		private ExtensionGeneric.ViewMode _viewMode = ExtensionGeneric.ViewMode.ExtensionEditMode;

		private bool _bInit = false;
		
		private ExtensionPageHandler extensionPageHandler;

		/// <summary>
		/// Initialize the manager using the supplied ExtensionPageHandler.
		/// </summary>
		/// <param name="extensionPageHandler"></param>
        public void Initialize(ExtensionPageHandler extensionPageHandler)
		{
			// Initialization runs only once per instance. Later calls are ignored, even if they
			// pass a different handler.
			if (_bInit)
				return;

			this.extensionPageHandler = extensionPageHandler;
			pageBase = extensionPageHandler.Page as PageBase;

			// The menu item is only added in the edit, edit-on-page and specific-version preview
			// modes.
			if (_viewMode == ExtensionGeneric.ViewMode.ExtensionEditMode 
				|| _viewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode
				|| _viewMode == ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode)
			{
				SetupEditOnPageMenu();
			}
			_bInit = true;
		}

		/// <summary>
		/// Find the menu item that the 'EditOnPage' menu item should be inserted after.
		/// </summary>
		/// <param name="menu">RightClickMenu collection of menu items for the page.</param>
		/// <returns>Menu item to insert after.</returns>
		private RightClickMenuItem FindBeforeInsertionPoint(RightClickMenu menu)
		{
			// The new item goes next to the "EditMode" item when there is one, otherwise next to
			// the first item. Null means the menu is empty.
			if (menu.Items.Contains(EDIT_MODE_NAME) == true)
			{
				return menu.Items[EDIT_MODE_NAME];
			}

			// Insertion point not found
			if (menu.Items.Count != 0)
			{
				// Insert after first element
				return menu.Items[0];
			}
			// Add first
			return null;
		}

		/// <summary>
		/// When Extension Edit component is launched the current page view mode changes to "EditMode", since only one component
		/// can be active at any time the "EditGlobalFunction" component hides "Edit Mode" menu item so it won't cause mess.
		/// But since "Edit On Page" menu item is inserted before "Edit Mode" it is accessible and could cause an error message.
		/// This property is true if the currently open component is "EditGlobalFunction".
		/// </summary>
        protected bool IsEditGlobalFunctionPage
	    {
            get
            {
                // note: "BaseType" refers to the parent class 
                return ((pageBase.GetType().BaseType.FullName).Equals("Galvinia.Extension.UI.Edit.EditGlobalFunction"));
            }
	    }

		/// <summary>
		/// Sets up the "Edit on page" menu item at the top level of the right-click menu.
		/// </summary>
        private void SetupEditOnPageMenu()
		{
			// Users without edit access to the current page get no menu item.
			if (extensionPageHandler.CurrentPage.QueryDistinctAccess(AccessLevel.Edit) == true)
			{
				PageData page = PageDataManager.ResolvePageVersion(extensionPageHandler.CurrentPage);

				ContextMenu menu = this.pageBase.ContextMenu;

				if (menu == null)
				{
					logger.Warn("This Extension page has no ContentMenu - EditOnPage functionality is disabled.");
					return;
				}

				RightClickMenu rightClickMenu = menu.Menu;
				RightClickMenuItem beforeItem = FindBeforeInsertionPoint(rightClickMenu);

				// This value is overwritten by the next line, so the menu text always comes from
				// the translation.
				string text = EPiServer.UriSupport.AbsoluteUrlFromUIBySettings("edit/");
				text = Globalization.TranslateText("/Galvinia/Plugin/Extension/EditOnPage");
				string icon = "extension_edit.gif";
				string uriPart = PageDataManager.BuildExtensionPageLink(page, ExtensionGeneric.ViewMode.ExtensionEditOnPageMode);
				string toolTip = null;
				string openWindow = "true";
				
				RightClickMenuItem menuItem = menu.CreateMenuItem(text, uriPart, toolTip, openWindow, icon, RightClickMode.Default);
							 
				// On an empty menu the item is just appended. In every other case the collection
				// is rebuilt to place the item in order.
				if (beforeItem == null && !IsEditGlobalFunctionPage)
				{
					rightClickMenu.Add("ExtEditOnPage", menuItem);
				}
				else
				{
					RightClickMenuItemCollection newCollection = new RightClickMenuItemCollection();
					RightClickMenuItemCollection originalCollection = rightClickMenu.Items;

					// This check repeats the mode check in Initialize, so within this method it is
					// always true.
					if (_viewMode == ExtensionGeneric.ViewMode.ExtensionEditMode 
						|| _viewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode
						|| _viewMode == ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode)
					{
						originalCollection.Remove(OPE_EDIT_COMMAND_NAME);
						originalCollection.Remove(OPE_SAVE_COMMAND_NAME);
						originalCollection.Remove(OPE_CANCEL_COMMAND_NAME);
					}

					NameObjectCollectionBase.KeysCollection rmKeys = originalCollection.Keys;
					// This walks the keys in their original order. Index i + 1 goes from 0 to n -
					// 1.
					for (int n = rmKeys.Count, i = -1; i < n - 1; i++)
					{
						string key = rmKeys[i + 1];
						// The item is added in front of "EditMode" only in plain edit mode and
						// outside the global function editor. If there is no "EditMode" key, the
						// item is never added.
						if (key == EDIT_MODE_NAME && _viewMode != ExtensionGeneric.ViewMode.ExtensionEditOnPageMode && _viewMode != ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode && !IsEditGlobalFunctionPage)
						{
							newCollection.Add("ExtEditOnPage", menuItem);
						}
						RightClickMenuItem item = originalCollection[key];

						newCollection.Add(key, item);
					}

					// The rebuilt order is copied back into the page's own collection, because the
					// menu keeps its reference to that collection.
					originalCollection.Clear();

					rmKeys = newCollection.Keys;
					foreach (string key in rmKeys)
					{
						originalCollection.Add(key, newCollection[key]);
					}
					
					newCollection.Clear();
				}
			}
		}

	}

}
