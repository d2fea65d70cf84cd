/*
 * Drives the toolbar shown while a page is edited on the page: it decides which buttons are
 * visible and handles their clicks. OnLoad sets visibility in stages: template versus normal page,
 * then view mode, then global-function editing, then edit and publish rights. Later stages
 * override earlier ones, and the rights checks can only hide buttons. Click handlers save through
 * the shared ExtensionPageHandler, clear the output and page caches, then redirect through
 * GoToViewPage to a URL carrying issaved and a random DE_RND value, so no cached copy is served.
 * The handler must be assigned before OnLoad, because every path reads its CurrentPage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer.Core;
using EPiServer.Personalization;
using EPiServer.Personalization.VisitorGroups;

using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Common;
using EPiServer.ClientScript.Events;
using EPiServer.ClientScript;
using EPiServer.Security;
using EPiServer.DataAccess;
using EPiServer;

using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;

using ViewMode = Galvinia.Extension.Core.ExtensionGeneric.ViewMode;


namespace Galvinia.Extension.UI.Edit.Controls
{
    public class ExtensionToolButtonControl : System.Web.UI.UserControl, IExtensionEditTool
    {
        /// <summary>
        /// Handler for the page being edited, supplied through the ExtensionPageHandler property;
        /// nearly every member reads its CurrentPage, so it must be set before OnLoad or any click
        /// handler runs.
        /// </summary>
        protected ExtensionPageHandler pageHandler;

        protected HtmlGenericControl SaveContainer, SaveAndViewContainer, SaveAndViewGlobalFunctionContainer;
        protected HtmlGenericControl SaveAndPublishContainer, SaveAndPublishTemplateContainer;
        protected HtmlGenericControl CancelContainer, BackToEditContainer;
        protected HtmlGenericControl PreviewAsVisitorGroupContainer;

        protected LinkButton btnSave, btnSaveAndView, btnSaveAndViewGlobalFunction, btnSaveAndPublish, btnSaveAndPublishTemplate;
        protected LinkButton btnCancel, LinkButton2;
        protected LinkButton btnPreviewAsVisitorGroup;

        //Header, Border, Footer
        protected HtmlGenericControl ToggleHeaderContainer, ToggleBorderContainer;
        //New Features in version 3.0
        protected HtmlGenericControl SaveAsTemplateContainer, TemplateSettingsContainer, GlobalSettingsContainer, PageSettingsContainer;
        protected LinkButton btnSaveAsTemplate, btnTemplateSettings, btnGlobalSettings, btnPageSettings;

        protected PlaceHolder messageContainer;
        protected Literal message;

        protected Repeater repeaterAvailableVisitorGroupList;

        //To resolve caching problem when user click 'Save & Preview' or 'Preview as member' button
        private ViewMode viewMode;
        /// <summary>
        /// Source of the DE_RND query values appended to redirect URLs; a new number per redirect
        /// makes each target URL differ from any URL already cached.
        /// </summary>
        private Random rnd;

        public ExtensionToolButtonControl()
        {
            // Seeded from the clock's tick count cast to int, which keeps only the low 32 bits of
            // the ticks.
            rnd = new Random((int)System.DateTime.Now.Ticks);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Makes the output cache keep a separate entry for each value of issaved, so the
            // issaved=true URLs produced after saving are not answered with a copy cached before
            // the save.
            this.Page.Response.Cache.VaryByParams["issaved"] = true;

            //Get current view mode from query string
            viewMode = RequestUtilities.GetViewMode(this.Context);

            // Hidden at the start of each request; only ShowMessage makes it visible again.
            messageContainer.Visible = false;
        }

        protected override void OnLoad(EventArgs e)
        {

            logger.Debug("Current Request Url=" + this.Page.Request.Url.AbsoluteUri);

            if (!IsPostBack)
            {
                // Data-binding expressions are evaluated on the first request only; postbacks do
                // not rebind them here.
                DataBind();
            }

            // Page settings start visible only in View mode; later stages may hide the container,
            // but none turns it back on.
            PageSettingsContainer.Visible = (viewMode == ViewMode.View);

            //Change toolbar accoring to edit page mode
            if (!IsEditTemplatePage)
            {
                // On a normal page, saving as a template is offered only to extension admins, and
                // every template-only or Personalise-only button is hidden.
                SaveAsTemplateContainer.Visible = DefaultAccessManager.IsExtensionAdmin();
                TemplateSettingsContainer.Visible = false;
                SaveAndPublishTemplateContainer.Visible = false;
                SaveAndViewGlobalFunctionContainer.Visible = false;
                BackToEditContainer.Visible = false;
                PreviewAsVisitorGroupContainer.Visible = false;

            }
            else
            {
                PreviewAsVisitorGroupContainer.Visible = false;
                BackToEditContainer.Visible = false;

                // Template pages drop all normal-page save buttons and keep the template publish
                // button, plus template settings for admins.
                SaveContainer.Visible = false;
                SaveAndViewContainer.Visible = false;
                SaveAsTemplateContainer.Visible = false;
                SaveAndPublishContainer.Visible = false;
                SaveAndViewContainer.Visible = false;
                SaveAndViewGlobalFunctionContainer.Visible = false;
                PageSettingsContainer.Visible = false;

                SaveAndPublishTemplateContainer.Visible = true;
                TemplateSettingsContainer.Visible = DefaultAccessManager.IsExtensionAdmin();

                // The translated EditingTemplate text is a format string whose {0} receives the
                // page name.
                Page.Title = string.Format(TranslateText("EditingTemplate"), pageHandler.CurrentPage.PageName);
            }

            //Header, Border, Footer
            if (viewMode == ViewMode.Preview)
            {
                // Preview mode hides every save, cancel and navigation button and shows only the
                // header and border toggles, overriding what the template stage set.
                CancelContainer.Visible = false;
                SaveAndPublishContainer.Visible = false;
                SaveAndPublishTemplateContainer.Visible = false;

                SaveContainer.Visible = false;
                SaveAndViewContainer.Visible = false;
                SaveAndViewGlobalFunctionContainer.Visible = false;
                BackToEditContainer.Visible = false;
                PreviewAsVisitorGroupContainer.Visible = false;

                ToggleHeaderContainer.Visible = true;
                ToggleBorderContainer.Visible = true;
            }
            else if (viewMode == ViewMode.Personalise)
            {
                // Personalise mode keeps save-and-publish, back-to-edit and
                // preview-as-visitor-group; it leaves SaveAndPublishTemplateContainer alone, so on
                // a template page the template publish button stays visible as well.
                SaveAndViewGlobalFunctionContainer.Visible = false;
                SaveAsTemplateContainer.Visible = false;
                TemplateSettingsContainer.Visible = false;
                PageSettingsContainer.Visible = false;
                // This value is overwritten by the global-function stage below, so global settings
                // end up visible only when the global function editor is also open.
                GlobalSettingsContainer.Visible = true;

                SaveContainer.Visible = false;
                SaveAndViewContainer.Visible = false;
                CancelContainer.Visible = false;

                ToggleHeaderContainer.Visible = false;
                ToggleBorderContainer.Visible = false;

                SaveAndPublishContainer.Visible = true;
                BackToEditContainer.Visible = true;
                PreviewAsVisitorGroupContainer.Visible = true;
            }

            //Save & View Global Function
            if (GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page))
            {
                // Editing a global function replaces page-level saving with the global-function
                // save-and-view button and shows global settings, whatever the view mode.
                SaveAsTemplateContainer.Visible = false;
                TemplateSettingsContainer.Visible = false;
                PageSettingsContainer.Visible = false;

                SaveContainer.Visible = false;
                SaveAndViewContainer.Visible = false;
                SaveAndPublishContainer.Visible = false;
                SaveAndViewGlobalFunctionContainer.Visible = true;
                GlobalSettingsContainer.Visible = true;
               
            }
            else
            {
                // Outside the global function editor, global settings are always hidden.
                GlobalSettingsContainer.Visible = false;
            }

            //Check permission
            bool hasEditPermission = pageHandler.CurrentPage.ACL.QueryDistinctAccess(AccessLevel.Edit);
            // The &= operator can only turn visibility off, so these rights checks never reveal a
            // button that an earlier stage hid.
            SaveContainer.Visible &= hasEditPermission;
            SaveAndViewContainer.Visible &= hasEditPermission;
            PageSettingsContainer.Visible &= hasEditPermission;

            //hide save and publish button if logged in user have not publish rights
            bool hasPublishRight = pageHandler.CurrentPage.ACL.QueryDistinctAccess(AccessLevel.Publish);
            // Save and publish needs both publish and edit rights; for example, a user with
            // publish but not edit rights does not see it.
            SaveAndPublishContainer.Visible = SaveAndPublishContainer.Visible & hasPublishRight & hasEditPermission;

            base.OnLoad(e);

            // The visitor-group list is built only when the earlier stages left this container
            // visible, which happens only in Personalise mode.
            if (PreviewAsVisitorGroupContainer.Visible == true)
            {
                //Get available visitorgroup collection
                List<string> allList = new List<string>();
                // Gathers the role strings of every personalized property on the page; the same
                // group can appear on several properties, which is why Distinct runs below.
                foreach (PropertyData property in pageHandler.CurrentPage.Property)
                {
                    if (property is IPersonalizedRoles)
                    {
                        allList.AddRange((property as IPersonalizedRoles).GetRoles());
                    }
                }

                IVisitorGroupRepository visitorGroupStore = new VisitorGroupStore(DynamicDataStoreFactory.Instance);

                // Each role string must be a GUID, or the Guid constructor throws when the query
                // runs; the query is lazy, so the loads happen in Count() and again when the
                // repeater binds.
                IEnumerable<VisitorGroup> availableVisitorGroupList = allList.Distinct().Select(guid => visitorGroupStore.Load(new Guid(guid)));

                if (availableVisitorGroupList != null && availableVisitorGroupList.Count() > 0)
                {
                    repeaterAvailableVisitorGroupList.DataSource = availableVisitorGroupList;
                    repeaterAvailableVisitorGroupList.DataBind();
                }
                else
                {
                    // When the page uses no visitor groups, the preview button is hidden rather
                    // than shown with an empty list.
                    PreviewAsVisitorGroupContainer.Visible = false;
                }
            }
        }

        /// <summary>
        /// Save page and go to its view page. When you edit global function, save it and go to the global function view page.
        /// </summary>
        protected void Save_Click(object sender, EventArgs e)
        {
            if (GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page))
            {
                pageHandler.SaveGlobalFunction();

                DisableCacheability();

                // Reads the page again after the caches were cleared, so the link is built from
                // the stored data.
                PageData globalFunctionPage = DataFactory.Instance.GetPage(pageHandler.CurrentPage.PageLink);
                string urlToViewGlobalFunctionPage = PageDataManager.BuildExtensionPageLink(globalFunctionPage, ViewMode.Default, "issaved=true");

                urlToViewGlobalFunctionPage = HyperlinkAppender.AppendQuery(urlToViewGlobalFunctionPage, "DE_RND", rnd.Next().ToString());

                if (GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page))
                {
                    
                    // Both hidden fields, fid and fwid, must exist on the hosting page; their
                    // values become the pid and wid query values that identify the global function
                    // on the view page.
                    HiddenField pid = Page.FindControl("fid") as HiddenField;
                    HiddenField wid = Page.FindControl("fwid") as HiddenField;

                    urlToViewGlobalFunctionPage = HyperlinkAppender.AppendQuery(urlToViewGlobalFunctionPage, "pid", pid.Value);
                    urlToViewGlobalFunctionPage = HyperlinkAppender.AppendQuery(urlToViewGlobalFunctionPage, "wid", wid.Value);
                }

                GoToViewPage(urlToViewGlobalFunctionPage);
            }
            else
            {

                logger.Debug("Save&View pagelink=" + pageHandler.CurrentPage.PageLink);

                // Save validates, stores with SaveAction.Save and clears the caches before the
                // version to link to is resolved.
                Save(SaveAction.Save);

                PageData newestPage = PageDataManager.ResolvePageVersion(pageHandler.CurrentPage);

                string urlToViewPage = PageDataManager.BuildExtensionPageLink(newestPage, ViewMode.View);

                GoToViewPage(urlToViewPage);

            }
        }

        protected void SaveAndView_Click(object sender, EventArgs e)
        {
            logger.Debug("Save and Preview pagelink=" + pageHandler.CurrentPage.PageLink);

            // Saves as Save_Click does but opens the result in Personalise mode, with issaved and
            // DE_RND added so a copy cached before the save is bypassed.
            Save(SaveAction.Save);

            PageData newestPage = PageDataManager.ResolvePageVersion(pageHandler.CurrentPage);

            string urlToViewPage = PageDataManager.BuildExtensionPageLink(newestPage, ViewMode.Personalise);

            urlToViewPage = HyperlinkAppender.AppendQuery(urlToViewPage, "issaved", "true");

            //CMS-2242
            urlToViewPage = HyperlinkAppender.AppendQuery(urlToViewPage, "DE_RND", rnd.Next().ToString());

            GoToViewPage(urlToViewPage);
        }

        protected void Publish_Click(object sender, EventArgs e)
        {
            logger.Debug("Save&Publish pagelink=" + pageHandler.CurrentPage.PageLink);

            // A translated page is published only after its master language version: if the master
            // branch still has a pending publish, the message is shown in the toolbar and nothing
            // is saved.
            if (!pageHandler.CurrentPage.IsMasterLanguageBranch)
            {
                PageData masterPage;
                // Loads the same page ID in the master language branch; a PageReference built from
                // the ID alone carries no version part of the current link.
                masterPage = DataFactory.Instance.GetPage(new PageReference(pageHandler.CurrentPage.PageLink.ID), new LanguageSelector(pageHandler.CurrentPage.MasterLanguageBranch));
                if (masterPage.PendingPublish)
                {
                    ShowMessage(string.Format(Globalization.TranslateText("/edit/editpage/mustpublishmasterfirst", false), LanguageBranch.Load(masterPage.LanguageBranch).Name));
                    return;
                }
            }

            Save(SaveAction.Publish);

            // After publishing, the redirect goes to the page's public URL rather than to an
            // editor link.
            string urlToViewPage = UriSupport.AbsoluteUrlBySettings(pageHandler.CurrentPage.LinkURL);

            urlToViewPage = HyperlinkAppender.AppendQuery(urlToViewPage, "issaved", "true");

            //CMS-2242
            urlToViewPage = HyperlinkAppender.AppendQuery(urlToViewPage, "DE_RND", rnd.Next().ToString());

            GoToViewPage(urlToViewPage);
        }

        protected void Cancel_Click(object sender, EventArgs e)
        {
            // The cache is cleared first on every path, including the ones that close the window.
            DisableCacheability();

            //Edit global function
            if (GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page) || IsEditTemplatePage)
            {
                // The global function and template editors are closed by a script written into the
                // response instead of a redirect.
                Response.Write("<script type='text/javascript'>self.close();</script>");
                return;
            }

            // A null URL makes GoToViewPage fall back to the page's public address.
            GoToViewPage(null);

        }


        protected void BackToEdit_Click(object sender, EventArgs e)
        {
            DisableCacheability();

            // Leaves Personalise mode for View mode on the resolved version without saving
            // anything.
            PageData newestPage = PageDataManager.ResolvePageVersion(pageHandler.CurrentPage);

            string urlToViewPage = PageDataManager.BuildExtensionPageLink(newestPage, ViewMode.View);

            GoToViewPage(urlToViewPage);
        }

        protected void Button_PreRender(object sender, EventArgs e)
        {
            // Registers a client-side click listener that disables the page-leave check for this
            // button, so clicking it does not raise the leave-page prompt.
            EPiServer.ClientScript.ScriptManager.Current.AddEventListener((Control)sender, new DisablePageLeaveEvent(EventType.Click));
        }

        /// <summary>
        /// Display message in tool bar control
        /// </summary>
        public void ShowMessage(string s)
        {
            message.Text = s;
            messageContainer.Visible = true;
        }

        #region Properties

        protected bool IsEditTemplatePage
        {
            get
            {
                // Evaluated afresh on each access, from the handler's current page.
                return TemplateManager.IsTemplatePage(pageHandler.CurrentPage);
            }
        }

        public ExtensionPageHandler ExtensionPageHandler
        {
            get { return pageHandler; }
            set { pageHandler = value; }
        }

        protected string CurrentPageID
        {
            get
            {
                return pageHandler.CurrentPage.PageLink.ToString();
            }
        }
        #endregion

        protected void Save(SaveAction saveAction)
        {
            // Runs every validator on the page before the handler stores the page with the given
            // action.
            this.Page.Validate();

            pageHandler.SaveExtensionPage(saveAction);

            DisableCacheability();
        }

        /// <summary>
        /// Marks the response uncacheable and backdates its expiry by a day, then removes the page
        /// from the CMS page cache by its common key and by its link, so the next read comes from
        /// storage.
        /// </summary>
        protected virtual void DisableCacheability()
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Page.Response.Cache.SetExpires(DateTime.Now.AddDays(-1));

            //Adding codes below to avoid not expected caching logic on some high volume websites, just remove cache object and bye.
            EPiServer.CacheManager.Remove(DataFactoryCache.PageCommonCacheKey(pageHandler.CurrentPage.PageLink));
            DataFactoryCache.RemovePage(pageHandler.CurrentPage.PageLink);
        }

        protected void GoToViewPage(string url)
        {
            // With no URL given, falls back to the page's absolute public URL plus a random DE_RND
            // value.
            if (string.IsNullOrEmpty(url))
            {
                url = UriSupport.AbsoluteUrlBySettings(pageHandler.CurrentPage.LinkURL);
                url = HyperlinkAppender.AppendQuery(url, "DE_RND", rnd.Next().ToString());
            }

            // Response.Redirect(string) ends the response, so nothing after a call to GoToViewPage
            // runs.
            Response.Redirect(url);
        }

        /// <summary>
        /// Translate text from translate file
        /// </summary>
        protected static string TranslateText(string key)
        {
            // Keys are relative to TranslateTextPrefix; for example, "EditingTemplate" is looked
            // up as "Extension/UI/Edit/ExtensionEdit/ToolBar/EditingTemplate".
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Find if the current page is using global function
        /// </summary>
        protected bool IsGlobalFunctionInUsed()
        {
            // Returns true only when the global function named by the pid and wid query values is
            // linked from a page other than pid; for example, soft links owned by pages 5 and 12
            // with pid=5 give true, while links owned only by page 5 give false.
            string pageID = this.Page.Request.QueryString["pid"];
            string widgetID = this.Page.Request.QueryString["wid"];

            if (String.IsNullOrEmpty(pageID) == false && String.IsNullOrEmpty(widgetID) == false)
            {
                int pid, wid;
                // An unparsable value leaves 0, which is then used as the ID.
                int.TryParse(pageID, out pid);
                int.TryParse(widgetID, out wid);
                ContentFunctionReference cfr = new ContentFunctionReference(pid, wid);
                ContentFunctionData cfd = ContentFunctionData.LoadGlobalFunction(cfr, Guid.Empty);
                if (cfd == null)
                {
                    return false;
                }
                SoftLinkCollection links = SoftLink.LoadReferencing(cfd.ContentFunctionLink);
                return links.Any(link => link.OwnerPageLink.ID != pid);
            }

            return false;
        }


        #region Variables
        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/ToolBar/";

        private static Logger logger = new Logger(typeof(ExtensionToolButtonControl));
        #endregion

    }
}
