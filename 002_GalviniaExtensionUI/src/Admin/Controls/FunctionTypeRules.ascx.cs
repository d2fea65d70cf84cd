/*
 * Edits placement rules for the current content function type through two checkbox trees.
 * treeViewCAL lists page types and other function types, each with its content areas; a checked
 * area means the current function may be placed there. treeViewCFL lists the current type's own
 * content areas, each with every function type; a checked entry means that function may be placed
 * inside it. DataBind marks boxes from the stored rule collection. SaveRules rebuilds the affected
 * rules from the checked nodes and saves the collection in one call. Two "select all" boxes toggle
 * or mirror each tree, and an injected script posts back through the update panel whenever a tree
 * checkbox is clicked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Galvinia.Extension.Core;
using System.Web.UI.WebControls.Expressions;
using Galvinia.Extension.Common;
using System.Collections;
using Galvinia.Extension.Controllers;
using System.Text;
using EPiServer.DataAbstraction;
using EPiServer.Core;
using EPiServer.Composer.Extensions;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class FunctionTypeRules : FunctionTypeControl
    {
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/";

        protected Label lblSubjectCAList;
        protected Label lblSubjectCFList;
        protected TreeView treeViewCAL;
        protected TreeView treeViewCFL;
        protected CheckBox chkSelectCA;
        protected CheckBox chkSelectCF;
        protected ActionButtonControl actionButtons;
        protected PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;
        protected HtmlGenericControl containerTreeCFL;  
        protected UpdatePanel updatePanelListControl;

        /// <summary>
        /// The panel is found once by the ID "updatePanelList" and then cached in
        /// updatePanelListControl, so later reads skip the recursive search.
        /// </summary>
        public UpdatePanel UpdatePanelList
        {
            get
            {
                if (updatePanelListControl == null)
                {
                    updatePanelListControl = this.FindControlRecursive("updatePanelList") as UpdatePanel;
                }
                return updatePanelListControl;
            }
        }
        public FunctionTypeAdd FunctionTypeAdd
        {
            get
            {
                return this.FunctionTypeControlRef as FunctionTypeAdd;
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            RegisterTreeViewClientScript();
            actionButtons.DeleteButton.OnClientClick = FunctionTypeAdd.GetDeleteFunctionConfirmMessage(inputHiddenDelete.ClientID);
            base.OnPreRender(e);
        }
        public override void DataBind()
        {
            PageType thisPageType = PageType.Load(CurrentFunctionPageTypeID);
            PageTypeCollection pageTypesCAL = new PageTypeCollection();
            // Every page type is offered except the one named "[ExtensionSys] Global Function Edit
            // page", matched without regard to case.
            pageTypesCAL.AddRange(PageTypeManager.List().Where(t => !t.Name.Equals("[ExtensionSys] Global Function Edit page", StringComparison.OrdinalIgnoreCase)));
            // When the function page type loads, both trees are built with translated root
            // captions and the stored rules decide which boxes are checked.
            if (thisPageType != null)
            {
                this.lblSubjectCAList.Text = TranslateText("ContentAreaList");
                this.treeViewCAL.Nodes.Clear();
                TreeNode treeNodePT = this.CreateNodePageTypes(TranslateText("PageTypes"), pageTypesCAL);
                this.treeViewCAL.Nodes.Add(treeNodePT);
                TreeNode treeNodeFNT = this.CreateNodeFunctions(TranslateText("LayoutBlocks"), ContentFunctionTypeManager.List());
                this.treeViewCAL.Nodes.Add(treeNodeFNT);
                this.BindtreeViewCFL(thisPageType);
            }
            else
            {
                // When the page type does not load, the roots get fixed English captions, every
                // content-area box is checked, and treeViewCFL is not rebuilt.
                this.lblSubjectCAList.Text = TranslateText("ContentAreaList");
                this.treeViewCAL.Nodes.Clear();
                TreeNode treeNodePT = this.CreateNodePageTypes("Page Types", pageTypesCAL);
                this.treeViewCAL.Nodes.Add(treeNodePT);
                TreeNode treeNodeFNT = this.CreateNodeFunctions("Content Functions", ContentFunctionTypeManager.List());
                this.treeViewCAL.Nodes.Add(treeNodeFNT);
                foreach (TreeNode node in this.treeViewCAL.Nodes)
                {
                    this.SelectAll(true, node);
                }
            }
            // The select-all boxes reflect whether every leaf in each tree is checked after
            // binding.
            this.chkSelectCA.Checked = isCheckAllTreeView(this.treeViewCAL);
            this.chkSelectCF.Checked = isCheckAllTreeView(this.treeViewCFL);
            base.DataBind();
            // Both trees are collapsed after binding, so the page opens with only the top nodes
            // showing.
            treeViewCAL.CollapseAll();
            treeViewCFL.CollapseAll();
        }
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(FunctionTypeRules.TranslateTextPrefix + key);
        }
        /// <summary>
        /// Builds a jQuery ready handler that binds each checkbox in both trees to __doPostBack on
        /// the update panel's client ID, so each click triggers a partial postback.
        /// </summary>
        private void RegisterTreeViewClientScript()
        {
            StringBuilder postBackScriptBuilder = new StringBuilder();
            postBackScriptBuilder.AppendFormat("<script type=\"text/javascript\">{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("$(document).ready(function() {{{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("	$(\"#" + this.treeViewCAL.ClientID + " input[type='checkbox']\").each(function() {{{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("		$(this).click(function() {{{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("			__doPostBack('" + this.UpdatePanelList.ClientID + "', '');{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("		}});{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("	}});{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("	$(\"#" + this.treeViewCFL.ClientID + " input[type='checkbox']\").each(function() {{{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("		$(this).click(function() {{{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("			__doPostBack('" + this.UpdatePanelList.ClientID + "', '');{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("		}});{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("	}});{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("}});{0}", Environment.NewLine);
            postBackScriptBuilder.AppendFormat("</script>{0}", Environment.NewLine);
            // A new Guid is used as the script key on each render, so the registration is never
            // treated as a duplicate of an earlier one.
            ScriptManager.RegisterStartupScript((Control)this, this.GetType(), Guid.NewGuid().ToString(), postBackScriptBuilder.ToString(), false);
        }
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
            this.actionButtons = this.LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            this.actionButtonHolder.Controls.Add(this.actionButtons);
            this.chkSelectCA.CheckedChanged += new EventHandler(this.chkSelectCA_CheckedChanged);
            this.chkSelectCF.CheckedChanged += new EventHandler(this.chkSelectCF_CheckedChanged);
            this.actionButtons.Save += new EventHandler(this.actionButtons_Save);
            this.actionButtons.Cancel += new EventHandler(this.actionButtons_Cancel);
            this.actionButtons.Delete += new EventHandler(this.actionButtons_Delete);
        }

        /// <summary>
        /// Applies the select-all box's new state to every checkbox leaf in treeViewCFL.
        /// </summary>
        private void chkSelectCF_CheckedChanged(object sender, EventArgs e)
        {
            foreach (TreeNode node in this.treeViewCFL.Nodes)
            {
                this.SelectAll(this.chkSelectCF.Checked, node);
            }
        }
        private void chkSelectCA_CheckedChanged(object sender, EventArgs e)
        {
            foreach (TreeNode node in this.treeViewCAL.Nodes)
            {
                this.SelectAll(this.chkSelectCA.Checked, node);
            }
        }
        private void actionButtons_Delete(object sender, EventArgs e)
        {
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
                return;
            FunctionTypeAdd.DeleteCurrentFunction();
        }
        private void actionButtons_Cancel(object sender, EventArgs e)
        {
            FunctionTypeAdd.CancelCurrentFunction();
        }
        private void actionButtons_Save(object sender, EventArgs e)
        {
            // Rules are saved before the parent moves to the next tab and rebinds, so the
            // rebinding reads the saved rules.
            this.SaveRules();
            this.FunctionTypeAdd.SetNextCurrentLookTab();
            this.FunctionTypeAdd.DataBind();
        }

        private void SelectAll(bool status, TreeNode node)
        {
            // Only nodes whose ShowCheckBox is explicitly true change state. Root and grouping
            // nodes have none, but recursion still reaches their children.
            if (node.ShowCheckBox.GetValueOrDefault() == true && node.ShowCheckBox.HasValue)
            {
                node.Checked = status;
            }
            foreach (TreeNode child in node.ChildNodes)
                SelectAll(status, child);
        }
        /// <summary>
        /// Recomputes the select-all box after a single node changes.
        /// </summary>
        protected void treeViewCAL_TreeNodeCheckChanged(object sender, TreeNodeEventArgs e)
        {
            this.chkSelectCA.Checked = this.isCheckAllTreeView(this.treeViewCAL);
        }
        protected void treeViewCFL_TreeNodeCheckChanged(object sender, TreeNodeEventArgs e)
        {
            this.chkSelectCF.Checked = this.isCheckAllTreeView(this.treeViewCFL);
        }
        /// <summary>
        /// Builds a root node that cannot be selected, with one child per page type that has at
        /// least one content area. Each page type node's value is its ID, which SaveRules parses
        /// back from node.Parent.Value. Each content-area leaf has a checkbox, which is checked
        /// when a rule exists for that page type ID, area ID and the current function type.
        /// </summary>
        private TreeNode CreateNodePageTypes(string nodeName, PageTypeCollection pageTypes)
        {
            RuleContentAreaCollection rulesCAs = RuleContentAreaManager.XMLRuleContentAreaList();
            TreeNode root = new TreeNode(nodeName)
            {
                SelectAction = TreeNodeSelectAction.None
            };
            foreach (PageType pageType in pageTypes)
            {
                List<ContentAreaData> pgContentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(pageType);
                // The display text has its prefix trimmed and is HTML-encoded, while the value
                // keeps the raw numeric ID.
                TreeNode pgNode = new TreeNode(pageType.Name.TrimPrefix().ToHtmlEncoded(), pageType.ID.ToString())
                {
                    SelectAction = TreeNodeSelectAction.None
                };
                foreach (ContentAreaData caData in pgContentAreas)
                {
                    TreeNode caNode = new TreeNode(caData.ID, caData.ID)
                    {
                        ToolTip = caData.Description,
                        ShowCheckBox = true,
                        SelectAction = TreeNodeSelectAction.None
                    };
                    if (rulesCAs.ContainsRule(pageType.ID, caData.ID, this.CurrentFunctionPageTypeID))
                    {
                        caNode.Checked = true;
                    }
                    pgNode.ChildNodes.Add(caNode);
                }
                // A page type without content areas is left out, so every page type node in the
                // tree has leaves.
                if (pgContentAreas.Count > 0)
                    root.ChildNodes.Add(pgNode);
            }
            return root;
        }
        /// <summary>
        /// Same layout as CreateNodePageTypes, but the groups are function types and their area
        /// lists may be null.
        /// </summary>
        private TreeNode CreateNodeFunctions(string nodeName, IList<ContentFunctionType> fncTypes)
        {
            RuleContentAreaCollection rulesCAs = RuleContentAreaManager.XMLRuleContentAreaList();
            TreeNode root = new TreeNode(nodeName)
            {
                SelectAction = TreeNodeSelectAction.None
            };
            foreach (ContentFunctionType fncType in fncTypes)
            {
                // The current function type is skipped, so it is never offered as a container for
                // itself in this tree.
                if (fncType.FunctionTypeID != this.CurrentFunctionPageTypeID)
                {
                    List<ContentAreaData> pgContentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(fncType.FunctionTypeID);
                    if (pgContentAreas != null && pgContentAreas.Count > 0)
                    {
                        TreeNode pgNode = new TreeNode(fncType.Name.TrimPrefix().ToHtmlEncoded(), fncType.FunctionTypeID.ToString())
                        {
                            SelectAction = TreeNodeSelectAction.None
                        };

                        foreach (ContentAreaData caData in pgContentAreas)
                        {
                            TreeNode caNode = new TreeNode(caData.ID, caData.ID)
                            {
                                ToolTip = caData.Description,
                                ShowCheckBox = true,
                                SelectAction = TreeNodeSelectAction.None
                            };
                            if (rulesCAs.ContainsRule(fncType.FunctionTypeID, caData.ID, this.CurrentFunctionPageTypeID))
                            {
                                caNode.Checked = true;
                            }
                            pgNode.ChildNodes.Add(caNode);
                        }
                        root.ChildNodes.Add(pgNode);
                    }
                }
            }
            return root;
        }

        /// <summary>
        /// Fills treeViewCFL for the current function type, nesting each of its content areas under
        /// a single root and placing every function type under each area. If the type has no
        /// content areas, the tree stays empty and its container is hidden.
        /// </summary>
        private void BindtreeViewCFL(PageType rootFunctionType)
        {
            this.treeViewCFL.Nodes.Clear();

            List<ContentAreaData> pgContentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(rootFunctionType);
            if (pgContentAreas.Count == 0)
            {
                this.containerTreeCFL.Visible = false;
                return;
            }
            this.containerTreeCFL.Visible = true;
            RuleContentAreaCollection rulesCAs = RuleContentAreaManager.XMLRuleContentAreaList();
            TreeNode root = new TreeNode(rootFunctionType.Name.TrimPrefix())
            {
                SelectAction = TreeNodeSelectAction.None
            };

            IList<ContentFunctionType> fncTypes = ContentFunctionTypeManager.List();

            foreach (ContentAreaData caData in pgContentAreas)
            {

                // The area text is prefix-trimmed, but the value keeps the full area ID, which
                // SaveRules reads as node.Parent.Value.
                TreeNode pgNode = new TreeNode(caData.ID.TrimPrefix(), caData.ID)
                {
                    SelectAction = TreeNodeSelectAction.None
                };

                foreach (ContentFunctionType fncType in fncTypes)
                {
                    // The current function type is included here too. Its node value is the
                    // function type ID that SaveRules converts with Convert.ToInt32.
                    TreeNode caNode = new TreeNode(fncType.Name.TrimPrefix().ToHtmlEncoded(), fncType.FunctionTypeID.ToString())
                    {
                        SelectAction = TreeNodeSelectAction.None,
                        ToolTip = fncType.Description,
                        ShowCheckBox = true
                    };
                    // A leaf is checked when a rule exists for the root type ID, this area ID and
                    // this function type ID.
                    if (rulesCAs.ContainsRule(rootFunctionType.ID, caData.ID, fncType.FunctionTypeID))
                    {
                        caNode.Checked = true;
                    }
                    pgNode.ChildNodes.Add(caNode);
                }
                root.ChildNodes.Add(pgNode);
            }
            this.treeViewCFL.Nodes.Add(root);
        }

        /// <summary>
        /// Does nothing while the current ID is 0. Otherwise it drops every rule naming the current
        /// type as the placed function, then re-adds one rule per checked treeViewCAL leaf. For
        /// example, a checked area "Main" under page type 12, with current function 40, adds
        /// AddRule(12, "Main", 40).
        /// </summary>
        public void SaveRules()
        {
            int functionType = this.CurrentFunctionPageTypeID;
            if (functionType != 0)
            {
                RuleContentAreaCollection rules = RuleContentAreaManager.XMLRuleContentAreaList();
                rules.RemoveRuleContentFunction(functionType);

                TreeNodeCollection collCAs = this.treeViewCAL.CheckedNodes;
                foreach (TreeNode node in collCAs)
                {
                    // Only leaves carry checkboxes, so each checked node's parent is a page type
                    // or function node whose value is numeric.
                    rules.AddRule(Convert.ToInt32(node.Parent.Value), node.Value, functionType);
                }

                PageType rootFunctionType = PageType.Load(functionType);
                List<ContentAreaData> pgContentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(rootFunctionType);

                // If the type has its own areas, the rules for those areas are cleared and rebuilt
                // from the checked treeViewCFL leaves, each stored as (current type, area ID,
                // function ID).
                if (pgContentAreas.Count > 0)
                {
                    foreach (ContentAreaData caData in pgContentAreas)
                    {
                        rules.RemoveRuleContentArea(functionType, caData.ID);
                    }

                    TreeNodeCollection collCFs = this.treeViewCFL.CheckedNodes;
                    foreach (TreeNode node in collCFs)
                    {
                        rules.AddRule(functionType, node.Parent.Value, Convert.ToInt32(node.Value));
                    }
                }
                // All removals and additions are written back in this one save.
                RuleContentAreaManager.SaveRuleContentAreaCollection(rules);

            }
        }
        /// <summary>
        /// Reports true only if every node three levels down is checked: roots, then group nodes,
        /// then leaves. A null tree, an empty tree or a tree with no third level counts as all
        /// checked, and the method returns false at the first unchecked leaf.
        /// </summary>
        private bool isCheckAllTreeView(TreeView treeView)
        {
            if (treeView == null)
            {
                return true;
            }
            if (treeView.Nodes.Count == 0)
            {
                return true;
            }
            foreach (TreeNode pgNode in treeView.Nodes)
            {
                foreach (TreeNode childNode in pgNode.ChildNodes)
                {
                    foreach (TreeNode fnNode in childNode.ChildNodes)
                    {
                        if (!fnNode.Checked)
                            return false;
                    }
                }
            }
            return true;
        }
    }
}
