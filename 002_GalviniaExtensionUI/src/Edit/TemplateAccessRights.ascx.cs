/*
 * Edits a template page identified by the "pid" and "wid" query values. The Information tab edits
 * its name and menu visibility, and Save_Click stores them. The access-rights tab shows a tree:
 * the page, then its content areas, then their functions, repeating down through nested areas.
 * Selecting a function node stores its ID in view state as CurrentPageID, and LoadACL shows that
 * page's ACL in the membership access-level editor. SaveButton stores the posted ACL for that ID.
 * A CurrentPageID of zero or less means nothing is selected, and the add-user and add-group
 * buttons are then disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.ComponentArt.Web.UI;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.UI.Admin.Controls;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.UI.WebControls;

namespace Galvinia.Extension.UI.Edit
{
    public class TemplateAccessRights : EditPageBase
    {
        private static readonly Galvinia.Extension.Common.Logger logger = new Galvinia.Extension.Common.Logger(typeof(TemplateAccessRights));
        private static string TranslateTextPrefix = "Extension/UI/Edit/TemplateAccessRights/";

        protected Galvinia.ComponentArt.Web.UI.TabStrip oTabStrip;
        protected Galvinia.ComponentArt.Web.UI.MultiPage oMultiPage;
        protected ToolButton SaveButton;
        protected ToolButton DeleteButton;
        protected CheckBox RecursiveCheckbox;
        protected CheckBox ReplaceCheckbox;
        protected Label lblTemplateName;
        protected TextBox txtTemplateName;
        protected FormView AccessRightsForm;
        protected CheckBox chkEnable;
        protected ExtensionMembershipAccessLevel mal;
        protected ToolButton UserGroupAddButton;
        protected ToolButton UserAddButton;
        protected System.Web.UI.WebControls.TreeView TreeViewAccess;
        protected HtmlGenericControl oDialogPanel;

        /// <summary>
        /// Assigned only on the first request; on postbacks it stays an empty reference.
        /// </summary>
        private PageReference refRootPage = PageReference.EmptyReference;
        private int pageID;
        private int workPageID;
        /// <summary>
        /// False when "pid" or "wid" is missing or not an integer, in which case Page_Load does
        /// nothing else.
        /// </summary>
        private bool isValid;
        private ExtensionPageData pageStruct;
        private AddGroupDialog addGroupDialog;

        private void Page_Load(object sender, EventArgs e)
        {
            AnalyseParam();

            if (!isValid) return;

            if (!IsPostBack)
            {
                refRootPage = new PageReference(pageID, workPageID);
                pageStruct = PageDataManager.LoadPageStruct(refRootPage);
                PageData page = EPiServer.DataFactory.Instance.GetPage(refRootPage);

                lblTemplateName.Text = TranslateText("LabelTemplateName");
                txtTemplateName.Text = page.PageName;
                chkEnable.Text = TranslateText("LabelEnable");
                chkEnable.Checked = page.VisibleInMenu;


                BuildTabStrip();

                // With nothing in view state the getter returns 0, so the tree is built once and
                // the selection is marked as none (-1).
                if (CurrentPageID == 0)
                {
                    CurrentPageID = -1;
                    TreeNode root = CreateRootNode(pageStruct);
                    TreeViewAccess.Nodes.Clear();
                    TreeViewAccess.Nodes.Add(root);
                    // Depth 2 opens the root and its content-area level, leaving function nodes
                    // collapsed.
                    TreeViewAccess.ExpandDepth = 2;
                }

                RegisterClientObject();
            }

            // The ACL view and the dialog are rebuilt on every request; the dialog is a
            // dynamically loaded control and must be added again on each postback.
            LoadACL();

            #region build dialog

            LoadAddGroupDialog();
            #endregion
        }



        /// <summary>
        /// For "pid=12&amp;wid=3" this yields 12 and 3. A missing or non-numeric value makes
        /// int.Parse throw, and the error is logged instead of propagated.
        /// </summary>
        private void AnalyseParam()
        {
            try
            {
                pageID = int.Parse(Request["pid"]);
                workPageID = int.Parse(Request["wid"]);

                isValid = true;
            }
            catch (Exception ex)
            {
                isValid = false;
                logger.Error(ex.Message, ex);
            }
        }

        private void RegisterClientObject()
        {
            StringBuilder sb = new StringBuilder();
            // Creates a client wrapper named after the editor's ClientID plus "_Wrapper", pointing
            // at the table whose ID is the ClientID plus "Table". The add-group dialog uses the
            // same wrapper name.
            sb.Append(mal.ClientID + "_Wrapper = new ExtensionMembershipAccessLevel();\r\n");
            sb.AppendFormat(mal.ClientID + "_Wrapper.Initialize('{0}','{1}');\r\n", mal.ClientID, "");

            sb.AppendFormat(mal.ClientID + "_Wrapper.EPiTableAccessRights = '{0}';\r\n", mal.ClientID + "Table");
            sb.Append(mal.ClientID + "_Wrapper.EPiAccessLevelArray = new Array();\r\n");
            sb.Append(ExtensionMembershipAccessLevel.GetAccessLevel(mal) + "\r\n");
            sb.Append(ExtensionMembershipAccessLevel.CreateJavascriptGlobalVars(mal, mal.ClientID) + "\r\n");



            // The key includes this control's ClientID, so a second registration in the same
            // request, from Page_Load and LoadACL, is ignored.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientObject" + ClientID.ToString(), sb.ToString(), true);

            // LoadACL runs after this on the first request and disables both buttons again while
            // nothing is selected.
            UserAddButton.Enabled = true;
            UserGroupAddButton.Enabled = true;
        }

        private void SetMalValue()
        {
            // The editor shows four columns (Read, Create, Edit, Delete), each headed by its
            // translated label.
            mal.SetAccessLevelValues(new AccessLevel[] { AccessLevel.Read, AccessLevel.Create, AccessLevel.Edit, AccessLevel.Delete });
            Dictionary<AccessLevel, string> rights = new Dictionary<AccessLevel, string>();
            rights.Add(AccessLevel.Read, TranslateText("AccessRead"));
            rights.Add(AccessLevel.Create, TranslateText("AccessCreate"));
            rights.Add(AccessLevel.Edit, TranslateText("AccessEdit"));
            rights.Add(AccessLevel.Delete, TranslateText("AccessDelete"));

            mal.HeaderText = rights;
        }

        private void LoadACL()
        {
            // With no function selected the editor binds without an ACL, and users and groups
            // cannot be added.
            if (CurrentPageID <= 0)
            {
                SetMalValue();
                mal.DataBind();
                UserAddButton.Enabled = false;
                UserGroupAddButton.Enabled = false;
                return;
            }

            // A reference built from the ID alone loads that page without a specific work version.
            PageReference pr = new PageReference(CurrentPageID);
            PageData pd = EPiServer.DataFactory.Instance.GetPage(pr);
            SetMalValue();
            mal.RenderAcl = pd.ACL;
            mal.DataBind();
            RegisterClientObject();
        }

        /// <summary>
        /// Load dialog for add group and user
        /// </summary>
        private void LoadAddGroupDialog()
        {
            addGroupDialog = LoadControl("../Admin/Controls/AddGroupDialog.ascx") as AddGroupDialog;
            addGroupDialog.ParentId = mal.ClientID + "_Wrapper";
            addGroupDialog.ID = "addGroupDialog";

            oDialogPanel.Controls.Add(addGroupDialog);

            // Both buttons open the same dialog; the argument is '1' for the group button and '0'
            // for the user button.
            UserGroupAddButton.OnClientClick = addGroupDialog.ClientID + "_Wrapper.Show('1');";
            UserAddButton.OnClientClick = addGroupDialog.ClientID + "_Wrapper.Show('0');";
        }

        /// <summary>
        /// Kept in view state so the selection survives postbacks; when unset or non-numeric,
        /// TryParse leaves the result at 0.
        /// </summary>
        public int CurrentPageID
        {
            get
            {
                int id = -1;
                int.TryParse(Convert.ToString(ViewState["Galvinia::TemplateAccessRights::CurrentPageID"]), out id);
                return id;
            }
            set { ViewState["Galvinia::TemplateAccessRights::CurrentPageID"] = value; }
        }

        #region build tree view

        private TreeNode CreateRootNode(ExtensionPageData pageStruct)
        {
            // Root and area nodes carry the value "-1" and cannot be selected, so only function
            // nodes change the selection.
            TreeNode root = new TreeNode(PageDataManager.GetPageName(refRootPage), "-1");
            root.SelectAction = TreeNodeSelectAction.None;
            List<ContentAreaData> areas = pageStruct.ContentAreas;
            if (areas.Count > 0)
            {
                foreach (ContentAreaData area in areas)
                {
                    root.ChildNodes.Add(CreateAreaNode(area));
                }

            }

            return root;
        }

        private TreeNode CreateAreaNode(ContentAreaData area)
        {
            TreeNode root = new TreeNode(area.ID, "-1");
            root.SelectAction = TreeNodeSelectAction.None;
            List<ContentFunctionData> functions = area.ContentFunctions;
            if (functions.Count > 0)
            {
                foreach (ContentFunctionData f in functions)
                {
                    root.ChildNodes.Add(CreateFunctionNode(f));
                }
            }

            return root;
        }

        private TreeNode CreateFunctionNode(ContentFunctionData function)
        {
            // Function nodes keep the default select action and carry the function ID, which the
            // selection handler parses. Their nested areas make the tree recurse to any depth.
            TreeNode root = new TreeNode(PageDataManager.GetPageName(function.ContentFunctionLink), function.FunctionID.ToString());

            List<ContentAreaData> areas = function.ContentAreas;
            if (areas.Count > 0)
            {
                foreach (ContentAreaData area in areas)
                {
                    root.ChildNodes.Add(CreateAreaNode(area));
                }
            }

            return root;
        }
        #endregion

        private void BuildTabStrip()
        {
            string[]
                tabs = { "Information", "Advance", "AccessRights" }
                ;

            oTabStrip.Tabs.Clear();

            int i = 0;
            foreach (string text in tabs)
            {
                TabStripTab tab = new TabStripTab();
                tab.Text = TranslateText(text);
                // Tab IDs are the indexes "0", "1" and "2".
                tab.ID = (i++).ToString();
                oTabStrip.Tabs.Add(tab);
            }

            oTabStrip.SelectedTab = oTabStrip.Tabs[0];
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            PageReference pr = new PageReference(pageID, workPageID);
            PageData pd = EPiServer.DataFactory.Instance.GetPage(pr);

            // The fetched page is cloned to make it writable, and it is saved with a plain Save,
            // without publishing.
            pd = pd.CreateWritableClone();
            pd.VisibleInMenu = chkEnable.Checked;
            pd.PageName = txtTemplateName.Text;

            EPiServer.DataFactory.Instance.Save(pd, EPiServer.DataAccess.SaveAction.Save);
        }


        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        #region private

        protected override void OnInit(EventArgs e)
        {
            if (RequestUtilities.AuthenticationRedirect(Context))
                return;
            // Handlers are wired before base.OnInit, so the Load handler is attached before the
            // Load event fires.
            this.InitializeComponent();
            base.OnInit(e);
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            return base.OnBubbleEvent(source, args);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            SaveButton.Click += new EventHandler(this.SaveButton_Click);
            TreeViewAccess.SelectedNodeChanged += new EventHandler(this.TreeViewAccess_SelectedNodeChanged);
            DeleteButton.Click += new EventHandler(this.DeleteButton_Click);
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // With nothing selected there is no target page, so no ACL is stored.
            if (CurrentPageID <= 0) return;

            PageReference pr = new PageReference(CurrentPageID);

            PageAccessControlList acl = new PageAccessControlList(pr, mal.PostedAcl);
            // The ACL posted by the editor is saved as the selected page's list, then reloaded so
            // the editor shows what was stored.
            acl.Save();
            LoadACL();
        }

        private void TreeViewAccess_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Node values are function IDs; only function nodes can raise this event, since the
            // others carry "-1" with no select action.
            CurrentPageID = int.Parse(TreeViewAccess.SelectedNode.Value);
            LoadACL();
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
        }

        #endregion

        #region IPostBack

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            throw new ExtensionException("The method or operation is not implemented.");
        }
        #endregion


    }
}
