/*
 * Gives administrators a page to manage two category trees, each in its own GridView: extension
 * (function block) categories in Grid and global function categories in GlobalCategoryGrid. Both
 * grids get the same seven code-built columns in OnInit, so one ColumnIndex enum addresses cells
 * in either grid. Data is bound only on the first request, and later postbacks rebuild rows from
 * view state. A blank "AddChild" row is tracked through ViewState and _addedRowID so that grid
 * indexes can be mapped back to collection indexes. Move and delete commands write to storage,
 * rebind the grid and clear the function bar cache's local copy. Edit and root-insert actions
 * instead show an ExtensionCategoryAdd control and hide the matching list panel.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.ClientScript;
using EPiServer.ClientScript.Events;
using EPiServer.Composer.Extensions;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.UI.Admin;
using EPiServer.UI.WebControls;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.PlugIns;
using ScriptManager = EPiServer.ClientScript.ScriptManager;

namespace Galvinia.Extension.UI.Admin.Controls
{
  /// <summary>
  /// The plug-in metadata puts this control in the admin menu area at sort position 40, gives the
  /// language path for its translated texts, and points at the markup file that hosts it.
  /// </summary>
  [ExtensionGuiPlugInAttribute(Area = ExtensionPlugInArea.AdminMenu,
      DisplayName = "Categories",
      Description = "Manage EPiServer Composer categories",
      LanguagePath = "/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/Categories",
      RequireLicenseForLoad = true,
      SortIndex = 40,
      Url = "~/galvinia/plugin/extension/ui/admin/controls/ExtensionCategories.ascx")]
  public class ExtensionCategories : UserControl
  {
    protected ToolButton AddRootCategory;
    /// <summary>
    /// Grid lists extension categories from GetListExtensionCategory, and GlobalCategoryGrid below
    /// lists global function categories from GetListGlobalFunctionCategory.
    /// </summary>
    protected GridView Grid;
    protected GridView GlobalCategoryGrid;
    /// <summary>
    /// Data item index of the blank placeholder row inserted by an AddChild command. int.MaxValue
    /// means there is no placeholder.
    /// </summary>
    private int _addedRowID;
    /// <summary>
    /// These panels wrap the two lists. PreRenderCategoryAddControl hides one of them when it shows
    /// the add/edit control.
    /// </summary>
    protected Panel categoryListPanel;
    protected Panel GlobalCategoryListPanel;

    #region Columns definition
    /// <summary>
    /// Column positions in the order CreateButtonColumns builds them. Every cell lookup casts these
    /// values, so reordering the columns there requires the same change here.
    /// </summary>
    private enum ColumnIndex
    {
      MoveUp = 0,
      MoveDown = 1,
      Name = 2,
      Desc = 3,
      Add = 4,
      Delete = 5,
      Buttons = 6
    }
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public ExtensionCategories()
    {
      // No index can exceed int.MaxValue, so with this starting value GetCorrectItemIndex returns
      // every index unchanged.
      _addedRowID = int.MaxValue;
    }

    #region Creation of Grid Columns
    /// <summary>
    /// Helper method to create the needed buttons
    /// </summary>
    private void CreateButtonColumns()
    {
      // Inserting at 0 and 1 and then appending puts the seven columns at positions 0 to 6,
      // matching ColumnIndex, as long as the grid starts with no columns.
      Grid.Columns.Insert((int)ColumnIndex.MoveUp, CreateLinkButtonColumn("Up", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Up.gif"), Globalization.TranslateText("/admin/categories/moveup")));
      Grid.Columns.Insert((int)ColumnIndex.MoveDown, CreateLinkButtonColumn("Down", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Down.gif"), Globalization.TranslateText("/admin/categories/movedown")));
      // The bound fields HTML-encode the category name and description, so the stored text shows
      // as plain text.
      Grid.Columns.Add(new BoundField { DataField = "Name", HtmlEncode = true });
      Grid.Columns.Add(new BoundField { DataField = "Description", HtmlEncode = true });
      Grid.Columns.Add(CreateLinkButtonColumn("AddChild", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Add.gif"), Globalization.TranslateText("/button/add")));
      // The Add column is hidden but stays in the collection, so Delete and Buttons keep indexes 5
      // and 6.
      Grid.Columns[(int)ColumnIndex.Add].Visible = false;
      Grid.Columns.Add(CreateLinkButtonColumn("Delete", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Delete.gif"), Globalization.TranslateText("/button/delete")));
      // With only the edit button enabled, a row in display mode has one link in this cell, with
      // CommandName "Edit". The pre-render handlers rely on that single control to recognise
      // display rows.
      CommandField rowCommandField = new CommandField { ShowCancelButton = false, ShowEditButton = true, ButtonType = ButtonType.Link };
      rowCommandField.ItemStyle.Wrap = false;
      Grid.Columns.Add(rowCommandField);
      // end

      //start of global grid
      GlobalCategoryGrid.Columns.Insert((int)ColumnIndex.MoveUp, CreateLinkButtonColumn("Up", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Up.gif"), Globalization.TranslateText("/admin/categories/moveup")));
      GlobalCategoryGrid.Columns.Insert((int)ColumnIndex.MoveDown, CreateLinkButtonColumn("Down", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Down.gif"), Globalization.TranslateText("/admin/categories/movedown")));
      GlobalCategoryGrid.Columns.Add(new BoundField { DataField = "Name", HtmlEncode = true });
      GlobalCategoryGrid.Columns.Add(new BoundField { DataField = "Description", HtmlEncode = true });
      GlobalCategoryGrid.Columns.Add(CreateLinkButtonColumn("AddChild", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Add.gif"), Globalization.TranslateText("/button/add")));
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Add].Visible = false;
      GlobalCategoryGrid.Columns.Add(CreateLinkButtonColumn("Delete", UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Delete.gif"), Globalization.TranslateText("/button/delete")));
      rowCommandField = new CommandField { ShowCancelButton = false, ShowEditButton = true, ButtonType = ButtonType.Link };
      rowCommandField.ItemStyle.Wrap = false;
      GlobalCategoryGrid.Columns.Add(rowCommandField);
    }

    /// <summary>
    /// Helper method to create link button
    /// </summary>
    /// <param name="commandName">name of command button</param>
    /// <param name="imagePath">path of button image</param>
    /// <param name="tooltip">tooltip</param>
    /// <returns>created buttonfield</returns>
    private static ButtonField CreateLinkButtonColumn(string commandName, string imagePath, string tooltip)
    {
      // The link text is raw img markup, so the column shows the given image with the tooltip as
      // its alt text. The CommandName chooses the branch in the item command handlers.
      ButtonField buttonField = new ButtonField { ButtonType = ButtonType.Link, Text = string.Format("<img src='{0}' border='0' alt='{1}'>", imagePath, tooltip), CommandName = commandName };
      return buttonField;
    }
    #endregion

    /// <summary>
    /// This method diables the move up/down links for every rows except the seleceted and removed the 
    /// delete link for rows which cannot be deleted;
    /// </summary>
    private void DisableOtherRows(GridView grid, int selectedIndex)
    {
      // For every row, the delete and add links are greyed and disabled. The move links are
      // handled the same way when present. The edit link is disabled on all rows except
      // selectedIndex, so only the edited row stays active.
      foreach (GridViewRow row in grid.Rows)
      {
        ((LinkButton)(row.Cells[(int)ColumnIndex.Delete].Controls[0])).Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/DeleteOff.gif") + "\" border=\"0\">";
        ((LinkButton)(row.Cells[(int)ColumnIndex.Add].Controls[0])).Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/AddOff.gif") + "\" border=\"0\">";
        ((LinkButton)(row.Cells[(int)ColumnIndex.Delete].Controls[0])).Enabled = false;
        ((LinkButton)(row.Cells[(int)ColumnIndex.Add].Controls[0])).Enabled = false;
        // A move cell may already be empty, because the pre-render handlers clear Up on a first
        // sibling and Down on a last sibling. The count check keeps Controls[0] from failing on
        // those cells.
        if (row.Cells[(int)ColumnIndex.MoveUp].Controls.Count != 0)
        {
          ((LinkButton)(row.Cells[(int)ColumnIndex.MoveUp].Controls[0])).Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/UpOff.gif") + "\" border=\"0\">";
          ((LinkButton)(row.Cells[(int)ColumnIndex.MoveUp].Controls[0])).Enabled = false;
        }
        if (row.Cells[(int)ColumnIndex.MoveDown].Controls.Count != 0)
        {
          ((LinkButton)(row.Cells[(int)ColumnIndex.MoveDown].Controls[0])).Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/DownOff.gif") + "\" border=\"0\">";
          ((LinkButton)(row.Cells[(int)ColumnIndex.MoveDown].Controls[0])).Enabled = false;
        }
        // selectedIndex is compared with RowIndex, the row's position in the rendered grid,
        // because callers pass row.RowIndex.
        if (row.RowIndex != selectedIndex)
        {
          ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0])).Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/EditOff.gif") + "\" border=\"0\">";
          ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0])).Enabled = false;
        }
      }
    }
    
    /// <summary>
    /// The editable row is added in the collection and we need to account for this shifting
    /// </summary>
    /// <param name="oldIndex">Old</param>
    /// <returns>Correct new index of object</returns>
    private int GetCorrectItemIndex(int oldIndex)
    {
      // Maps a grid index to a collection index when a placeholder sits at _addedRowID. Example:
      // with _addedRowID 3, index 5 becomes 4, while 3 and 2 stay the same. With int.MaxValue
      // every index is returned unchanged.
      return oldIndex - (oldIndex > _addedRowID ? 1 : 0);
    }

    /// <summary>
    /// Event handler for InsertRootCategory button Click event - creates a new root category and opens it in edit
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void InsertFunctionRootCategory(object sender, EventArgs e)
    {
      // Opens the add control with category ID 0 and the function block root as parent, and hides
      // the extension list panel.
      PreRenderCategoryAddControl(0, CategoryManager.GetFunctionBlockRootCategory(), false);
    }

    /// <summary>
    /// Event handler for InsertRootCategory button Click event - creates a new root category and opens it in edit
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void InsertGlobalRootCategory(object sender, EventArgs e)
    {
      // Same as above, but for the global grid, with the global block root as parent and the
      // global list panel hidden.
      PreRenderCategoryAddControl(0, CategoryManager.GetGlobalBlockRootCategory(), true);
    }

    /// <summary>
    /// Inserts an empty category row after the given parent row
    /// </summary>
    /// <param name="parentRowId">index of the parent row</param>
    /// <param name="newRootCategory">true to insert a new root category</param>
    private void InsertRow(int parentRowId, bool newRootCategory)
    {
      // The blank row always goes into the extension category list, whichever grid asked for it.
      CategoryCollection categories = CategoryManager.GetListExtensionCategory();
      // Example: if the row at parentRowId 2 has Indent 1, the new category gets Indent 2 and is
      // placed at index 3. For a root insert, Indent is 0, the parent is the root extension
      // category, and parentRowId only sets the position.
      Category category = new Category
      {
        Indent = newRootCategory ? 0 : categories[parentRowId].Indent + 1,
        Parent = newRootCategory ? CategoryManager.GetRootExtensionCategory() : categories[parentRowId],
      };
      categories.Insert(parentRowId + 1, category);
    }

    /// <summary>
    /// Trigger the CreateButtonColumns() method first in the page lifecycle
    /// We don't bind the data here - it has to be bound before the postback data handling occurs, have
    /// another look at the Page Lifecycle diagram: http://msdn.microsoft.com/en-us/library/ms178472.aspx
    /// </summary>
    /// <param name="e"></param>
    protected override void OnInit(EventArgs e)
    {
      // base.OnInit runs first, then the columns are rebuilt on every request. Postback rows and
      // command events need the fields in place before view state and postback data are processed.
      base.OnInit(e);
      CreateButtonColumns();
    }

    /// <summary>
    /// Fill in code from category cache
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Binds only on the first request. On postbacks the rows are rebuilt from view state, and
      // each command handler rebinds when it changes data.
      if (!IsPostBack)
      {
        Grid.DataSource = CategoryManager.GetListExtensionCategory();
        GlobalCategoryGrid.DataSource = CategoryManager.GetListGlobalFunctionCategory();
        DataBind();
      }
      // A pending AddChild placeholder survives the postback only through ViewState. It is
      // re-inserted at the stored index, and InsertRow gets its parent as index minus one.
      // Example: AddedRowID 4 calls InsertRow(3, ...), which places the blank category at index 4
      // again. The field is also restored for GetCorrectItemIndex, and the keys are removed so the
      // row is added once.
      if (ViewState["AddedRowID"] != null)
      {
        _addedRowID = (int)ViewState["AddedRowID"];
        bool newRootCategory = false;
        if (ViewState["NewRootCategory"] != null)
        {
          newRootCategory = true;
          ViewState.Remove("NewRootCategory");
        }
        InsertRow((int)ViewState["AddedRowID"] - 1, newRootCategory);
        ViewState.Remove("AddedRowID");
      }
    }
    /// <summary>
    /// Some final modifications before rendering
    /// </summary>
    protected void GlobalCategoryGridPreRendering(object sender, EventArgs e)
    {
      // row.DataItemIndex indexes this list directly, so it must have the same order the grid was
      // bound with.
      CategoryCollection categories = CategoryManager.GetListGlobalFunctionCategory();
      // editingRowIndex stays -1 unless some row is in edit mode. Otherwise it holds the RowIndex
      // of the last such row.
      int editingRowIndex = -1;
      foreach (GridViewRow row in GlobalCategoryGrid.Rows)
      {
        Category category = categories[row.DataItemIndex];

        // A button cell whose first link has CommandName "Edit" is in display mode and only gets
        // its edit image. Any other command means the row is being edited, and the code then
        // expects the save link at Controls[0] and the cancel link at Controls[2].
        if (((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0])).CommandName == "Edit")
        {
          ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0])).Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Edit.gif") + "\" border=\"0\" alt=\"" + Globalization.TranslateText("/button/edit") + "\">";
        }
        else
        {
          editingRowIndex = row.RowIndex;
          LinkButton linkButtonEdit = ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0]));
          LinkButton linkButtonCancel = ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[2]));
          linkButtonEdit.Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Save.gif") + "\" border=\"0\" alt=\"" + Globalization.TranslateText("/button/save") + "\">";
          linkButtonCancel.Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Cancel.gif") + "\" border=\"0\" alt=\"" + Globalization.TranslateText("/button/cancel") + "\">";
          // Focus is requested for Controls[3] of the edited row's name cell. The save link
          // becomes the form's default button, so pressing Enter submits that row.
          ScriptManager.Current.AddEventListener(this, new SetFocusEvent(EventType.PreInit, row.Cells[(int)ColumnIndex.Name].Controls[3]));
          this.Page.Form.DefaultButton = linkButtonEdit.UniqueID;
        }

        // Skips the placeholder row and rows in edit mode. Display rows get a delete confirmation,
        // and their move links are removed at the edges of their sibling list. Example: with three
        // siblings, position 0 loses Up and position 2 loses Down, while an only child loses both.
        if (row.DataItemIndex != _addedRowID && row.Cells[(int)ColumnIndex.Buttons].Controls.Count == 1)
        {
          LinkButton linkButton = (LinkButton)(row.Cells[(int)ColumnIndex.Delete].Controls[0]);
          string message = string.Format(Globalization.TranslateText("/admin/categories/deleteconfirmmessage"), category.Name);
          // The translated message is formatted with the category name and JavaScript-encoded
          // before it is placed inside the single-quoted confirm call. A false return cancels the
          // delete postback.
          linkButton.Attributes.Add("onclick", @"return confirm('" + message.ToJavaScriptEncoded() + "');");
          int parentIndex = category.Parent.Categories.IndexOf(category);
          if (parentIndex == 0)
          {
            // first row
            row.Cells[(int)ColumnIndex.MoveUp].Controls.Clear();
          }
          if (parentIndex == category.Parent.Categories.Count - 1)
          {
            // last row
            row.Cells[(int)ColumnIndex.MoveDown].Controls.Clear();
          }
        }
      }
      // The locking runs after the loop, so every row has already had its images set before
      // DisableOtherRows replaces them with greyed versions.
      if (editingRowIndex != -1)
      {
        DisableOtherRows(GlobalCategoryGrid, editingRowIndex);
      }
    }

    /// <summary>
    /// Some final modifications before rendering
    /// </summary>
    protected void PreRendering(object sender, EventArgs e)
    {
      // Repeats the global grid's pre-render steps for Grid and the extension category list, with
      // the same index and mode rules.
      CategoryCollection categories = CategoryManager.GetListExtensionCategory();
      int editingRowIndex = -1;
      foreach (GridViewRow row in Grid.Rows)
      {
        Category category = categories[row.DataItemIndex];

        if (((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0])).CommandName == "Edit")
        {
          ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0])).Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Edit.gif") + "\" border=\"0\" alt=\"" + Globalization.TranslateText("/button/edit") + "\">";
        }
        else
        {
          editingRowIndex = row.RowIndex;
          LinkButton linkButtonEdit = ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[0]));
          LinkButton linkButtonCancel = ((LinkButton)(row.Cells[(int)ColumnIndex.Buttons].Controls[2]));
          linkButtonEdit.Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Save.gif") + "\" border=\"0\" alt=\"" + Globalization.TranslateText("/button/save") + "\">";
          linkButtonCancel.Text = "<img src=\"" + UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Categories/Cancel.gif") + "\" border=\"0\" alt=\"" + Globalization.TranslateText("/button/cancel") + "\">";
          ScriptManager.Current.AddEventListener(this, new SetFocusEvent(EventType.PreInit, row.Cells[(int)ColumnIndex.Name].Controls[3]));
          this.Page.Form.DefaultButton = linkButtonEdit.UniqueID;
        }

        if (row.DataItemIndex != _addedRowID && row.Cells[(int)ColumnIndex.Buttons].Controls.Count == 1)
        {
          LinkButton linkButton = (LinkButton)(row.Cells[(int)ColumnIndex.Delete].Controls[0]);
          string message = string.Format(Globalization.TranslateText("/admin/categories/deleteconfirmmessage"), category.Name);
          linkButton.Attributes.Add("onclick", @"return confirm('" + message.ToJavaScriptEncoded() + "');");
          int parentIndex = category.Parent.Categories.IndexOf(category);
          if (parentIndex == 0)
          {
            // first row
            row.Cells[(int)ColumnIndex.MoveUp].Controls.Clear();
          }
          if (parentIndex == category.Parent.Categories.Count - 1)
          {
            // last row
            row.Cells[(int)ColumnIndex.MoveDown].Controls.Clear();
          }
        }
      }
      if (editingRowIndex != -1)
      {
        DisableOtherRows(Grid, editingRowIndex);
      }
    }

    /// <summary>
    /// Sets the edit index
    /// </summary>
    protected void OnEditCommand(object sender, GridViewEditEventArgs e)
    {
      // Does not set Grid.EditIndex, so the grid stays in display mode. The clicked row's index is
      // adjusted for any placeholder, and the add control opens for that category with the
      // function block root passed as parent.
      CategoryCollection categories = CategoryManager.GetListExtensionCategory();
      Category rootCategory = CategoryManager.GetFunctionBlockRootCategory();
      Category currentCategory = categories[GetCorrectItemIndex(e.NewEditIndex)];

      PreRenderCategoryAddControl(currentCategory.ID, rootCategory, false);
    }

    /// <summary>
    /// Sets the edit index
    /// </summary>
    protected void GlobalCategoryGridOnEditCommand(object sender, GridViewEditEventArgs e)
    {
      // Same as OnEditCommand, for the global grid, with the global block root as parent.
      CategoryCollection categories = CategoryManager.GetListGlobalFunctionCategory();
      Category rootCategory = CategoryManager.GetGlobalBlockRootCategory();
      Category currentCategory = categories[GetCorrectItemIndex(e.NewEditIndex)];

      PreRenderCategoryAddControl(currentCategory.ID, rootCategory, true);
    }

    /// <summary>
    /// Updates data and then moves the table out of editing mode
    /// </summary>
    protected void OnDeleteCommand(object sender, GridViewDeleteEventArgs e)
    {
      // The function type mappings for the category are removed from ExtensionCategories before
      // the category itself is deleted. The grid is then rebound from a fresh list, with the edit
      // index and placeholder reset.
      CategoryCollection categories = CategoryManager.GetListExtensionCategory();
      Category activeCategory = categories[GetCorrectItemIndex(e.RowIndex)];

      foreach (ContentFunctionType functionType in CategoryManager.ListContentFunctionTypesInCategory(activeCategory.ID))
      {
        CategoryManager.ExtensionCategories.Remove(activeCategory.ID, functionType.FunctionTypeID);                
      }
      activeCategory.Delete();

      Grid.DataSource = CategoryManager.GetListExtensionCategory();
      Grid.EditIndex = -1;
      _addedRowID = int.MaxValue;

      // Order matters here: DataFactoryCache is cleared before the rebind, and the function bar
      // cache's local copy is cleared after it.
      DataFactoryCache.Clear();

      Grid.DataBind();

      ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
    }

    /// <summary>
    /// Updates data and then moves the table out of editing mode
    /// </summary>
    protected void GlobalCategoryGridOnDeleteCommand(object sender, GridViewDeleteEventArgs e)
    {
      CategoryCollection categories = CategoryManager.GetListGlobalFunctionCategory();
      Category category = categories[GetCorrectItemIndex(e.RowIndex)];
      // A global delete does more than delete the category. If an ExtensionCategory with the same
      // ID exists, each page listed in its GlobalFunctionIDs is republished, then the entry is
      // removed and the collection saved.
      if (category != null)
      {
        category.Delete();

        // remove from collection
        ExtensionCategory extensionCategory = CategoryManager.ExtensionCategories.Categories.Where(p => p.ID.Equals(category.ID)).FirstOrDefault();
        if (extensionCategory != null)
        {
          // Pages returned by DataFactory are read-only, so each one is cloned as writable first.
          // IsModified is forced to true so the save publishes the page even though no property
          // changed.
          foreach (PageData write in extensionCategory.GlobalFunctionIDs.Select(globalFunctionId => DataFactory.Instance.GetPage(new PageReference(globalFunctionId)).CreateWritableClone()))
          {
            write.IsModified = true;
            DataFactory.Instance.Save(write, SaveAction.Publish);
          }
          CategoryManager.ExtensionCategories.Remove(extensionCategory);
          CategoryManager.SaveExtensionCategoryCollection();
        }
      }

      GlobalCategoryGrid.DataSource = CategoryManager.GetListGlobalFunctionCategory();
      GlobalCategoryGrid.EditIndex = -1;
      _addedRowID = int.MaxValue;

      DataFactoryCache.Clear();
      
      GlobalCategoryGrid.DataBind();

      ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
    }

    /// <summary>
    /// Moves a category up or down or creates a new subcategory.
    /// </summary>
    protected void OnItemCommand(object sender, GridViewCommandEventArgs e)
    {
      // A ButtonField's CommandArgument is the row index as a string. Each branch maps it through
      // GetCorrectItemIndex before reading the collection.
      int i = int.Parse(e.CommandArgument.ToString());
      CategoryCollection categories = CategoryManager.GetListExtensionCategory();
      Category p, neighbour = null;
      string commandName = e.CommandName;
      if (commandName != null)
      {
        // Up finds the sibling one position earlier under the same parent, with the same indent,
        // and swaps the two SortOrder values. Example: p at position 2 with SortOrder 20 and the
        // neighbour at position 1 with 10 become 10 and 20, and both are saved. A first child has
        // no neighbour, so nothing is saved, but the placeholder and the cache are still cleared.
        if (commandName == "Up")
        {
          Grid.EditIndex = -1;
          p = categories[GetCorrectItemIndex(i)];
          var parentIndex = p.Parent.Categories.IndexOf(p);
          int indent = p.Indent;
          foreach (Category sibling in p.Parent.Categories)
          {
            // Find the category above or below.
            if ((sibling.Indent == indent) && p.Parent.Categories.IndexOf(sibling) == parentIndex - 1)
            {
              neighbour = sibling;
              break;
            }
          }
          if (neighbour != null)
          {
            int sortOrder = p.SortOrder;
            p.SortOrder = neighbour.SortOrder;
            neighbour.SortOrder = sortOrder;
            p.Save();
            neighbour.Save();
            Grid.DataSource = CategoryManager.GetListExtensionCategory();
            Grid.DataBind();
          }
          _addedRowID = int.MaxValue;
          ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
        }
        else if (commandName == "Down")
        {
          Grid.EditIndex = -1;
          p = categories[GetCorrectItemIndex(i)];
          var parentIndex = p.Parent.Categories.IndexOf(p);
          int indent = p.Indent;
          foreach (Category sibling in p.Parent.Categories)
          {
            // Find the category above or below.
            if ((sibling.Indent == indent) && p.Parent.Categories.IndexOf(sibling) == parentIndex + 1)
            {
              neighbour = sibling;
              break;
            }
          }
          if (neighbour != null)
          {
            int sortOrder = p.SortOrder;
            p.SortOrder = neighbour.SortOrder;
            neighbour.SortOrder = sortOrder;
            p.Save();
            neighbour.Save();
            Grid.DataSource = CategoryManager.GetListExtensionCategory();
            Grid.DataBind();
          }
          _addedRowID = int.MaxValue;
          ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
        }
        else
        {
          // AddChild inserts a blank row right after the clicked row and opens it in edit mode
          // before binding. The row's index is kept in ViewState so OnLoad can re-insert it on the
          // next postback. Example: with no placeholder and i 2, EditIndex becomes 3, InsertRow(2)
          // adds the blank row at 3, and AddedRowID and _addedRowID are both set to 3.
          if (commandName == "AddChild")
          {
            Grid.DataSource = CategoryManager.GetListExtensionCategory();
            Grid.EditIndex = GetCorrectItemIndex(i) + 1;
            InsertRow(GetCorrectItemIndex(i), false);
            Grid.DataBind();
            ViewState.Add("AddedRowID", GetCorrectItemIndex(i) + 1);
            _addedRowID = GetCorrectItemIndex(i) + 1;
          }
        }
      }
    }

    /// <summary>
    /// Same Up, Down and AddChild logic for GlobalCategoryGrid and the global function category
    /// list. AddChild still inserts its blank row through InsertRow, which works on the extension
    /// category list.
    /// </summary>
    protected void GlobalCategoryGridOnItemCommand(object sender, GridViewCommandEventArgs e)
    {
      int i = int.Parse(e.CommandArgument.ToString());
      CategoryCollection categories = CategoryManager.GetListGlobalFunctionCategory();
      Category p, neighbour = null;
      string commandName = e.CommandName;
      if (commandName != null)
      {
        if (commandName == "Up")
        {
          GlobalCategoryGrid.EditIndex = -1;
          p = categories[GetCorrectItemIndex(i)];
          var parentIndex = p.Parent.Categories.IndexOf(p);
          int indent = p.Indent;
          foreach (Category sibling in p.Parent.Categories)
          {
            // Find the category above or below.
            if ((sibling.Indent == indent) && p.Parent.Categories.IndexOf(sibling) == parentIndex - 1)
            {
              neighbour = sibling;
              break;
            }
          }
          if (neighbour != null)
          {
            int sortOrder = p.SortOrder;
            p.SortOrder = neighbour.SortOrder;
            neighbour.SortOrder = sortOrder;
            p.Save();
            neighbour.Save();
            GlobalCategoryGrid.DataSource = CategoryManager.GetListGlobalFunctionCategory();
            GlobalCategoryGrid.DataBind();
          }
          _addedRowID = int.MaxValue;
          ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
        }
        else if (commandName == "Down")
        {
          GlobalCategoryGrid.EditIndex = -1;
          p = categories[GetCorrectItemIndex(i)];
          var parentIndex = p.Parent.Categories.IndexOf(p);
          int indent = p.Indent;
          foreach (Category sibling in p.Parent.Categories)
          {
            // Find the category above or below.
            if ((sibling.Indent == indent) && p.Parent.Categories.IndexOf(sibling) == parentIndex + 1)
            {
              neighbour = sibling;
              break;
            }
          }
          if (neighbour != null)
          {
            int sortOrder = p.SortOrder;
            p.SortOrder = neighbour.SortOrder;
            neighbour.SortOrder = sortOrder;
            p.Save();
            neighbour.Save();
            GlobalCategoryGrid.DataSource = CategoryManager.GetListGlobalFunctionCategory();
            GlobalCategoryGrid.DataBind();
          }
          _addedRowID = int.MaxValue;
          ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
        }
        else
        {
          if (commandName == "AddChild")
          {
            GlobalCategoryGrid.DataSource = CategoryManager.GetListGlobalFunctionCategory();
            GlobalCategoryGrid.EditIndex = GetCorrectItemIndex(i) + 1;
            InsertRow(GetCorrectItemIndex(i), false);
            GlobalCategoryGrid.DataBind();
            ViewState.Add("AddedRowID", GetCorrectItemIndex(i) + 1);
            _addedRowID = GetCorrectItemIndex(i) + 1;
          }
        }
      }
    }

    /// <summary>
    /// Apply language resources
    /// </summary>
    protected void SetHeaders(object sender, EventArgs e)
    {
      // Sets translated header texts. The icon columns are centred in both header and items, and
      // the button column gets the "nowrap" class so its links stay on one line.
      Grid.Columns[(int)ColumnIndex.MoveUp].HeaderText = Globalization.TranslateText("/admin/categories/moveup");
      Grid.Columns[(int)ColumnIndex.MoveUp].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.MoveUp].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.MoveDown].HeaderText = Globalization.TranslateText("/admin/categories/movedown");
      Grid.Columns[(int)ColumnIndex.MoveDown].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.MoveDown].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.Name].HeaderText = Globalization.TranslateText("/admin/categories/tablename");
      Grid.Columns[(int)ColumnIndex.Desc].HeaderText = Globalization.TranslateText("/admin/categories/tabledescription");
      Grid.Columns[(int)ColumnIndex.Add].HeaderText = Globalization.TranslateText("/button/add");
      Grid.Columns[(int)ColumnIndex.Add].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.Add].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.Delete].HeaderText = Globalization.TranslateText("/button/delete");
      Grid.Columns[(int)ColumnIndex.Delete].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.Delete].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.Buttons].HeaderText = Globalization.TranslateText("/button/edit");
      Grid.Columns[(int)ColumnIndex.Buttons].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.Buttons].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      Grid.Columns[(int)ColumnIndex.Buttons].ItemStyle.CssClass = "nowrap";
    }

    /// <summary>
    /// Apply language resources
    /// </summary>
    protected void GlobalCategoryGridSetHeaders(object sender, EventArgs e)
    {
      // Applies the same header texts and alignment to the global grid, so both grids look alike.
      GlobalCategoryGrid.Columns[(int)ColumnIndex.MoveUp].HeaderText = Globalization.TranslateText("/admin/categories/moveup");
      GlobalCategoryGrid.Columns[(int)ColumnIndex.MoveUp].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.MoveUp].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.MoveDown].HeaderText = Globalization.TranslateText("/admin/categories/movedown");
      GlobalCategoryGrid.Columns[(int)ColumnIndex.MoveDown].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.MoveDown].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Name].HeaderText = Globalization.TranslateText("/admin/categories/tablename");
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Desc].HeaderText = Globalization.TranslateText("/admin/categories/tabledescription");
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Add].HeaderText = Globalization.TranslateText("/button/add");
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Add].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Add].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Delete].HeaderText = Globalization.TranslateText("/button/delete");
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Delete].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Delete].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Buttons].HeaderText = Globalization.TranslateText("/button/edit");
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Buttons].HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Buttons].ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      GlobalCategoryGrid.Columns[(int)ColumnIndex.Buttons].ItemStyle.CssClass = "nowrap";
    }

    /// <summary>
    /// PreRenderCategoryAddControl
    /// </summary>
    /// <param name="categoryID"></param>
    /// <param name="parent"></param>
    /// <param name="isGlobalCategory"></param>
    protected void PreRenderCategoryAddControl(int categoryID, Category parent, bool isGlobalCategory)
    {
      // The add control is found by ID, "GlobalCategoryAdd" or "categoryAdd". If no such control
      // exists, nothing changes and the list stays visible. parent must not be null, because its
      // ID is read. The control is given the category and parent IDs, data-bound, and shown, and
      // only then is the matching list panel hidden.
      ExtensionCategoryAdd categoryControl;
      if (isGlobalCategory)
      {
        categoryControl = this.FindControlRecursive("GlobalCategoryAdd") as ExtensionCategoryAdd;
      }
      else
      {
        categoryControl = this.FindControlRecursive("categoryAdd") as ExtensionCategoryAdd;
      }
      if (categoryControl != null)
      {
        categoryControl.CategoryID = categoryID;
        categoryControl.ParentCategoryID = parent.ID;
        categoryControl.DataBind();
        categoryControl.Visible = true;
        if (isGlobalCategory)
        {
          GlobalCategoryListPanel.Visible = false;
        }
        else
        {
          categoryListPanel.Visible = false;
        }
      }
    }
  }
}
