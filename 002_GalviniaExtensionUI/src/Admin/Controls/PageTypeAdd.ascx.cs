/*
 * Hosts the editor for one page type as a tabbed view. Each load rebuilds four tabs with matching
 * panels and places information, properties, rules and access child controls into them by
 * position. It then shows a heading for either a new type (ID 0) or an existing one. Child
 * controls reach back through PageTypeControlRef to save, delete or cancel. Saving and deleting
 * clear the function bar cache, while cancel and a successful delete hide this control, show the
 * sibling list panel and rebind its owner. The current type ID is kept in view state, so it
 * survives postbacks.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.UI.Admin.Controls;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class PageTypeAdd : UserControl, IPageTypeControl
    {
        private static readonly Logger _logger = new Logger(typeof(PageTypeAdd));
        /// <summary>
        /// These captions are also the translation keys for the tab text. Their order fixes the tab
        /// and panel index. Index 0 must stay the information tab, because new page types show only
        /// tab 0 and LoadDefaultControls fills panels 0 to 3 by position.
        /// </summary>
        private List<string> tabCaptions = new List<string>(new string[] { "Information", "AvailableAreas", "Rules", "Access" });
        private const string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/PageTypeSettings/";

        protected string ConfirmText;
        protected HtmlGenericControl messageContainer;
        protected System.Web.UI.WebControls.Label lblSubject;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected TabStrip tabStrip;
        protected Panel tabPanel;
        protected Panel[] panels;
        protected Repeater epiPageList;

        /// <summary>
        /// Looked up two levels above this control, so the panel named pageTypeListPanel must be
        /// findable from the grandparent. It returns null otherwise, and CancelCurrentPage checks
        /// for that.
        /// </summary>
        public Panel PageTypeListPanel
        {
            get { return Parent.Parent.FindControl("pageTypeListPanel") as Panel; }
        }

        /// <summary>
        /// Returns the control itself so the host answers the same contract as its children; the
        /// setter ignores any value.
        /// </summary>
        public IPageTypeControl PageTypeControlRef
        {
            get { return this; }
            set { }
        }

        /// <summary>
        /// Zero means a new page type. A missing entry concatenates to an empty string, which fails
        /// to parse and yields 0. A stored 12 becomes "12" and parses back to 12.
        /// </summary>
        public int CurrentPageTypeID
        {
            get
            {
                int id;
                int.TryParse(string.Empty + this.ViewState["CurrentPageTypeID"], out id);
                return id;
            }
            set { this.ViewState["CurrentPageTypeID"] = value; }
        }

        #region Event handling
        /// <summary>
        /// The order matters. ConfirmText must exist before the markup binds the delete script.
        /// Tabs and panels must be rebuilt before child controls are put into panels by index.
        /// DataBind runs last so UpdateInfo sees the tabs. Tabs and children are recreated on every
        /// request, postbacks included, so their events and state can be restored.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            ConfirmText = TranslateText("DeletePageTypeConfirm");
            ClearSystemMessage();
            BuildMainTabs();
            LoadDefaultControls();
            DataBind();
        }

        /// <summary>
        /// Builds an inline onclick script for the element with the given ID from ConfirmText. That
        /// text is only filled in Page_Load, so call this afterwards.
        /// </summary>
        public string GetDeletePageTypeConfirmMessage(string id)
        {
            return "return Util.Confirm('" + ConfirmText + "','" + id + "')";
        }

        private void UpdateInfo()
        {
            string subject;
            string description;

            // A new type shows only tab 0, the information tab; tabs from index 1 on stay hidden
            // until the type has an ID.
            if (CurrentPageTypeID == 0)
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
                // Re-applies the current selection after the other tabs are made visible again.
                tabStrip.SetSelectedTab(tabStrip.SelectedTab);
                var pageType = PageType.Load(CurrentPageTypeID);
                subject = pageType.Name.TrimPrefix();
                description = pageType.Description;
            }
            // Both labels are HTML-encoded because the name and description are stored text.
            lblSubject.Text = subject.ToHtmlEncoded();
            lblDescription.Text = description.ToHtmlEncoded();
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Refreshes the heading and tab visibility before binding the children, so a caller that
        /// changes CurrentPageTypeID and then calls DataBind gets a matching heading.
        /// </summary>
        public override void DataBind()
        {
            UpdateInfo();
            base.DataBind();
        }

        public bool SaveCurrentPage()
        {
            // Captured before SaveInformation runs, so the insert-or-update decision reflects the
            // state at the start of the save.
            bool isInsert = CurrentPageTypeID == 0;
            var pageTypeInformation = this.FindControl("pageTypeInformation") as PageTypeInformation;
            // Fails when the information control is missing or reports a failed save; nothing else
            // is saved in that case.
            if (pageTypeInformation == null || !pageTypeInformation.SaveInformation())
                return false;

            var pageTypeRules = this.FindControl("pageTypeRules") as PageTypeRules;

            // Rules are saved only for an existing type. For a new type the rules tab is hidden,
            // so only its information is saved.
            if (!isInsert && !pageTypeRules.SaveRules())
            {
                return false;
            }

            //Clear cache so the system pageTreeView can use the new list immediately.
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            return true;
        }

        public string GetEditLink(PageReference page)
        {
            // Example: a UI URL of ~/ui/ becomes /ui/ after the tilde is trimmed, giving
            // /ui/edit/default.aspx?id=42 for page 42.
            string uiUrl = EPiServer.Configuration.Settings.Instance.UIUrl.ToString();
            uiUrl = uiUrl.TrimStart('~');
            return string.Format("{0}edit/default.aspx?id={1}", uiUrl, page.ID);
        }

        /// <summary>
        /// Returns false when pages still use the type, in which case they are listed in the
        /// message area. It also returns false when an exception occurs, which is logged and shown
        /// as a warning. It returns true after a removal, and also when no page type loads for the
        /// current ID.
        /// </summary>
        public bool DeleteCurrentPage()
        {
            try
            {

                var targetPageType = PageType.Load(CurrentPageTypeID);
                if (targetPageType != null)
                {
                    PageDataCollection pagesUsingCurrentType = GetPagesUsingCurrentType();
                    if (pagesUsingCurrentType.Count > 0)
                    {
                        this.epiPageList.DataSource = pagesUsingCurrentType;
                        this.epiPageList.DataBind();
                        SetDeletePageTypeWarning();
                        return false;
                    }
                    else
                    {
                        // Reached only when no pages use this type. After the conversion call,
                        // both the function bar cache and the cached page definition list for this
                        // type ID are dropped, and then the list view is shown again.
                        PageTypeManager.ConvertToStandardPageType(targetPageType);
                        ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();

                        //clear the current page type cache
                        EPiServer.CacheManager.Remove(ExtensionCacheManager.GetListPageDefinitionCacheKey(targetPageType.ID));
                        CancelCurrentPage();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("while deleting page type", ex);
                SetSystemMessage(TranslateText("DeleteError"));
            }

            return false;
        }

        /// <summary>
        /// Searches from the root page. The required criterion fixes the page type. The two
        /// optional PagePendingPublish criteria, one true and one false, cover both values of the
        /// flag, so publish state does not narrow the search.
        /// </summary>
        private PageDataCollection GetPagesUsingCurrentType()
        {
            PropertyCriteriaCollection criterias = new PropertyCriteriaCollection();
            var criteria1 = new PropertyCriteria()
            {
                Name = "PageTypeID",
                Type = EPiServer.Core.PropertyDataType.PageType,
                Value = CurrentPageTypeID.ToString(),
                Required = true,
                Condition = EPiServer.Filters.CompareCondition.Equal
            };
            var criteria2 = new PropertyCriteria()
            {
                Condition = EPiServer.Filters.CompareCondition.Equal,
                Name = "PagePendingPublish",
                Type = EPiServer.Core.PropertyDataType.Boolean,
                Value = true.ToString(),
                Required = false
            };
            var criteria3 = new PropertyCriteria()
            {
                Condition = EPiServer.Filters.CompareCondition.Equal,
                Name = "PagePendingPublish",
                Type = EPiServer.Core.PropertyDataType.Boolean,
                Value = false.ToString(),
                Required = false
            };
            criterias.Add(criteria1);
            criterias.Add(criteria2);
            criterias.Add(criteria3);

            return DataFactory.Instance.FindPagesWithCriteria(PageReference.RootPage, criterias);
        }

        private void SetDeletePageTypeWarning()
        {
            // The warning heading is added first and the page repeater is then moved into the
            // message container, so the list of pages appears under the heading. The container
            // uses the None message class rather than Warning.
            HtmlGenericControl cellWarning = new HtmlGenericControl();
            cellWarning.InnerHtml = string.Format("<b>{0}</b><br /><br />", TranslateText("PageTypeInUsed"));
            this.messageContainer.Controls.Add(cellWarning);
            this.messageContainer.Controls.Add(epiPageList);
            messageContainer.Attributes.Remove("class");
            messageContainer.Attributes.Add("class", "EP-systemMessage EP-systemMessage-None");
            messageContainer.Visible = true;
        }

        /// <summary>
        /// Does nothing when the list panel cannot be found. Otherwise this editor is hidden, the
        /// list is shown, and the template control that owns the list is rebound so changes appear.
        /// </summary>
        public void CancelCurrentPage()
        {
            var parent = PageTypeListPanel;
            if (parent != null)
            {
                Visible = false;
                parent.Visible = true;
                parent.NamingContainer.TemplateControl.DataBind();
            }
        }
        #endregion

        /// <summary>
        /// Clears and recreates the tabs and panels on each call. Tab i and panel i share the ID
        /// i.ToString(), and panels[i] keeps the panel for LoadDefaultControls. With the four
        /// captions this gives IDs 0 to 3.
        /// </summary>
        protected void BuildMainTabs()
        {
            tabStrip.Controls.Clear();
            int idx = 0;
            panels = new Panel[tabCaptions.Count];
            foreach (string caption in tabCaptions)
            {
                Tab tab = new Tab();
                tab.Text = TranslateText(caption);
                tab.ToolTip = TranslateText(caption);
                tab.Sticky = false;
                tab.TabClicked += new EventHandler(tab_TabClicked);
                // TabIndex holds the tab's position, which tab_TabClicked passes back to
                // SetSelectedTab.
                tab.TabIndex = (short)idx;
                tab.GeneratesPostBack = tabStrip.GeneratesPostBack;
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

        /// <summary>
        /// Each child gets this control as PageTypeControlRef and a fixed ID. SaveCurrentPage finds
        /// the information and rules controls by these IDs.
        /// </summary>
        protected void LoadDefaultControls()
        {
            PageTypeControl control = (PageTypeControl)this.LoadControl("PageTypeInformation.ascx");
            control.PageTypeControlRef = this;
            control.ID = "pageTypeInformation";
            panels[0].Controls.Add(control);

            PageTypeControl editorControl = (PageTypeControl)this.LoadControl("PageTypeProperties.ascx");
            editorControl.ID = "pageTypeProperties";
            editorControl.PageTypeControlRef = this;
            panels[1].Controls.Add(editorControl);

            PageTypeControl ruleControl = (PageTypeControl)this.LoadControl("PageTypeRules.ascx");
            ruleControl.ID = "pageTypeRules";
            ruleControl.PageTypeControlRef = this;
            panels[2].Controls.Add(ruleControl);

            PageTypeControl accessControl = (PageTypeControl)this.LoadControl("PageTypeAccess.ascx");
            accessControl.ID = "pageTypeAccess";
            accessControl.PageTypeControlRef = this;
            panels[3].Controls.Add(accessControl);
        }

        public void SetNextCurrentLookTab()
        {
            // Wraps around and counts hidden tabs too. With four tabs, selected tab 3 gives (3 +
            // 1) % 4 = 0.
            int nextTab = (tabStrip.SelectedTab + 1) % tabStrip.Controls.Count;
            tabStrip.SetSelectedTab(nextTab);
        }

        public void SetFirstLookTab()
        {
            if (tabStrip.Controls.Count > 0)
            {
                tabStrip.SetSelectedTab(0);
            }
        }

        /// <summary>
        /// Called at the start of each load so that a message from an earlier request is not shown
        /// again.
        /// </summary>
        internal void ClearSystemMessage()
        {
            this.messageContainer.InnerHtml = string.Empty;
            messageContainer.Attributes.Remove("class");
            messageContainer.Visible = false;
        }

        internal void SetSystemMessage(string message)
        {
            SetSystemMessage(message, SystemPrefix.MessageType.Warning);
        }

        /// <summary>
        /// The CSS class ends with the message type's name; the one-argument overload gives
        /// EP-systemMessage-Warning.
        /// </summary>
        internal void SetSystemMessage(string message, SystemPrefix.MessageType type)
        {
            this.messageContainer.InnerHtml = message;
            messageContainer.Attributes.Remove("class");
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
