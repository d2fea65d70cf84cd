/*
 * Admin settings form that loads extension-wide configuration into its controls and writes edited
 * values back on save. DataBind fills the category dropdown, the two admin group lists, the error
 * handling dropdown and the two property checkbox lists, then rebinds three child access controls.
 * OnSave reads the same controls back, stores each setting, has each child control save itself,
 * clears two caches and calls DataBind again so the form shows what was stored. Page_Load calls
 * DataBind on every load, with no postback check.
 */
namespace Galvinia.Extension.UI.Admin.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Galvinia.Extension.Controllers;
    using Galvinia.Extension.PlugIns;
    using Galvinia.Extension.UI.Edit.Controls;
    using static Galvinia.Extension.Common.GlobalSettings;

    using EPiServer.Core;
    using EPiServer.Security;
    using EPiServer.DataAbstraction;

    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    /// <summary>
    /// The attribute places this control in the admin menu at sort index 60, loaded from the given
    /// .ascx path, and marks it as needing a license before it loads.
    /// </summary>
    [ExtensionGuiPlugIn(LanguagePath = "/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/Settings",
        SortIndex = 60,
        DisplayName = "Settings",
        Description = "",
        Url = "~/galvinia/plugin/extension/ui/admin/controls/ExtensionSettings.ascx",
        Area = ExtensionPlugInArea.AdminMenu,
        RequireLicenseForLoad=true
        )]
    public class ExtensionSettings : UserControl
    {
        /// <summary>
        /// Prepended to every key passed to TranslateText, so an enum name such as a warning level
        /// becomes a key under this settings path.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/Settings/";


        /// <summary>
        /// Child access controls; each is rebound at the end of DataBind and saved by its own
        /// wrapper method with a null argument.
        /// </summary>
        protected SettingDefaultAccessFunctionType defaultAccessFunctionType;
        protected SettingDefaultAccessPageType defaultAccessPageType;
        protected SettingAccessPersonalizationFunction PersonalizationFunctionTypeAccess;

        protected DropDownList cmbListCategory;
        protected DropDownList cmbHandlingLevel;
        protected HtmlGenericControl controlAccessFunctionType;

        protected EPiServer.UI.WebControls.ToolButton btnSave;
        protected CheckBoxList chkAllowedProperties;
        protected CheckBoxList chkAllowedBuildinProperties;
        protected ListBox lsbGroupLeft;
        protected ListBox lsbGroupRight;
        /// <summary>
        /// Its Value is read only in OnSave, as a semicolon-separated list of group names that
        /// becomes the admin group setting.
        /// </summary>
        protected HtmlInputControl listGroups;
        protected EPiServer.UI.WebControls.ToolButton malPageTypeDelete;

        /// <summary>
        /// Set only by RebindNotPostBackControl.
        /// </summary>
        internal Control _controlDeleting;

        private void Page_Load(object sender, EventArgs e)
        {
            DataBind();
        }

        /// <summary>
        /// The base call comes first; the populate calls then clear and refill their lists, so
        /// calling this again after a save does not duplicate items.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();
            PopulateCategory();
            PopulateUser();
            PopulateWarningLevel();

            PopulateEditablePageProperties();
            PopulateBuildinProperties();
            defaultAccessFunctionType.DataBind();
            defaultAccessPageType.DataBind();
            PersonalizationFunctionTypeAccess.DataBind();
        }


        /// <summary>
        /// Adds one checkbox per name in the configured comma list and checks those found in the
        /// stored allowed list; nothing is added when the start page data is null. Example: config
        /// "Name, URL" and stored "URL," give "Name" unchecked and "URL" checked. Config names are
        /// trimmed before comparison; stored entries are compared as split.
        /// </summary>
        private void PopulateBuildinProperties()
        {
            chkAllowedBuildinProperties.Items.Clear();
            Galvinia.Extension.Core.SpecializedExtensionCommonData o_setting = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (o_setting != null)
            {
                string[] buildInProperties = ConfigurationSettings.EditablePageProperties.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                string[] allowedBuildinProperties = o_setting.AllowedBuildinPropertiesForEdit.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string s in buildInProperties)
                {
                    ListItem buildInItem = new ListItem(s.Trim());
                    buildInItem.Selected = allowedBuildinProperties.Contains(s.Trim());
                    chkAllowedBuildinProperties.Items.Add(buildInItem);
                }
            }
        }

        /// <summary>
        /// Adds one checkbox per tab definition except the tab named "Extension", labelled with its
        /// localized name and valued with its ID. A tab is checked when its ID is in the stored
        /// comma list, so stored "3,7," checks tabs 3 and 7.
        /// </summary>
        private void PopulateEditablePageProperties()
        {
            chkAllowedProperties.Items.Clear();
            Galvinia.Extension.Core.SpecializedExtensionCommonData o_setting = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (o_setting != null)
            {
                TabDefinitionCollection tabs = TabDefinition.List();
                string[] enabledTabs = o_setting.AllowedPropertiesForEdit.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                List<string> enabledTabList = new List<string>(enabledTabs);
                foreach (TabDefinition tb in tabs)
                {
                    if (tb.Name == "Extension")
                        continue;

                    ListItem item = new ListItem(tb.LocalizedName, tb.ID.ToString());
                    item.Selected = enabledTabList.Contains(tb.ID.ToString());
                    chkAllowedProperties.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Uses each enum name as the item value and its translated text as the label; the current
        /// level is selected by comparing its ToString with each name, and OnSave turns the
        /// selected name back into the enum with Enum.Parse.
        /// </summary>
        private void PopulateWarningLevel()
        {
            string[] warningNames = Enum.GetNames(typeof(Galvinia.Extension.Core.ExtensionGeneric.ErrorHandlingLevel));
            Galvinia.Extension.Core.ExtensionGeneric.ErrorHandlingLevel level = PageDataManager.GetErrorHandlingLevel();
            string currentWarningValue = level.ToString();
            cmbHandlingLevel.Items.Clear();
            foreach (string warningName in warningNames)
            {
                ListItem Item = new ListItem(TranslateText(warningName), warningName);
                Item.Selected = currentWarningValue == warningName;
                cmbHandlingLevel.Items.Add(Item);
            }
        }

        /// <summary>
        /// The right list shows the stored admin groups; the left list shows every other group,
        /// matched with Array.IndexOf, which compares strings exactly.
        /// </summary>
        private void PopulateUser()
        {
            this.lsbGroupLeft.Items.Clear();
            this.lsbGroupRight.Items.Clear();

            string[] allGroups = UserManager.GetAllGroups();
            string[] admingroups = DefaultAccessManager.LoadDefaultExtensionAdminGroups();
            
            for (int i = 0; i < allGroups.Length; i++)
                if (Array.IndexOf(admingroups,allGroups[i]) < 0)
                    this.lsbGroupLeft.Items.Add(allGroups[i]);
       

            this.lsbGroupRight.DataSource = admingroups;
            this.lsbGroupRight.DataBind();
        }

        /// <summary>
        /// Binds the root's child categories by Name and ID, then selects the current root
        /// extension category if its ID is among them; otherwise no item is explicitly selected.
        /// </summary>
        private void PopulateCategory()
        {
            cmbListCategory.Items.Clear();

            Category currentCategory = CategoryManager.GetRootExtensionCategory();

            CategoryCollection categories = Category.GetRoot().Categories;

            cmbListCategory.DataSource = categories;
            cmbListCategory.DataTextField = "Name";
            cmbListCategory.DataValueField = "ID";
            cmbListCategory.DataBind();


            ListItem item = cmbListCategory.Items.FindByValue(currentCategory.ID.ToString());

            if (item != null)
                item.Selected = true;
        }

        private void SaveDefaultAccessFunctionType()
        {
            defaultAccessFunctionType.SaveDefaultAccessFunctionType(null);
        }

        private void SaveAccessPersonalizationFunction()
        {
            PersonalizationFunctionTypeAccess.SaveAccessFunctionType(null);
        }

        public void SaveDefaultAccessPageType()
        {
            defaultAccessPageType.SaveDefaultAccessPageType(null);
        }


        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }


        /// <summary>
        /// The Load handler is attached before base.OnInit runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();

            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Each setting is saved in turn, then the caches are cleared and the form is rebound from
        /// stored data.
        /// </summary>
        protected void OnSave(object sender, EventArgs e)
        {
            Category currentCategory = CategoryManager.GetRootExtensionCategory();
            // The selected value is a category ID written by PopulateCategory; int.Parse throws if
            // it is not an integer.
            Category newCategory = Category.Find(int.Parse(cmbListCategory.SelectedValue.ToString()));

            // The root extension category is moved only when the chosen category exists and
            // differs from the current one by the != comparison.
            if (newCategory != null && newCategory != currentCategory)
                CategoryManager.MoveRootExtension(newCategory);

            // Empty entries are dropped, so "Admins;Editors;" yields two groups.
            string[] groups = this.listGroups.Value.ToString().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            DefaultAccessManager.SaveDefaultExtensionAdminGroups(groups);


            SaveDefaultAccessFunctionType();
            SaveDefaultAccessPageType();
            SaveAccessPersonalizationFunction();

            Galvinia.Extension.Core.ExtensionGeneric.ErrorHandlingLevel warningLevel = (Galvinia.Extension.Core.ExtensionGeneric.ErrorHandlingLevel)Enum.Parse(typeof(Galvinia.Extension.Core.ExtensionGeneric.ErrorHandlingLevel),
                cmbHandlingLevel.SelectedValue);
            PageDataManager.SetErrorHandlingLevel(warningLevel);


            // Selected tab IDs are joined with a trailing comma, for example "3,7,"; with none
            // selected an empty string is stored. PopulateEditablePageProperties ignores the
            // trailing empty entry when reading.
            string allowedTabs = string.Empty;
            foreach (ListItem item in chkAllowedProperties.Items)
            {
                if (item.Selected)
                {
                    allowedTabs += item.Value + ",";
                }
            }
            PageDataManager.SetAllowedProperties(allowedTabs);

            string allowedBuildInProperties = string.Empty;
            foreach (ListItem item in chkAllowedBuildinProperties.Items)
            {
                if (item.Selected)
                {
                    allowedBuildInProperties += item.Value.Trim() + ",";
                }
            }
            PageDataManager.SetAllowedBuildinProperties(allowedBuildInProperties);

            // Both caches are cleared so later reads pick up the new settings, and DataBind then
            // reloads the form from them.
            Galvinia.Extension.Cache.ExtensionCacheManager.Instance.SpecializedDataCache.Remove(ContainerManager.GetExtensionDataPage());
            Galvinia.Extension.Cache.ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
            DataBind();
        }

        /// <summary>
        /// Only records the given control; nothing is rebound here.
        /// </summary>
        internal void RebindNotPostBackControl(Control controlCausedPostBack)
        {
            this._controlDeleting = controlCausedPostBack;
        }
    }
}
