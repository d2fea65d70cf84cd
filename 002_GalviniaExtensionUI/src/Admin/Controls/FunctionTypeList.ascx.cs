using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.PlugIns;

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// The block types tab of the console, the twin of PageTypeList: the block (function) types in
    /// their order, moved up and down, and FunctionTypeAdd to make or edit one. Loading it
    /// requires a licence, as for the page types tab.
    /// </summary>
    [ExtensionGuiPlugIn(
         DisplayName = "Block types",
         Description = "Manage EPiServer Composer content functions",
         Area = ExtensionPlugInArea.AdminMenu,
         Url = "~/galvinia/plugin/extension/ui/admin/controls/FunctionTypeList.ascx",
         LanguagePath = "/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/FunctionTypes",
         SortIndex = 35,
         RequireLicenseForLoad = true)]
    public class FunctionTypeList : UserControl
    {
        protected GridView gridFunctionType;
        protected ToolButton btnAddFunctionType;
        protected Panel functionTypeListPanel;
        private IList<ContentFunctionType> _functionTypes;

        protected override void OnInit(EventArgs e)
        {
            btnAddFunctionType.Click += (sender, args) => Edit(0);
            base.OnInit(e);
        }

        /// <summary>The list is bound on every load, so the commands work on fresh data.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataBind();
        }

        public override void DataBind()
        {
            gridFunctionType.DataSource = _functionTypes = ContentFunctionTypeManager.List();
            base.DataBind();
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText("Extension/UI/Admin/ExtensionManager/" + key);
        }

        protected void SortFunctionType(object sender, CommandEventArgs e)
        {
            ContentFunctionType target = _functionTypes.FirstOrDefault(t => t.FunctionTypeID.ToString() == e.CommandArgument.ToString());
            if (target == null)
            {
                return;
            }
            if (e.CommandName == "MoveUp")
            {
                ContentFunctionTypeManager.MoveUp(_functionTypes, target);
            }
            else
            {
                ContentFunctionTypeManager.MoveDown(_functionTypes, target);
            }
            DataBind();
        }

        protected void OnEditFunctionType(object sender, CommandEventArgs e)
        {
            Edit(Convert.ToInt32(e.CommandArgument));
        }

        /// <summary>Opens FunctionTypeAdd on its first tab; 0 makes a new block type.</summary>
        private void Edit(int functionTypeID)
        {
            var editor = (FunctionTypeAdd)FindControl("functionTypeAdd");
            editor.CurrentFunctionPageTypeID = functionTypeID;
            editor.SetFirstLookTab();
            editor.DataBind();
            editor.Visible = true;
            functionTypeListPanel.Visible = false;
        }
    }
}
