/*
 * Lets an admin create, edit or delete one category under a given parent category, and keeps
 * CategoryManager's extension category collection in step with it. The category id and parent id
 * are kept both in fields and in hidden inputs, so they survive postbacks. DataBind fills the form
 * from the stored category. The Save, Delete and Cancel events of an action button control, loaded
 * in OnInit, lead to handlers. Save checks the name, the description and name uniqueness among
 * siblings, and Save and Delete persist the collection and clear the function bar cache. Each
 * handler then ends in DisplayCategoryList, which hides this control and shows a list panel found
 * two levels up.
 */
namespace Galvinia.Extension.UI.Admin.Controls
{
    using System;
    using System.Linq;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using Galvinia.Extension.Cache;
    using Galvinia.Extension.Common;
    using Galvinia.Extension.Controllers;

    using EPiServer;
    using EPiServer.Core;
    using EPiServer.DataAccess;
    using EPiServer.DataAbstraction;
    using EPiServer.UI.WebControls;

    /// <summary>
    /// The extension category add.
    /// </summary>
    public class ExtensionCategoryAdd : System.Web.UI.UserControl
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(ExtensionCategoryAdd));

        /// <summary>
        /// Target of SetSystemMessage and ClearSystemMessage; it is only shown while it holds a
        /// message.
        /// </summary>
        protected HtmlGenericControl messageContainer;

        protected Label lblSubject;

        /// <summary>
        /// Not declared in markup: OnInit creates it from ActionButtonControl.ascx and adds it to
        /// actionButtonHolder.
        /// </summary>
        protected ActionButtonControl actionButtons;

        protected PlaceHolder actionButtonHolder;

        /// <summary>
        /// The _ category id.
        /// </summary>
        private int _CategoryID;

        /// <summary>
        /// The _parent category id.
        /// </summary>
        private int _parentCategoryID;

        protected Label lblName;

        protected TextBox txtName;

        protected Label lblDescription;

        protected TextBox txtDescription;

        /// <summary>
        /// Carries the category id as a string across postbacks, because _CategoryID starts at 0 on
        /// every request.
        /// </summary>
        protected HtmlInputHidden hiddenCategoryID;

        protected HtmlInputHidden hiddenParentCategoryID;
        
        /// <summary>
        /// Gets or sets the category id.
        /// </summary>
        public int CategoryID
        {
            // A positive field value wins; otherwise the hidden value is used. After a postback,
            // for example, _CategoryID is 0 and the hidden value "12" gives 12, while an empty or
            // non-numeric hidden value gives 0.
            get
            {
                int id = 0;
                // TryParse leaves id at 0 when parsing fails.
                int.TryParse(this.hiddenCategoryID.Value, out id);

                return this._CategoryID <= 0 ? id : this._CategoryID;
            }

            set
            {
                // Setting both makes the value usable later in this request and posts it back on
                // the next one.
                this._CategoryID = value;
                this.hiddenCategoryID.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets parent category id.
        /// </summary>
        public int ParentCategoryID
        {
            get
            {
                // TryParse always assigns id, 0 on failure, so the variable needs no initial
                // value.
                int id;
                int.TryParse(this.hiddenParentCategoryID.Value, out id);

                // Same rule as CategoryID: a positive field value first, then the hidden input,
                // then 0.
                return this._parentCategoryID <= 0 ? id : this._parentCategoryID;
            }

            set
            {
                this._parentCategoryID = value;
                this.hiddenParentCategoryID.Value = value.ToString();
            }
        }

        /// <summary>
        /// The on init.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The control is created on every request in OnInit, so it exists and its handlers are
            // attached before postback events are raised.
            this.actionButtons = this.LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            this.actionButtonHolder.Controls.Add(this.actionButtons as System.Web.UI.Control);
            // These subscriptions are how the button control calls back into this class; Save,
            // Delete and Cancel all end in DisplayCategoryList.
            this.actionButtons.Cancel += this.actionButtons_Cancel;
            this.actionButtons.Save += this.actionButtons_Save;
            this.actionButtons.Delete += this.actionButtons_Delete;
            this.actionButtons.SaveButton.Text = Globalization.TranslateText("/button/save", false);
            // The delete button only posts back when the client-side confirm returns true.
            this.actionButtons.DeleteButton.OnClientClick = string.Format("return Util.Confirm('{0}','deletedCategory');", 
                Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/Categories/DeleteCategoryConfirm"));
        }

        /// <summary>
        /// The on load.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Clears the message on every load, so a message set by Validate lasts only for the
            // request that set it.
            this.ClearSystemMessage();
        }

        /// <summary>
        ///     Binding data
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();

            // With CategoryID 0 (a new category) or an id that no longer exists, editedCategory is
            // null, so the form is emptied and delete is turned off.
            var editedCategory = Category.Find(this.CategoryID);
            if (editedCategory != null)
            {
                // The stored name is passed through TrimPrefix before it is shown, while Save
                // stores the trimmed text box value unchanged.
                this.txtName.Text = Common.StringExtensions.TrimPrefix(editedCategory.Name);
                this.txtDescription.Text = editedCategory.Description;
                this.actionButtons.DeleteEnabled = true;
            }
            else
            {
                this.txtName.Text = string.Empty;
                this.txtDescription.Text = string.Empty;
                this.actionButtons.DeleteEnabled = false;
            }

            // Shows the create heading when no category was found or its ID is 0, and the edit
            // heading otherwise.
            this.ChangeHeading(editedCategory == null || editedCategory.ID == 0);
        }
        
        /// <summary>
        /// The actionButtons_ delete.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void actionButtons_Delete(object sender, EventArgs e)
        {
            
            // Nothing is deleted if no category matches, but the caches are still cleared and the
            // list is still shown.
            var category = Category.Find(this.CategoryID);
            if (category != null)
            {
                category.Delete();

                // Remove category from extension category collection
                var extensionCategory =
                    CategoryManager.ExtensionCategories.Categories.Where(p => p.ID.Equals(category.ID)).FirstOrDefault();
                if (extensionCategory != null)
                {
                    // Republish global function pages of category
                    foreach (var globalFuctionPage in extensionCategory.GlobalFunctionIDs.Select(globalFunctionId => DataFactory.Instance.GetPage(new PageReference(globalFunctionId)).CreateWritableClone()))
                    {
                        globalFuctionPage.IsModified = true;
                        DataFactory.Instance.Save(globalFuctionPage, SaveAction.Publish);
                    }
                    // The entry is removed only after its pages are republished, and then the
                    // whole collection is persisted.
                    CategoryManager.ExtensionCategories.Remove(extensionCategory);
                    CategoryManager.SaveExtensionCategoryCollection();
                }
            }

            // Unlike Save, Delete also clears DataFactoryCache.
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            DataFactoryCache.Clear();
            this.DisplayCategoryList();
        }

        /// <summary>
        /// The actionButtons_ save.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void actionButtons_Save(object sender, EventArgs e)
        {
            // CategoryID 0 marks a new category; any other id edits the category found by
            // Category.Find.
            var firstSave = this.CategoryID == 0;
            var category = firstSave ? new Category() : Category.Find(this.CategoryID);

            category.Name = this.txtName.Text.Trim();
            category.Description = this.txtDescription.Text.Trim();
            // If no parent is found, Parent is null and UniqueName_Validate lets any name pass.
            category.Parent = Category.Find(this.ParentCategoryID);
            // Categories saved from this control are always marked not available and not
            // selectable.
            category.Available = false;
            category.Selectable = false;

            // On failure nothing is saved: the heading is set again, the message from Validate
            // stays, and this control stays visible.
            if (!this.Validate(category))
            {
                this.ChangeHeading(firstSave);
                return;
            }

            // The collection below is keyed by category.ID, which is read only after Save.
            category.Save();

            // Save id, parent id, name of new category to extension category collection
            if (CategoryManager.ExtensionCategories != null)
            {
                // A new entry gets the category id, an empty string, an empty list of global
                // function ids and the saved name.
                if (!CategoryManager.ExtensionCategories.ContainsKey(category.ID))
                {
                    var extensionCategory = new Core.ExtensionCategory(category.ID, string.Empty, new System.Collections.Generic.List<int>())
                    {
                        Name = category.Name
                    };
                    CategoryManager.ExtensionCategories.Add(extensionCategory);
                }
                else
                {
                    // update existing category
                    {
                        // For an existing entry, its pages are republished and the stored name is
                        // updated.
                        var extensionCategory =
                            CategoryManager.ExtensionCategories.Categories.Where(p => p.ID.Equals(category.ID)).FirstOrDefault();
                        if (extensionCategory != null)
                        {
                            // update name of category for global block page
                            foreach (var globalFuctionPage in extensionCategory.GlobalFunctionIDs.Select(globalFunctionId => DataFactory.Instance.GetPage(new PageReference(globalFunctionId)).CreateWritableClone()))
                            {
                                globalFuctionPage.IsModified = true;
                                DataFactory.Instance.Save(globalFuctionPage, SaveAction.Publish);
                            }
                            extensionCategory.Name = category.Name;
                        }
                    }
                }
                // The collection is saved in both branches, but not at all when
                // ExtensionCategories is null.
                CategoryManager.SaveExtensionCategoryCollection();
            }

            // Only the function bar cache is cleared here.
            ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            this.DisplayCategoryList();
        }

        /// <summary>
        /// The actionButtons_ cancel.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void actionButtons_Cancel(object sender, EventArgs e)
        {
            // Cancel discards the form and only switches back to the list view.
            this.DisplayCategoryList();
        }

        /// <summary>
        /// The display category list.
        /// </summary>
        private void DisplayCategoryList()
        {
            var parentGuid = this.ParentCategoryID;
            // Chooses the list to go back to. When the parent id equals the global block root
            // category's ID, GlobalCategoryListPanel is used; any other parent leads to
            // categoryListPanel.
            var isGlobalFunctionCategoryAction = parentGuid == CategoryManager.GetGlobalBlockRootCategory().ID;

            // The panel is looked up two levels above this control. If no Panel is found there,
            // nothing changes and this form stays visible.
            var categoryListPanel = this.Parent.Parent.FindControl(isGlobalFunctionCategoryAction ? "GlobalCategoryListPanel" : "categoryListPanel") as Panel;
            if (categoryListPanel != null)
            {
                this.Visible = false;
                categoryListPanel.Visible = true;
                // Rebinds the template that holds the panel, then fills whichever of the two grids
                // the panel contains from CategoryManager.
                categoryListPanel.NamingContainer.TemplateControl.DataBind();
                var gridView = categoryListPanel.FindControl("Grid") as GridView;
                if (gridView != null)
                {
                    gridView.DataSource = CategoryManager.GetListExtensionCategory();
                    gridView.DataBind();
                }

                var gridView2 = categoryListPanel.FindControl("GlobalCategoryGrid") as GridView;
                if (gridView2 != null)
                {
                    gridView2.DataSource = CategoryManager.GetListGlobalFunctionCategory();
                    gridView2.DataBind();
                }
            }
        }

        /// <summary>
        /// The validate.
        /// </summary>
        /// <param name="categoryToValidate">
        /// The category to validate.
        /// </param>
        /// <returns>
        /// The validate.
        /// </returns>
        private bool Validate(Category categoryToValidate)
        {
            // Checks run in order (name, description, uniqueness), and the first failure sets its
            // message and stops.
            if (string.IsNullOrEmpty(categoryToValidate.Name))
            {
                this.SetSystemMessage(string.Format(Globalization.TranslateText("/validation/required", false), Globalization.TranslateText("/admin/categories/tablename", false)));
                return false;
            }

            if (string.IsNullOrEmpty(categoryToValidate.Description))
            {
                this.SetSystemMessage(string.Format(Globalization.TranslateText("/validation/required", false), Globalization.TranslateText("/admin/categories/tabledescription", false)));
                return false;
            }

            if (!this.UniqueName_Validate(categoryToValidate))
            {
                this.SetSystemMessage(string.Format(Globalization.TranslateText("/validation/namenotunique", false), Globalization.TranslateText("/admin/categories/tablename", false)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// The unique name_ validate.
        /// </summary>
        /// <param name="categoryToValidate">
        /// The category to validate.
        /// </param>
        /// <returns>
        /// The unique name_ validate.
        /// </returns>
        private bool UniqueName_Validate(Category categoryToValidate)
        {
            // A name is unique when no sibling under the same parent, other than the category
            // itself (matched by ID), has it, ignoring case. For example, a sibling "News" with ID
            // 5 rejects "news" for ID 7, but ID 5 may be renamed to "NEWS".
            return categoryToValidate.Parent == null ||
                   !categoryToValidate.Parent.Categories.Cast<Category>().Any(
                       c => c.ID != categoryToValidate.ID && string.Equals(c.Name, categoryToValidate.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The change heading.
        /// </summary>
        /// <param name="firstSave">
        /// The first save.
        /// </param>
        private void ChangeHeading(bool firstSave)
        {
            // The edit heading is used whenever firstSave is false.
            this.lblSubject.Text = Globalization.TranslateText(firstSave ? 
                "Extension/UI/Admin/ExtensionManager/Categories/CreateNewHeading" :
                "Extension/UI/Admin/ExtensionManager/Categories/EditHeading");
        }

        /// <summary>
        /// Clear EPi message(error,warning or info)
        /// </summary>
        internal void ClearSystemMessage()
        {
            this.messageContainer.InnerHtml = string.Empty;
            // Removing the class ensures no message style from an earlier call is left behind.
            this.messageContainer.Attributes.Remove("class");
            this.messageContainer.Visible = false;
        }

        /// <summary>
        /// Set EPi message as Error message.
        /// </summary>
        /// <param name="message">Message for displaying</param>
        internal void SetSystemMessage(string message)
        {
            // A message without a type is shown as an Error.
            this.SetSystemMessage(message, EPiServer.UI.WebControls.SystemPrefix.MessageType.Error);
        }

        /// <summary>
        ///  Set EPi message for displaying
        /// </summary>
        /// <param name="message">Message for displaying</param>
        /// <param name="type">Message type(Error, Warning, info)</param>
        internal void SetSystemMessage(string message, EPiServer.UI.WebControls.SystemPrefix.MessageType type)
        {
            this.messageContainer.InnerHtml = message;
            this.messageContainer.Attributes.Remove("class");
            // The CSS class is built from the enum name; Error, for example, gives
            // "EP-systemMessage EP-systemMessage-Error".
            this.messageContainer.Attributes.Add("class", "EP-systemMessage EP-systemMessage-" + type.ToString());
            this.messageContainer.Visible = true;
        }
    }
}
