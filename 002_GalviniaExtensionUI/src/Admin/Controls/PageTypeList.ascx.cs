/*
 * Lists page types in a grid and switches between that list and the page type editor. Each load
 * rebinds the grid from PageTypeManager.List. Move commands shift a type one step and then rebind.
 * Editing or adding finds the editor control by ID, sets its page type ID (0 for a new one),
 * selects its first tab, binds it and hides the list panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using EPiServer.UI.WebControls;
using EPiServer.Composer.Extensions;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using EPiServer.DataAbstraction;
using Galvinia.Extension;
using Galvinia.Extension.PlugIns;


namespace Galvinia.Extension.UI.Admin.Controls
{
    [ExtensionGuiPlugIn(
         DisplayName = "Page types",
         Description = "Manage EPiServer Composer page types",
         Area = ExtensionPlugInArea.AdminMenu,
         Url = "~/galvinia/plugin/extension/ui/admin/controls/PageTypeList.ascx",
         LanguagePath = "/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/PageTypes",
         SortIndex = 30,
         RequireLicenseForLoad = true)]
    public class PageTypeList : System.Web.UI.UserControl
    {
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";

        protected GridView gridPageType;
        protected ToolButton btnAddPageType;
        protected Panel pageTypeListPanel;

        #region Event handling
        private void Page_Load(object sender, System.EventArgs e)
        {            
            DataBind();
        }

        public override void DataBind()
        {
            // When the manager returns null, no data source is set and nothing is bound.
            PageTypeCollection dataSource = PageTypeManager.List();
            if (dataSource == null)
                return;
            this.gridPageType.DataSource = dataSource;
            base.DataBind();
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        #endregion

        #region Web Form Designer generated code
        protected override void OnInit(System.EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.btnAddPageType.Click += new System.EventHandler(this.btnAddPageType_Click);
            this.gridPageType.PreRender += new EventHandler(gridPageType_PreRender);
        }

        /// <summary>
        /// Hides the up button on the first row and the down button on the last row; with a single
        /// row, both are hidden on that row. Controls[1] in cells 0 and 1 depends on the layout of
        /// the grid's templates.
        /// </summary>
        void gridPageType_PreRender(object sender, EventArgs e)
        {
            if (this.gridPageType == null || this.gridPageType.Rows.Count <= 0)
                return; 
 
            //The first row's up move button should not be visiable
            gridPageType.Rows[0].Cells[0].Controls[1].Visible = false;
            //The last row's down move button should not be visiable
            gridPageType.Rows[gridPageType.Rows.Count - 1].Cells[1].Controls[1].Visible = false;
           
        }

        /// <summary>
        /// The command argument is the page type ID; a value that does not parse gives 0 and
        /// nothing happens. The grid's data source is already set here because DataBind runs in
        /// Page_Load, before postback command events. Example with three types: MoveUp at index 0
        /// and MoveDown at index 2 are both skipped by the bounds checks.
        /// </summary>
        protected void SortPageType(object sender, CommandEventArgs e)
        {
            int id=0;
            int.TryParse(e.CommandArgument.ToString(),out id);
            if (id != 0)
            {
                PageTypeCollection dataSource = (PageTypeCollection)gridPageType.DataSource;
                PageType target = PageType.Load(id);
                if (target != null && dataSource.Count >1)
                {                    
                    int index = dataSource.IndexOf(target);
                    if (e.CommandName.ToString() == "MoveUp" && index > 0)
                    {
                        PageTypeManager.MoveUp(dataSource, target);                        
                    }
                    if (e.CommandName.ToString() == "MoveDown" && index < dataSource.Count - 1)
                    {
                        PageTypeManager.MoveDown(dataSource, target);                        
                    }
                    // Rebinding reloads the list from the manager so the new order is shown.
                    this.DataBind();
                }
            }
        }       

        protected void OnEditPageType(object sender, CommandEventArgs args)
        {
            PreRenderPageTypeAddControl(Convert.ToInt32(args.CommandArgument));
        }

        protected void btnAddPageType_Click(object sender, EventArgs e)
        {
            PreRenderPageTypeAddControl(0);
        }

        /// <summary>
        /// Header texts are set by column positions 2 and 3, so these must match the grid's column
        /// order.
        /// </summary>
        protected void SetHeaders(object sender, EventArgs e)
        {
            gridPageType.Columns[2].HeaderText = TranslateText("Name");
            gridPageType.Columns[3].HeaderText = TranslateText("CollumnDescription");
        }

        /// <summary>
        /// An ID of 0 opens the editor for a new page type. If the editor control is not found, the
        /// list stays as it is.
        /// </summary>
        protected void PreRenderPageTypeAddControl(int pageTypeID)
        {            
            PageTypeAdd pageTypeAddControl = this.FindControlRecursive("pageTypeAdd") as PageTypeAdd;           
            if (pageTypeAddControl != null)
            {                
                pageTypeAddControl.CurrentPageTypeID = pageTypeID;
                pageTypeAddControl.SetFirstLookTab();                
                pageTypeAddControl.DataBind();
                pageTypeAddControl.Visible = true;
                this.pageTypeListPanel.Visible = false;                
            }
        }
        #endregion
    }
}
