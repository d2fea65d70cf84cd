/*
 * Edits a CommunityCategorySelector value through a drop-down list of the child categories of a
 * parent category, found by a translated name. CreateEditControls builds the list, always starting
 * with a translated "not selected" item, then calls SetupEditControls to select the stored value.
 * ApplyEditChanges writes the selected item's value back. Category items use the category ID as
 * value, so a value picked from the categories is an ID string.
 */
using EPiServer.Common.Categories;
using EPiServer.Core;
using System;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;
using EPiServer.Web.PropertyControls;

namespace EPiServer.DemoSite.CustomProperties
{
    public class CommunityCategorySelectorControl : PropertyStringControl
    {
        protected DropDownList ListCategory;

        public override void CreateEditControls()
        {
            ListCategory = new DropDownList();
            var categoryList = LanguageManager.Instance.Translate("/club/clubblogcontentfunction/notselected", CultureInfo.CurrentCulture);
            // The placeholder's value is short.MinValue as invariant text, "-32768", so saving
            // with nothing chosen stores that string rather than an empty value.
            ListCategory.Items.Add(new ListItem(categoryList, short.MinValue.ToString(CultureInfo.InvariantCulture)));

            // The parent is looked up by a name translated for the current culture, so the lookup
            // depends on that culture's resource text.
            var parentCategory = CategoryHandler.Instance.GetCategory(LanguageManager.Instance.Translate("/general/defaultcategoryname",CultureInfo.CurrentCulture));
            if (parentCategory == null)
            {
                // Keep the stored value selectable so that saving does not replace it.
                var storedCategory = CategorySelector.Value as string;
                if (!string.IsNullOrEmpty(storedCategory) && ListCategory.Items.FindByValue(storedCategory) == null)
                {
                    ListCategory.Items.Add(new ListItem(storedCategory, storedCategory));
                }
            }
            else
            {
                var categories = CategoryHandler.Instance.GetCategories(parentCategory);
                // Each child category becomes an item with its name as text and its
                // invariant-culture ID as value.
                foreach (ListItem item in categories.Select(category =>
                new ListItem { Text = category.Name, Value = category.ID.ToString(CultureInfo.InvariantCulture) }))
                {
                    ListCategory.Items.Add(item);
                }
            }

            ListCategory.CssClass = "episize240";
            ApplyControlAttributes(ListCategory);

            Controls.Add(ListCategory);

            SetupEditControls();
        }

        protected override void SetupEditControls()
        {
            var category = CategorySelector.Value as string;
            if (!string.IsNullOrEmpty(category))
            {
                // For an unknown value FindByValue gives null and IndexOf gives -1, which clears
                // the selection and leaves the first item, the placeholder, as the shown choice.
                ListCategory.SelectedIndex = ListCategory.Items.IndexOf(ListCategory.Items.FindByValue(category));
            }
        }
        public override void ApplyEditChanges()
        {
            // SelectedItem always has a value here because the placeholder item is always present.
            CategorySelector.Value = ListCategory.SelectedItem.Value;
        }

        public CommunityCategorySelector CategorySelector
        {
            // Null when the bound PropertyData is not a CommunityCategorySelector, so the bound
            // property must be of that type.
            get { return PropertyData as CommunityCategorySelector; }
        }
    }
}
