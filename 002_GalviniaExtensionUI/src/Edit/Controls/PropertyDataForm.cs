/*
 * Builds a tabbed editing form for an EPiServer PropertyDataCollection, with an optional read-only
 * column taken from a second collection for comparing language branches. CreateChildControls
 * requires an EPiServer PageBase. It loads two fixed tabs, "Content" and "Advanced", sorts
 * properties into the matching groups and hides a few special fields. It then builds one HTML
 * table per tab that the current page's access list allows; each table holds caption and edit
 * controls made by the property control factory. Afterwards every IPropertyControl in the tree
 * gets SetupControl, and pre-render disables either all input or only non-language-specific
 * properties. Data must be set before child controls are created; while it is null nothing is
 * built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.UI.Edit.Controls
{
	[DefaultProperty("Text"), ToolboxData("<{0}:PropertyDataForm runat=server></{0}:PropertyDataForm>")]
	public partial class PropertyDataForm : WebControl, INamingContainer
	{
		#region Private members

		// To be set externally, but loaded default in OnInit
		private ITemplate _captionTemplate;
		/// <summary>
		/// Filled with the two fixed tab definitions during child-control creation; read by
		/// CreateChildControls to decide which tables to build.
		/// </summary>
		private EPiServer.DataAbstraction.TabDefinitionCollection _tabs;
		private EPiServer.Core.PropertyDataCollection _compareToData;

		/// <summary>
		/// Index 0 ("Content") selects _ContentProperties in CreateTabContent; every other tab name
		/// selects _AdvancedProperties.
		/// </summary>
		private string[] _specialTabNames;
		/// <summary>
		/// Buckets filled by FilterProperties; only properties placed here can appear on a tab.
		/// </summary>
		private EPiServer.Core.PropertyDataCollection _ContentProperties;
		private EPiServer.Core.PropertyDataCollection _AdvancedProperties;

		//if true Tabs is loaded with Content and Advanced tabs otherwise a list of tabs must be 
		//provided through the Tabs property.
		private bool _autoLoadTabs;
		/// <summary>
		/// Cached as PageBase on first use; a page of any other type makes child-control creation
		/// throw.
		/// </summary>
		private EPiServer.PageBase _page;
		private EPiServer.Core.PropertyDataCollection _data;

		#endregion

		#region Properties

		/// <summary>
		/// Read-only, and empty until child controls have been created.
		/// </summary>
		[Bindable(true), Category("Information"), DefaultValue("")]
		public EPiServer.DataAbstraction.TabDefinitionCollection Tabs
		{
			get { return _tabs; }
		}

		[Category("Information"), DefaultValue("")]
		[Bindable(true)]
		public virtual EPiServer.Core.PropertyDataCollection Data
		{
			get { return _data; }
			set { _data = value; }
		}

		/// <summary>
		/// When set, each tab table gets a language header row and a disabled third column with the
		/// matching property from this collection.
		/// </summary>
		[Bindable(true), DefaultValue("")]
		[Category("Information")]
		public virtual EPiServer.Core.PropertyDataCollection CompareToData
		{
			get 
			{ 
				return _compareToData; 
			}
			set { _compareToData = value; }
		}

		/// <summary>
		/// When set, it is instantiated once per caption into a PropertyTemplateContainer bound to
		/// that property, replacing the default label.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(EPiServer.Web.WebControls.PropertyTemplateContainer))]
		[Bindable(true), Category("Information"), DefaultValue("")]
		public ITemplate CaptionTemplate
		{
			get{ return _captionTemplate; }
			set{ _captionTemplate = value; }
		}

		/// <summary>
		/// Takes precedence over DisableNonLanguageSpecific: in OnPreRender only one of the two is
		/// applied.
		/// </summary>
		private bool _disableInputFields;
		public bool DisableInputFields
		{
			get { return _disableInputFields; }
			set { _disableInputFields = value; }
		}

		private bool _showLanguageIndication;
		public bool ShowLanguageIndication
		{
			get{ return _showLanguageIndication; }
			set{ _showLanguageIndication = value; }
		}

		// To use dynamic properties when creating new pages
		private bool _editDynamicProperties;
		public bool EditDynamicProperties
		{
			get	{ return _editDynamicProperties; }
			set { _editDynamicProperties = value; }
		}

		/// <summary>
		/// Besides disabling shared properties at pre-render, this also makes rows use copies of
		/// those properties, gives captions the disabled style and adds the master branch to the
		/// icon text.
		/// </summary>
		private bool _disableNonLanguageSpecific;
		public bool DisableNonLanguageSpecific
		{
			get{ return _disableNonLanguageSpecific; }
			set{ _disableNonLanguageSpecific = value; }
		}

		#endregion

		#region Constructor

		public PropertyDataForm()
		{
			_specialTabNames = new string[] { "Content", "Advanced" };
			_ContentProperties = new EPiServer.Core.PropertyDataCollection();
			_AdvancedProperties = new EPiServer.Core.PropertyDataCollection();
			_autoLoadTabs = true;

			_tabs = new EPiServer.DataAbstraction.TabDefinitionCollection();
			_data = null;
			_page = null;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns null when the branch has no icon path, so callers add no image; otherwise the
		/// result is a 15 by 15 icon with the branch name as alt text.
		/// </summary>
		private HtmlImage GenerateLanguageSpecificImage(EPiServer.DataAbstraction.LanguageBranch languageBranch)
		{
			if (languageBranch.SystemIconPath == null) { return null;}
			
			HtmlImage imgLanguage = new HtmlImage();
			imgLanguage.Height = 15;
			imgLanguage.Width = 15;
			imgLanguage.Align = "absmiddle";
			imgLanguage.Attributes["hspace"] = "2";
			imgLanguage.Alt = languageBranch.Name;
			imgLanguage.Src = languageBranch.SystemIconPath;
			imgLanguage.Style["margin-right"] = "3px";

			return imgLanguage;
		}

		/// <summary>
		/// Returns null when the property is missing or holds no value; otherwise its value is read
		/// as the language branch ID to load.
		/// </summary>
		private EPiServer.DataAbstraction.LanguageBranch GetLanguageBranch(EPiServer.Core.PropertyData languageBranchProperty)
		{
			// Load language branch
			EPiServer.DataAbstraction.LanguageBranch language = null;
			if (languageBranchProperty != null && languageBranchProperty.IsNull == false)
				language = EPiServer.DataAbstraction.LanguageBranch.Load((string)languageBranchProperty.Value);

			return language;
		}

		/// <summary>
		/// Each EPiServer Property control first creates its controls and is then disabled as a
		/// whole if its inner property is not language-specific. Other controls are searched
		/// recursively, but the search does not go below a Property control.
		/// </summary>
		private void DisableNonLanguageSpecificProperty(Control control)
		{
			foreach (Control child in control.Controls)
			{
				if (child is EPiServer.Web.WebControls.Property)
				{
					((EPiServer.Web.WebControls.Property)child).EnsurePropertyControlsCreated();

					if (((EPiServer.Web.WebControls.Property)child).InnerProperty.IsLanguageSpecific == false)
					{
						DisableInput(child);
					}
				}
				else 
					DisableNonLanguageSpecificProperty(child);
			}
		}

		/// <summary>
		/// Turns off the control and every web or HTML control below it.
		/// </summary>
		internal static void DisableInput(Control control)
		{
			// WebControls are switched off with Enabled and HTML controls with Disabled. The
			// recursion continues into the children of every control, including plain controls
			// that are neither kind.
			if (control is WebControl)
				((WebControl)control).Enabled = false;
			else if (control is HtmlControl)
				((HtmlControl)control).Disabled = true;
			foreach (Control child in control.Controls)
				DisableInput(child);
		}

		/// <summary>
		/// Header cell holding the branch icon, when one exists, followed by the branch name in
		/// small text.
		/// </summary>
		private HtmlTableCell CreateLanguageHeaderCell(EPiServer.DataAbstraction.LanguageBranch branch)
		{
			HtmlTableCell cell = new HtmlTableCell();

			HtmlImage language = GenerateLanguageSpecificImage(branch);
			if (language != null) cell.Controls.Add(language);

			Label name = new Label();
			name.Text = branch.Name;
			name.Style["font-size"] = "11px";
			name.Style["font-weight"] = "500";
			cell.Controls.Add(name);

			return cell;
		}

		/// <summary>
		/// Keeps only properties with DisplayEditUI. PageStartPublish and PageStopPublish go to
		/// Advanced. A property on the "Extension" tab goes to Content only when its page
		/// definition loads and is not an extension function property. Anything else, for example a
		/// property on another tab, is left out of both groups.
		/// </summary>
		private void FilterProperties()
		{
			List<string> advancedProperties = new List<string>(new string[] { "PageStartPublish", "PageStopPublish" });
			var extensionTabDefinition = EPiServer.DataAbstraction.TabDefinition.Load("Extension");
			foreach (var key in _data.Keys)
			{
				var prop = _data.Get((string)key);
				if (prop.DisplayEditUI)
				{
					if (advancedProperties.Contains(prop.Name))
					{
						_AdvancedProperties.Add(prop);
					}
					else if (prop.OwnerTab == extensionTabDefinition.ID)
					{
						var pageDefinition = EPiServer.DataAbstraction.PageDefinition.Load(prop.PageDefinitionID);
						if (pageDefinition != null && !Controllers.ContentFunctionTypeManager.IsExtensionFunctionProperty(pageDefinition))
							_ContentProperties.Add(prop);
					}
				}
			}
		}

		/// <summary>
		/// Returns the table for one tab, or null when no property passed the filters, so the
		/// caller skips that tab.
		/// </summary>
		private HtmlTable CreateTabContent(EPiServer.DataAbstraction.TabDefinition tab)
		{
			HtmlTable table = new HtmlTable();

			

			// Get master language branch
			EPiServer.DataAbstraction.LanguageBranch masterLanguageBranch = GetLanguageBranch(_data["PageLanguageBranch"]);
			EPiServer.DataAbstraction.LanguageBranch slaveLanguageBranch = null;

			if (_compareToData != null)
			{
				// insert header row with flags to indicate each languagebranch
				HtmlTableRow headerRow = new HtmlTableRow();
				// Leaves the caption column empty in the header, so the two branch headers line up
				// above the value columns.
				headerRow.Cells.Add(new HtmlTableCell()); // create empty cell in columns without values
				
				// master language branch
				headerRow.Cells.Add(CreateLanguageHeaderCell(masterLanguageBranch));

				// load slave language branch
				slaveLanguageBranch = GetLanguageBranch(_compareToData["PageLanguageBranch"]);
				headerRow.Cells.Add(CreateLanguageHeaderCell(slaveLanguageBranch));

				table.Rows.Add(headerRow);
			}
			bool contentGenerated = false;

			EPiServer.Core.PropertyDataCollection propsToHandle;

			if (tab.Name == _specialTabNames[0])
			{
				propsToHandle = _ContentProperties;
			}
			else
			{
				propsToHandle = _AdvancedProperties;
			}


			for (int i = 0; i < propsToHandle.Count; i++)
			{
				EPiServer.Core.PropertyData prop = propsToHandle[i];

				// if language branch exists, we may not handle common properties if not requested (special case when copying page between languages)
				if (DisableNonLanguageSpecific && prop.IsLanguageSpecific == false)
				{
					// Works on a copy, so the control and the resets below act on it rather than
					// on the instance held in the collection.
					prop = prop.Copy();
				}
				// handle accordingly if property editDynamicProperties false and prop dynamic
				if (prop.IsDynamicProperty && EditDynamicProperties == false)
				{
					// When dynamic properties are not being edited, a dynamic property that is not
					// plain property data is skipped. Otherwise it is shown empty and marked
					// unmodified, so an inherited value is not saved back as the page's own.
					if (!prop.IsPropertyData)
						continue;
					prop.Value = null;
					prop.IsModified = false;
				}
				// handle accordingly if property editDynamicProperties true and prop not dynamic
				else if (!prop.IsDynamicProperty && EditDynamicProperties == true)
				{
					// In dynamic-property editing mode, ordinary properties are left out entirely.
					continue;
				}
				// Set once any property passes the filters, even if the factory later returns no
				// control for it.
				contentGenerated = true;

				EPiServer.Core.IPropertyControl propControl = SetupPropertyControl(prop, _data);

				if (propControl != null && propControl.DisplayEditUI)
				{
					// Show hide Property
					HtmlTableRow contentRow = new HtmlTableRow();

					// Create Property cell and content of it
					HtmlTableCell contentCell = new HtmlTableCell();
					HtmlTableCell captionCell = new HtmlTableCell();
					if (prop.IsDynamicProperty && EditDynamicProperties)
						contentCell.Attributes.Add("Class", "epitablecell");

					// A non-dynamic boolean keeps an empty caption cell; its caption is placed
					// next to the checkbox in the content cell further down.
					if (!(prop is EPiServer.Core.PropertyBoolean) || prop.IsDynamicProperty)
					{
						captionCell = BuildCaptionCell(prop);
					}

					contentRow.Attributes.Add("ID", prop.Name + "Row");

					EPiServer.Core.TableRowLayout layout = propControl.RowLayout;

					contentCell.Controls.Add((Control)propControl);
					((Control)propControl).ID = prop.Name;

					// Wide layout puts the caption on its own row spanning two columns and the
					// control on the next row, also spanning two. For a property named Title,
					// these rows are labeled TitleRow1 and TitleRow2.
					if (layout == EPiServer.Core.TableRowLayout.Wide)
					{
						// Accross two rows
						contentCell.ColSpan = 2;
						captionCell.ColSpan = 2;

						// Removes the dynamic-property class from a wide caption, so only the
						// content row keeps that styling.
						string classType = captionCell.Attributes["Class"];
						if (!String.IsNullOrEmpty(classType) && String.Compare(classType, "epitablecell", System.StringComparison.InvariantCultureIgnoreCase) == 0)
							captionCell.Attributes.Remove("Class");

						contentRow.Attributes.Add("ID", prop.Name + "Row1");
						contentRow.Controls.Add(captionCell);
						table.Controls.Add(contentRow);

						// Create next row
						contentRow = new HtmlTableRow();
						contentRow.Attributes.Add("ID", prop.Name + "Row2");
					}
					else
					{
						contentRow.Controls.Add(captionCell);
					}

					// Make sure CheckBox have a caption cell
					if (prop is EPiServer.Core.PropertyBoolean && !prop.IsDynamicProperty)
					{
						// Takes the first child of a freshly built caption cell, which is either
						// the label or the template container.
						contentCell.Controls.Add(BuildCaptionCell(prop).Controls[0]);
					}

					// Add an image for language property, only add one of the cells
					if (ShowLanguageIndication && prop.IsLanguageSpecific == false && !prop.IsDynamicProperty)
					{
						if (prop is EPiServer.Core.PropertyBoolean)
						{
							contentCell.Controls.Add(GenerateCommonImage());
						}
						else
						{
							captionCell.Controls.Add(GenerateCommonImage());
						}
					}

					contentRow.Controls.Add(contentCell);

					table.Rows.Add(contentRow);

					// A compare cell with a disabled, edit-mode Property control is added only
					// when the compare collection has a property of the same name; otherwise the
					// row has no third cell.
					if (_compareToData != null)
					{
						EPiServer.Core.PropertyData compareToProperty = _compareToData[prop.Name];
						if (compareToProperty != null)
						{
							HtmlTableCell compareCell = new HtmlTableCell();

							EPiServer.Web.WebControls.Property compareControl = new EPiServer.Web.WebControls.Property(compareToProperty);
							compareControl.EditMode = true;

							compareCell.Controls.Add(compareControl);

							compareControl.Enabled = false;
							contentRow.Controls.Add(compareCell);
						}
					}
				}
			}

			// no properties to show, return null
			if (contentGenerated == false)
				return null;
			return table;
		}

		private HtmlImage GenerateCommonImage()
		{
			HtmlImage img = new HtmlImage();

			// Uses the theme's language property icon; the alt text depends on whether shared
			// properties are being locked.
			img.Src = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(this.Page, "Tools/LanguageProperty.gif");

			img.Align = "absmiddle";
			
			if (DisableNonLanguageSpecific)
			{
				// Name
				img.Alt = Globalization.TranslateText("/system/editutil/languagecommonpropertyicontooltiptranslation", false);

				// Add master language branch
				EPiServer.Core.PropertyData oMasterLanguageBranch = _data["PageMasterLanguageBranch"];

				// When locking shared properties, the alt text ends with the master branch name in
				// brackets, for example "text (English)".
				if (oMasterLanguageBranch != null)
				{
					EPiServer.DataAbstraction.LanguageBranch languageBranch =
						EPiServer.DataAbstraction.LanguageBranch.Load(oMasterLanguageBranch.Value.ToString());

					img.Alt = img.Alt + " (" + languageBranch.Name + ")";
				}

				return img;
			}

			img.Alt = Globalization.TranslateText("/system/editutil/languagecommonpropertyicontooltiporiginal", false);
			return img;
		}

		/// <summary>
		/// Chooses the caption class: "epitablecell" for a dynamic property in dynamic editing
		/// mode, otherwise the disabled or normal caption class depending on whether the property
		/// is a locked shared one.
		/// </summary>
		private HtmlTableCell BuildCaptionCell(EPiServer.Core.PropertyData prop)
		{
			HtmlTableCell caption = new HtmlTableCell();

			if (DisableNonLanguageSpecific && prop.IsLanguageSpecific == false)
			{
				caption.Attributes.Add("Class", prop.IsDynamicProperty && EditDynamicProperties ? "epitablecell" : "EP-tableDisabledCaptionCell");
			}
			else
			{
				caption.Attributes.Add("Class", prop.IsDynamicProperty && EditDynamicProperties ? "epitablecell" : "EP-tableCaptionCell");
			}

			caption.VAlign = "top";

			if (_captionTemplate != null)
			{
				EPiServer.Web.WebControls.PropertyTemplateContainer container = new EPiServer.Web.WebControls.PropertyTemplateContainer(prop);
				_captionTemplate.InstantiateIn(container);
				caption.Controls.Add(container);
				return caption;
			}
			else
			{
				// The default caption shows the translated display name, HTML-encoded, with the
				// translated description as its tooltip.
				Label lbl = new Label();
				lbl.ToolTip = prop.TranslateDescription();
				lbl.Text = prop.TranslateDisplayName().ToHtmlEncoded();

				caption.Controls.Add(lbl);
				return caption;
			}
		}

		private HtmlTableCell BuildLanguageIndicatorCell()
		{
			HtmlTableCell c = new HtmlTableCell(); 
			HtmlImage img = GenerateCommonImage();
			c.Controls.Add(img);
			return c;
		}

		/// <summary>
		/// Runs when the placeholder initialises. With view state off, it drops child state already
		/// loaded, so a repeated data bind starts clean.
		/// </summary>
		private void ChildrenLoaded(object sender, EventArgs e)
		{
			// to remove viewstate-data already applied in page-collection
			// if databinding page again (user may have tried again, this time it might be ok)
			if (EnableViewState == false)
				ClearChildViewState();
		}

		/// <summary>
		/// Creates tabs with IDs 0 and 1 that require Edit access. The IDs feed the table and tab
		/// control IDs in CreateChildControls.
		/// </summary>
		private void LoadTabHeaders()
		{
			int i = 0;
			foreach (string tabName in _specialTabNames)
			{
				EPiServer.DataAbstraction.TabDefinition tab =
					new EPiServer.DataAbstraction.TabDefinition(i++, tabName, EPiServer.Security.AccessLevel.Edit, 0, true);

				_tabs.Add(tab);
			}
		}

		/// <summary>
		/// Order matters: the page check, then the tab headers, then the property buckets that
		/// CreateTabContent reads. It throws when the page is not a PageBase or no tabs exist.
		/// </summary>
		private void SetupForCreateChildControls()
		{
			if( _page == null ) {
				_page = Page as EPiServer.PageBase;

				if( _page == null ) {
					throw new ArgumentNullException( "Page", "Parent page does not derive from EPiServer.PageBase" );
				}
			}

			if ( _autoLoadTabs ) {
				LoadTabHeaders();
			}

			// make sure some tabs are loaded
			if ( _tabs.Count == 0 ) {
				throw new ArgumentException( "No tabs defined, use AutoLoadTabs for automatic load or define TabInfoList manually", "TabInfoList" );
			}

			FilterProperties();
		}

		/// <summary>
		/// Hides PageChangedOnPublish when the current page is pending publish, and always hides
		/// PageExternalURL and PageChangedOnPublish in the compare collection.
		/// </summary>
		private void HideSpecialFields()
		{
			EPiServer.Core.PropertyData oChangedOnPublish;
			if( _page.CurrentPage.PendingPublish ) {
				oChangedOnPublish = _data[ "PageChangedOnPublish" ];
				if( oChangedOnPublish != null ) {
					oChangedOnPublish.DisplayEditUI = false;
				}
			}

			if( _compareToData != null ) {
				EPiServer.Core.PropertyData prop = _compareToData[ "PageExternalURL" ];
				if( prop != null ) {
					prop.DisplayEditUI = false;
				}
				oChangedOnPublish = _compareToData["PageChangedOnPublish"];
				if ( oChangedOnPublish != null ) {
					oChangedOnPublish.DisplayEditUI = false;
				}
			}
		}

		#endregion

		#region Methods

		#region CreateChildControls

		/// <summary>
		/// When the compare setting differs from the previous request, the column layout changes,
		/// so saved child state would not match the new controls and is cleared.
		/// </summary>
		protected override void CreateChildControls()
		{
			// if renderedt for compare-using,the controls must be regenerated and cannot reuse from viewstate
			if ( this.ViewState["IsRenderingWithCompareData"] != null && (bool)this.ViewState["IsRenderingWithCompareData"] != (_compareToData != null)) {
				this.ClearChildViewState();
			}
			this.ViewState["IsRenderingWithCompareData"] = (_compareToData != null);

			if (_data != null) {
				SetupForCreateChildControls();
				HideSpecialFields();

				// Create tabstrip
				EPiServer.UI.WebControls.TabStrip tabs = new EPiServer.UI.WebControls.TabStrip();
				// Create table holding the body
				Panel tableBodies = new Panel();
				// create parent control and container
				PlaceHolder _placeHolder = new PlaceHolder();

				// Child IDs derive from this control's ID; with ID "Form" they become FormBody,
				// FormTab, FormTab0, FormBody0 and so on.
				tableBodies.ID = this.ID + "Body";

				tabs.GeneratesPostBack = false;
				tabs.ID = this.ID + "Tab";
				// Pointing the strip at the bodies panel lets tabs switch on the client without a
				// postback.
				tabs.TargetID = tableBodies.UniqueID;

				// add tabs and bodies to tabstrip
				_placeHolder.Controls.Add(tabs);
				Literal spacer = new Literal();
				spacer.Text = "<br /><br />";
				_placeHolder.Controls.Add(spacer);
				_placeHolder.Controls.Add(tableBodies);

				foreach (EPiServer.DataAbstraction.TabDefinition tab in _tabs) {
					// A tab requiring no access is always shown; otherwise the current page's
					// access list must grant the required level, which is Edit for the fixed tabs.
					if ((tab.RequiredAccess <= 0) || (((EPiServer.PageBase)Page).CurrentPage.ACL.QueryDistinctAccess(tab.RequiredAccess))) {
						HtmlTable tabContent = CreateTabContent(tab);

						if (tabContent != null) {
							tabContent.CellSpacing = 0;
							tabContent.ID = this.ID + "Body" + tab.ID.ToString();

							EPiServer.UI.WebControls.Tab uiTab = new EPiServer.UI.WebControls.Tab();
							uiTab.Text = tab.LocalizedName;
							uiTab.ID = this.ID + "Tab" + tab.ID.ToString();
							uiTab.Sticky = true;
							uiTab.Visible = true;
							tabs.Controls.Add(uiTab);

							tableBodies.Controls.Add(tabContent);
						}
					}
				}

				// call to let all children be loaded
				_placeHolder.Init += new EventHandler(ChildrenLoaded);
				Controls.Add(_placeHolder);
				// Runs only after all tables exist, so every property control in the tree is set
				// up.
				SetupPropertyControls(this);
			}
		}

		#endregion

		#region SetupPropertyControl

		// To softly find a control for a prop (one control - all new controls uses this)
		protected virtual EPiServer.Core.IPropertyControl SetupPropertyControl(EPiServer.Core.PropertyData property, EPiServer.Core.PropertyDataCollection properties)
		{
			// A null result means the property type has no edit control; CreateTabContent then
			// adds no row for it.
			EPiServer.Core.IPropertyControl propertyControl = EPiServer.Core.PropertyControlClassFactory.Instance.CreatePropertyControl(property);
			if (propertyControl != null)
			{
				propertyControl.PropertyData = property;
				propertyControl.Properties = properties;
				propertyControl.RenderType = EPiServer.Core.RenderType.OnPageEdit;
			}
			return propertyControl;
		}

		#endregion

		#region SetPropertyControls

		/// <summary>
		/// The recursion also continues into property controls, so nested property controls are set
		/// up too.
		/// </summary>
		protected virtual void SetupPropertyControls(Control control)
		{
			foreach (Control childControl in control.Controls)
			{
				if (childControl is EPiServer.Core.IPropertyControl)
				{
					((EPiServer.Core.IPropertyControl)childControl).SetupControl();
				}
				SetupPropertyControls(childControl);
			}
		}

		#endregion

		#region Pre-/Render

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Ensures the tree is built before disabling, because the disable walks act only on
			// controls that already exist.
			EnsureChildControls();

			if (_disableInputFields)
			{
				DisableInput(this);
			}
			else if (_disableNonLanguageSpecific == true)
			{
				DisableNonLanguageSpecificProperty(this);
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			EnsureChildControls();
			RenderChildren(output);
		}

		/// <summary>
		/// Builds child controls before the base binding, so binding expressions inside them are
		/// evaluated.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			EnsureChildControls();

			base.OnDataBinding(e);
		}
		#endregion

		#endregion

	}
}
