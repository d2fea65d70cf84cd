/*
 * Edits one function type in the admin UI. On every load it clears the message area, rebuilds a
 * tab strip with one panel per tab, loads one child editor control into each panel and binds. The
 * binding fills the heading and shows either only the first tab (a new type, id 0) or all of them.
 * The id being edited is kept in view state, so it survives postbacks. Children get this editor
 * through FunctionTypeControlRef, and the public save, delete, cancel and tab methods are the
 * operations a holder of that reference can call. Saving runs the information control first, and
 * the rules control only for a type that already existed, then clears the local function bar
 * cache. Deleting is refused while pages still use the type, and those pages are listed; otherwise
 * the type is taken out of categories and content-area rules before it is deleted and its caches
 * are dropped.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// Editor for one function type, the twin of PageTypeAdd for the FunctionType* controls. A
    /// CurrentFunctionPageTypeID of 0 means a new function type is being created.
    /// </summary>
    public class FunctionTypeAdd : UserControl, IFunctionTypeControl
    {
        private static readonly Logger _logger = new Logger(typeof(FunctionTypeAdd));
        /// <summary>
        /// Captions (also the translation keys of the tab text), control files and IDs by tab
        /// index. Index 0 must stay the information tab, because new function types show only tab
        /// 0; the last tab's Save closes the editor.
        /// </summary>
        private List<string> tabCaptions = new List<string>(new string[] { "Information", "Properties", "Rules", "Access", "AvailableAreas" });
        /// <summary>
        /// LoadDefaultControls loads each name as name + ".ascx" into the panel of the same index.
        /// This array must therefore have as many entries as tabCaptions: panels is sized from
        /// tabCaptions, so an extra entry here would index past its end.
        /// </summary>
        private string[] tabControls = { "FunctionTypeInformation", "FunctionTypeProperties", "FunctionTypeRules", "FunctionTypeAccess", "FunctionTypeAvailableContentArea" };
        /// <summary>
        /// TranslateText prepends this to every key, so "DeleteError" is looked up as this prefix
        /// followed by DeleteError.
        /// </summary>
        private const string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/";

        /// <summary>
        /// Set on each load from the DeleteFunctionTypeConfirm translation and placed into the
        /// script that GetDeleteFunctionConfirmMessage builds.
        /// </summary>
        protected string ConfirmText;
        protected HtmlGenericControl messageContainer;
        protected System.Web.UI.WebControls.Label lblSubject;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected TabStrip tabStrip;
        protected Panel tabPanel;
        /// <summary>
        /// Recreated by BuildMainTabs on each load. Index i holds the panel of tab i, which
        /// receives tab i's child control, so it must be built before LoadDefaultControls runs.
        /// </summary>
        protected Panel[] panels;
        /// <summary>
        /// Bound to the pages that still use a function type when a delete is refused, then moved
        /// into messageContainer by SetDeleteFunctionTypeWarning.
        /// </summary>
        protected Repeater epiPageList;

        public Panel FunctionTypeListPanel
        {
            // A list beside this editor is found by the ID "functionTypeListPanel" in the same
            // naming container; without one this returns null.
            get { return NamingContainer.FindControl("functionTypeListPanel") as Panel; }
        }

        /// <summary>
        /// Always returns this editor; the setter ignores any value assigned to it.
        /// </summary>
        public IFunctionTypeControl FunctionTypeControlRef
        {
            get { return this; }
            set { }
        }

        public int CurrentFunctionPageTypeID
        {
            get
            {
                // TryParse leaves id at 0 when parsing fails. A key absent from view state is
                // concatenated to an empty string and fails, and so does a value that is not a
                // number; both give 0.
                int id;
                // A missing value reads as "create new".
                int.TryParse(string.Empty + this.ViewState["CurrentFunctionPageTypeID"], out id);
                return id;
            }
            set { this.ViewState["CurrentFunctionPageTypeID"] = value; }
        }

        #region Event handling
        /// <summary>
        /// Tabs, panels and child controls are rebuilt on every load, so their events and posted
        /// values can be handled.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            ConfirmText = TranslateText("DeleteFunctionTypeConfirm");
            ClearSystemMessage();
            // BuildMainTabs must come before LoadDefaultControls, which adds each child to
            // panels[i].
            BuildMainTabs();
            LoadDefaultControls();
            // The override of DataBind runs UpdateInfo first, so the heading and tab visibility
            // are set on every load.
            DataBind();
        }

        public string GetDeleteFunctionConfirmMessage(string id)
        {
            // Builds an inline client script with ConfirmText and id inserted between single
            // quotes as they are. For example, id "12" gives return Util.Confirm('<confirm
            // text>','12').
            return "return Util.Confirm('" + ConfirmText + "','" + id + "')";
        }

        private void UpdateInfo()
        {
            string subject;
            string description;

            // A new function type shows only the first tab; the others need its id.
            if (CurrentFunctionPageTypeID == 0)
            {
                subject = TranslateText("CreateNewHeading");
                description = TranslateText("CreateNewDescription");
                for (int i = 1; i < tabStrip.Controls.Count; i++)
                    tabStrip.Controls[i].Visible = false;
            }
            else
            {
                for (int i = 1; i < tabStrip.Controls.Count; i++)
                    tabStrip.Controls[i].Visible = true;
                tabStrip.SetSelectedTab(tabStrip.SelectedTab);
                var functionType = PageType.Load(CurrentFunctionPageTypeID);
                subject = functionType.Name.TrimPrefix();
                description = functionType.Description;
            }
            lblSubject.Text = subject.ToHtmlEncoded();
            lblDescription.Text = description.ToHtmlEncoded();
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        public override void DataBind()
        {
            // UpdateInfo runs before the base binding, so the heading and tab visibility follow
            // CurrentFunctionPageTypeID as it is at bind time.
            UpdateInfo();
            base.DataBind();
        }

        public bool SaveCurrentFunction()
        {
            // Read before saving, since saving a new type sets CurrentFunctionPageTypeID.
            bool isInsert = CurrentFunctionPageTypeID == 0;
            // If the information control is missing or its SaveInformation returns false, nothing
            // else is saved and the cache is left as it is.
            var functionTypeInformation = this.FindControl("functionTypeInformation") as FunctionTypeInformation;
            if (functionTypeInformation == null || !functionTypeInformation.SaveInformation())
                return false;

            // Rules are saved only for a function type that existed before this save.
            if (!isInsert)
            {
                (this.FindControl("functionTypeRules") as FunctionTypeRules).SaveRules();
            }

            // Reached only after a successful save, whether new or existing, so the function bar
            // cache never keeps the state from before the save.
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            return true;
        }

        public bool DeleteCurrentFunction()
        {
            // Any exception from loading, checking usage or removing is logged, the DeleteError
            // text is shown as a warning, and false is returned.
            try
            {
                var targetFunctionType = PageType.Load(CurrentFunctionPageTypeID);
                if (targetFunctionType != null)
                {
                    // A function type still placed on pages is not deleted; those pages are listed.
                    PageDataCollection pagesUsingCurrentType = ContentFunctionTypeManager.UsedInPages(CurrentFunctionPageTypeID);
                    if (pagesUsingCurrentType.Count > 0)
                    {
                        this.epiPageList.DataSource = pagesUsingCurrentType;
                        this.epiPageList.DataBind();
                        SetDeleteFunctionTypeWarning();
                        return false;
                    }

                    // Category links and content-area rules that name the type are removed before
                    // the page type itself is deleted. The rule collection is read, changed and
                    // saved back as a whole.
                    CategoryManager.RemoveFunctionType(targetFunctionType.ID);
                    RuleContentAreaCollection rules = RuleContentAreaManager.XMLRuleContentAreaList();
                    rules.RemoveRuleContentFunction(targetFunctionType.ID);
                    RuleContentAreaManager.SaveRuleContentAreaCollection(rules);
                    targetFunctionType.Delete();
                    ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
                    // The list-page definition entry is keyed by the type id, read from the object
                    // already loaded before Delete.
                    EPiServer.CacheManager.Remove(ExtensionCacheManager.GetListPageDefinitionCacheKey(targetFunctionType.ID));
                    // Returns to the list panel and binds it again, when such a panel is found.
                    CancelCurrentFunction();
                }

                // A function type that no longer loads also counts as deleted.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("while deleting function type", ex);
                SetSystemMessage(TranslateText("DeleteError"));
            }

            return false;
        }

        private void SetDeleteFunctionTypeWarning()
        {
            HtmlGenericControl cellWarning = new HtmlGenericControl();
            // The warning heading goes into a new element; the page list is then appended after it
            // in the same container.
            cellWarning.InnerHtml = string.Format("<b>{0}</b><br /><br />", TranslateText("FunctionTypeInUsed"));
            this.messageContainer.Controls.Add(cellWarning);
            this.messageContainer.Controls.Add(epiPageList);
            // Removing the attribute first replaces any class left by SetSystemMessage, so the
            // container carries only the None variant.
            messageContainer.Attributes.Remove("class");
            messageContainer.Attributes.Add("class", "EP-systemMessage EP-systemMessage-None");
            messageContainer.Visible = true;
        }

        public void CancelCurrentFunction()
        {
            var parent = FunctionTypeListPanel;
            // Without a list panel beside it, the editor stays visible and nothing is rebound.
            if (parent != null)
            {
                Visible = false;
                parent.Visible = true;
                // Rebinds the template control that holds the list panel's naming container, not
                // only the panel itself.
                parent.NamingContainer.TemplateControl.DataBind();
            }
        }
        #endregion

        protected void BuildMainTabs()
        {
            // Clearing first keeps the number of tabs equal to the number of captions, which
            // UpdateInfo and SetNextCurrentLookTab count.
            tabStrip.Controls.Clear();
            int idx = 0;
            panels = new Panel[tabCaptions.Count];
            foreach (string caption in tabCaptions)
            {
                Tab tab = new Tab();
                // The caption doubles as the translation key, so the tab's text and tooltip are
                // the same translated string.
                tab.Text = TranslateText(caption);
                tab.ToolTip = TranslateText(caption);
                tab.Sticky = false;
                tab.TabClicked += new EventHandler(tab_TabClicked);
                // tab_TabClicked selects the tab by this value, which equals the tab's position in
                // the strip.
                tab.TabIndex = (short)idx;
                tab.GeneratesPostBack = tabStrip.GeneratesPostBack;
                // A tab and its panel share the ID string of their index, for example "2" for
                // Rules; they sit in different parents, so the IDs do not clash.
                tab.ID = idx.ToString();
                tabStrip.Controls.Add(tab);

                Panel panel = new Panel();
                panel.ID = idx.ToString();
                panel.Enabled = true;
                panel.Visible = true;
                tabPanel.Controls.Add(panel);
                panels[idx] = panel;
                idx++;
            }
        }

        private void tab_TabClicked(object sender, EventArgs e)
        {
            tabStrip.SetSelectedTab(((Tab)sender).TabIndex);
        }

        protected void LoadDefaultControls()
        {
            // Control IDs are the file names with a lower-case first letter, e.g.
            // "functionTypeInformation".
            for (int i = 0; i < tabControls.Length; i++)
            {
                FunctionTypeControl control = (FunctionTypeControl)this.LoadControl(tabControls[i] + ".ascx");
                control.ID = char.ToLowerInvariant(tabControls[i][0]) + tabControls[i].Substring(1);
                control.FunctionTypeControlRef = this;
                panels[i].Controls.Add(control);
            }
        }

        public void SetNextCurrentLookTab()
        {
            // Wraps around and counts hidden tabs as well. With 5 tabs, from tab 4 the result is
            // (4 + 1) % 5 = 0, the Information tab.
            int nextTab = (tabStrip.SelectedTab + 1) % tabStrip.Controls.Count;
            tabStrip.SetSelectedTab(nextTab);
        }

        public void SetFirstLookTab()
        {
            // Does nothing on an empty strip, for example before BuildMainTabs has run.
            if (tabStrip.Controls.Count > 0)
            {
                tabStrip.SetSelectedTab(0);
            }
        }

        internal void ClearSystemMessage()
        {
            // Setting InnerHtml replaces the container's child controls, so this also drops a
            // warning and page list added by SetDeleteFunctionTypeWarning.
            this.messageContainer.InnerHtml = string.Empty;
            messageContainer.Attributes.Remove("class");
            messageContainer.Visible = false;
        }

        internal void SetSystemMessage(string message)
        {
            // Messages without a given type are shown as warnings.
            SetSystemMessage(message, SystemPrefix.MessageType.Warning);
        }

        internal void SetSystemMessage(string message, SystemPrefix.MessageType type)
        {
            this.messageContainer.InnerHtml = message;
            messageContainer.Attributes.Remove("class");
            // The class is the base class plus the type's name, for example "EP-systemMessage
            // EP-systemMessage-Warning".
            messageContainer.Attributes.Add("class", "EP-systemMessage EP-systemMessage-" + type.ToString());
            messageContainer.Visible = true;
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
        #endregion
    }
}
