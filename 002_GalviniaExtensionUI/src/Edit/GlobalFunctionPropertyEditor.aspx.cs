/*
 * Backs an edit dialog for one global function. OnInit reads the function id and work id from the
 * pid and wid query values and fills the name, description and menu visibility from the stored
 * function. On the first request, OnLoad builds a checkbox tree of categories under the global
 * block root and pre-checks the categories that already hold the function. Save_Click rejects a
 * name already in use through a validator. Otherwise it writes the fields and the checked category
 * ids back, then replaces the response with a script that fires a completion event on the parent
 * window. The delete button replaces the response in the same way, passing the edit URL to a
 * separate parent event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer.UI.WebControls;
using EPiServer.Web;
using EPiServer.Web.PageExtensions;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using EPiServer.UI;
using TreeView = System.Web.UI.WebControls.TreeView;

namespace Galvinia.Extension.UI.Edit
{
    public class GlobalFunctionPropertyEditor : EditPageBase
    {
        protected HtmlTable Content;
        protected TextBox txtGlobalFunctionName;
        protected TextBox txtGlobalFunctionDesc;
        protected PlaceHolder ImageUrlContainer;
        protected CheckBox chkVisible;
        protected ValidationSummary ValidationSummary;
        protected CustomValidator GlobalFunctionNameExisted;
        protected HtmlInputHidden oInputPageStruct;
        protected HtmlInputHidden oInputPageReference;
        /// <summary>
        /// Set in OnInit from the pid query value and left at 0 when pid or wid is missing;
        /// CreateTreeNode and Save_Click both read it, so OnInit must run first on every request.
        /// </summary>
        private int _functionId;
        private int _workId;
        protected System.Web.UI.WebControls.Label lblSubject;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected TreeView treeCategory;
        protected EPiServer.UI.WebControls.TabStrip TabStrip1;
        protected EPiServer.UI.WebControls.Tab infoTab;
        protected EPiServer.UI.WebControls.Tab categoriesTab;
        protected System.Web.UI.WebControls.Panel tabView;
        protected System.Web.UI.WebControls.Panel infoPanel;
        protected System.Web.UI.WebControls.Panel categoriesPanel;

        private static readonly Logger logger = new Logger(typeof(TemplatePropertyEditor));

        private const string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/GlobalFunctionPropertyEditor/";

        public GlobalFunctionPropertyEditor()
            : base(SaveCurrentPage.OptionFlag, CultureSupport.OptionFlag)
        {
            SavePageHandler.IgnoreModifiedOnSave = true;
        }

        protected override void OnInit(EventArgs e)
        {
            // When this returns true the rest of initialization, including base.OnInit, is
            // skipped.
            if (RequestUtilities.AuthenticationRedirect(Context))
            {
                return;
            }

            base.OnInit(e);

            lblSubject.Text = TranslateText("Edit");
            lblDescription.Text = TranslateText("EditDescription");
            infoTab.Text = TranslateText("Information");
            categoriesTab.Text = TranslateText("Categories");

            SystemMessageContainer.Name = string.Empty;

            string tempPageId = Request.QueryString["pid"];
            string tempWorkId = Request.QueryString["wid"];

            // Both ids must be present; a non-numeric value makes int.Parse throw a
            // FormatException rather than fall back to 0.
            if (!string.IsNullOrEmpty(tempPageId) && !string.IsNullOrEmpty(tempWorkId))
            {
                _functionId = int.Parse(tempPageId);
                _workId = int.Parse(tempWorkId);

                var globalFunctionData = ContentFunctionData.LoadGlobalFunction(new ContentFunctionReference(_functionId, _workId), Guid.Empty);
                // These values are set during Init, before ASP.NET applies posted form data, so on
                // a postback the user's edited text and checkbox state replace them.
                if (globalFunctionData != null)
                {
                    txtGlobalFunctionName.Text = globalFunctionData.GlobalFunction.Name;
                    txtGlobalFunctionDesc.Text = globalFunctionData.GlobalFunction.Description;
                    chkVisible.Checked = globalFunctionData.VisibleInMenu;
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The tree is built only on the first request; on postbacks its nodes and check states
            // come back from view state and posted data, which is what Save_Click reads through
            // CheckedNodes.
            if (!Page.IsPostBack)
            {
                var rootCategory = CategoryManager.GetGlobalBlockRootCategory();
                if (rootCategory != null)
                {
                    treeCategory.Nodes.Clear();
                    foreach (EPiServer.DataAbstraction.Category c in rootCategory.Categories)
                    {
                        if (!c.Available)
                        {
                            treeCategory.Nodes.Add(CreateTreeNode(c));
                        }
                    }
                }
                DataBind();
            }
        }

        private TreeNode CreateTreeNode(EPiServer.DataAbstraction.Category cat)
        {
            // The node value is the category id as text, later collected by Save_Click; with
            // SelectAction None the node text is not clickable, leaving the checkbox as the only
            // interaction.
            TreeNode node = new TreeNode(cat.Name.ToHtmlEncoded(), cat.ID.ToString()) { ShowCheckBox = true, SelectAction = TreeNodeSelectAction.None };

            if (CategoryManager.ContainsGlobalFunctionInCategory(_functionId, cat.ID))
            {
                node.Checked = true;
            }

            // Recurses over child categories, so each top-level node carries its full category
            // hierarchy.
            foreach (EPiServer.DataAbstraction.Category childCat in cat.Categories)
            {
                node.ChildNodes.Add(CreateTreeNode(childCat));
            }

            return node;
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        protected void Save_Click(object sender, EventArgs args)
        {
            // A name clash marks the custom validator invalid, so the validation summary shows the
            // translated message and the field gets an asterisk; nothing is saved.
            if (GlobalFunctionManager.IsExist(txtGlobalFunctionName.Text.Trim(), new ContentFunctionReference(_functionId)))
            {
                GlobalFunctionNameExisted.IsValid = false;
                GlobalFunctionNameExisted.ErrorMessage = TranslateText("GlobalFuncNameExisted");
                GlobalFunctionNameExisted.Text = "*";
                return;
            }

            var functionData = ContentFunctionData.Load(new ContentFunctionReference(_functionId));
            var checkedNodes = treeCategory.CheckedNodes;
            var catList = new List<string>();

            if (checkedNodes != null)
            {
                // Checked node values are category ids, joined below into one comma-separated
                // string, e.g. nodes 3 and 7 give "3,7"; with none checked an empty string is
                // passed.
                catList.AddRange(checkedNodes.Cast<TreeNode>().Select(node => node.Value));
            }

            GlobalFunctionManager.UpdateGlobalFunction(functionData, txtGlobalFunctionName.Text.Trim(), txtGlobalFunctionDesc.Text.Trim(),
                                                        chkVisible.Checked, functionData.GlobalFunction.Language, string.Join(",", catList.ToArray()));

            // subscrive global menu saving complete event as following:
            Response.Clear();
            // Response.Clear drops any output buffered so far, so the client gets only this small
            // page whose script fires the parent window's save-complete event with the current
            // page id and work id.
            Response.Write(@"<html><head>
                    <script type='text/javascript'>
                        var wp = window.parent;
                        if(wp.Extension.Client != undefined)
                        {
                            var args = {PageID:" + this.CurrentPage.PageLink.ID + ",WorkPageID:" + this.CurrentPage.PageLink.WorkID + @"};
                            wp.Extension.Client.GlobalFunctionPropertySaveCompleteEvent.Fire(window, args);
                        }
                    </script>
                    </head></html>");
            // Response.End stops processing of the request here, so the normal page render never
            // runs.
            Response.End();
        }

        protected void Delete_Click(object sender, EventArgs args)
        {
            // The absolute edit URL is embedded in the script and passed to the parent's
            // delete-complete event.
            var url = UriSupport.AbsoluteUrlFromUIBySettings("edit/");

            Response.Clear();
            Response.Write(@"<html><head>
                <script type='text/javascript'>
                    var wp = window.parent;
                    if(wp.Extension.Client != undefined)
                    {
                        var args = {url:""" + url + @"""};
                        wp.Extension.Client.GlobalFunctionDeleteCompleteEvent.Fire(window, args);
                    }
                </script>
                </head></html>");
            Response.End();
        }
    }
}
