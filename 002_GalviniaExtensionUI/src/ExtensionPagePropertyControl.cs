/*
 * Property control that renders an extension page editor in place of the usual property controls.
 * OnInit records the view mode from the request. OnLoad uses that mode to decide whether to turn
 * off response and page caching, then swaps the children for a loaded user control and a warning
 * div. OnPreRender runs a chain of checks that shows either the editor, loaded with the page's
 * serialized structure, or a translated warning. On save in edit rendering, ApplyEditChanges reads
 * the editor's value back and stores it only when the editor reports the page as dirty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.UI;
using EPiServer.UI.Admin;
using EPiServer.UI.Edit;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.PlugIns;
using Galvinia.Extension.SpecializedProperties;
using Galvinia.Extension.UI.WebControls;
using EPiServer.Web;
using ExtensionPageControl = Galvinia.Extension.UI.ExtensionPageControl;

namespace Galvinia.Extension.UI
{
    public class ExtensionPagePropertyControl : BaseExtensionPagePropertyControl
    {
        /// <summary>
        /// Loaded in OnLoad and filled with serialized page data in OnPreRender; null if the load
        /// throws.
        /// </summary>
        protected ExtensionPageControl extensionPageControl;
        /// <summary>
        /// Sibling of the editor; ShowComposerEditControl keeps exactly one of the two visible.
        /// </summary>
        protected HtmlGenericControl warningMessage;
        private static readonly Logger _logger = new Logger(typeof(BaseExtensionPagePropertyControl));

        public ExtensionPageProperty ExtensionPageProperty
        {
            get
            {
                return PropertyData as ExtensionPageProperty;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // The stored view mode is what DisableCacheability later tests during OnLoad.
            _viewMode = RequestUtilities.GetViewMode(Context);
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Caching is turned off before the children are built, so it does not depend on
            // whether the user control loads.
            DisableCacheability();
            // Both arguments are null because the handler ignores them.
            ExtensionPagePropertyControl_Load(null, null);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            CustomDataBindOnEditMode();
        }

        private void DisableCacheability()
        {
            // Skips only when rendering is not Edit and the mode is AddNewPage, OnPageEdit or
            // PreviewApproval. Edit rendering, or any other mode such as Normal, falls through and
            // disables caching.
            if (RenderType != RenderType.Edit && (_viewMode == Core.ExtensionGeneric.ViewMode.AddNewPage || _viewMode == Core.ExtensionGeneric.ViewMode.OnPageEdit || _viewMode == Core.ExtensionGeneric.ViewMode.PreviewApproval))
            {
                return;
            }
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // An expiry one day in the past marks the response as already stale.
            Page.Response.Cache.SetExpires(DateTime.Now.AddDays(-1));
            // Also evicts the current page from the data cache, so the next read reloads it.
            DataFactoryCache.RemovePage(CurrentPage.PageLink);
        }

        private void ExtensionPagePropertyControl_Load(object sender, EventArgs e)
        {
            try
            {
                extensionPageControl = Page.LoadControl("~/Galvinia/Plugin/Extension/UI/ExtensionPageControl.ascx") as ExtensionPageControl;
                // Clearing first leaves only the editor and the warning div as children.
                Controls.Clear();
                Controls.Add(extensionPageControl);
                warningMessage = new HtmlGenericControl("div");
                warningMessage.Attributes.Add("class", "EP-systemMessage");
                warningMessage.Style.Add("width", "300px");
                warningMessage.Style.Add("padding-right", "1em");
                warningMessage.Style.Add("padding-left", "1em");
                Controls.Add(warningMessage);
            }
            catch (ExtensionException ex)
            {
                // Only ExtensionException is caught here. Other exceptions from LoadControl
                // propagate.
                _logger.Error("Could not load ~/Galvinia/Plugin/Extension/UI/ExtensionPageControl.ascx", ex);
            }
        }

        #region EditMode Functions
        //Haddle Edit Mode
        private Core.ExtensionGeneric.ViewMode _viewMode = Core.ExtensionGeneric.ViewMode.Normal;
        /// <summary>
        /// The getter reports only the editor's visibility. The setter always shows one child and
        /// hides the other.
        /// </summary>
        private bool ShowComposerEditControl
        {
            get
            {
                return extensionPageControl.Visible;
            }
            set
            {
                if (value)
                {
                    extensionPageControl.Visible = true;
                    warningMessage.Visible = false;
                }
                else
                {
                    extensionPageControl.Visible = false;
                    warningMessage.Visible = true;
                }
            }
        }

        private void DisplayWarningMessage(string message)
        {
            // The message is set as InnerHtml, so it is inserted as markup rather than encoded
            // text.
            warningMessage.InnerHtml = message;
            ShowComposerEditControl = false;
        }

        private void CustomDataBindOnEditMode()
        {
            // Checks run in order and the first failure shows its message and stops. A disabled
            // control wins over every other condition.
            if (!Enabled)
            {
                DisplayWarningMessage(Globalization.TranslateText("Extension/UI/Edit/ExtensionEdit/ExtensionPageControl/Diabled"));
                return;
            }
            if (RenderType == RenderType.Edit)
            {
                if (IsLanguageCompareMode)
                {
                    DisplayWarningMessage(Globalization.TranslateText("Extension/UI/Edit/ExtensionEdit/ExtensionPageControl/NotSupport"));
                    return;
                }
                // A checked-out page with no PageLink has never been saved, so there is nothing to
                // attach data to yet.
                if (CurrentPage.Status == VersionStatus.CheckedOut && PageReference.IsNullOrEmpty(CurrentPage.PageLink))
                {
                    DisplayWarningMessage(Globalization.TranslateText("Extension/UI/Edit/ExtensionEdit/ExtensionPageControl/MustSave"));
                    return;
                }
            }
            else 
            {
                // Outside edit rendering, only the NotCreated status blocks the editor.
                if (CurrentPage.Status == VersionStatus.NotCreated)
                {
                    DisplayWarningMessage(Globalization.TranslateText("Extension/UI/Edit/ExtensionEdit/ExtensionPageControl/MustSave"));
                    return;
                }
            }

            var exProperty = PageDataManager.GetExtensionPageProperty(CurrentPage);
            if (exProperty != null && exProperty.Value != null)
            {
                var pageData = PageDataManager.LoadPageStruct(CurrentPage.PageLink);

                // The editor is shown with stored data only when the struct loads and serializes
                // to a non-empty string.
                bool renderComposerExtension = (pageData != null && (pageData.Serialize().Length > 0));
                if (renderComposerExtension)
                {
                    ShowComposerEditControl = true;
                    extensionPageControl.PropertyValue = pageData.Serialize();
                }
                else if (PageReference.IsNullOrEmpty(CurrentPage.PageLink))
                {
                    DisplayWarningMessage(Globalization.TranslateText("Extension/UI/Edit/ExtensionEdit/ExtensionPageControl/MustSave"));
                    extensionPageControl.PropertyValue = String.Empty;
                }
                else
                {
                    // A saved page with no stored struct gets a fresh ExtensionPageData, so the
                    // editor opens with an empty structure instead of nothing.
                    pageData = new ExtensionPageData();
                    extensionPageControl.PropertyValue = pageData.Serialize();
                    ShowComposerEditControl = true;
                }

                // The URL is always built in OnPageEdit mode. This happens in all three branches
                // above, including the MustSave one.
                extensionPageControl.ExtensionPageUrl = PageDataManager.BuildExtensionPageLink(CurrentPage, Core.ExtensionGeneric.ViewMode.OnPageEdit);
            }
            else
            {
                DisplayWarningMessage(Globalization.TranslateText("Extension/UI/Edit/ExtensionEdit/ExtensionPageControl/Diabled"));
                extensionPageControl.PropertyValue = String.Empty;
            }
        }

        private EditPanel EditPanel
        {
            get
            {
                // Null when the hosting page is not an EditPanel.
                return Page as EditPanel;
            }
        }

        /// <summary>
        /// True only when the page is an EditPanel whose compare-to language selection is
        /// non-empty.
        /// </summary>
        private bool IsLanguageCompareMode
        {
            get
            {
                if (EditPanel != null)
                {
                    return !String.IsNullOrEmpty(EditPanel.CompareToLanguageSelection.SelectedLanguage);
                }
                return false;
            }
        }

        /// <summary>
        /// Saves only in edit rendering, and only when the editor loaded, its value deserializes to
        /// non-null data, and IsPageDirty parses as true.
        /// </summary>
        public override void ApplyEditChanges()
        {
            if (RenderType == RenderType.Edit)
            {
                if (extensionPageControl == null)
                {
                    return;
                }
                ExtensionPageData data = Serializer.Deserialize<ExtensionPageData>(extensionPageControl.PropertyValue);
                bool isPageDirty;
                // TryParse leaves false for null or unparsable text, so "True" saves but "yes" or
                // an empty string does not.
                bool.TryParse(extensionPageControl.IsPageDirty, out isPageDirty);
                if (data == null || !isPageDirty)
                {
                    return;
                }
                PageDataManager.UpdatePageStruct(CurrentPage, data);
            }
        }
        #endregion


        #region saving functions
        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        public override void ApplyOnPageEditChanges()
        {
            base.ApplyOnPageEditChanges();
        }
        #endregion

        #region No used
        /// <summary>
        /// Creates nothing here; the children are built in OnLoad instead.
        /// </summary>
        public override void CreateEditControls()
        {

        }
        #endregion
    }
}
