/*
 * Hosted in an EPiServer PageBase, this WebControl decides each request's view mode, loads the
 * page version being shown and its serialized extension structure, and binds the page's content
 * areas to it. Subscribers to its events can read that structure and cancel binding for the whole
 * page or for one area. In edit-on-page and specific-version preview modes it adds hidden fields
 * and a client script object, so the browser can post back an edited structure, and the save
 * methods later read those fields. Initialize must store the PageBase before OnInit runs, because
 * InitPageData and CustomDataBindOnExtOnPageEditMode read _pageBase. In admin mode nothing is
 * bound, and RenderControl writes the page's available content areas as an XML island instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web.UI;
using log4net;
using EPiServer;
using EPiServer.BaseLibrary;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.ClientScript;
using EPiServer.UI;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Web;
using EPiServer.PlugIn;

using Galvinia.Extension.Controllers;
using Galvinia.Extension.SpecializedProperties;
using Galvinia.Extension.UI.WebControls;
using Galvinia.Extension.Common;
using static Galvinia.Extension.Common.GlobalSettings;
using Galvinia.Extension.Cache;

using Serializer = Galvinia.Extension.Core.Serializer;

namespace Galvinia.Extension.Core
{
    public class ExtensionPageHandler : WebControl
    {
        private static readonly Logger _logger = new Logger(typeof(ExtensionPageHandler));

        /// <summary>
        /// Created in normal, specific-version view, edit-on-page and specific-version preview
        /// modes; it stays null in edit and admin modes.
        /// </summary>
        private EditOnPageManager editOnPageManager;
        /// <summary>
        /// The page version the handler works on, which can differ from _pageBase.CurrentPage: it
        /// can be the version named by DE_LNK or a version from ResolvePageVersion. A save can
        /// replace it with the saved or cloned page.
        /// </summary>
        private PageData _currentPage;
        /// <summary>
        /// Both hidden fields are created only by CustomDataBindOnExtOnPageEditMode, so they are
        /// null outside the modes where IsCurrentPageNeedToSaveAndPublish is true. The save methods
        /// check _hiddenPageStruct for null before reading either field.
        /// </summary>
        private HiddenField _hiddenPageStruct;
        private HiddenField _hiddenExtensionPageDirty;
        /// <summary>
        /// Set by Initialize; InitPageData dereferences it, so it must be set before OnInit runs.
        /// </summary>
        private PageBase _pageBase;
        /// <summary>
        /// Content area controls keyed by ID, filled by InitExtensionPage and read through
        /// GetContentAreaById.
        /// </summary>
        private Dictionary<string, ExtensionContentArea> _contentAreas;

        /// <summary>
        /// Event handler for binding extension specific data
        /// </summary>
        public event EventHandler<ExtensionPageEventArgs> LoadExtensionContent;
        /// <summary>
        /// Raised once per request by InitExtensionPage before any area is bound. A handler that
        /// sets Cancel makes InitExtensionPage return true without binding areas, saving the
        /// structure or loading dynamic functions.
        /// </summary>
        internal void OnLoadExtensionContent(ExtensionPageEventArgs args)
        {
            // The null check means raising the event with no subscriber does nothing instead of
            // throwing.
            if (LoadExtensionContent != null)
                LoadExtensionContent(this, args);
        }

        /// <summary>
        /// Event handler for loading content of content area
        /// </summary>
        public event EventHandler<ExtensionPageEventArgs> LoadContentArea;
        /// <summary>
        /// Raised once for each content area with that area and its stored data, which may be null.
        /// Cancel skips only that area.
        /// </summary>
        internal void OnLoadContentArea(ExtensionPageEventArgs args)
        {
            if (LoadContentArea != null)
                LoadContentArea(this, args);
        }

        /// <summary>
        /// Event handler for loading content of menu content function
        /// </summary>
        public event EventHandler<ExtensionPageEventArgs> LoadContentFunction;
        internal void OnLoadContentFunction(ExtensionPageEventArgs args)
        {
            if (LoadContentFunction != null)
                LoadContentFunction(this, args);
        }

        /// <summary>
        /// Event handler for loading content of content function for dynamic content area
        /// </summary>
        public event EventHandler<ExtensionPageEventArgs> LoadDynamicContentFunction;
        internal void OnLoadDynamicContentFunction(ExtensionPageEventArgs args)
        {
            if (LoadDynamicContentFunction != null)
                LoadDynamicContentFunction(this, args);
        }

        /// <summary>
        /// This normal-mode default is also what every mode property reports before OnInit has run.
        /// </summary>
        private ExtensionGeneric.ViewMode _viewMode = ExtensionGeneric.ViewMode.ExtensionNormalMode;

        public ExtensionPageHandler()
        { 
            _contentAreas = new Dictionary<string, ExtensionContentArea>();
        }

        /// <summary>
        /// Null until InitPageData runs, so it stays null for the whole admin-mode request.
        /// </summary>
        public PageData CurrentPage
        {
            get 
            {
                return _currentPage; 
            }
        }

        /// <summary>
        /// The steps run in a fixed order: check the host, set the cache key, resolve the mode,
        /// downgrade the mode when edit access is missing, redirect for login, stop early in admin
        /// mode, then load data and do the mode-specific setup. Exceptions go to CommonErrorHandler
        /// and are rethrown only when it returns false.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            _logger.Info("BEGIN NEW REQUEST");
            _logger.Debug("entering OnInit..");

            const string MUST_BE_HOSTED = "ExtensionPageHandler must be hosted in a page derived from EPiServer.PageBase.";
            //We need to do the check, since we are creating the control and hoping
            //that it belongs to a page
            if (!(this.Page is PageBase))
            {
                _logger.Error(MUST_BE_HOSTED);
                throw new ExtensionException(MUST_BE_HOSTED);
            }

            base.OnInit(e);

            try
            {
                // This runs before any early return, so even admin and redirected responses vary
                // their output cache by these parameters.
                SettingOutputCache();

                // Each later step depends on this value, including whether the hidden fields exist
                // and what RenderControl writes.
                _viewMode = RequestUtilities.GetViewMode(this.Context);

                _logger.Debug("Current extension page viewmode=" + _viewMode);

                // Edit and specific-version modes need edit access; without it the request falls
                // back to normal mode and is never treated as an edit request.
                if ((_viewMode == ExtensionGeneric.ViewMode.ExtensionEditMode ||
                    _viewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode ||
                    IsSpecificVersionViewMode))
                    if (!PrincipalInfo.HasEditAccess)
                        _viewMode = ExtensionGeneric.ViewMode.ExtensionNormalMode;

                //Redirect user to login page before processing any other 
                //code. This allow us to remove authentication check..
                if (_viewMode != ExtensionGeneric.ViewMode.ExtensionAdminMode
                    && _viewMode != ExtensionGeneric.ViewMode.ExtensionNormalMode)
                    if (RequestUtilities.AuthenticationRedirect(this.Context))
                        return;

                //Accessing admin mode - do not apply extension registration
                if (_viewMode == ExtensionGeneric.ViewMode.ExtensionAdminMode)
                {
                    DisableCacheability();  // Disable caching of this page, since it will be used in Edit Mode
                    // CurrentPage is still null here, so DisableCacheability cannot evict a page.
                    // RenderControl later sees admin mode and writes the XML.
                    return;
                }

                // This must come before InitExtensionPage, which reads _currentPage straight away.
                InitPageData();   //get current PageData object

                InitExtensionPage(); //Initialize content functions                

                // Normal and specific-version view stay cacheable and get an EditOnPageManager
                // with the default constructor. Edit mode disables caching and sets up only the
                // client API. Edit-on-page and specific-version preview also create the hidden
                // fields and pass the mode to EditOnPageManager.
                switch (_viewMode)
                {
                    case ExtensionGeneric.ViewMode.ExtensionNormalMode:
                        {
                            editOnPageManager = new EditOnPageManager();
                            editOnPageManager.Initialize(this);
                        }
                        break;
                    case ExtensionGeneric.ViewMode.ExtensionEditMode:
                        {
                            DisableCacheability();  // Disable caching of this page, since it will be used in Edit Mode
                            SetupClientAPI();                            
                        }
                        break;
                    case ExtensionGeneric.ViewMode.ExtensionEditOnPageMode:
                        {
                            DisableCacheability();
                            // This must come before SetupClientAPI, which reads the ClientID of
                            // both hidden fields in this mode.
                            CustomDataBindOnExtOnPageEditMode();
                            SetupClientAPI();
                            editOnPageManager = new EditOnPageManager(_viewMode);
                            editOnPageManager.Initialize(this);
                        }
                        break;
                    case ExtensionGeneric.ViewMode.ExtensionSpecificVersionViewMode:
                        {
                            editOnPageManager = new EditOnPageManager();
                            editOnPageManager.Initialize(this);                            
                        }
                        break;
                    case ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode:
                        {
                            DisableCacheability();
                            CustomDataBindOnExtOnPageEditMode();
                            SetupClientAPI();
                            editOnPageManager = new EditOnPageManager(_viewMode);
                            editOnPageManager.Initialize(this);
                        }
                        break;
                    default:
                        break;
                }                
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the exception with its original stack trace.
                if (!BaseContentFunction.CommonErrorHandler(typeof(ExtensionPageHandler), "Error occurred while initialize ExtensionPageHandler", ex))
                    throw;
            }

            // This is logged only when no earlier return was taken, so redirected and admin
            // requests do not log it.
            _logger.Info("END OF REQUEST");
        }

        /// <summary>
        /// Each named query or form parameter becomes part of the output cache key. For example,
        /// ?id=5 and ?id=6 are cached as separate entries, as are two different DE_LNK values.
        /// </summary>
        private void SettingOutputCache()
        {
            this.Page.Response.Cache.VaryByParams["DE_RND"] = true;
            this.Page.Response.Cache.VaryByParams["DE_LNK"] = true;
            this.Page.Response.Cache.VaryByParams["DE_UID"] = true;
            this.Page.Response.Cache.VaryByParams["id"] = true;
            this.Page.Response.Cache.VaryByParams["epslanguage"] = true;
        }

        /// <summary>
        /// Overrides the default implementation
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Without base.RenderControl the control renders no markup of its own in any other
            // mode. The hidden fields and toolbar still render, because they are children of the
            // form.
            if (_viewMode == ExtensionGeneric.ViewMode.ExtensionAdminMode)
            {
                // Request[...] looks the key up in the query string, form, cookies and server
                // variables, in that order.
                string uid = this.Page.Request["DE_UID"];

                ExtensionPageData pageData = ContentAreaManager.GetPageAvailableContentAreas(this.Page);

                // The uid is attribute-encoded because it comes from the request. The serialized
                // structure is written unencoded as the element's inner XML, so the client can
                // read it by element id.
                writer.Write(string.Format(@"<xml id=""{0}"">{1}</xml>", HttpUtility.HtmlAttributeEncode(uid), pageData.Serialize()));
            }
        }

        /// <summary>
        /// Disable caching of pages. This page will be used in Edit Mode To get 
        /// ViewState setup on previous postback.
        /// </summary>
        protected void DisableCacheability()
        {
            // NoCache together with an expiry date one day in the past keeps browsers and proxies
            // from reusing the response.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            this.Page.Response.Cache.SetExpires(DateTime.Now.AddDays(-1));

            // The page is also evicted from the EPiServer page cache so that the next read loads
            // it again. It is skipped when no page is loaded yet.
            if (CurrentPage != null)
                DataFactoryCache.RemovePage(CurrentPage.PageLink);
        }

        /// <summary>
        /// The hidden fields are added to the form so their values post back with it. The dirty
        /// flag starts as "False" and is parsed by the save methods.
        /// </summary>
        protected void CustomDataBindOnExtOnPageEditMode()
        {            
            _hiddenPageStruct = new HiddenField();
            _hiddenPageStruct.ID = "hiddenPageStruct";

            _hiddenExtensionPageDirty = new HiddenField();
            _hiddenExtensionPageDirty.ID = "hiddenExtensionPageDirty";
            
            this.Page.Form.Controls.Add(_hiddenExtensionPageDirty);
            this.Page.Form.Controls.Add(_hiddenPageStruct);

            // The property check uses the host's current page, but the structure is loaded for
            // CurrentPage's link, which can be a specific version.
            ExtensionPageProperty pageProperty = PageDataManager.GetExtensionPageProperty(_pageBase.CurrentPage);
            ExtensionPageData pageData = null;

            // When the page has no extension page property, both fields are still added but keep
            // their default empty values.
            if (pageProperty != null)
            {
                pageData = PageDataManager.LoadPageStruct(CurrentPage.PageLink);
                _hiddenPageStruct.Visible = true;
                // A missing structure is sent as an empty string.
                _hiddenPageStruct.Value = pageData == null ? string.Empty : pageData.Serialize();
                _hiddenExtensionPageDirty.Value = "False";
            }

            //Fix for support EE5 outputCache 
            Type baseType = typeof(PageBase);
            // Reflection reads PageBase's non-public instance field EPCurrentPageLink. If that
            // field does not exist, fi is null and the block is skipped.
            FieldInfo fi = baseType.GetField("EPCurrentPageLink", BindingFlags.NonPublic | BindingFlags.Instance
                                                                    | BindingFlags.GetField | BindingFlags.SetField
                                                                    | BindingFlags.CreateInstance);
            if (fi != null)
            {
                // This runs only when the field is unset. It adds a hidden input named
                // EPCurrentPageLink that carries the current page link, and assigns that input to
                // the field so PageBase finds it set.
                if (fi.GetValue(_pageBase) == null)
                {
                    var hidden = new System.Web.UI.HtmlControls.HtmlInputHidden();
                    hidden.ID = "EPCurrentPageLink";
                    hidden.Name = "EPCurrentPageLink";
                    hidden.Value = CurrentPage.PageLink.ToString();
                    this.Page.Form.Controls.Add(hidden);
                    fi.SetValue(_pageBase, hidden);
                }
            }
            //End Fix
        }

        protected void InitPageData()
        {
            _currentPage = _pageBase.CurrentPage;

            // Specific-version modes replace the host page with the version whose reference string
            // is in DE_LNK.
            if (IsSpecificVersionViewMode)
            {
                _currentPage = DataFactory.Instance.GetPage(new PageReference(HttpContext.Current.Request["DE_LNK"]));
            }

            _logger.Debug(string.Format("InitPageData starting {0}", _currentPage.PageLink.ToString()));

            //Only works for older version
            //When page editor is save page, page editor will publish or save a page version.
            if (_currentPage.Status == VersionStatus.Published)
                _currentPage = PageDataManager.ResolvePageVersion(_currentPage, _currentPage.LanguageBranch);

            _logger.Debug(string.Format("InitPageData done for pageLink {0}", _currentPage.PageLink.ToString()));
        }

        /// <summary>
        /// Returns true when areas were bound or a LoadExtensionContent handler cancelled. Returns
        /// false when there is no structure, when the page is NotCreated, or when an error is
        /// handled by CommonErrorHandler.
        /// </summary>
        protected bool InitExtensionPage()
        {
            _logger.Debug("InitExtensionPage starting..");

            PageData pageData = _currentPage;

            _logger.Info(string.Format("Current pageLink: {0}", pageData.PageLink.ToString()));

            try
            {
                // The areas are discovered on the hosting page by reflection.
                ContentAreaCollection contentAreas = GetAvailableContentAreas();

                foreach (ExtensionContentArea contentArea in contentAreas)
                {
                    // Dictionary.Add throws on a repeated ID. That exception is caught below and
                    // handled by CommonErrorHandler.
                    _contentAreas.Add(contentArea.ID, contentArea);
                }

                PageData data = CurrentPage;
                if (IsNormalViewMode)
                {
                    // In normal mode the data may come from another page; the structure is then
                    // loaded and saved under that page's link, while the area controls stay on
                    // this page.
                    data = PageDataManager.GetFetchedPageData(data);
                    if (data.PageLink != CurrentPage.PageLink)
                    {
                        _logger.Info(string.Format("Fetch data from page: {0}", data.ToString()));
                    }
                }

                //Load specialized data
                ExtensionPageData pageStruct = PageDataManager.LoadPageStruct(data.PageLink);

                string strPageStruct = pageStruct == null ? "" : pageStruct.Serialize();

                _logger.Debug("Current extension specialized data" + strPageStruct);

                bool pageStructDirty = false;

                //We need to check current page is created ..
                if (pageStruct != null && CurrentPage.Status != VersionStatus.NotCreated)
                {
                    _logger.Debug("initializing content functions..");

                    #region LoadExtensionContent Event

                    ExtensionPageEventArgs eArgs1 = new ExtensionPageEventArgs(pageStruct);
                    OnLoadExtensionContent(eArgs1);

                    if (eArgs1.Cancel)
                        return true;

                    #endregion

                    //Initialize each content area
                    foreach (ExtensionContentArea contentArea in contentAreas)
                    {
                        #region LoadContentArea Event

                        ExtensionPageEventArgs eArgs2 = new ExtensionPageEventArgs(pageStruct);

                        // Returns current content area by ID
                        ContentAreaData cad = pageStruct.GetContentAreaById(contentArea.ID);

                        eArgs2.ContentArea = contentArea;
                        eArgs2.ContentAreaData = cad;

                        OnLoadContentArea(eArgs2);

                        #endregion

                        if (!eArgs2.Cancel)
                        {
                            // Set current view mode to content area control
                            contentArea.ViewMode = _viewMode;

                            if (cad != null)
                            {
                                // If the pages is in edit mode, something has been changed, else 
                                // (all seems to be just fine)   it is really still not dirty. 
                                // Parametes list is all nulls since when init content..
                                PageDataManager.InitContentAreaControl(this, _viewMode, contentArea, cad, null, ref pageStructDirty);
                            }
                            else
                            {
                                // A new area is appended to the structure and marked dirty so it
                                // is saved below. For example, if the template gains an area
                                // "Right", the first request adds it with its description, and
                                // later requests find it through GetContentAreaById.
                                ContentAreaData contentAreaData = new ContentAreaData(contentArea.ID, contentArea.Description);

                                pageStruct.ContentAreas.Add(contentAreaData);
                                pageStructDirty = true;
                            }
                        }
                    }

                    //Save pagestru to database
                    if (pageStructDirty)
                        if (!GlobalFunctionManager.IsEditGlobalFunctionPage(this.Page))
                            PageDataManager.SavePageStruct(data.PageLink, pageStruct, SaveAction.Save | SaveAction.ForceNewVersion);

                    _logger.Debug("initializing dynamic content functions..");

                    //To take care of dynamic functions..
                    PageDataManager.InitDynamicContentFunction(this, _viewMode, CurrentPage, ref pageStructDirty);

                    _logger.Debug("InitExtensionPage DONE.");

                    return true;
                }
                else
                {
                    _logger.Info("InitExtensionPage: page struct is NULL or page has not been created.");
                }
            }
            catch (Exception ex)
            {
                if(!BaseContentFunction.CommonErrorHandler(typeof(ExtensionPageHandler), "Error occurred while initialize extension page controls", ex))
                    throw;
            }

            // Reached when the structure is missing, the page is NotCreated, or a handled
            // exception occurred.
            return false;
        }

        /// <summary>
        /// Builds a JavaScript object literal, for example var
        /// ExtensionPageTemplate={Workspace:{ID:"form1"},ViewMode:"ExtensionEditMode",EditSettings:{...},PageName:"Home",IsAdmin:0,...}.
        /// The doubled braces in the format strings produce literal braces.
        /// </summary>
        protected void SetupClientAPI()
        {
            // define default mode.
            // In our case, it's the form client ID.
            //
            string strDefaultMode = string.Format(
                "Workspace:{{ID:\"{0}\"}},ViewMode:\"{1}\"",
                this.Page.Form.ClientID, this._viewMode.ToString());

            string strExtensionEIPPropertyValue = string.Empty;
            string strExtensionPageEditSettings = string.Empty;


            // The holder and dirty field IDs are emitted only in the two modes that created those
            // fields. In edit mode the fields are null, so reading their ClientID would throw.
            if (IsCurrentPageNeedToSaveAndPublish)
            {
                strExtensionEIPPropertyValue = @",PageStructHolder:{ID:""" +
                    _hiddenPageStruct.ClientID + @"""},DirtyInput:{ID:""" +
                        _hiddenExtensionPageDirty.ClientID + @"""}";
            }

            strExtensionPageEditSettings = string.Format(@",EditSettings:{{MaxDragableWidth:""{0}"",MaxDragableHeight:""{1}""}}", ConfigurationSettings.DragObjectWidth, ConfigurationSettings.DragObjectHeight);

            // The admin flag is written as 1 or 0 so it reads as a number in script.
            int bIsAdmin = DefaultAccessManager.IsExtensionAdmin() ? 1 : 0;
            

            // The placeholders are filled in the order {0}{1}{6}, so EditSettings follows the
            // optional field IDs. The page name is made safe for a script string and then
            // HTML-encoded. The block is registered under the key "WorkspaceScript", so
            // registering it twice on one page adds it only once.
            string strPageObj = string.Format(
                "<script type=\"text/javascript\">var ExtensionPageTemplate={{{0}{1}{6},PageName:\"{2}\",IsAdmin:{3},DialogSettings:{{Width:\"{4}\",Height:\"{5}\"}},EPsSiteURL:\"{7}\"}};</script>",
                strDefaultMode, 
                strExtensionEIPPropertyValue,
                HttpUtility.HtmlEncode(ClientScriptUtility.ToScriptSafeString(CurrentPage.PageName)), // Page name              
                bIsAdmin, ConfigurationSettings.DialogWidth, ConfigurationSettings.DialogHeight, 
                strExtensionPageEditSettings,
                UriSupport.SiteUrl.AbsolutePath);

            // add javascript to client
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(string), "WorkspaceScript", strPageObj);

            //----------------------------------------------------------------
            //101209: Setup extension tool bar manually
            //That because current EIPTool can only be get after page is loaded..
            //----------------------------------------------------------------

            // The toolbar (the UI assembly's ExtensionToolButtonControl) is loaded from its markup
            // at run time, so this assembly needs no reference to the UI assembly.
            Control extensionToolBar = this.Page.LoadControl("~/Galvinia/Plugin/Extension/UI/Edit/Controls/ExtensionToolButtonControl.ascx");
            (extensionToolBar as IExtensionEditTool).ExtensionPageHandler = this;
            // Inserting at index 0 renders the toolbar before everything else in the form.
            this.Page.Form.Controls.AddAt(0, extensionToolBar);
        }

        public ExtensionGeneric.ViewMode ViewMode
        {
            get { return _viewMode; }
        }

        /// <summary>
        /// True exactly in the two modes that create the hidden fields and expect an edited
        /// structure to be posted back.
        /// </summary>
        protected bool IsCurrentPageNeedToSaveAndPublish
        {
            get
            {
                return _viewMode == ExtensionGeneric.ViewMode.ExtensionEditOnPageMode ||
                    _viewMode == ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode;
            }

        }

        protected bool IsSpecificVersionViewMode
        {
            get
            {
                return _viewMode == ExtensionGeneric.ViewMode.ExtensionSpecificVersionViewMode ||
                    _viewMode == ExtensionGeneric.ViewMode.ExtensionSpecificVersionPreviewMode;
            }
        }

        protected bool IsNormalViewMode
        {
            get
            {
                return _viewMode == ExtensionGeneric.ViewMode.ExtensionNormalMode;
            }
        }

        /// <summary>
        /// Returns content area content function/content function instance by specified ID
        /// </summary>
        /// <param name="id">Content area content function ID</param>
        /// <returns></returns>
        internal ExtensionContentArea GetContentAreaById(string id)
        {
            // Returns null and logs a warning for an unknown ID, including every lookup in admin
            // mode, where the dictionary is never filled.
            if (_contentAreas.ContainsKey(id))
                return _contentAreas[id];

            _logger.Warn("ContentArea w/ ID \"" + id + "\" not found.");

            return null;
        }

        protected ContentAreaCollection GetAvailableContentAreas()
        {
            return ContentAreaManager.GetAvailableContentAreasViaReflection(this.Page);
        }

        /// <summary>
        /// _pageBase is set before the control is added, because adding it to an already
        /// initialized form can run OnInit immediately.
        /// </summary>
        public void Initialize(PageBase page)
        {
            _pageBase = page;
            page.Form.Controls.Add(this);

            // This check reads _viewMode, which holds the resolved mode only if adding the control
            // already ran OnInit; otherwise it is still the normal-mode default.
            if (IsCurrentPageNeedToSaveAndPublish)
            {
                UI.Globalization.SetUICulture();
            }
        }

        /// <summary>
        /// Returns true in the two edit-on-page modes even if nothing was written, and false
        /// otherwise. The dirty value is read with TryParse, so an unparseable value counts as not
        /// dirty.
        /// </summary>
        internal bool SaveExtensionEditOnPage(SaveAction saveAction)
        {
            if (IsCurrentPageNeedToSaveAndPublish && _hiddenPageStruct != null)
            {
                string receivedPageStruct = _hiddenPageStruct.Value;

                ExtensionPageData data = Serializer.Deserialize<ExtensionPageData>(receivedPageStruct);

                bool extensionPageDirty = false;
                bool.TryParse(_hiddenExtensionPageDirty.Value, out extensionPageDirty);

                if (data != null)
                {
                    if (extensionPageDirty)
                    {
                        // When the page is dirty, the posted structure is applied and saved with
                        // the caller's action, and _currentPage is reloaded from the link the save
                        // returns.
                        PageDataManager.UpdatePageStruct(CurrentPage, data);

                        PageReference savedPageLink = PageDataManager.SavePageStruct(CurrentPage.PageLink, data, saveAction);
                        _currentPage = DataFactory.Instance.GetPage(savedPageLink);
                    }
                    else if (CurrentPage.Status != VersionStatus.Published && saveAction == SaveAction.Publish)
                    {
                        // A read-only PageData cannot be saved, so a writable clone replaces it
                        // first.
                        if (_currentPage.IsReadOnly)
                            _currentPage = _currentPage.CreateWritableClone();

                        DataFactory.Instance.Save(CurrentPage, SaveAction.Publish);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves extensions page edit setting in database. EIP simply publish the current
        /// version to make pageData updated. However, extensions needs to save the ext-
        /// ended pageData..
        /// </summary>
        /// <returns></returns>
        public bool SaveExtensionPage(SaveAction saveAction)
        {
            // Only EPiServerException is caught, and it turns into a false result; other
            // exceptions reach the caller.
            bool flag = false;

            try
            {
                // The cache entry for this version's link is evicted. On publish, the entry for
                // the link rebuilt from the page ID alone is evicted too, so both views are
                // reloaded.
                ExtensionCacheManager.Instance.SpecializedDataCache.Remove(CurrentPage.PageLink);
                // This is a bit test, so it is true whenever Publish is among the combined flags,
                // for example Save | Publish.
                if ((saveAction & SaveAction.Publish) > 0)
                {
                    ExtensionCacheManager.Instance.SpecializedDataCache.Remove(new PageReference(CurrentPage.PageLink.ID));
                }

                SaveExtensionEditOnPage(saveAction);

                this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                this.Page.Response.Cache.SetExpires(DateTime.Now.AddDays(-1));

                // The returned structure is discarded.
                PageDataManager.LoadPageStruct(CurrentPage.PageLink);

                flag = true;
            }
            catch (EPiServerException e)
            {
                _logger.Error(e.Message, e);
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Saves global function page..
        /// </summary>
        /// <returns></returns>
        public void SaveGlobalFunction()
        {
            // Unlike SaveExtensionPage, only this version's cache entry is removed, there is no
            // result, and an EPiServerException is only logged.
            try
            {        
                // Remove cache
                ExtensionCacheManager.Instance.SpecializedDataCache.Remove(CurrentPage.PageLink);
                
                SaveGlobalFunctionOnPage();

                this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                this.Page.Response.Cache.SetExpires(DateTime.Now.AddDays(-1));
            }
            catch (EPiServerException e)
            {
                _logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Returns true only when the posted structure is dirty and the first function in the first
        /// content area is global. In every other case nothing is saved and it returns false.
        /// </summary>
        internal bool SaveGlobalFunctionOnPage()
        {
            if (IsCurrentPageNeedToSaveAndPublish && _hiddenPageStruct != null)
            {
                string receivedPageStruct = _hiddenPageStruct.Value;
                ExtensionPageData data = Serializer.Deserialize<ExtensionPageData>(receivedPageStruct);

                bool extensionPageDirty;
                bool.TryParse(_hiddenExtensionPageDirty.Value, out extensionPageDirty);

                if (data != null)
                {
                    if (extensionPageDirty)
                    {
                        ContentAreaData contentArea = data.GetContentAreas()[0];
                        if ( contentArea != null && contentArea.ContentFunctions.Count >  0)
                        {
                            ContentFunctionData function = contentArea.ContentFunctions[0];
                            // Nested global functions are updated before the outer one.
                            if (function.IsGlobal)
                            {
                                // Proper update and publish a global function..
                                int[] categoryIDs = CategoryManager.ListCategoriesContainsGlobalFunction(function.ContentFunctionLink.ID).ToArray();
                                // The category IDs are turned into strings and joined; for example
                                // IDs [3, 7] become "3,7", and no categories give an empty string.
                                string[] strIDs = Array.ConvertAll(categoryIDs, new Converter<int, string>(Convert.ToString));

                                //Make sure all nested global functions have been saved..
                                GlobalFunctionManager.UpdateNestedGlobalFunction(function, null);

                                GlobalFunctionManager.UpdateGlobalFunction(
                                    function,
                                    function.GlobalFunction.Name,
                                    function.GlobalFunction.Description,
                                    function.VisibleInMenu,
                                    function.GlobalFunction.Language,
                                    string.Join(",", strIDs));

                                return true;
                            }                            
                        }                        
                    }
                }
            }

            return false;
        }
    }
}
