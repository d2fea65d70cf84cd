/*
 * Edits one content-function page, whose link comes from the "pid" query value. OnInit resolves
 * that link, loads the content-function record and builds the tab strip. It then fills the page
 * views with property forms, an access-rights editor and a note box. For a global (shared)
 * function it also adds a preview and a list of the pages using it. OnLoad fills the header labels
 * and, on the first request only, binds the page ACL into the access editor. Save_Click runs
 * SavePage to publish a new version, then SaveACL merges the posted access entries, and
 * LoadSavedVersion replaces the whole response with a script that notifies the parent window.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.ComponentArt.Web.UI;
using Galvinia.Extension.Core;
using Galvinia.Extension.Cache;
using Galvinia.Extension.UI.Admin.Controls;
using Galvinia.Extension.UI.Edit.Controls;
using Galvinia.Extension.Controllers;
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;

namespace Galvinia.Extension.UI.Edit
{
    public class PropertyEditor : EditPageBase
    {
        private static readonly Galvinia.Extension.Common.Logger logger = new Galvinia.Extension.Common.Logger(typeof(PropertyEditor));

        /// <summary>
        /// Extension-tab properties shown by the form on the first (Content) page view; filled by
        /// LoadCustomizeProperties.
        /// </summary>
        private PropertyDataCollection _commonProperties = new PropertyDataCollection();
        /// <summary>
        /// Start and stop publish properties shown by the form on the second (Scheduling) page
        /// view, whatever tab they belong to.
        /// </summary>
        private PropertyDataCollection _advancedProperties = new PropertyDataCollection();

        /// <summary>
        /// Prepended to every key passed to TranslateText, so "Note" is looked up under this prefix
        /// plus "Note".
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/PropertiesDialog/";

        protected ValidationSummary ValidationSummary;
        protected TabStrip oTabStrip;
        protected MultiPage oMultiPage;
        protected PageView oPageView1;
        protected PageView oPageView2;
        protected PageView oPageView3;
        protected PageView oPageView4;
        protected PageView oPageView5;
        protected PageView oPageView6;
        /// <summary>
        /// Carries the serialized ContentFunctionData that SavePage deserializes when the request
        /// is editing a global function.
        /// </summary>
        protected HtmlInputHidden oInputFunctionStruct;
        protected HtmlInputHidden oInputGlobalName;
        protected HtmlInputHidden oInputGlobalDesc;
        protected HtmlInputHidden oInputGlobalVisibleInMenu;
        protected Panel AccessPanel;
        protected TextBox txtNote;
        protected Label lblSubject;
        protected Label lblDescription;

        private AccessControl _accessControl;
        private PagesUsingGlobalFunction _usedInPages;
        private PageData _currentPage;
        private PageReference _currentLink;
        /// <summary>
        /// Set only on the first (non-postback) request in LoadExtensionProperty; on postbacks it
        /// keeps its initial false, which decides the tab count and whether the preview tabs get
        /// controls.
        /// </summary>
        private bool _isGlobalFunction = false;
        private ContentFunctionData _contentFunction;

        public PropertyEditor() : base(EPiServer.Web.PageExtensions.SaveCurrentPage.OptionFlag, EPiServer.Web.PageExtensions.CultureSupport.OptionFlag)
        {
            SavePageHandler.IgnoreModifiedOnSave = true;
        }

        protected override void OnInit(EventArgs e)
        {
            // When the request is redirected for authentication, nothing else is initialized and
            // no dynamic controls are created.
            if (RequestUtilities.AuthenticationRedirect(Context))
                return;

            base.OnInit(e);
            // Order matters: the link must exist before CurrentPage can load,
            // LoadExtensionProperty sets _contentFunction and _isGlobalFunction, which the tab
            // strip and page views read, and BuildPageView creates _accessControl, which DataBind
            // uses in OnLoad. Building in Init lets the added controls take part in postback data
            // loading.
            GetCurrentPageLink();
            RegisterClientScript();
            LoadExtensionProperty();
            BuildTabStrip();
            BuildPageView();
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);

                // Binding only on the first request keeps the ACL edits posted back from being
                // overwritten by the stored ACL.
                if (!IsPostBack)
                {
                    DataBind();
                }

                // The header shows the name and description of the current page's type,
                // HTML-encoded because labels render their text raw.
                ContentFunctionType cft = ContentFunctionType.Load(CurrentPage.PageTypeID);
                lblSubject.Text = cft.Name.TrimPrefix().ToHtmlEncoded();
                lblDescription.Text = cft.Description.ToHtmlEncoded();
            }
            catch (Exception ex)
            {
                // Logs and rethrows with the original stack, so the error still reaches the normal
                // error handling.
                logger.Error(ex.Message, ex);
                throw;
            }
        }

        public override void DataBind()
        {
            if (CurrentPage == null) return;

            // Pushes the stored ACL into the access editor before child controls bind.
            _accessControl.SetACL(CurrentPage.ACL);

            base.DataBind();
        }

        #region Event Handler

        private void RegisterClientScript()
        {
            RegisterClientScriptFile(ResolveUrlFromUI("javascript/edit.js"));
            RegisterClientScriptFile(ResolveUrlFromUtil("javascript/contextmenu.js"));
            RegisterClientScriptFile(ResolveUrlFromUtil("javascript/common.js"));


            // Registers a client load handler; the try/catch turns a failure of
            // PropertyEditor.OnLoad into an alert instead of an unhandled script error.
            EPiServer.ClientScript.Events.CustomEvent initEvent = new EPiServer.ClientScript.Events.CustomEvent(EPiServer.ClientScript.EventType.Load, @"function(){try{PropertyEditor.OnLoad()}catch(ex){alert('Failed to call PropertyEditor.OnLoad.')}}");
            EPiServer.ClientScript.ScriptManager.Current.AddEventListener(this, initEvent);
        }

        #endregion

        #region accessor

        /// <summary>
        /// Backed by _currentLink rather than the base class, so SavePage can point it at the newly
        /// saved version.
        /// </summary>
        public override PageReference CurrentPageLink
        {
            get { return _currentLink; }
            set { _currentLink = value; }
        }

        /// <summary>
        /// Loaded lazily from _currentLink and cached in _currentPage; setting _currentPage to
        /// null, as the save methods do, forces the next read to fetch again. The setter writes the
        /// base property, which this getter never reads.
        /// </summary>
        public override PageData CurrentPage
        {
            get
            {
                if (_currentPage == null && !PageReference.IsNullOrEmpty(_currentLink))
                {
                    // Evicts this link from the extension's page-version cache before fetching
                    // from DataFactory.
                    ExtensionCacheManager.Instance.PageVersionCache.Remove(_currentLink);

                    _currentPage = EPiServer.DataFactory.Instance.GetPage(_currentLink);
                    if (_currentPage.IsReadOnly)
                    {
                        // A read-only page is replaced by a writable clone so the property forms
                        // can change its values.
                        _currentPage = _currentPage.CreateWritableClone();
                    }
                }

                return _currentPage;
            }
            set { base.CurrentPage = value; }
        }

        private void GetCurrentPageLink()
        {
            _currentLink = PageReference.Parse(Request["pid"]);
        }

        #endregion

        #region build UI

        /// <summary>
        /// load and build the customize properties
        /// </summary>
        private void LoadCustomizeProperties()
        {
            // These two properties always go to the Scheduling tab, whatever tab owns them.
            List<string> adSpecial = new List<string> { "PageStartPublish", "PageStopPublish" };
            TabDefinition tabExtension = EPiServer.DataAbstraction.TabDefinition.Load("Extension");

            // Keeps only properties shown in edit mode, excluding PageChangedOnPublish. The
            // scheduling ones go to the advanced list; the rest go to the common list only when
            // they belong to the "Extension" tab and their definition loads and is not an
            // extension function property. Everything else is dropped.
            foreach (string name in CurrentPage.Property.Keys)
            {
                PropertyData pd = CurrentPage.Property.Get(name);
                if (pd.DisplayEditUI && pd.Name != "PageChangedOnPublish")
                    if (adSpecial.Contains(pd.Name))
                        _advancedProperties.Add(pd);
                    else
                        if (pd.OwnerTab == tabExtension.ID)
                        {
                            EPiServer.DataAbstraction.PageDefinition PageDefintion = EPiServer.DataAbstraction.PageDefinition.Load(pd.PageDefinitionID);
                            if (PageDefintion != null && !ContentFunctionTypeManager.IsExtensionFunctionProperty(PageDefintion))
                            {
                                _commonProperties.Add(pd);
                            }
                        }
            }
        }

        /// <summary>
        /// Builds the contents of each page view; called after LoadExtensionProperty so
        /// _contentFunction and _isGlobalFunction are already set.
        /// </summary>
        private void BuildPageView()
        {
            LoadCustomizeProperties();

            PropertyDataFormFactory pdff = new PropertyDataFormFactory();
            pdff.ID = "commonPropertyForm";
            pdff.RenderedProperties = _commonProperties;
            // RenderedProperties limits which properties are drawn, while Properties hands over
            // the full collection. _currentPage is read directly here because
            // LoadCustomizeProperties has just loaded it through CurrentPage.
            pdff.Properties = _currentPage.Property;
            // Language indicators appear when the globalization UI is turned on or when the page
            // is not in its master language branch.
            pdff.ShowLanguageIndication = Settings.Instance.UIShowGlobalizationUserInterface || !CurrentPage.IsMasterLanguageBranch;

            oPageView1.Controls.Add(pdff);

            PropertyDataFormFactory adpdff = new PropertyDataFormFactory();
            adpdff.ID = "advancedPropertyForm";
            adpdff.RenderedProperties = _advancedProperties;
            adpdff.Properties = _currentPage.Property;
            adpdff.ShowLanguageIndication = Settings.Instance.UIShowGlobalizationUserInterface || !CurrentPage.IsMasterLanguageBranch;
            oPageView2.Controls.Add(adpdff);

            _accessControl = LoadControl("../Admin/Controls/AccessControl.ascx") as AccessControl;
            // Users without Administer access on this page get a read-only view of the rights.
            _accessControl.ShowReadLevelOnly = !(CurrentPage.GetSecurityDescriptor().HasAccess(PrincipalInfo.CurrentPrincipal, AccessLevel.Administer));
            oPageView3.Controls.Add(_accessControl);

            // make textbox data bind to note      
            txtNote.Text = _contentFunction.Note;

            if (_isGlobalFunction) // init the control in the preview mode
            {
                // The preview control may come back null, in which case the Preview tab stays
                // empty.
                BaseContentFunction ctrl = PageDataManager.InitContentFunctionControl(ExtensionGeneric.ViewMode.Preview, this, _contentFunction);
                if (ctrl != null)
                {
                    oPageView5.Controls.Add(ctrl);
                }

                // The pages that use the shared function are listed on the last tab.
                _usedInPages = LoadControl("Controls/PagesUsingGlobalFunction.ascx") as PagesUsingGlobalFunction;
                _usedInPages.GlobalFunction = _contentFunction;
                oPageView6.Controls.Add(_usedInPages);
            }
        }

        /// <summary>
        /// Tabs are created in the order of the page views and given their index as ID ("0" to
        /// "5").
        /// </summary>
        private void BuildTabStrip()
        {
            string[]
                tabs = { "Content", "Scheduling", "Access", "Note", "Preview", "UsedInPages" }
                ;

            oTabStrip.Tabs.Clear();

            // A non-global function gets 6 - 3 = 3 tabs (Content, Scheduling, Access); a global
            // one gets all six, including Note, Preview and UsedInPages.
            int tabLength = _isGlobalFunction ? tabs.Length : tabs.Length - 3;

            for (int i = 0; i < tabLength; i++)
            {
                string text = tabs[i];
                TabStripTab tab = new TabStripTab();
                tab.Text = TranslateText(text);
                tab.ID = i.ToString();
                oTabStrip.Tabs.Add(tab);
            }

            oTabStrip.SelectedTab = oTabStrip.Tabs[0];
        }

        #endregion

        #region Load and Save properties

        /// <summary>
        /// Loads the content function for the current page with an empty parent reference. The null
        /// check and global detection run only on the first request.
        /// </summary>
        private void LoadExtensionProperty()
        {
            _contentFunction =
                ContentFunctionData.Load(PageReference.EmptyReference, new ContentFunctionReference(CurrentPage.PageLink));

            if (!IsPostBack)
            {
                if (_contentFunction == null)
                {
                    logger.Error("Could not load content function {" + CurrentPage.PageLink + "}");
                    throw new NullReferenceException("Could not load content function {" + CurrentPage.PageLink + "}");
                }

                if (_contentFunction.FunctionType == ExtensionGeneric.ContentFunctionInstanceCategory.Global)
                    _isGlobalFunction = true;

                // When a global function is opened outside global editing, its name, description
                // and menu visibility are exposed to client script. Name and description are
                // JavaScript-encoded because they sit inside single-quoted literals, and
                // visibility is written as 1 or 0.
                if (_isGlobalFunction && !IsEditGlobal())
                {
                    string jscript = "<script>var GlobalFunctionProperty={};\r\n";
                    jscript += "GlobalFunctionProperty.name='" + _contentFunction.GlobalFunction.Name.ToJavaScriptEncoded() + "';\r\n";
                    jscript += "GlobalFunctionProperty.desc='" + _contentFunction.GlobalFunction.Description.ToJavaScriptEncoded() + "';\r\n";
                    jscript += "GlobalFunctionProperty.visibleInMenu=" + (_contentFunction.VisibleInMenu ? 1 : 0) + ";\r\n";
                    jscript += "</script>";
                    Page.ClientScript.RegisterStartupScript(typeof(string), "GlobalFunctionProperty", jscript);
                }
            }
        }

        /// <summary>
        /// Determine if the edit operation is edit global function
        /// </summary>
        /// <returns></returns>
        private bool IsEditGlobal()
        {
            // True only when the query value equals "true" exactly; "True" or "1" give false.
            string editingglobal = Request.QueryString["editingglobal"];
            if (!string.IsNullOrEmpty(editingglobal) && editingglobal.Equals("true"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save ACL
        /// </summary>
        private void SaveACL()
        {
            // Entries are merged by key: each posted entry replaces the stored entry with the same
            // key, and stored entries that were not posted are kept. For example, stored {A, B}
            // and posted {B', C} give {A, B', C}.
            if (CurrentPage == null) return;

            AccessControlList aclCurrent = CurrentPage.ACL.CreateWritableClone();
            AccessControlList aclPosted = _accessControl.GetPostedACL();

            foreach (string key in aclPosted.Keys)
            {
                aclCurrent.Remove(key);
                aclCurrent.Add(aclPosted[key]);
            }

            PageAccessControlList acl = new PageAccessControlList(CurrentPage.PageLink, aclCurrent);
            acl.Save();
            // Forces CurrentPage to reload, so later reads see the saved ACL.
            _currentPage = null;
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            // The page is saved before the ACL, and the ACL is saved only when the page save
            // succeeded.
            bool resultSaved = SavePage();
          
            if (!resultSaved)
            {
                // Calls the client-side error handler after the page renders again with its
                // validation messages.
                string script = "<script type='text/javascript'>\r\n                                    PropertyEditor.SaveHasError();\r\n                                </script>";
                Page.ClientScript.RegisterStartupScript(typeof(string), "SavePropertyError", script);
                return;
            }

            SaveACL();

            // Ends the response, so nothing after this call in the page lifecycle runs.
            LoadSavedVersion();
        }

        /// <summary>
        /// Save handler
        /// Override savePage handler, because extension have special save mechanism
        /// </summary>
        public override bool SavePage()
        {
            // Every save publishes and forces a new version; GoToViewPageAfterSave is turned off
            // because LoadSavedVersion produces the response itself.
            EPiServer.DataAccess.SaveAction action = EPiServer.DataAccess.SaveAction.Publish |
                                                     EPiServer.DataAccess.SaveAction.ForceNewVersion;
            SavePageHandler.RequestedSaveAction = action;
            SavePageHandler.GoToViewPageAfterSave = false;

            PrepareForSave();
            Page.Validate();

            // An invalid page returns false before anything is stored, which leads Save_Click to
            // register the client error script.
            if (!Page.IsValid)
                return false;

            bool isGlobal;

            try
            {
                isGlobal = IsEditGlobal();

                ContentFunctionData ctFunction;
                string cfs;

                if (isGlobal)
                {
                    // When editing a global function, the function structure comes from the hidden
                    // field. Every current-page property whose name also exists in the function's
                    // own property collection is then copied into it, and the nested global
                    // function copies are updated.
                    cfs = oInputFunctionStruct.Value;
                    ctFunction = Serializer.Deserialize<ContentFunctionData>(cfs);
                    ctFunction.MakeWritable();
                    ctFunction.Note = txtNote.Text.Trim();
                    if (ctFunction.Property != null && CurrentPage.Property != null && CurrentPage.Property.Count > 0)
                    {
                        foreach (PropertyData pd in CurrentPage.Property)
                        {
                            if (ctFunction.Property[pd.Name] != null)
                            {
                                ctFunction.Property.Set(pd.Name, pd);
                            }
                        }
                    }

                    GlobalFunctionManager.UpdateNestedGlobalFunction(ctFunction, null);
                }
                else
                {
                    // Otherwise the function data is built straight from the edited page, and only
                    // the note is added.
                    ctFunction = new ContentFunctionData(PageReference.EmptyReference, CurrentPage);
                    ctFunction.Note = txtNote.Text.Trim();
                }

                // Save returns the link of the new version; clearing _currentPage makes the next
                // CurrentPage read load that version.
                CurrentPageLink = ctFunction.Save(action, AccessLevel.NoAccess);

                _currentPage = null;
                CurrentPage.PageLink = CurrentPageLink;
            }
            catch (EPiServerCancelException ex)
            {
                // A cancelled save becomes a validator carrying the cancel message, so the message
                // shows in the validation summary and the save reports failure. Other exceptions
                // propagate.
                EPiServer.Web.WebControls.StaticValidator sv = new EPiServer.Web.WebControls.StaticValidator(ex.Message);
                Page.Validators.Add(sv);

                return false;
            }
            return true;
        }

        public void LoadSavedVersion()
        {
            // Replaces the whole page with a minimal document. If the parent window defines
            // Extension.Client, it fires PropertySaveCompleteEvent with the saved page ID and work
            // ID.
            Response.Clear();
            Response.Write("<html><head>\r\n                                    <script type='text/javascript'>\r\n                                        var wp = window.parent;\r\n                                        if(wp.Extension.Client != undefined)\r\n                                        {\r\n                                            var args = {PageID:" + CurrentPage.PageLink.ID + ",WorkPageID:" + CurrentPage.PageLink.WorkID + "};\r\n                                            wp.Extension.Client.PropertySaveCompleteEvent.Fire(window, args);\r\n                                        }\r\n                                    </script>\r\n                                    </head></html>");
            Response.End();
        }

        #endregion
    }
}
