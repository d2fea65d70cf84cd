/*
 * Provides an admin form for adding, editing or deleting one property definition on a function
 * page type. OnInit loads the action button control and wires its Save, Delete and Cancel events.
 * Page_Load translates labels on the first request, rebuilds the property type dropdown and
 * attaches client-side confirm and validation scripts. DataBind fills the form from the definition
 * whose ID is kept in view state, or resets it for a new one. Save and Delete write the change,
 * save the page type and clear caches, then Refresh rebinds the parent property list and hides
 * this form.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.SpecializedProperties;
using EPiServer.DataAbstraction;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class FunctionPropertyAdd : FunctionTypeControl
    {
        /// <summary>
        /// Used by the delete handler to record exceptions that it swallows.
        /// </summary>
        private static readonly Logger logger = new Logger(typeof (FunctionPropertyAdd));
        /// <summary>
        /// Prepended to each key by the static TranslateText, so "Name" is looked up as this prefix
        /// followed by "Name".
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/FunctionPropertySettings/";

        protected Label lblSubject;
        protected Label lblName;
        protected Label lblEditHeading;
        protected Label lblFunctionProperty;
        protected Label lblHelpText;
        protected Label lblDefaultValue;
        protected Label lblValueEntered;
        protected Label lblSearchable;
        protected Label lblUniqueValuePerLang;
        protected Label lblDisplayEditUI;

        protected TextBox txtName;
        protected TextBox txtEditHeading;
        protected DropDownList cmbFunctionProperty;
        protected TextBox txtHelpText;
        protected TextBox txtDefaultValue;

        protected CheckBox cbValueEntered;
        protected CheckBox cbSearchable;
        protected CheckBox cbUniqueValuePerLang;
        protected CheckBox cbDisplayEditUI;

        protected HtmlInputRadioButton radioNoDefault;
        protected HtmlInputRadioButton radioInheritsValue;
        protected HtmlInputRadioButton radioDefaultValue;
        protected ActionButtonControl actionButtons;
        protected PlaceHolder actionButtonHolder;
        protected HtmlInputHidden inputHiddenDelete;
        protected EPiServer.UI.SystemMessageContainer SystemPrefix;


        /// <summary>
        /// The client IDs of these three elements are handed to the client-side validator as the
        /// places to show its messages.
        /// </summary>
        protected HtmlGenericControl propertyValidationSummary; 
        protected HtmlGenericControl RequiredFieldValidator1; 
        protected HtmlGenericControl RequiredFieldValidator2;
        
        Control oDialogPanel;

        /// <summary>
        /// Wired in InitializeComponent and run on every request, postbacks included, before the
        /// button event handlers fire.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            this.TranslateText();

            // Delete button is not allowed until an enable property type is selected
            actionButtons.DeleteEnabled = false;

            PopulateFunctionProperty();

            // Confirm message script
            string deleteConfirm = Globalization.TranslateText("Extension/UI/Admin/ExtensionManager/FunctionTypeSettings/DeletePropertyConfirm");
            // The translated text goes into a JavaScript string literal, so it is encoded first.
            actionButtons.DeleteButton.OnClientClick = "return Util.Confirm('" + deleteConfirm.ToJavaScriptEncoded() + "','" + inputHiddenDelete.ClientID + "')";

            //==[GUI Validations]== 
            // enable validations
            actionButtons.SaveButton.CausesValidation = true;

            // PropertyNameValidator
            string str_quote = ";";
            // The first and third messages are the "required" texts for the name and the edit
            // heading; the second is the property name rule message.
            string message_01 = string.Format(Globalization.TranslateText("/validation/required", false),
                                               TranslateText("Name"));
            string message_02 = string.Format(Globalization.TranslateText("/validation/propertyname", false),
                                               TranslateText("Name"));
            string message_03 = string.Format(Globalization.TranslateText("/validation/required", false),
                                               TranslateText("EditHeading"));

            // The {0} separator ";" joins paired values, so with IDs "n" and "h" the first
            // argument becomes 'n;h', the second joins the two required messages, and the third
            // joins the two validator IDs; the summary ID, the separator and the name rule message
            // follow.
            actionButtons.SaveButton.OnClientClick = string.Format(
                "return Util.PropertyNameValidator('{1}{0}{2}','{3}{0}{4}','{5}{0}{6}','{7}','{0}','{8}') ",
                str_quote, txtName.ClientID, txtEditHeading.ClientID,
                message_01.ToJavaScriptEncoded(), message_03.ToJavaScriptEncoded(),
                RequiredFieldValidator1.ClientID, RequiredFieldValidator2.ClientID,
                propertyValidationSummary.ClientID, message_02.ToJavaScriptEncoded());
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        #region Internal Methods

        // Translate controls text if they are not already translated
        private void TranslateText()
        {
            // Label text is carried in view state on postback, so translation only has to run on
            // the first request.
            if (IsPostBack) return;

            lblSubject.Text = TranslateText("FunctionPropertySetting");
            lblName.Text = TranslateText("Name");
            lblFunctionProperty.Text = TranslateText("FunctionProperty");
            lblEditHeading.Text = TranslateText("EditHeading");
            lblHelpText.Text = TranslateText("HelpText");
            lblDefaultValue.Text = TranslateText("DefaultValue");
            lblValueEntered.Text = TranslateText("ValueEntered");
            lblSearchable.Text = TranslateText("SearchableProperty");
            lblUniqueValuePerLang.Text = TranslateText("UniqueValuePerLang");
            lblDisplayEditUI.Text = TranslateText("DisplayEditUI");
        }

        public Control DialogPanel
        {
            get { return oDialogPanel; }
            set { oDialogPanel = value; }
        }

        /// <summary>
        /// Zero means the form is for a new property: Save then adds instead of editing, and
        /// DataBind resets to zero when no definition is found.
        /// </summary>
        public int CurrentFunctionPropertyID
        {
            get
            {
                int i = 0;
                // Appending the empty string turns a missing view state entry into "", so TryParse
                // fails and the property yields 0.
                Int32.TryParse((this.ViewState["Galvinia::ExtensionManager::CurrentFunctionPropertyID"] + string.Empty), out i);
                return i;
            }
            set { this.ViewState["Galvinia::ExtensionManager::CurrentFunctionPropertyID"] = value; }
        }

        // It should not be included custom extension category type(s)
        static StringCollection _hiddenDefinitions = new StringCollection();
        /// <summary>
        /// Fills the list of full type names that PopulateFunctionProperty leaves out of the
        /// dropdown.
        /// </summary>
        static FunctionPropertyAdd()
        {
            _hiddenDefinitions.Add(typeof (ContainerPageProperty).FullName);
            _hiddenDefinitions.Add(typeof (ExtensionContentAreaProperty).FullName);
            _hiddenDefinitions.Add(typeof (ExtensionDynamicContentProperty).FullName);
            _hiddenDefinitions.Add(typeof (ExtensionFunctionProperty).FullName);
            _hiddenDefinitions.Add(typeof (ExtensionPageProperty).FullName);
        }

        protected void PopulateFunctionProperty()
        {
            // Definitions are excluded by comparing their TypeName with the full type names
            // gathered in the static constructor.
            var availableDefinition = PageDefinitionType.List().Where(p => !_hiddenDefinitions.Contains(p.TypeName));

            // The dropdown is rebuilt on every load, postbacks included, so items are cleared
            // first to avoid duplicates. The current selection is kept across the rebuild.
            string selectedValue = this.cmbFunctionProperty.SelectedValue;
            this.cmbFunctionProperty.Items.Clear();
            ListItem item;
            foreach (PageDefinitionType propertyDefinition in availableDefinition)
            {
                // The item value is the definition ID as text; Save parses it back with int.Parse,
                // and DataBind selects by the definition's Type.ID.
                item = new ListItem(propertyDefinition.LocalizedName, propertyDefinition.ID.ToString());
                this.cmbFunctionProperty.Items.Add(item);
            }
            // FindByValue returns null when the earlier selection is empty or no longer listed,
            // and the list's default selection is then left as it is.
            ListItem selectedItem = this.cmbFunctionProperty.Items.FindByValue(selectedValue);
            if (selectedItem != null)
            {
                this.cmbFunctionProperty.SelectedIndex = this.cmbFunctionProperty.Items.IndexOf(selectedItem);
            }
        }

        #endregion

        #region Internal Methods

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        #endregion

        #region Events

        /// <summary>
        /// The action buttons are created here, before view state and postback events are
        /// processed, so their Save, Delete and Cancel events can be raised on the same request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);

            actionButtons = LoadControl("ActionButtonControl.ascx") as ActionButtonControl;
            actionButtonHolder.Controls.Add(actionButtons);

            actionButtons.Cancel += new EventHandler(actionButtons_Cancel);
            actionButtons.Delete += new EventHandler(actionButtons_Delete);
            actionButtons.Save += new EventHandler(this.actionButtons_Save);
        }

        /// <summary>
        /// Does nothing without a function page type. It reads the form, loads the page type and
        /// the chosen property type, then adds or edits the definition, saves the page type and
        /// clears caches before returning to the list.
        /// </summary>
        private void actionButtons_Save(object sender, EventArgs e)
        {
            if (CurrentFunctionPageTypeID == 0) return;

            string strPropertyName = this.txtName.Text.Trim();
            string strEditHeading = this.txtEditHeading.Text.Trim();
            string strHelpText = this.txtHelpText.Text.Trim();
            string strDefaultValue = string.Empty;
            bool boSearchable = this.cbSearchable.Checked;
            bool boValueEntered = this.cbValueEntered.Checked;
            bool boDisplayEditUI = this.cbDisplayEditUI.Checked;
            bool boUniqueValuePerLang = this.cbUniqueValuePerLang.Checked;

            var oFunctionPageType = PageType.Load(CurrentFunctionPageTypeID);
            var oFunctionPageDefinitionType = PageDefinitionType.Load(int.Parse(cmbFunctionProperty.SelectedValue));

            // Server-side check matching the client validator: a name or edit heading that is
            // blank after trimming aborts the save with no message.
            if (strPropertyName == string.Empty || strEditHeading == string.Empty) return;
            int iFunctionTypeID = oFunctionPageType.ID;

            // The default stays None when no radio is checked; only the Value choice reads the
            // text box, so the other choices pass an empty default string.
            DefaultValueType enumDefaultValueType = DefaultValueType.None;
            if (radioNoDefault.Checked)
            {
                enumDefaultValueType = DefaultValueType.None;
            }
            else if (radioInheritsValue.Checked)
            {
                enumDefaultValueType = DefaultValueType.Inherit;
            }
            else if (radioDefaultValue.Checked)
            {
                enumDefaultValueType = DefaultValueType.Value;
                strDefaultValue = txtDefaultValue.Text.Trim();
            }

            // new function property
            if (CurrentFunctionPropertyID == 0)
            {
                // An ID of 0 adds a new definition to the page type; otherwise the existing
                // definition is edited by its ID with the same values.
                ContentFunctionTypeManager.AddProperty(oFunctionPageType, strPropertyName, strEditHeading, strHelpText,
                                                       enumDefaultValueType
                                                       , strDefaultValue, oFunctionPageDefinitionType,
                                                       boSearchable
                                                       , boDisplayEditUI, boValueEntered, boUniqueValuePerLang);
            }
            else
            {
                // edit function property
                ContentFunctionTypeManager.EditProperty(CurrentFunctionPropertyID, strPropertyName, strEditHeading,
                                                        strHelpText, enumDefaultValueType, strDefaultValue, oFunctionPageDefinitionType,
                                                        boSearchable, boDisplayEditUI, boValueEntered, boUniqueValuePerLang);
            }
            // persist changed to database
            oFunctionPageType.Save();
            // After the save, the definition type cache is cleared, function instances are
            // updated, and this page type's cached definition list is removed so the refreshed
            // list shows the change.
            PageDefinitionType.ClearCache();
            //update function instance
            ContentFunctionTypeManager.UpdateFunctionInstanceCategory(oFunctionPageType);
            // clear property cache           
            EPiServer.CacheManager.Remove(Galvinia.Extension.Cache.ExtensionCacheManager.GetListPageDefinitionCacheKey(oFunctionPageType.ID));
            //show property list
            Refresh();
        }

        #region Internal Methods

        /// <summary>
        /// Deletes the definition held in view state only when the hidden field posted back "1";
        /// any other value, or a missing field, returns without change.
        /// </summary>
        private void actionButtons_Delete(object sender, EventArgs e)
        {
            if (Request.Form[inputHiddenDelete.UniqueID] != "1")
            {
                return;
            }

            // Any exception is logged and swallowed; Refresh is then skipped, so the form stays
            // visible.
            try
            {
                PageType oFunctionPageType = PageType.Load(CurrentFunctionPageTypeID);
                PageDefinition oFunctionPageDefinition = PageDefinition.Load(CurrentFunctionPropertyID);

                // A definition that no longer loads is not deleted, but the page type is still
                // saved and function instances still updated.
                if (oFunctionPageDefinition != null)
                {
                    oFunctionPageDefinition.Delete();
                }
                // persist changed to database
                oFunctionPageType.Save();
                PageDefinitionType.ClearCache();
                //update function instance
                ContentFunctionTypeManager.UpdateFunctionInstanceCategory(oFunctionPageType);

                Refresh();
            }
            catch (Exception exception)
            {
                logger.Error("while deleting page type", exception);
            }
        }
        private void actionButtons_Cancel(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Every field is cleared first, so an unknown ID leaves a blank form; Display in edit UI
        /// starts checked for new properties.
        /// </summary>
        public override void DataBind()
        {
            PageDefinition oFunctionPageDefinition = PageDefinition.Load(CurrentFunctionPropertyID);
            // clear content
            radioNoDefault.Checked = false;
            radioDefaultValue.Checked = false;
            radioInheritsValue.Checked = false;
            txtName.Text = "";
            txtEditHeading.Text = "";
            txtHelpText.Text = "";
            txtDefaultValue.Text = "";
            cbSearchable.Checked = false;
            cbValueEntered.Checked = false;
            cbUniqueValuePerLang.Checked = false;
            cbDisplayEditUI.Checked = true;

            if (oFunctionPageDefinition != null)
            {
                txtName.Text = oFunctionPageDefinition.Name;
                txtEditHeading.Text = oFunctionPageDefinition.EditCaption;
                txtHelpText.Text = oFunctionPageDefinition.HelpText;

                // A default value type outside these three cases leaves all three radios
                // unchecked.
                switch (oFunctionPageDefinition.DefaultValueType)
                {
                    case DefaultValueType.None:
                        radioNoDefault.Checked = true;
                        txtDefaultValue.Text = ""; 
                        break;
                    case DefaultValueType.Inherit :
                        radioInheritsValue.Checked = true;
                        txtDefaultValue.Text = ""; 
                        break;
                    case DefaultValueType.Value :
                        radioDefaultValue.Checked = true;
                        txtDefaultValue.Text = oFunctionPageDefinition.DefaultValue; 
                        break;
                }
                
                cbSearchable.Checked = oFunctionPageDefinition.Searchable;
                cbValueEntered.Checked = oFunctionPageDefinition.Required;
                cbUniqueValuePerLang.Checked = oFunctionPageDefinition.LanguageSpecific;
                cbDisplayEditUI.Checked = oFunctionPageDefinition.DisplayEditUI;

                // Depends on PopulateFunctionProperty having filled the list in Page_Load; a type
                // excluded from the list leaves the selection unchanged.
                var PageDefinitionTypeItem = cmbFunctionProperty.Items.FindByValue(oFunctionPageDefinition.Type.ID.ToString());
                if (PageDefinitionTypeItem != null)
                {
                    cmbFunctionProperty.SelectedIndex = cmbFunctionProperty.Items.IndexOf(PageDefinitionTypeItem);
                }

                // Delete is enabled only when an existing definition was loaded, overriding the
                // value set in Page_Load.
                actionButtons.DeleteEnabled = true;
            }
            else
            {
                // An ID that loads no definition is reset to 0, so the next Save adds a new
                // property.
                CurrentFunctionPropertyID = 0;
                if (cmbFunctionProperty.Items.Count > 0)
                {
                    cmbFunctionProperty.SelectedIndex = 0;
                }
            }

            base.DataBind();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Null when the base class reference is not a FunctionTypeProperties, in which case
        /// Refresh does nothing.
        /// </summary>
        protected FunctionTypeProperties FunctionTypeProperties
        {
            get { return this.FunctionTypeControlRef as FunctionTypeProperties; }
        }

        /// <summary>
        /// Rebinds the property list, hides this control's parent container and shows the add
        /// button found through the grandparent.
        /// </summary>
        protected void Refresh()
        {
            //Update function type properties
            if (this.FunctionTypeProperties != null)
            {
                this.FunctionTypeProperties.DataBind();

                //Hide add form and display changes
                this.Parent.Visible = false;
                //Replace to new container
                this.Parent.Parent.FindControl("btnAddFunctionProperty").Visible = true;
            }
        }

        #endregion

        #endregion
    }
}
