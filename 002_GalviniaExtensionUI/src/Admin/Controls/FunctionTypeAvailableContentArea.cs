#region Using directives
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Galvinia.Extension.Core;
using EPiServer.UI.WebControls;
using EPiServer.DataAbstraction;
using EPiServer.Licensing;
using EPiServer.Web.Hosting;
using EPiServer.Security;
using EPiServer;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Common;
using EPiServer.Composer.Extensions;
#endregion

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// List content areas available the function
    /// </summary>
    public class FunctionTypeAvailableContentArea : FunctionTypeControl
    {
        private static readonly Logger logger = new Logger(typeof(FunctionTypeAvailableContentArea));
        // translate text prefix
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/";

        protected System.Web.UI.WebControls.GridView dataGrid;
        protected ActionButtonControl actionButtons;
        protected EPiServer.UI.WebControls.ToolButton btnReRegisterCA;
        protected System.Web.UI.WebControls.PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;
        
        #region Overrides Events
        /// <summary>
        /// Attach the delete confirmation script just before render. It gets the hidden field's
        /// client ID so the prompt can record the answer there, and actionButtons_Delete reads that
        /// field on postback.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // sets action button setting
            actionButtons.DeleteButton.OnClientClick = this.FunctionTypeAdd.GetDeleteFunctionConfirmMessage(inputHiddenDelete.ClientID);
            base.OnPreRender(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // sets re-register buttons
            btnReRegisterCA.Text = TranslateText("RegisterButtonText");
            btnReRegisterCA.ToolTip = TranslateText("RegisterButtonDescription");
            base.OnLoad(e);
        }

        /// <summary>
        /// Binds data to content
        /// </summary>
        public override void DataBind()
        {
            // CurrentFunctionPageTypeID comes from the FunctionTypeControl base. When no page type
            // loads for that ID, the grid binds to nothing and shows no rows.
            PageType type = PageType.Load(CurrentFunctionPageTypeID);
            if (type == null)
            {
                dataGrid.DataSource = null;
            }
            else
            {
                // A failure while reading content areas is logged and leaves the grid empty, so
                // the admin screen still renders.
                try
                {
                    List<ContentAreaData> contentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(type);
                    dataGrid.DataSource = contentAreas;
                }
                catch (Exception ex)
                {
                    logger.Error("while loading available content areas in content function", ex);
                    dataGrid.DataSource = null;
                }
            }

            // The grid is bound after DataSource is set, in both branches, so the grid never keeps
            // a stale list from an earlier bind.
            base.DataBind();
        }

        /// <summary>
        /// Translates the text.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        protected override void OnInit(EventArgs e)
        {
            // The action buttons are loaded at run time. They must be added to the control tree in
            // Init on every request, before base.OnInit, or their Save, Cancel and Delete events
            // will not fire on postback.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            // sets action buttons
            actionButtons = LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            actionButtonHolder.Controls.Add(actionButtons);
            // register actions
            btnReRegisterCA.Click += new EventHandler(btnReRegisterCA_Click);
            actionButtons.Save += new EventHandler(actionButtons_Save);
            actionButtons.Cancel += new EventHandler(actionButtons_Cancel);
            actionButtons.Delete += new EventHandler(actionButtons_Delete);

        }
        #endregion

        #region Events
        /// <summary>
        /// Handles the Click event of the btnReRegister control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void btnReRegisterCA_Click(object sender, EventArgs e)
        {
            PageType type = PageType.Load(CurrentFunctionPageTypeID);
            if (type != null)
            {
                // re-register the page type content areas
                ContentFunctionTypeManager.ReRegisterCA(type);
            }
            // The whole parent control is rebound, even when the page type is missing, so the grid
            // shows the areas as they are after re-registering.
            this.FunctionTypeAdd.DataBind();
        }
        /// <summary>
        /// Handles the Cancel event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Cancel(object sender, EventArgs e)
        {
            this.FunctionTypeAdd.CancelCurrentFunction();
        }
        /// <summary>
        /// Handles the Save event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Save(object sender, EventArgs e)
        {
            this.FunctionTypeAdd.Visible = false;
            // Save only hides the parent and then runs the cancel path. The null EventArgs is
            // never read by that handler.
            this.actionButtons_Cancel(this, null);
        }
        /// <summary>
        /// Handles the Delete event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Delete(object sender, EventArgs e)
        {
            // Delete goes ahead only when the confirmation prompt posted "1". A missing field or
            // any other value returns without deleting.
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
            {
                return;
            }

            this.FunctionTypeAdd.DeleteCurrentFunction();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the function type add control.
        /// </summary>
        /// <value>The function type add control reference.</value>
        public FunctionTypeAdd FunctionTypeAdd
        {
            get
            {
                // This is null when FunctionTypeControlRef is not a FunctionTypeAdd, and the
                // handlers above use it without a check.
                return FunctionTypeControlRef as FunctionTypeAdd;
            }
        }
        #endregion

        #region Protected functions
        /// <summary>
        /// Sets the headers.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void SetHeaders(object sender, EventArgs e)
        {
            // This assumes the grid declares at least two columns: name first, then description.
            dataGrid.Columns[0].HeaderText = Globalization.TranslateText("/admin/categories/tablename", false);
            dataGrid.Columns[1].HeaderText = Globalization.TranslateText("/admin/categories/tabledescription", false);
        }
        #endregion
    }
}
