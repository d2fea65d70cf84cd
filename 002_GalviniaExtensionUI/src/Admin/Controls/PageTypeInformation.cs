using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using EPiServer;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.UI.WebControls;
using EPiServer.Web;
using System.Collections.Generic;
using EPiServer.Editor;
using EPiServer.UI;

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// Edits a page type's name and description. When CurrentPageTypeID is 0, the admin picks a
    /// standard page type from the dropdown, and saving converts it.
    /// </summary>
    public class PageTypeInformation : PageTypeControl
    {
        // logger
        private static readonly Logger logger = new Logger(typeof(PageTypeInformation));
        // translate text prefix
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/";

        protected System.Web.UI.WebControls.Label lblPageInfo;
        protected System.Web.UI.WebControls.Label lblName;
        protected System.Web.UI.WebControls.Label lblPageTypes;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected System.Web.UI.WebControls.TextBox txtName;
        protected System.Web.UI.WebControls.TextBox txtDescription;
        protected System.Web.UI.WebControls.DropDownList cmbPageTypes;
        protected ActionButtonControl actionButtons;
        protected System.Web.UI.WebControls.PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;
        protected PageTypeAdd pageTypeAddControl;

        #region Protected functions
        /// <summary>
        /// Translates the text.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }



        #endregion

        #region Events
        /// <summary>
        /// Handles the Init event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Page_Init(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Page_Load(object sender, EventArgs e)
        {
            // Label text is set only on the first request, because view state keeps it across
            // postbacks.
            if (!IsPostBack)
            {
                // sets label text
                lblName.Text = TranslateText("Name");
                lblDescription.Text = TranslateText("Description");
                lblPageTypes.Text = TranslateText("PageTypeInEPiServer");
            }

            PageTypeCollection pageTypes;

            // The dropdown is rebuilt on every load, including postbacks, before change and click
            // events run. With ID 0 it lists only the standard page types.
            if (CurrentPageTypeID == 0)
            {
                // load all standard page types from database, then mapping to galvinia page types
                pageTypes = new PageTypeCollection();
                pageTypes.AddRange(PageTypeManager.AllStandardPageTypes());
                PopulatePageTypes(pageTypes);
            }
            else
            {
                // sets page type collection
                pageTypes = PageTypeManager.List();
                PopulatePageTypes(pageTypes);
            }
        }
        #endregion

        #region Overrides Events
        protected override void OnPreRender(EventArgs e)
        {
            // sets action button setting
            actionButtons.DeleteButton.OnClientClick = this.PageTypeAdd.GetDeletePageTypeConfirmMessage(inputHiddenDelete.ClientID);
            base.OnPreRender(e);
            
            // view state of text box, 
            if (cmbPageTypes.SelectedIndex <= 0)
            {
                txtName.Text = string.Empty;
                txtDescription.Text = string.Empty;
                ViewState["CurrentSelectedIndex"] = 0;
            }
        }

        protected override void OnInit(EventArgs e)
        {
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
            this.Load += new System.EventHandler(this.Page_Load);
            actionButtons.Cancel += new EventHandler(actionButtons_Cancel);
            actionButtons.Save += new EventHandler(actionButtons_Save);
            actionButtons.Delete += new EventHandler(actionButtons_Delete);
            cmbPageTypes.SelectedIndexChanged += new EventHandler(cmbPageTypes_SelectedIndexChanged);
        }
        #endregion

        /// <summary>
        /// Clears the system message.
        /// </summary>
        private void ClearSystemMessage()
        {
            this.PageTypeAdd.ClearSystemMessage();
        }

        /// <summary>
        /// Sets the system message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void SetSystemMessage(string message)
        {
            this.PageTypeAdd.SetSystemMessage(message);
        }

        /// <summary>
        /// Populates the page type list to the combox control.
        /// </summary>
        /// <param name="pageTypes">A page type list.</param>
        protected void PopulatePageTypes(PageTypeCollection pageTypes)
        {
            // Index 0 is the placeholder, so only a real selection (1 or more) is carried over the
            // rebuild.
            string selectedValue = null;
            if (cmbPageTypes.SelectedIndex >= 1)
            {
                selectedValue = cmbPageTypes.SelectedValue;
            }

            cmbPageTypes.Items.Clear();
            ListItem item;

            foreach (PageType type in pageTypes)
            {
                // The item value is the page type ID as a string, which later handlers parse back
                // to an int.
                item = new ListItem(type.Name.TrimPrefix(), type.ID.ToString());
                cmbPageTypes.Items.Add(item);
            } // End ForEach

            // Insert "Please select a page type" as 1st element in DropDownList
            cmbPageTypes.Items.Insert(0, new ListItem(TranslateText("PageTypeSettings/SelectPageType"), "0"));

            // resotre select index
            ListItem selectedItem = selectedValue == null ? null : cmbPageTypes.Items.FindByValue(selectedValue);
            if (selectedItem != null)
            {
                cmbPageTypes.SelectedIndex = cmbPageTypes.Items.IndexOf(selectedItem);
            }
        }

        #region Public Functions
        /// <summary>
        /// Binds up data
        /// </summary>
        public override void DataBind()
        {
            LoadData();
            base.DataBind();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            PageTypeCollection pageTypes = new PageTypeCollection();
            PageType type = PageType.Load(CurrentPageTypeID);
            if (type == null)
            {
                // The create path: the dropdown is open, delete is disabled and the text boxes
                // start empty.
                cmbPageTypes.SelectedIndex = -1;
                cmbPageTypes.Enabled = true;
                pageTypes.AddRange(PageTypeManager.AllStandardPageTypes());
                actionButtons.DeleteButton.Enabled = false;
                txtName.Text = "";
                txtDescription.Text = "";
            }
            else
            {
                pageTypes = PageTypeManager.List();
                // An existing page type is locked in the dropdown and can only be renamed or
                // deleted.
                cmbPageTypes.Enabled = false;
                actionButtons.DeleteButton.Enabled = true;
                // format text filed
                txtName.Text = type.Name.TrimPrefix();
                txtDescription.Text = type.Description;
            }

            PopulatePageTypes(pageTypes);
            // Selects by ID. With ID 0 this matches the placeholder.
            ListItem item = cmbPageTypes.Items.FindByValue(CurrentPageTypeID.ToString());

            if (item != null)
            {
                cmbPageTypes.SelectedIndex = cmbPageTypes.Items.IndexOf(item);
            }
        }

        /// <summary>
        /// Saves the information.
        /// </summary>
        public bool SaveInformation()
        {
            try
            {
                string name = txtName.Text.Trim();
                string description = txtDescription.Text.Trim();

                // Validation stops at the first failure: an empty name, then "/" in the name, then
                // "/" in the description.
                if (name == string.Empty)
                {
                    SetSystemMessage(TranslateText("PageTypeSettings/NameEmpty"));
                    return false;
                }
                
                if (name.Contains("/"))
                {
                    SetSystemMessage(TranslateText("PageTypeSettings/NameNotValid"));
                    return false;
                }
                if (description.Contains("/"))
                {
                    SetSystemMessage(TranslateText("PageTypeSettings/DescriptionNotValid"));
                    return false;
                }

                if (CurrentPageTypeID == 0)
                {
                    // Convert.ToInt32 throws on a value that is not a number, and the catch below
                    // reports it. The page type is converted before its name is updated.
                    int pageTypeID = Convert.ToInt32(cmbPageTypes.SelectedValue);
                    PageTypeManager.ConvertToExtensionPageType(pageTypeID, true);
                    
                    if (!PageTypeManager.UpdateNameAndDescription(name, description, pageTypeID))
                    {
                        return false;
                    }

                    // The new ID is stored only after the update succeeds, so a failed update
                    // leaves the control on the create path.
                    CurrentPageTypeID = pageTypeID;
                }
                else
                {
                    if (!PageTypeManager.UpdateNameAndDescription(name, description, CurrentPageTypeID))
                    {
                        return false;
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
                // The exception text is appended after a line break in the message shown to the
                // admin.
                SetSystemMessage(TranslateText("PageTypeSettings/SaveFailed") + "<br />" + ex.Message);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Handles the Delete event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Delete(object sender, EventArgs e)
        {
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
            {
                return;
            }
            
            this.PageTypeAdd.DeleteCurrentPage();
    
            // The stored index is dropped after delete so the next change is not compared against
            // a page type that no longer exists.
            ViewState.Remove("CurrentSelectedIndex");
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the cmbPageTypes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void cmbPageTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                int lastSelectedViewIndex = 0;
                int selectViewIndex;
                // The last index kept in view state decides whether the selection really changed.
                // When it matches, the text boxes keep what the admin typed.
                if (ViewState["CurrentSelectedIndex"] != null)
                {
                    lastSelectedViewIndex = (int)ViewState["CurrentSelectedIndex"];
                }

                ViewState["CurrentSelectedIndex"] = cmbPageTypes.SelectedIndex;

                // didn't make any change
                if (lastSelectedViewIndex == cmbPageTypes.SelectedIndex)
                {
                    return;
                }

                // The value parsed here is a page type ID, not a list position.
                selectViewIndex = int.Parse(cmbPageTypes.SelectedValue);

                if (selectViewIndex == 0)
                {
                    txtName.Text = string.Empty;
                    txtDescription.Text = string.Empty;
                }
                else if (CurrentPageTypeID != selectViewIndex)
                {
                    // Reload text box
                    var pageType = PageType.Load(selectViewIndex);
                    txtName.Text = pageType.Name.TrimPrefix();
                    txtDescription.Text = pageType.Description;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Load Page Type", ex);
            }
        }

        /// <summary>
        /// Handles the Save event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Save(object sender, EventArgs e)
        {
            // The placeholder is refused here before any save. A selection of -1 is not caught by
            // this check.
            if (cmbPageTypes.SelectedIndex == 0)
            {
                SetSystemMessage(TranslateText("PageTypeSettings/SelectPageTypeWarning"));
                return;
            }

            // When saving fails, the tab, the bound data and the stored index all stay as they
            // were.
            if (!this.PageTypeAdd.SaveCurrentPage())
            {
                return;
            }
            
            this.PageTypeAdd.SetNextCurrentLookTab();
            // refresh bind data
            this.PageTypeAdd.DataBind();
            // enable the delete button
            actionButtons.DeleteButton.Enabled = true;
            // remove current selected index cached data
            ViewState.Remove("CurrentSelectedIndex");
        }

        /// <summary>
        /// Handles the Cancel event of the actionButtons control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void actionButtons_Cancel(object sender, EventArgs e)
        {
            // remove current selected index cached data
            ViewState.Remove("CurrentSelectedIndex");
            this.PageTypeAdd.CancelCurrentPage();
        }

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
                    pageTypeAddControl = EPiServer.Composer.Extensions.ControlCollectionExtensions.FindControlRecursive(this, "pageTypeAdd") as PageTypeAdd;
                }
                return pageTypeAddControl;
            }
        }
        #endregion
    }
}
