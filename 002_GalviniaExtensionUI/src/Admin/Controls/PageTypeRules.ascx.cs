/*
 * Edits, for the current page type, which content function types are allowed in each of its
 * content areas. DataBind builds a tree with the page type at the root, its discovered areas
 * below, and every function type as a checkbox under each area, checked where a rule already
 * exists. SaveRules removes the rules for those areas and adds one rule per checked box. A startup
 * script posts back on each checkbox click, and PreRender keeps the select-all box in step with
 * the tree. Save, Cancel and Delete from the loaded action buttons are passed on to the
 * PageTypeAdd control.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using EPiServer.Composer.Extensions;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class PageTypeRules : PageTypeControl
    {
        private static readonly Logger logger = new Logger(typeof(PageTypeRules));
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";

        protected TreeView treeView;
        protected CheckBox selectAll;

        protected ActionButtonControl actionButtons;
        protected PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;

        protected UpdatePanel updatePanelListControl;
        protected PageTypeAdd pageTypeAddControl;
        /// <summary>
        /// Set only in the SaveRules catch block; as an instance field it starts false on each
        /// request.
        /// </summary>
        private bool rulesSaveFailed;
        
        /// <summary>
        /// Runs after the postback events, so the script, the confirm text and the select-all state
        /// reflect any change those events made.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            RegisterTreeViewClientScript();
            // Confirm message script
            actionButtons.DeleteButton.OnClientClick = this.PageTypeAdd.GetDeletePageTypeConfirmMessage(inputHiddenDelete.ClientID);            
            // Select All Checkbox
            selectAll.Checked = this.isCheckAllTreeView();

            base.OnPreRender(e);
        }

        /// <summary>
        /// Rebuilds the tree from scratch for CurrentPageTypeID; when that page type does not load,
        /// the tree is just emptied.
        /// </summary>
        public override void DataBind()
        {
            EPiServer.DataAbstraction.PageType oPageType = EPiServer.DataAbstraction.PageType.Load(CurrentPageTypeID);
            if (oPageType != null)
            {

                // The full stored rule collection, queried per page type, area and function type
                // below.
                RuleContentAreaCollection oRuleContentAreaCollection = RuleContentAreaManager.XMLRuleContentAreaList();

                treeView.Nodes.Clear();
                List<ContentAreaData> oContentAreaDataList = ContentAreaManager.GetAvailableContentAreasViaProperty(oPageType);
                
                // If no areas are found through properties, the areas are found another way.
                // SaveRules clears the areas found the same way before adding checked rules.
                if (oContentAreaDataList.Count == 0)
                {
                    // SaveRules uses the same fallback, so the areas it clears are the ones shown
                    // here.
                    oContentAreaDataList = ContentAreaManager.GetAvailableContentAreas(oPageType);
                }

                IList<ContentFunctionType> oContentFunctionTypeList = ContentFunctionTypeManager.List();

                //Create root node with the content type and add it to the tree view.
                TreeNode oPageTypeTreeNode = new TreeNode(oPageType.Name.TrimPrefix().ToHtmlEncoded(), oPageType.ID.ToString());
                // Nodes do not act on selection; only function nodes show checkboxes, so
                // select-all and CheckedNodes only affect those.
                oPageTypeTreeNode.SelectAction = TreeNodeSelectAction.None;

                TreeNode oAreaTreeNode;
                TreeNode oFunctionTreeNode;
                foreach (ContentAreaData oContentAreaData in oContentAreaDataList)
                {
                    // Discovered area by current page type
                    oAreaTreeNode = new TreeNode(oContentAreaData.ID.TrimPrefix(), oContentAreaData.ID);
                    // The area ID is the node value; SaveRules reads it from a checked node's
                    // parent.
                    oAreaTreeNode.SelectAction = TreeNodeSelectAction.None;

                    foreach (ContentFunctionType oContentFunctionType in oContentFunctionTypeList)
                    {
                        // list all available content function types
                        oFunctionTreeNode = new TreeNode(oContentFunctionType.Name.TrimPrefix().ToHtmlEncoded(), oContentFunctionType.FunctionTypeID.ToString());
                        // Every function type appears under every area, so two areas and three
                        // function types give six checkboxes; the value is the function type ID
                        // that SaveRules parses back.
                        oFunctionTreeNode.SelectAction = TreeNodeSelectAction.None;
                        oFunctionTreeNode.ToolTip = oContentFunctionType.Description;
                        oFunctionTreeNode.ShowCheckBox = true;

                        // Checked only when a rule exists for this exact page type, area and
                        // function type.
                        if (oRuleContentAreaCollection.ContainsRule(oPageType.ID, oContentAreaData.ID, oContentFunctionType.FunctionTypeID))
                        {
                            oFunctionTreeNode.Checked = true;
                        }


                        oAreaTreeNode.ChildNodes.Add(oFunctionTreeNode);
                    }

                    oPageTypeTreeNode.ChildNodes.Add(oAreaTreeNode);
                }

                // add node into tree view
                treeView.Nodes.Add(oPageTypeTreeNode);
                //Automatic collapse the tree
                treeView.CollapseAll();

            }
            else
            {
                //When no page type is selected in the add new page type, just clear tree view
                treeView.Nodes.Clear();
            }

            base.DataBind();
        }

        #region Internal Methods

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Call to server for changed saved event when selected event of tree view fired 
        /// </summary>
        private void RegisterTreeViewClientScript()
        {
            // Builds a script that, when the document is ready, gives each checkbox inside the
            // rendered tree a click handler posting back with the update panel's client ID as
            // target, so a check change reaches the server.
            StringBuilder scriptFragment = new StringBuilder();
            scriptFragment.AppendFormat("<script type=\"text/javascript\">{0}", Environment.NewLine);
            // Doubled braces are AppendFormat escapes that come out as single braces in the
            // script.
            scriptFragment.AppendFormat("$(document).ready(function() {{{0}", Environment.NewLine);
            scriptFragment.AppendFormat("\t$(\"#" + treeView.ClientID + " input[type='checkbox']\").each(function() {{{0}", Environment.NewLine);
            scriptFragment.AppendFormat("\t\t$(this).click(function() {{{0}", Environment.NewLine);

            // Special code block to force post back
            scriptFragment.AppendFormat("\t\t\t__doPostBack('" + this.UpdatePanelList.ClientID + "', '');{0}", Environment.NewLine);
            scriptFragment.AppendFormat("\t\t}});{0}", Environment.NewLine);

            scriptFragment.AppendFormat("\t}});{0}", Environment.NewLine);
            scriptFragment.AppendFormat("}});{0}", Environment.NewLine);
            scriptFragment.AppendFormat("</script>{0}", Environment.NewLine);

            // A new GUID key is used each render, so the script is registered anew every time
            // rather than matched with an earlier registration.
            ScriptManager.RegisterStartupScript(
                 this,
                 this.GetType(),
                 Guid.NewGuid().ToString(),
                 scriptFragment.ToString(),
                 false);
        }
        #endregion

        #region Events

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            //Load Action Button Control
            actionButtons = LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            actionButtonHolder.Controls.Add(actionButtons);

            actionButtons.Save += new EventHandler(actionButtons_Save);
            actionButtons.Cancel += new EventHandler(actionButtons_Cancel);
            actionButtons.Delete += new EventHandler(actionButtons_Delete);
        }

        /// <summary>
        /// Sets every checkbox node in the tree to the select-all state by recursing from each
        /// root.
        /// </summary>
        protected void selectAll_CheckedChanged(object sender, EventArgs e)
        {
            foreach (TreeNode node in treeView.Nodes)
            {
                SelectAll(selectAll.Checked, node);
            }
        }

        #region Internal Methods

        void actionButtons_Delete(object sender, EventArgs e)
        {
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
            {
                return;
            }

            this.PageTypeAdd.DeleteCurrentPage();
        }

        void actionButtons_Cancel(object sender, EventArgs e)
        {
            this.PageTypeAdd.CancelCurrentPage();
        }

        /// <summary>
        /// On failure the form stays open; on success PageTypeAdd is hidden and the cancel path is
        /// reused to finish.
        /// </summary>
        void actionButtons_Save(object sender, EventArgs e)
        {
            SaveRules();
            if (rulesSaveFailed)
            {
                return;
            }
            this.PageTypeAdd.Visible = false;
            this.actionButtons_Cancel(this, null);
        }

        private void SelectAll(bool status, TreeNode node)
        {
            // ShowCheckBox is nullable; only nodes where it is explicitly true, the function
            // nodes, are changed.
            if (node.ShowCheckBox.GetValueOrDefault() && node.ShowCheckBox.HasValue)
            {
                node.Checked = status;
            }

            foreach (TreeNode oTreeNode in node.ChildNodes)
            {
                this.SelectAll(status, oTreeNode);
            }
        }

        protected void treeView_TreeNodeCheckChanged(object sender, TreeNodeEventArgs e)
        {
            this.selectAll.Checked = this.isCheckAllTreeView();
        }

        /// <summary>
        /// True for a missing or empty tree; otherwise checks the function nodes two levels below
        /// the root, so an area without function types does not count against it.
        /// </summary>
        private bool isCheckAllTreeView()
        {
            if (treeView == null) return true;
            if (treeView.Nodes.Count == 0) return true;

            foreach (TreeNode oPageTypeNode in treeView.Nodes[0].ChildNodes)
            {
                foreach (TreeNode oTreeNode in oPageTypeNode.ChildNodes)
                {
                    if (!oTreeNode.Checked)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        // storing the changed
        public bool SaveRules()
        {
            // Returns false only when an exception was caught; a page type that does not load
            // returns true without saving anything.
            int current_page_type_id = this.CurrentPageTypeID;
            var oPageType = EPiServer.DataAbstraction.PageType.Load(current_page_type_id);
            if (oPageType != null)
            {
                try
                {
                    var rulescollection = RuleContentAreaManager.XMLRuleContentAreaList();

                    IList<ContentAreaData> oContentAreaDataList = ContentAreaManager.GetAvailableContentAreasViaProperty(oPageType);
                    if (oContentAreaDataList.Count == 0)
                    {
                        oContentAreaDataList = ContentAreaManager.GetAvailableContentAreas(oPageType);
                    }
                    
                    // Removing first makes unchecked boxes drop their rules; rules for this page
                    // type's areas not discovered here are kept.
                    foreach (ContentAreaData oContentAreaData in oContentAreaDataList)
                    {
                        rulescollection.RemoveRuleContentArea(
                               oPageType.ID, oContentAreaData.ID);
                    }

                    TreeNodeCollection CheckedNodes = this.treeView.CheckedNodes;
                    TreeNode oParent;
                    // CheckedNodes holds only function nodes, so each parent is an area node and
                    // each value parses as a function type ID.
                    foreach (TreeNode checkedNode in CheckedNodes)
                    {
                        oParent = checkedNode.Parent;
                        // Write RuleContentArea
                        rulescollection.AddRule(current_page_type_id, oParent.Value,
                            int.Parse(checkedNode.Value));
                    }

                    // Save the global variable collection in to DB or Xml
                    RuleContentAreaManager.SaveRuleContentAreaCollection(rulescollection);

                }
                catch (Exception exception)
                {
                    // The rule collection is not saved when the exception comes before
                    // SaveRuleContentAreaCollection.
                    logger.Error(exception.Message, exception);
                    rulesSaveFailed = true;
                }
            }
            return !rulesSaveFailed;
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Find the topmost control
        /// </summary>
        public UpdatePanel UpdatePanelList
        {
            // Looked up by ID on first use and kept in the field; stays null when no such update
            // panel is found.
            get
            {
                if (this.updatePanelListControl == null)
                {
                    updatePanelListControl = this.FindControlRecursive("updatePanelList") as UpdatePanel;
                }

                return updatePanelListControl;
            }
        }

        /// <summary>
        /// Find the controllers for page type 
        /// </summary>
        public PageTypeAdd PageTypeAdd
        {
            // Looked up by ID on first use and cached like UpdatePanelList; Save, Cancel, Delete
            // and PreRender all use it without a null check.
            get
            {
                if (this.pageTypeAddControl == null)
                {
                    pageTypeAddControl = this.FindControlRecursive("pageTypeAdd") as PageTypeAdd; 
                }
                return pageTypeAddControl;
            }
        }

        #endregion
        #endregion
    }
}
