/*
 * Backs a property edit dialog for one page identified by the pid request value. On every Init it
 * rebuilds a single Information tab whose view holds a property form. The form renders only the
 * properties allowed by the start page's specialized common data, built-in names first and then
 * every property from allowed tab ids, while keeping the page's full property collection. The page
 * object is loaded lazily from the link and cloned when read-only so it can be edited. Saving
 * validates and stores the page, publishing again if it was already published. It then replaces
 * the response with a script that reports the name and publish dates to the parent window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.ComponentArt.Web.UI;
using EPiServer;
using EPiServer.ClientScript;
using EPiServer.ClientScript.Events;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Filters;
using EPiServer.Web;
using EPiServer.Web.PageExtensions;
using Galvinia.Extension.Common;
using static Galvinia.Extension.Common.GlobalSettings;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.UI.Edit.Controls;
using EPiServer.UI;

namespace Galvinia.Extension.UI.Edit
{
    public class PagePropertyEditor : EditPageBase
    {
        private static readonly Logger logger = new Logger(typeof(PagePropertyEditor));

        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/PagePropertyEditor/";

        protected ValidationSummary ValidationSummary;
        /// <summary>
        /// Collects the properties the form renders; filled by BuildPageView and then
        /// LoadCustomizeProperties, whose duplicate check relies on the built-in ones already being
        /// here.
        /// </summary>
        private PropertyDataCollection _commonProperties = new PropertyDataCollection();
        protected PageView oPageView1;
        protected TabStrip oTabStrip;
        private PageData _currentPage;
        private PageReference _currentLink;
        protected System.Web.UI.WebControls.Label lblSubject;
        protected System.Web.UI.WebControls.Label lblDescription;

        public PagePropertyEditor()
            : base(SaveCurrentPage.OptionFlag, CultureSupport.OptionFlag)
        {
            SavePageHandler.IgnoreModifiedOnSave = true;
        }

        #region Override Events

        protected override void OnInit(EventArgs e)
        {
            if (RequestUtilities.AuthenticationRedirect(Context))
            {
                return;
            }

            base.OnInit(e);

            this.lblSubject.Text = "";
            this.SystemMessageContainer.Message = string.Empty;
            this.SystemMessageContainer.Name = string.Empty;

            // The link must be parsed before BuildTabStrip, which reads CurrentPage to build the
            // form.
            GetCurrentPageLink();
            RegisterClientScript();
            // Dynamic controls are recreated on every request during Init so they exist before
            // view state and posted values are loaded; building them later would lose the user's
            // edits on postback.
            BuildTabStrip();
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);

                // Parses pid again, but _currentPage is not reset, so CurrentPage still returns
                // the object loaded during Init.
                GetCurrentPageLink();

                if (!Page.IsPostBack)
                {
                    DataBind();
                }
                // Runs on postbacks too, so the heading is always the encoded name of the page
                // being edited.
                this.lblSubject.Text = CurrentPage.PageName.ToHtmlEncoded();
            }
            catch (Exception ex)
            {
                // Any exception from loading or binding is logged and swallowed, so the request
                // continues.
                logger.Error(ex.Message, ex);
            }
        }

        public override void DataBind()
        {
            // Without a page there is nothing to bind, so the base binding is skipped.
            if (this.CurrentPage == null)
            {
                return;
            }

            base.DataBind();
        }
        #endregion

        #region Implement
        private void RegisterClientScript()
        {
            base.RegisterClientScriptFile(this.ResolveUrlFromUI("javascript/edit.js"));
            base.RegisterClientScriptFile(this.ResolveUrlFromUtil("javascript/contextmenu.js"));
            base.RegisterClientScriptFile(this.ResolveUrlFromUtil("javascript/common.js"));

            // The handler runs after render and turns any error from PagePropertyEditor.OnLoad
            // into an alert instead of a script failure.
            var eventBase = new CustomEvent(EventType.PostRender, "function(){try{PagePropertyEditor.OnLoad()}catch(ex){alert('Failed to call PagePropertyEditor.OnLoad.')}}");
            EPiServer.ClientScript.ScriptManager.Current.AddEventListener(this, eventBase);
        }


        #endregion

        #region Properties

        public override PageReference CurrentPageLink
        {
            get
            {
                return _currentLink;
            }
            set
            {
                this._currentLink = value;
            }
        }

        public override PageData CurrentPage
        {
            get
            {
                // Loaded once per request and cached; a read-only instance is replaced by a
                // writable clone so PrepareForSave and SavePage can change it. With no link the
                // getter returns null.
                if (_currentPage == null && !PageReference.IsNullOrEmpty(_currentLink))
                {
                    _currentPage = DataFactory.Instance.GetPage(_currentLink);

                    if (_currentPage.IsReadOnly) _currentPage = _currentPage.CreateWritableClone();
                }

                return _currentPage;
            }
            set
            {
                base.CurrentPage = value;
            }
        }

        private void GetCurrentPageLink()
        {
            // Request[] searches query string and form values, so pid may come from either.
            this._currentLink = PageReference.Parse(Request["pid"]);
        }

        #endregion

        #region BuildEditPanel

        /// <summary>
        /// Load customize properties from start page
        /// </summary>
        private void LoadCustomizeProperties()
        {
            SpecializedExtensionCommonData commonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            // With no common data or an empty list, no tab-based properties are added.
            if (commonData == null || string.IsNullOrEmpty(commonData.AllowedPropertiesForEdit))
            {
                return;
            }

            // Entries are tab ids; non-numeric ones are skipped, e.g. "2,x,5" selects the
            // properties on tabs 2 and 5.
            string[] arrayProperites = commonData.AllowedPropertiesForEdit.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var s in arrayProperites)
            {
                int tabId = 0;
                if (int.TryParse(s, out tabId))
                {
                    // The filter is evaluated lazily while adding, and the Get check skips any
                    // property already collected, so built-in properties and repeated tab ids such
                    // as "2,2" are not added twice.
                    IEnumerable<PropertyData> selectedProperties = this.CurrentPage.Property.Where(p => !p.IsMetaData && p.DisplayEditUI && p.OwnerTab == tabId && _commonProperties.Get(p.Name) == null);
                    
                    foreach (PropertyData p in selectedProperties) 
                    {
                        _commonProperties.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Build page view.
        /// </summary>
        /// <param name="tabName">tab name</param>
        /// <param name="pageView">pageview instance</param>
        private void BuildPageView(string tabName, PageView pageView)
        {
            // 首先加载common组
            SpecializedExtensionCommonData commonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (commonData != null)
            {
                // Only names present in both the configured editable list and the start page's
                // allowed built-in list are used; Intersect also removes duplicates, e.g.
                // "PageName,StartPublish" and "StartPublish,StopPublish" give just StartPublish.
                string[] pageProperties = GlobalSettings.ConfigurationSettings.EditablePageProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string[] arrayProperties = commonData.AllowedBuildinPropertiesForEdit.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); ;

                foreach (var s in pageProperties.Intersect(arrayProperties))
                {
                    PropertyData p = this.CurrentPage.Property.Get(s.Trim());
                    // Names not found on the page, or hidden from the edit UI, are ignored.
                    if (p != null && p.DisplayEditUI)
                    {
                        _commonProperties.Add(p);
                    }
                }
            }

            LoadCustomizeProperties();
            PropertyDataFormFactory Pform = new PropertyDataFormFactory();
            Pform.ID = "commonPropertyForm";
            // RenderedProperties limits which fields appear, while Properties gives the form the
            // page's whole collection.
            Pform.RenderedProperties = _commonProperties;
            Pform.Properties = this.CurrentPage.Property;
            // Language indication shows when the site enables the globalization UI or the page is
            // not in its master language.
            Pform.ShowLanguageIndication = (EPiServer.Configuration.Settings.Instance.UIShowGlobalizationUserInterface || !this.CurrentPage.IsMasterLanguageBranch);

            pageView.Controls.Add(Pform);
        }

        private void BuildTabStrip()
        {
            SpecializedExtensionCommonData commonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            // An empty list is used if the start page has no common data or no allowed list.
            string[] arrayProperties = (commonData == null || string.IsNullOrEmpty(commonData.AllowedPropertiesForEdit)) ? new string[0] : commonData.AllowedPropertiesForEdit.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); ;
            List<string> listProProperties = new List<string>(arrayProperties);

            // Only one tab is built; its definition is loaded by name to get the localized caption
            // and the id used as the tab's ID.
            string[] arrayTabs = new string[] { "Information" };

            // Both collections are cleared so the strip and views are rebuilt from scratch each
            // time this runs.
            oTabStrip.Tabs.Clear();
            oPageView1.Controls.Clear();
            for (int i = 0, size = arrayTabs.Length; i < size; ++i)
            {
                string tabName = arrayTabs[i];

                TabDefinition tabDefiniton = TabDefinition.Load(tabName);
                var oTab = new TabStripTab();
                oTab.Text = tabDefiniton.LocalizedName;
                oTab.ID = tabDefiniton.ID.ToString();

                oTabStrip.Tabs.Add(oTab);

                PageView oPage = new PageView();
                // Each tab gets its PageView in the same position, which is how the strip pairs
                // tabs with views.
                oPageView1.Controls.Add(oPage);

                BuildPageView(tabName, oPage);
            }
            oTabStrip.SelectedTab = oTabStrip.Tabs[0];
        }

        #endregion

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            SaveAction saveAction = SaveAction.Save | SaveAction.ForceCurrentVersion;
            // Uses the field filled by the CurrentPage getter during Init; a page that is already
            // published is saved with Publish as well, otherwise it is only saved over the current
            // version.
            if (_currentPage.CheckPublishedStatus(PagePublishedStatus.Published))
                saveAction |= SaveAction.Publish;

            this.SavePageHandler.RequestedSaveAction = saveAction;
            // Without a redirect after saving, the response can be replaced by the script from
            // RequestClientUpdate.
            this.SavePageHandler.GoToViewPageAfterSave = false;

            PrepareForSave(); // 属性分配
            // Validation runs after PrepareForSave; on failure the method returns, so the dialog
            // renders again with the validation summary and nothing is saved.
            Page.Validate();

            if (!Page.IsValid)
                return;

            this.SavePage(); // 执行保存
            RequestClientUpdate();
        }

        /// <summary>
        /// Request clientwindow update.
        /// </summary>
        public void RequestClientUpdate()
        {
            // subscrive page saving complete event as following:
            Response.Clear();
            // A missing or empty value counts as "False"; Convert.ToBoolean accepts "True" or
            // "False" in any case and throws FormatException on other text.
            string flag = Convert.ToString(this.CurrentPage["PageChangedOnPublish"]);
            flag = string.IsNullOrEmpty(flag) ? "False" : flag;

            bool bPublish = Convert.ToBoolean(flag);

            // The page name is JavaScript-encoded; the dates and flag are written with their
            // default ToString output inside quotes, so the parent receives them all as strings.
            Response.Write(@"<html><head>
                                    <script type='text/javascript'>
                                        var wp = window.parent;
                                        if(wp.Extension.Client != undefined)
                                        {
                                            var args = {PageName:""" + System.Web.HttpUtility.JavaScriptStringEncode(this.CurrentPage.PageName) + @""",StartPublish:""" + this.CurrentPage.StartPublish + @""",StopPublish:""" + this.CurrentPage.StopPublish + @""",PageChangedOnPublish:""" + bPublish + @"""};
                                            wp.Extension.Client.PagePropertySaveCompleteEvent.Fire(window, args);
                                        }
                                    </script>
                                    </head></html>");
            // Response.End ends the request so only this script page is sent.
            Response.End();
        }
    }
}
