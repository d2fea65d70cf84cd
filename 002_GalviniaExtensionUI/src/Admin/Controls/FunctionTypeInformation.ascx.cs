/*
 * Lets an administrator view and edit one function type's name, description, control path and
 * categories, and save or delete it. DataBind calls LoadData, which fills the text boxes from the
 * page type for CurrentFunctionPageTypeID and builds a checkbox tree of categories. The action
 * buttons are loaded in OnInit, and their Save, Cancel and Delete events are passed to the parent
 * FunctionTypeAdd control. SaveInformation validates the trimmed input and loads the named control
 * to read its content areas. It then creates or updates the type and replaces its category links
 * with the checked tree nodes. CurrentFunctionPageTypeID is the shared state: zero means a new
 * type, and it is set to the new ID after a create.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using EPiServer.DataAbstraction;
using EPiServer.UI.WebControls;
using System.Linq;

namespace Galvinia.Extension.UI.Admin.Controls
{
    /// <summary>
    /// Displays function type shortcut information.
    /// </summary>
    public class FunctionTypeInformation : FunctionTypeControl
    {
        private static Logger logger = new Logger(typeof(FunctionTypeInformation));

        /// <summary>
        /// Every translation key is this prefix plus a short name, so "Name" is looked up as the
        /// prefix followed by "Name".
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/";

        protected Label lblName;
        protected Label lblDescription;
        protected Label lblURLControl;
        protected Label lblCategory;
        protected TextBox txtName;
        protected TextBox txtDescription;
        protected TextBox txtURLControl;
        protected TreeView treeCategory;
        protected ActionButtonControl actionButtons;
        protected PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;

        /// <summary>
        /// Gets the current function type add.
        /// </summary>
        /// <value>The current function type add.</value>
        public FunctionTypeAdd FunctionTypeAdd
        {
            // The owning control is reached through FunctionTypeControlRef; the as-cast yields
            // null when it is not a FunctionTypeAdd, and every member call made through this
            // property would then throw.
            get { return this.FunctionTypeControlRef as FunctionTypeAdd; }
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Page_Load(object sender, EventArgs e)
        {
            // Label texts are set only on the first request and rely on view state to survive
            // postbacks.
            if (!this.IsPostBack)
            {
                this.lblName.Text = TranslateText("Name");
                this.lblDescription.Text = TranslateText("Description");
                this.lblURLControl.Text = TranslateText("URLToControl");
                this.lblCategory.Text = TranslateText("Category");
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // This is set again on every render so the delete confirmation script always uses the
            // hidden field's current client ID, which actionButtons_Delete later reads back from
            // the posted form.
            this.actionButtons.DeleteButton.OnClientClick =
                this.FunctionTypeAdd.GetDeleteFunctionConfirmMessage(this.inputHiddenDelete.ClientID);

            base.OnPreRender(e);
        }

        /// <summary>
        /// Clears the system message.
        /// </summary>
        private void ClearSystemMessage()
        {
            this.FunctionTypeAdd.ClearSystemMessage();
        }

        /// <summary>
        /// Sets the system message.
        /// </summary>
        private void SetSystemMessage(string message)
        {
            this.FunctionTypeAdd.SetSystemMessage(message, SystemPrefix.MessageType.Warning);
        }

        public override void DataBind()
        {
            // The fields and tree are filled before base.DataBind so that child controls bind
            // against the loaded values.
            this.LoadData();
            base.DataBind();
        }

        private void LoadData()
        {
            PageType existingPageType = PageType.Load(CurrentFunctionPageTypeID);
            if (existingPageType == null)
            {
                // With no stored page type, the form is cleared for a new entry, and Delete is
                // disabled because there is nothing to remove yet.
                this.txtName.Text = "";
                this.txtDescription.Text = "";
                this.txtURLControl.Text = "";
                this.treeCategory.Nodes.Clear();
                this.actionButtons.DeleteButton.Enabled = false;
            }
            else
            {
                // TrimPrefix shows the name without its prefix, which is the same form
                // ValidateInformation uses when checking for duplicates.
                this.txtName.Text = existingPageType.Name.TrimPrefix();
                this.txtDescription.Text = existingPageType.Description;
                this.txtURLControl.Text = existingPageType.FileName;
                this.actionButtons.DeleteButton.Enabled = true;
            }

            Category rootCategory = CategoryManager.GetFunctionBlockRootCategory();
            if (rootCategory != null)
            {
                this.treeCategory.Nodes.Clear();
                foreach (Category childCategory in rootCategory.Categories)
                {
                    // Only direct children of the root whose Available flag is false become
                    // top-level nodes; CreateTreeNode then adds all of their descendants without
                    // checking that flag.
                    if (!childCategory.Available)
                    {
                        this.treeCategory.Nodes.Add(CreateTreeNode(childCategory));
                    }
                }
            }
        }

        private TreeNode CreateTreeNode(Category cat)
        {
            // The node value holds the category ID as text, and SaveInformation parses it back
            // with Int32.Parse; the name is HTML-encoded before it is shown.
            var node = new TreeNode(cat.Name.ToHtmlEncoded(), cat.ID.ToString()) {ShowCheckBox = true, SelectAction = TreeNodeSelectAction.None};
            if (CategoryManager.ContainsFunctionTypeInCategory(CurrentFunctionPageTypeID, cat.ID))
            {
                // A box is pre-checked when the current type already belongs to that category; for
                // a new type, ID zero is passed here.
                node.Checked = true;
            }

            foreach (Category child in cat.Categories)
            {
                node.ChildNodes.Add(this.CreateTreeNode(child));
            }

            return node;
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(FunctionTypeInformation.TranslateTextPrefix + key);
        }

        protected override void OnInit(EventArgs e)
        {
            // The handlers and the dynamically loaded button control must exist before
            // base.OnInit, so that the button is recreated on every postback and its click events
            // can be raised.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += Page_Load;

            this.actionButtons = this.LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            this.actionButtonHolder.Controls.Add(this.actionButtons);

            this.actionButtons.Cancel += actionButtons_Cancel;
            this.actionButtons.Save += actionButtons_Save;
            this.actionButtons.Delete += actionButtons_Delete;
        }

        #region Save cancel and delete

        private void Save()
        {
            // When SaveCurrentFunction reports failure, the tab stays put and no rebind happens,
            // so the user's input and any system message remain on the form.
            if (!this.FunctionTypeAdd.SaveCurrentFunction())
            {
                return;
            }

            this.FunctionTypeAdd.SetNextCurrentLookTab();

            //Tell this control and all its sub controls to bind now so that they consume the new data.
            this.FunctionTypeAdd.DataBind(); 

            // Delete is enabled after a successful save, because a type now exists even when the
            // form started empty.
            this.actionButtons.DeleteButton.Enabled = true;
        }

        private void Cancel()
        {
            this.FunctionTypeAdd.CancelCurrentFunction();
        }

        private void actionButtons_Delete(object sender, EventArgs e)
        {
            // The delete goes ahead only when the client-side confirmation has set the hidden
            // field to "1"; any other value ends the request silently.
            if (this.Request.Form[this.inputHiddenDelete.UniqueID] != "1")
            {
                return;
            }

            this.FunctionTypeAdd.DeleteCurrentFunction();
        }

        private void actionButtons_Save(object sender, EventArgs e)
        {
            Save();
        }

        private void actionButtons_Cancel(object sender, EventArgs e)
        {
            Cancel();
        }

        private bool ValidateInformation(string name, string description, string urlToControl)
        {
            // Checks run in a fixed order and stop at the first failure, which shows a single
            // warning. An empty name fails even if the URL is also empty.
            if (name == string.Empty)
            {
                SetSystemMessage(TranslateText("NameEmpty"));
                return false;
            }

            if (name.Contains("/"))
            {
                SetSystemMessage(TranslateText("NameNotValid"));
                return false;
            }

            if (description.Contains("/"))
            {
                SetSystemMessage(TranslateText("DescriptionNotValid"));
                return false;
            }

            //the Validation of duplicate
            if(this.CurrentFunctionPageTypeID != 0)
            {
                var pageType = PageType.Load(this.CurrentFunctionPageTypeID);
                if (pageType != null)
                {
                    var nameWithoutPrefix = pageType.Name.TrimPrefix();

                    // When editing, the duplicate check is skipped if the name matches the type's
                    // current name, ignoring case, so renaming "Teaser" to "teaser" is allowed.
                    if (!name.Equals(nameWithoutPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        var functionTypes = ContentFunctionTypeManager.List();

                        // Names are compared case-insensitively after stripping the prefix from
                        // every listed type.
                        if (functionTypes.Any(c => c.Name.TrimPrefix().Equals(name, StringComparison.OrdinalIgnoreCase)))
                        {
                            SetSystemMessage(TranslateText("DuplicateName"));
                            return false;
                        }
                    }
                }
            }
            else
            {
                var pageTypes = ContentFunctionTypeManager.List();

                if (pageTypes.Any(c => c.Name.TrimPrefix().Equals(name, StringComparison.OrdinalIgnoreCase)))
                {
                    SetSystemMessage(TranslateText("DuplicateName"));
                    return false;
                }
            }

            if (urlToControl == string.Empty)
            {
                SetSystemMessage(TranslateText("UrlEmpty"));
                return false;
            }

            return true;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Saves the information.
        /// </summary>
        public bool SaveInformation()
        {
            Page page = this.Page;
            try
            {
                string name = this.txtName.Text.Trim();
                string description = this.txtDescription.Text.Trim();
                string urlToControl = this.txtURLControl.Text.Trim();

                if (ValidateInformation(name, description, urlToControl))
                {
                    // Loads the control to get the available content areas.
                    ContentAreaCollection contentAreas;
                    BaseContentFunction contentFunction;

                    try
                    {
                        // The control is loaded only to ask which content areas it offers. A path
                        // that cannot be loaded and a control of the wrong type end up in the same
                        // catch and show the same message.
                        contentFunction = this.LoadControl(urlToControl) as BaseContentFunction;

                        if (contentFunction == null)
                        {
                            throw new ExtensionException("Control must inherit from BaseContentFunction.");
                        }

                        contentAreas = contentFunction.GetAvailableContentAreas();
                    }
                    catch(Exception ex)
                    {
                        string error = TranslateText("ControlNotLoaded");
                        logger.Error(error + "\r\n" + ex.Message, ex);
                        this.SetSystemMessage(error);
                        return false;
                    }

                    if (this.CurrentFunctionPageTypeID == 0)
                    {
                        // Adding a new type
                        var existingTypes = ContentFunctionTypeManager.List();
                        // For a new type, the sort order is placed 100 after the last listed type,
                        // for example 50200 becomes 50300; 50000 is used when no types exist.
                        int sortOrder = 50000;

                        if (existingTypes != null && existingTypes.Count > 0)
                        {
                            sortOrder = existingTypes.Last().SortOrder + 100;
                        }

                        var pageType = ContentFunctionTypeManager.Create(name, description, urlToControl, sortOrder, contentAreas);
                        // Remembers the new type.
                        this.CurrentFunctionPageTypeID = pageType.ID;
                    }
                    else
                    {
                        // Updates the existing type.
                        ContentFunctionTypeManager.Update(name, description, urlToControl, false, this.CurrentFunctionPageTypeID);
                    }

                    int pageTypeID = this.CurrentFunctionPageTypeID;
                    // All existing category links are removed first and then rebuilt from the
                    // tree, so unchecking a box removes that link.
                    CategoryManager.RemoveFunctionType(pageTypeID);

                    // Checks the categories.
                    TreeNodeCollection nodes = this.treeCategory.CheckedNodes;
                    if (nodes != null)
                    {
                        foreach (TreeNode node in nodes)
                        {
                            // CheckedNodes includes checked nodes at every depth, so nested
                            // categories are linked as well.
                            CategoryManager.AddFunctionTypeToCategory(pageTypeID, Int32.Parse(node.Value));
                        }
                    }

                    // Just clear local cache.
                    ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including failures in create, update or category calls, is
                // logged and its raw message shown; the method then returns false.
                logger.Error(ex.Message, ex);
                SetSystemMessage(ex.Message);
            }

            return false;
        }

        #endregion
    }
}
