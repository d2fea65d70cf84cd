/*
 * Builds an edit form as a table of property controls, with one row or a pair of rows per property
 * in RenderedProperties, and hands each control the full Properties collection. Child controls are
 * created lazily. CreateChildControls is reached through EnsureChildControls from PreRender,
 * Render or DataBinding. It builds the table with CreatePropertyControls, then calls SetupControl
 * on every property control in the tree. EditDynamicProperties decides which properties appear,
 * ShowLanguageIndication marks shared properties with an icon, and DisableInputFields disables all
 * inputs before rendering. The hosting page must derive from PageBase.
 */
using System;
using System.Security.Permissions;
using Galvinia.Extension.Common;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Web;
using EPiServer.Web.PageExtensions;

namespace Galvinia.Extension.UI.Edit.Controls
{
    internal partial class PropertyDataFormFactory: WebControl, INamingContainer
    {

        public PropertyDataFormFactory() 
        {
            this._renderedProperties = null;
            this._allProperties = null;
            this._page = null;
        }

        /// <summary>
        /// Properties that get rows; while this is null, no child controls are built.
        /// </summary>
        public virtual PropertyDataCollection RenderedProperties
        {
            get 
            {
                return this._renderedProperties;
            }
            set 
            {
                this._renderedProperties = value;
            }
        }

        /// <summary>
        /// Full collection passed to every property control as context, and it may hold more than
        /// RenderedProperties.
        /// </summary>
        public virtual PropertyDataCollection Properties
        {
            get 
            {
                return this._allProperties;
            }
            set 
            {
                this._allProperties = value;
            }
        }



        /// <summary>
        /// Read in OnPreRender, so it can be changed up to that point; when true, every input in
        /// the form is disabled.
        /// </summary>
        public bool DisableInputFields 
        {
            get 
            {
                return this._disableInputFields;
            }
            set 
            {
                this._disableInputFields = value;
            }
        }

        /// <summary>
        /// When true, captions of properties that are neither language-specific nor dynamic get the
        /// common-property icon.
        /// </summary>
        public bool ShowLanguageIndication
        {
            get 
            {
                return this._showLanguageIndication;
            }
            set 
            {
                this._showLanguageIndication = value;
            }
        }

        /// <summary>
        /// True shows only dynamic properties. False shows the others and resets dynamic properties
        /// that are property data.
        /// </summary>
        public bool EditDynamicProperties
        {
            get 
            {
                return this._editDynamicProperties;
            }
            set 
            {
                this._editDynamicProperties = value;
            }
        }

        private HtmlImage GenerateLanguageSpecificImage(LanguageBranch languageBranch) {
            // A branch without a system icon gets no image, so callers must handle the null.
            if (languageBranch.SystemIconPath == null) {
                return null;
            }
            HtmlImage image = new HtmlImage();
            image.Height = 15;
            image.Width = 15;
            image.Align = "absmiddle";
            image.Attributes["hspace"] = "2";
            image.Alt = languageBranch.Name;
            image.Src = languageBranch.SystemIconPath;
            image.Style["margin-right"] = "3px";
            return image;
        }

        private LanguageBranch GetLanguageBranch(PropertyData languageBranchProperty) 
        {
            LanguageBranch languageBranch = null;
            // A missing or null property gives null; otherwise the value is read as a language
            // branch key string.
            if (languageBranchProperty != null && !languageBranchProperty.IsNull) 
            {
                languageBranch = LanguageBranch.Load((string)languageBranchProperty.Value);
            }
            return languageBranch;
        }

        private void DisableNonLanguageSpecificProperty(Control control) 
        {
            // Recurses through containers but not into Property controls. Each Property has its
            // controls created first, because its InnerProperty decides whether it is disabled.
            foreach (Control child in control.Controls) 
            {
                if (child is Property) 
                {
                    ((Property)child).EnsurePropertyControlsCreated();
                    if (!((Property)child).InnerProperty.IsLanguageSpecific) 
                    {
                        PropertyDataForm.DisableInput(child);
                    }
                }
                else 
                {
                    this.DisableNonLanguageSpecificProperty(child);
                }
            }
        }

        /// <summary>
        /// The icon is optional, and the branch name is always added as a small label after it.
        /// </summary>
        private HtmlTableCell CreateLanguageHeaderCell(LanguageBranch branch) 
        {
            HtmlTableCell cell = new HtmlTableCell();
            HtmlImage image = this.GenerateLanguageSpecificImage(branch);
            if (image != null) 
            {
                cell.Controls.Add(image);
            }
            Label text = new Label();
            text.Text = branch.Name;
            text.Style["font-size"] = "11px";
            text.Style["font-weight"] = "500";
            cell.Controls.Add(text);
            return cell;
        }

        private HtmlTable CreatePropertyControls() 
        {
            HtmlTable propertiesTable = new HtmlTable();
            propertiesTable.Attributes.Add("class", "epi-formLayout");

            this.GetLanguageBranch(this.Properties["PageLanguageBranch"]);
            bool areSomePropertiesRendered = false;
            
            for (int i = 0; i < this._renderedProperties.Count; i++) 
            {
                PropertyData property = this._renderedProperties[i];

                // Outside dynamic mode, a dynamic property that is not property data is skipped.
                // One that is property data gets a null value and is marked unmodified before it
                // is shown. In dynamic mode, ordinary properties are skipped.
                if (property.IsDynamicProperty && !EditDynamicProperties)
                {
                    if (!property.IsPropertyData)
                    {
                        continue;
                    }
                    else
                    {
                        property.Value = null;
                        property.IsModified = false;
                    }

                }
                else if (!property.IsDynamicProperty && EditDynamicProperties)
                {
                    continue;
                }

                // This is set once a property passes the filter, even if the property then yields
                // no control or hides its edit UI, so an empty table can still be returned.
                areSomePropertiesRendered = true;
                IPropertyControl control = this.SetupPropertyControl(property, this.Properties);
                if (control != null && control.DisplayEditUI) 
                {
                    HtmlTableRow row = new HtmlTableRow();
                    HtmlTableCell inputCell = new HtmlTableCell();
                    HtmlTableCell captionCell = new HtmlTableCell();

                    if (property.IsDynamicProperty && EditDynamicProperties)
                    {
                        inputCell.Attributes.Add("class", "epitablecell");
                    }

                    // Dynamic properties keep a bare caption cell without text, so every row keeps
                    // the same two-cell layout.
                    if (!property.IsDynamicProperty)
                    {
                        captionCell = this.BuildCaptionCell(property);
                    }
                    row.Attributes.Add("ID", (property.Name + "Row"));
                    TableRowLayout layout = control.RowLayout;
                    Control originControl = (Control)control;
                    originControl.ID = property.Name;
                    inputCell.Controls.Add(originControl);

                    // Wide controls put the caption on its own row spanning both columns and the
                    // input on a second row with a Row2-suffixed ID. Normal controls place caption
                    // and input side by side in one row.
                    if (layout == TableRowLayout.Wide) 
                    {
                        inputCell.ColSpan = 2;
                        captionCell.ColSpan = 2;

                        string cssClasses = captionCell.Attributes["class"];
                        if ((!string.IsNullOrEmpty(cssClasses)) 
                            && (string.Compare(cssClasses, "epitablecell", StringComparison.InvariantCultureIgnoreCase) == 0)) 
                        {
                            captionCell.Attributes.Remove("class");
                        }
                        row.Attributes.Add("ID", (property.Name + "Row1"));

                        row.Controls.Add(captionCell);
                       
                        propertiesTable.Controls.Add(row);
                        row = new HtmlTableRow();
                        row.Attributes.Add("ID", (property.Name + "Row2"));
                    }
                    else 
                    {
                        row.Controls.Add(captionCell);
                    }

                    // The common-property icon goes into the caption cell, after the caption text.
                    if (this._showLanguageIndication && !property.IsLanguageSpecific && !property.IsDynamicProperty) 
                    {
                        captionCell.Controls.Add(this.GenerateCommonImage());
                    }

                    row.Controls.Add(inputCell);
                    propertiesTable.Rows.Add(row);
                }
            }
            // Null tells CreateChildControls to add no table when every property was filtered out.
            if (!areSomePropertiesRendered)
            {
                return null;
            }
            return propertiesTable;
        }

        private HtmlImage GenerateCommonImage()
        {
            // Image path comes from the page's theme, and the tooltip text from a translation key.
            return new HtmlImage { Src = ThemeUtility.GetImageThemeUrl(this.Page, "Tools/LanguageProperty.gif"), Align = "absmiddle", Alt = Globalization.TranslateText("/system/editutil/languagecommonpropertyicontooltiporiginal", false) };
        }

        private HtmlTableCell BuildCaptionCell(PropertyData prop)
        {
            HtmlTableCell cell = new HtmlTableCell();
            
            cell.Attributes.Add("class",
                prop.IsDynamicProperty && EditDynamicProperties ? "epitablecell" : "EP-tableCaptionCell");
            cell.VAlign = "top";
            Label text = new Label();
            text.ToolTip = prop.TranslateDescription();
            // The display name is HTML-encoded before it becomes label text, and the description
            // becomes the tooltip.
            text.Text = prop.TranslateDisplayName().ToHtmlEncoded();
            cell.Controls.Add(text);
            return cell;
        }

        private HtmlTableCell BuildLanguageIndicatorCell()
        {
            HtmlTableCell cell = new HtmlTableCell();
            HtmlImage image = this.GenerateCommonImage();
            cell.Controls.Add(image);
            return cell;
        }


        private void SetupForCreateChildControls() 
        {
            // Caches the hosting page on the first call and throws if the page is not a PageBase.
            if (this._page == null) 
            {
                this._page = this.Page as PageBase;
                if (this._page == null) 
                {
                    throw new ArgumentNullException("Page", "Parent page does not derive from EPiServer.PageBase");
                }
            }
        }

        protected override void CreateChildControls() 
        {
            // Nothing is built while RenderedProperties is null, and once children exist, a later
            // value is not picked up.
            if (this._renderedProperties != null) {
                this.SetupForCreateChildControls();
                Panel container = new Panel();
                container.ID = this.ID + "PropertyContainer";
                PlaceHolder renderedProperties = new PlaceHolder();
                renderedProperties.Controls.Add(container);

                HtmlTable table = this.CreatePropertyControls();
                if (table != null) {
                    table.CellSpacing = 0;
                    table.ID = this.ID + "PropertyTable";
                    container.Controls.Add(table);
                }
                // Hooked to the placeholder's Init, which runs as it joins the control tree below.
                renderedProperties.Init += this.ChildrenLoaded;

                this.Controls.Add(renderedProperties);

                // Runs after the table is in the tree, so SetupControl reaches controls whose
                // PropertyData, Properties and RenderType were already set in
                // SetupPropertyControl.
                this.SetupPropertyControls(this);
            }
        }

        protected virtual IPropertyControl SetupPropertyControl(PropertyData property, PropertyDataCollection properties) 
        {
            // The factory may return null for a property type, and CreatePropertyControls then
            // adds no row for it.
            IPropertyControl propertyControl = PropertyControlClassFactory.Instance.CreatePropertyControl(property);
            if (propertyControl != null) {
                propertyControl.PropertyData = property;
                propertyControl.Properties = properties;
                propertyControl.RenderType = RenderType.Edit;
            }
            return propertyControl;
        }

        protected virtual void SetupPropertyControls(Control control) 
        {
            // Descends into every child, property controls included, so nested property controls
            // are set up as well.
            foreach (Control child in control.Controls) 
            {
                if (child is IPropertyControl) 
                {
                    ((IPropertyControl)child).SetupControl();
                }
                SetupPropertyControls(child);
            }
        }

        protected override void OnPreRender(EventArgs e) 
        {
            base.OnPreRender(e);
            this.EnsureChildControls();
            if (this._disableInputFields) 
            {
                // Applied after the children are ensured, so every created input is reached.
                PropertyDataForm.DisableInput(this);
            }
        }

        protected override void Render(HtmlTextWriter output) 
        {
            // Renders only the children, so no outer tag of this WebControl appears in the output.
            this.EnsureChildControls();
            this.RenderChildren(output);
        }

        protected override void OnDataBinding(EventArgs e) 
        {
            this.EnsureChildControls();
            base.OnDataBinding(e);
        }

        private void ChildrenLoaded(object sender, EventArgs e) 
        {
            // With view state off for this control, the children's stored view state is dropped
            // once they are initialized.
            if (!this.EnableViewState) 
            {
                ClearChildViewState();
            }
        }

        private PropertyDataCollection _renderedProperties;
        private PropertyDataCollection _allProperties;

        private PageBase _page;
        private bool _editDynamicProperties;
        private bool _showLanguageIndication;
        private bool _disableInputFields;
    }
}
