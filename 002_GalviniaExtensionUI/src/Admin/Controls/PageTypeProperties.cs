#region Using directives
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EPiServer.UI.WebControls;
using EPiServer.DataAbstraction;
using EPiServer.Licensing;
using EPiServer.Web.Hosting;
using EPiServer.Security;
using EPiServer;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using EPiServer.Composer.Extensions;
#endregion

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// List content areas available the page type
    /// </summary>
    public class PageTypeProperties : PageTypeControl
    {
        private static readonly Logger logger = new Logger(typeof(PageTypeProperties));
        // translate text prefix
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";

        protected System.Web.UI.WebControls.GridView dataGrid;
        protected ActionButtonControl actionButtons;
        protected EPiServer.UI.WebControls.ToolButton btnReRegisterCA;
        protected System.Web.UI.WebControls.PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;
        protected HtmlGenericControl innerProperty;
        protected PageTypeAdd pageTypeAddControl;

        #region Overrides Events
        /// <summary>
        /// The confirm script is set at render time with the hidden field's client ID, which
        /// actionButtons_Delete checks.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // sets action button setting
            actionButtons.DeleteButton.OnClientClick = this.PageTypeAdd.GetDeletePageTypeConfirmMessage(inputHiddenDelete.ClientID);
            base.OnPreRender(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // sets re-register buttons
            btnReRegisterCA.Text = TranslateText("PageTypeSettings/RegisterButtonText");
            btnReRegisterCA.ToolTip = TranslateText("PageTypeSettings/RegisterButtonDescription");
            base.OnLoad(e);
        }

        /// <summary>
        /// Binds data to content
        /// </summary>
        public override void DataBind()
        {
            // When no page type loads for the current ID, which includes ID 0, the grid is bound
            // to nothing.
            PageType type = PageType.Load(CurrentPageTypeID);
            if (type == null)
            {
                dataGrid.DataSource = null;
            }
            else
            {
                try
                {
                    // The areas are looked up by ID here, while the function type screen passes
                    // the loaded PageType.
                    List<ContentAreaData> contentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(CurrentPageTypeID);
                    dataGrid.DataSource = contentAreas;
                }
                catch (Exception ex)
                {
                    logger.Error("while loading available content areas in content function", ex);
                    dataGrid.DataSource = null;
                }
            }

            base.DataBind();
        }
        #endregion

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
            // The dynamic action buttons must join the tree before base.OnInit so their events
            // fire on postback.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            actionButtons = LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            actionButtonHolder.Controls.Add(actionButtons);
            // register actions
            btnReRegisterCA.Click += new EventHandler(btnReRegisterCA_Click);
            actionButtons.Save += new EventHandler(actionButtons_Save);
            actionButtons.Cancel += new EventHandler(actionButtons_Cancel);
            actionButtons.Delete += new EventHandler(actionButtons_Delete);
        }
        #region Events
        /// <summary>
        /// Handles the Click event of the btnReRegister control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void btnReRegisterCA_Click(object sender, EventArgs e)
        {
            PageType type = PageType.Load(CurrentPageTypeID);
            if (type != null)
            {
                // re-register the page type content areas
                PageTypeManager.ReRegisterCA(type);
            }
            // The whole parent is rebound, even when the page type is missing, so every tab
            // reflects the re-registered areas.
            this.PageTypeAdd.DataBind();
        }
        /// <summary>
        /// Handles the Cancel event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Cancel(object sender, EventArgs e)
        {
            this.PageTypeAdd.CancelCurrentPage();
        }
        /// <summary>
        /// Handles the Save event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Save(object sender, EventArgs e)
        {
            // This tab saves nothing itself. Save only moves to the next tab and rebinds the
            // parent.
            this.PageTypeAdd.SetNextCurrentLookTab();
            // refresh bind data
            this.PageTypeAdd.DataBind();
        }
        /// <summary>
        /// Handles the Delete event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Delete(object sender, EventArgs e)
        {
            // Delete runs only when the confirmation prompt posted "1" into the hidden field.
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
            {
                return;
            }

            this.PageTypeAdd.DeleteCurrentPage();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the page type add.
        /// </summary>
        /// <value>The page type add control.</value>
        public PageTypeAdd PageTypeAdd
        {
            get
            {
                if (pageTypeAddControl == null)
                {
                    // The parent is found by the ID "pageTypeAdd" and cached for the request. It
                    // is null when absent, and the handlers use it without a check.
                    pageTypeAddControl = EPiServer.Composer.Extensions.ControlCollectionExtensions.FindControlRecursive(this, "pageTypeAdd") as PageTypeAdd;
                }
                return pageTypeAddControl;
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
            // This assumes at least two grid columns, with name and description in that order.
            dataGrid.Columns[0].HeaderText = Globalization.TranslateText("/admin/categories/tablename", false);
            dataGrid.Columns[1].HeaderText = Globalization.TranslateText("/admin/categories/tabledescription", false);
        }
        #endregion
    }
}
