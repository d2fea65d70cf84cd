/*
 * Shows the normal properties of the page type identified by CurrentFunctionPageTypeID in a grid,
 * lets the admin reorder them, and hosts an embedded FunctionPropertyAdd editor for adding or
 * editing one property. OnInit loads the shared action-button control and wires every event, and
 * Page_Load then adds the editor hidden on each request. Add and edit commands fill the editor's
 * IDs, rebind the parent FunctionTypeAdd and reveal the editor. Save, Cancel and Delete are handed
 * to that parent, which is reached through FunctionTypeControlRef.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using EPiServer.DataAbstraction;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.Common;
using EPiServer.Core;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class FunctionTypeProperties : FunctionTypeControl
    {
        private static readonly Logger logger = new Logger(typeof(FunctionTypeProperties));
        /// <summary>
        /// Key prefix prepended by TranslateText, so a key such as "Name" is looked up under this
        /// admin settings path.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/";
        protected GridView dataGrid;
        protected EPiServer.UI.WebControls.ToolButton btnAddFunctionProperty;
        protected ActionButtonControl actionButtons;
        protected PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;
        protected HtmlGenericControl innerProperty;

        /// <summary>
        /// The editor is recreated with the fixed ID "functionPropertyAdd" on every load, because
        /// PreRenderFunctionPropertyAdd finds it by that ID; it stays hidden until an add or edit
        /// command shows it.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            FunctionPropertyAdd functionPropertyAdd = (FunctionPropertyAdd)LoadControl("FunctionPropertyAdd.ascx");
            functionPropertyAdd.ID = "functionPropertyAdd";
            functionPropertyAdd.FunctionTypeControlRef = this;
            this.innerProperty.Controls.Add(functionPropertyAdd);
            this.innerProperty.Visible = false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The confirm script is built around the hidden input's client ID;
            // actionButtons_Delete acts only when that input posts back "1".
            actionButtons.DeleteButton.OnClientClick = FunctionTypeAdd.GetDeleteFunctionConfirmMessage(inputHiddenDelete.ClientID);
            base.OnPreRender(e);
        }
        public override void DataBind()
        {
            // With no current page type (ID 0), there is nothing to add properties to, so the add
            // button is hidden.
            this.btnAddFunctionProperty.Visible = CurrentFunctionPageTypeID != 0;
            PageType thisPageType = PageType.Load(CurrentFunctionPageTypeID);
            // If the page type cannot be loaded, the grid binds to null and renders no rows.
            this.dataGrid.DataSource = thisPageType == null ? null : ContentFunctionTypeManager.ListNormalProperty(thisPageType);
            base.DataBind();
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }
        /// <summary>
        /// The action buttons are loaded and their handlers attached here, before base.OnInit, so
        /// their postback events reach the handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            this.actionButtons = this.LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            this.actionButtonHolder.Controls.Add(this.actionButtons);


            this.Load += new System.EventHandler(this.Page_Load);
            this.dataGrid.PreRender += new System.EventHandler(this.dataGrid_PreRender);
            this.btnAddFunctionProperty.Click += new System.EventHandler(this.btnAddFunctionProperty_Click);
            this.actionButtons.Save += new System.EventHandler(this.actionButtons_Save);
            this.actionButtons.Cancel += new System.EventHandler(this.actionButtons_Cancel);
            this.actionButtons.Delete += new System.EventHandler(this.actionButtons_Delete);
        }


        private void dataGrid_PreRender(object sender, EventArgs e)
        {
            PageDefinitionCollection functionPropertyList = (PageDefinitionCollection)dataGrid.DataSource;

            // Hides the second control in the move-up column (cell 3) of the first row and in the
            // move-down column (cell 4) of the last row. With 3 rows, row 0 loses up and row 2
            // loses down. With 1 row, both are hidden.
            if (dataGrid != null && this.dataGrid.Rows.Count > 0)
            {
                this.dataGrid.Rows[0].Cells[3].Controls[1].Visible = false;
                this.dataGrid.Rows[this.dataGrid.Rows.Count - 1].Cells[4].Controls[1].Visible = false;
            }
        }
        private void actionButtons_Cancel(object sender, EventArgs e)
        {
            FunctionTypeAdd.CancelCurrentFunction();
        }
        private void actionButtons_Save(object sender, EventArgs e)
        {
            this.FunctionTypeAdd.SetNextCurrentLookTab();
            this.FunctionTypeAdd.DataBind();
        }
        private void actionButtons_Delete(object sender, EventArgs e)
        {
            // Without the "1" flag set by the confirm script, the delete request is ignored.
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
                return;
            FunctionTypeAdd.DeleteCurrentFunction();
        }
        private void btnAddFunctionProperty_Click(object sender, EventArgs e)
        {
            // Property ID 0 puts the editor in add mode for a new property.
            PreRenderFunctionPropertyAdd(CurrentFunctionPageTypeID, 0);
        }

        protected void OnEditFunctionProperty(Object sender, CommandEventArgs args)
        {
            // CommandArgument holds the property ID and must be numeric, or Convert.ToInt32
            // throws.
            PreRenderFunctionPropertyAdd(CurrentFunctionPageTypeID, Convert.ToInt32(args.CommandArgument));
        }
        public FunctionTypeAdd FunctionTypeAdd
        {
            get
            {
                return this.FunctionTypeControlRef as FunctionTypeAdd;
            }
        }

        protected void PreRenderFunctionPropertyAdd(int functionPageTypeID, int functionPropertyID)
        {
            FunctionPropertyAdd fpa = this.innerProperty.FindControl("functionPropertyAdd") as FunctionPropertyAdd;
            if (fpa != null)
            {
                fpa.CurrentFunctionPropertyID = functionPropertyID;
                fpa.CurrentFunctionPageTypeID = CurrentFunctionPageTypeID;

                // The parent is rebound before the editor becomes visible, and the add button is
                // hidden while the editor is open.
                this.FunctionTypeAdd.DataBind();

                this.innerProperty.Visible = true;
                this.btnAddFunctionProperty.Visible = false;
            }
        }
        protected void SortProperty(object sender, CommandEventArgs e)
        {
            int propertyID = 0;
            // TryParse leaves 0 for a non-numeric argument, which skips the move entirely.
            int.TryParse(e.CommandArgument.ToString(), out propertyID);
            if (propertyID != 0)
            {
                PageDefinition pd = PageDefinition.Load(propertyID);

                PageType function = PageType.Load(CurrentFunctionPageTypeID);
                if (pd != null && function != null)
                {
                    // Command names other than MoveUp and MoveDown still save the page type and
                    // rebind without moving anything.
                    if (e.CommandName.ToString() == "MoveUp")
                        pd.MoveUp();
                    if (e.CommandName.ToString() == "MoveDown")
                        pd.MoveDown();
                    function.Save();
                    DataBind();
                }
            }
        }
        /// <summary>
        /// Columns 0 to 2 get fixed English headers, and the two move columns get translated
        /// headers.
        /// </summary>
        protected void SetHeaders(Object sender, EventArgs e)
        {
            dataGrid.Columns[0].HeaderText = "Name";
            dataGrid.Columns[1].HeaderText = "Description";
            dataGrid.Columns[2].HeaderText = "Type";
            dataGrid.Columns[3].HeaderText = Globalization.TranslateText("/admin/categories/moveup", false);
            dataGrid.Columns[4].HeaderText = Globalization.TranslateText("/admin/categories/movedown", false);
        }
    }
}
