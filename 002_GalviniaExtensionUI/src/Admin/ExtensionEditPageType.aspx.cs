/*
 * Admin page that creates or edits an EPiServer page type: its name, description, file name,
 * availability, sort order, which page types may be created beneath it, optional defaults for new
 * pages, and who holds Create access. PageTypeData lazily loads the type named by the typeId query
 * value, or starts a new one, and every handler works on that one cached instance. OnInit binds
 * the access control to the type's ACL, OnLoad fills the fields on the first request and rebuilds
 * the allowed-types checkbox table on every request, ApplyButton_Click validates and copies the
 * fields back before saving and redirecting, and DeleteButton_Click deletes the type or lists the
 * pages carried by the failure.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.PlugIn;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Web.WebControls;
using EPiServer.UI.WebControls;
using EPiServer.UI;
using EPiServer.Web.PageExtensions;

namespace Galvinia.Extension.UI.Admin
{
    public class ExtensionEditPageType : SystemPageBase
    {
        /// <summary>
        /// Null until PageTypeData first reads it; afterwards the same instance serves the whole
        /// request.
        /// </summary>
        private PageType _pageType;

        /// <summary>
        /// Both IDs are used to create the controls in CreateTypeAvailableList and to find them
        /// again in GetAllowedPageTypes, so the two must match.
        /// </summary>
        protected const string AllowedPageTypesTableId = "AllowedPageTypes";
        protected const string SelectAllBoxId = "SelectAllBox";

        protected EPiServer.UI.WebControls.TabStrip actionTab;
        protected Panel AllowedPageTypesPanel;
        protected EPiServer.UI.WebControls.ToolButton ApplyButton;
        protected EPiServer.Web.WebControls.InputPageReference ArchivePageLink;
        protected EPiServer.UI.WebControls.ToolButton CancelButton;
        protected EPiServer.Web.WebControls.InputSortOrder ChildOrderRule;
        protected EPiServer.Web.WebControls.InputFrame DefaultFrame;
        protected TextBox DefaultName;
        protected Panel DefaultSettings;
        protected EPiServer.UI.WebControls.ToolButton DeletePageTypeButton;
        protected RegularExpressionValidator FilePathValidator;
        protected EPiServer.UI.WebControls.RefreshFrame frameUpdater;
        protected Panel GeneralSettings;
        protected EPiServer.UI.WebControls.MembershipAccessLevel PageTypeAccess;
        protected CheckBox PageTypeAvailable;
        protected TextBox PageTypeDescription;
        protected TextBox PageTypeFileName;
        protected CheckBox PageTypeIsDefault;
        protected TextBox PageTypeName;
        protected RequiredFieldValidator PageTypeNameValidator;
        protected TextBox PageTypeSortOrder;
        protected RangeValidator PageTypeSortOrderNumeric;
        protected RequiredFieldValidator PageTypeSortOrderRequired;
        protected TextBox PeerOrder;
        protected CustomValidator PeerOrderValidator;
        protected EPiServer.Web.WebControls.InputTimeSpan StartPublishOffset;
        protected EPiServer.Web.WebControls.InputTimeSpan StopPublishOffset;
        protected ValidationSummary Summary;
        protected EPiServer.UI.WebControls.Tab Tab1;
        protected EPiServer.UI.WebControls.Tab Tab2;
        protected EPiServer.UI.WebControls.Tab Tab3;
        protected Panel TabView;
        protected EPiServer.UI.WebControls.ToolButton UserGroupAddButton;
        protected CheckBox VisibleInMenu;


        public ExtensionEditPageType()
            : base(0, LoadCurrentPage.OptionFlag)
        {
        }

        /// <summary>
        /// A missing or non-numeric typeId, such as "?typeId=abc", fails TryParse and yields a new
        /// unsaved PageType; a numeric id for which Load returns null raises EPiServerException
        /// instead.
        /// </summary>
        protected PageType PageTypeData
        {
            get
            {
                int typeId = 0;
                if (_pageType == null)
                {
                    if (int.TryParse(Request.QueryString["typeId"], out typeId))
                        _pageType = PageType.Load(typeId);
                    else
                        _pageType = new PageType();
                    if (_pageType == null)
                        throw new EPiServerException("Page type does not exist");
                }
                return _pageType;
            }
        }

        protected void ApplyButton_Click(object sender, EventArgs e)
        {
            // All declared validators run first; a name clash is then added as an extra failed
            // validator so the IsValid check below includes it.
            Page.Validate();
            if (!IsPageNameUnique())
                Page.Validators.Add(new StaticValidator(String.Format(Translate("#notuniquename"), PageTypeName.Text)));
            if (Page.IsValid)
            {
                PageTypeData.Name = PageTypeName.Text.Trim();
                PageTypeData.Description = PageTypeDescription.Text;
                PageTypeData.FileName = PageTypeFileName.Text;
                PageTypeData.IsAvailable = PageTypeAvailable.Checked;
                // Parsing relies on the required and range validators having passed, as this
                // branch only runs when the page is valid.
                PageTypeData.SortOrder = Int32.Parse(PageTypeSortOrder.Text);

                // The checkbox table is recreated in OnLoad, before click handlers run, so its
                // posted check states are available here.
                PageTypeData.AllowedPageTypes = GetAllowedPageTypes(AllowedPageTypesPanel);

                // Unchecked clears all defaults with null; when checked, an empty default name is
                // stored as null and an empty peer order as -1, the same values SetupForm treats
                // as blank.
                if (PageTypeIsDefault.Checked)
                {
                    PageTypeData.Defaults.DefaultPageName = DefaultName.Text.Length > 0 ? DefaultName.Text : null;
                    PageTypeData.Defaults.StartPublishOffset = StartPublishOffset.Value;
                    PageTypeData.Defaults.StopPublishOffset = StopPublishOffset.Value;
                    PageTypeData.Defaults.VisibleInMenu = VisibleInMenu.Checked;
                    // Parsing depends on ValidatePeerOrder having accepted any non-empty text.
                    PageTypeData.Defaults.PeerOrder = PeerOrder.Text.Length > 0 ? (int)Int32.Parse(PeerOrder.Text) : -1;
                    PageTypeData.Defaults.ChildOrderRule = ChildOrderRule.SortOrder;
                    PageTypeData.Defaults.ArchivePageLink = ArchivePageLink.PageLink;
                    PageTypeData.Defaults.DefaultFrame = DefaultFrame.CurrentFrame;
                }
                else
                {
                    PageTypeData.Defaults = null;
                }
                // Copies the access control's posted entries into the type's ACL before Save.
                PageTypeAccess.ApplyChangesTo(PageTypeData.ACL);
                PageTypeData.Save();
                // Redirects to this page with the type's ID, so the next request loads the saved
                // type fresh.
                Response.Redirect("ExtensionEditPageType.aspx?refreshframe=true&typeId=" + PageTypeData.ID);
            }
        }

        protected void CancelButton_Click(object sender, System.EventArgs e)
        {
            // Reloads the same type by ID; the new GET runs SetupForm again, discarding unsaved
            // edits.
            Response.Redirect("ExtensionEditPageType.aspx?typeId=" + PageTypeData.ID);
        }

        /// <summary>
        /// Builds a header row, then one row per page type whose first cell holds a checkbox
        /// followed by the type name, and whose next cell holds the description.
        /// </summary>
        private void CreateTypeAvailableList(WebControl container)
        {

            // An empty AllowedPageTypes array means every type is allowed, so select-all and every
            // box start checked; with {3, 7}, only the boxes with IDs "3" and "7" are checked.
            bool allowed = (PageTypeData.AllowedPageTypes.Length == 0);
            CheckBox selectedAll = new CheckBox();
            selectedAll.ID = SelectAllBoxId;
            selectedAll.Checked = allowed;
            Table table = new Table();
            table.ID = AllowedPageTypesTableId;
            table.CssClass = "epi-default";

            TableRow tableRow = new TableRow();
            TableCell tableCell = new TableHeaderCell();
            Literal text = new Literal();

            text.Text = Globalization.TranslateText("/admin/editpagetypebase/namecaption");
            tableCell.Controls.Add(text);
            tableRow.Cells.Add(tableCell);

            tableCell = new TableHeaderCell();
            text = new Literal();
            text.Text = Globalization.TranslateText("/admin/editpagetypebase/descriptioncaption");
            tableCell.Controls.Add(text);
            tableRow.Cells.Add(tableCell);
            table.Rows.Add(tableRow);
            foreach (PageType t in PageType.List())
            {
                tableRow = new TableRow();
                tableCell = new TableCell();

                CheckBox enableType = new CheckBox();

                if (!allowed)
                {
                    foreach (int id in PageTypeData.AllowedPageTypes)
                    {
                        if (id == t.ID)
                        {
                            enableType.Checked = true;
                            break;
                        }
                    }
                }
                else
                {
                    enableType.Checked = true;
                }

                // The checkbox ID is the type's numeric ID as text, which GetAllowedPageTypes
                // parses back into the allowed list.
                enableType.ID = t.ID.ToString();

                tableCell = new TableCell();

                // The checkbox must be the first control of the first cell, because
                // GetAllowedPageTypes reads row.Cells[0].Controls[0].
                tableCell.Controls.Add(enableType);
                tableRow.Cells.Add(tableCell);
                text = new Literal();
                text.Text = t.Name;
                tableCell.Controls.Add(text);
                tableRow.Cells.Add(tableCell);

                text = new Literal();
                text.Text = t.Description;

                tableCell = new TableCell();
                tableCell.Controls.Add(text);
                tableRow.Cells.Add(tableCell);

                table.Rows.Add(tableRow);
            }
            selectedAll.Text = Globalization.TranslateText("/admin/editpagetypebase/alltypeavailable");

            Literal lbr = new Literal();
            lbr.Text = "<br><br>";
            //Add JavaScript to toggle all pagetypes
            selectedAll.Attributes.Add("onclick", "OnSelectAllPageTypesChange(checked)");


            // Added in this order: select-all box, two line breaks, then the table.
            container.Controls.Add(selectedAll);
            container.Controls.Add(lbr);

            container.Controls.Add(table);

            // Registers the named client function to run on page load.
            ScriptManager.AddEventListener(Page, EPiServer.ClientScript.EventType.Load, "InitialzeAllPageTypesChecked");
        }

        protected void DeleteButton_Click(object sender, EventArgs e)
        {
            // These visibility changes are made after SetupAlways ran in OnLoad, so if the delete
            // fails the page renders with these buttons hidden and frameUpdater shown.
            ApplyButton.Visible = false;
            CancelButton.Visible = false;
            DeletePageTypeButton.Visible = false;
            frameUpdater.Visible = true;
            try
            {
                PageTypeData.Delete();
                // Redirect ends the request from inside the try; only DataAbstractionException is
                // caught, so that does not reach the handler.
                Response.Redirect("ExtensionManager.aspx?refreshframe=true&selectedtabname=PageTypeTab");
            }
            catch (DataAbstractionException ex)
            {
                if (ex.Parameters == null)
                {
                    // With no parameters there is no page list to show, so the exception
                    // propagates unchanged.
                    throw;
                }
                else
                {
                    // Parameters is cast to a page reference array; each page becomes a link that
                    // opens its edit view in the top window, showing the HTML-encoded page name
                    // and its ID.
                    PageReference[] pageList = (PageReference[])ex.Parameters;
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<b>" + Translate("#headingdeletefailed") + "</b><br><br>");
                    PageData pd;
                    foreach (PageReference pageId in pageList)
                    {
                        pd = DataFactory.Instance.GetPage(pageId);
                        sb.AppendFormat("<a href=\"javascript:window.open('{0}','_top');\">{1} [{2}]</a><br>", ResolveUrlFromUI("edit/default.aspx?id=" + pageId.ToString()), HttpUtility.HtmlEncode(pd.PageName), pageId.ToString());
                    }
                    SystemMessageContainer.Message = sb.ToString();
                }
            }
        }

        /// <summary>
        /// Creates an array of allowed page types from checked checkboxes.
        /// Either all page types are added if AllTypesAvailable checkbox is checked or page types that have a checkbox that is checked.
        /// </summary>
        private int[] GetAllowedPageTypes(WebControl source)
        {
            ArrayList idList = new ArrayList();
            CheckBox allSelected = (CheckBox)source.FindControl(SelectAllBoxId);
            // A checked select-all box returns an empty array, which CreateTypeAvailableList reads
            // back as "all allowed"; a missing table also gives an empty array.
            if (!allSelected.Checked)
            {
                Table rootTable = (Table)source.FindControl(AllowedPageTypesTableId);
                if (rootTable != null)
                {
                    int i = 0;
                    foreach (TableRow row in rootTable.Rows)
                    {
                        // Row 0 is the header row and has no checkbox, so the counter skips it;
                        // checked boxes "3" and "7" give {3, 7}.
                        if (i > 0)
                        {
                            CheckBox check = (CheckBox)row.Cells[0].Controls[0];
                            if (check.Checked) idList.Add(Int32.Parse(check.ID));
                        }
                        i = i + 1;
                    }
                }
            }
            return (int[])idList.ToArray(typeof(Int32));
        }

        /// <summary>
        /// Case-insensitive and ignores the type being edited, so renaming "News" to "news" passes,
        /// while "news" clashes with a different type named "News".
        /// </summary>
        private bool IsPageNameUnique()
        {
            foreach (PageType pt in PageType.List())
            {
                if (pt.Name.Equals(PageTypeName.Text, StringComparison.OrdinalIgnoreCase) && PageTypeData.ID != pt.ID)
                    return false;
            }
            return true;
        }

        protected override void OnInit(EventArgs e)
        {
            // The access control's levels and ACL are set during Init, before postback data is
            // loaded into it, and RenderAcl is the same ACL object ApplyChangesTo later writes
            // into.
            base.OnInit(e);

            PageTypeAccess.AccessLevelValues = new AccessLevel[] { AccessLevel.Create };
            PageTypeAccess.RenderAcl = PageTypeData.ACL;            
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            IsPageLeaveCheckEnabled = true;

            ScriptManager.AddEventListener(Page, EPiServer.ClientScript.EventType.Load, "OnLoadUseDefaultValues");
          
            // Fields are filled only on the first GET, so posted values are not overwritten;
            // SetupAlways runs on every request because the checkbox table is built dynamically
            // and must exist on postbacks.
            if (!Page.IsPostBack)
                SetupForm();
            SetupAlways();
        }


        private void SetupAlways()
        {
            DeletePageTypeButton.ConfirmMessage = Translate("/admin/editpagetypebase/delete");
            // IsNew picks the heading key and hides the delete and cancel buttons for a type not
            // yet saved.
            SystemMessageContainer.Heading = PageTypeData.IsNew ? "#headingnew" : "#heading";
            SystemMessageContainer.Name = PageTypeData.Name;
            DeletePageTypeButton.Visible = !PageTypeData.IsNew; // No delete button on new page types
            CancelButton.Visible = !PageTypeData.IsNew; // No cancel button on new page types
            frameUpdater.Visible = false;

            PageTypeNameValidator.ErrorMessage = string.Format(Translate("/validation/required"), Translate("#namecaption"));
            PageTypeSortOrderRequired.ErrorMessage = string.Format(Translate("/validation/required"), Translate("#sortordercaption"));
            // The range message receives the int minimum and maximum as its bounds.
            PageTypeSortOrderNumeric.ErrorMessage = string.Format(Translate("/validation/outofrange"),
                Translate("#sortordercaption"),
                int.MinValue.ToString(), int.MaxValue.ToString());
            FilePathValidator.ErrorMessage = Translate("/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/PageTypeSettings/filenameerror");
            // Includes the current peer order text, HTML-encoded, in the message.
            PeerOrderValidator.ErrorMessage = string.Format(Translate("/validation/invalidvalue"), Translate("#peerordercaption"), HttpUtility.HtmlEncode(PeerOrder.Text));
           
            CreateTypeAvailableList(AllowedPageTypesPanel);
        }

        /// <summary>
        /// Sets up the pagetype form with pagetype data.
        /// </summary>
        private void SetupForm()
        {
            // Mirrors ApplyButton_Click: a null default name and a peer order of -1 leave their
            // text boxes empty.
            PageTypeName.Text = PageTypeData.Name;
            PageTypeDescription.Text = PageTypeData.Description;
            PageTypeFileName.Text = PageTypeData.FileName;
            PageTypeAvailable.Checked = PageTypeData.IsAvailable;
            PageTypeSortOrder.Text = PageTypeData.SortOrder.ToString();

            PageTypeIsDefault.Checked = PageTypeData.HasDefaultValues;
            if (PageTypeData.HasDefaultValues)
            {
                if (PageTypeData.Defaults.DefaultPageName != null)
                    DefaultName.Text = PageTypeData.Defaults.DefaultPageName;
                StartPublishOffset.Value = PageTypeData.Defaults.StartPublishOffset;
                StopPublishOffset.Value = PageTypeData.Defaults.StopPublishOffset;
                VisibleInMenu.Checked = PageTypeData.Defaults.VisibleInMenu;
                if (PageTypeData.Defaults.PeerOrder != -1)
                    PeerOrder.Text = PageTypeData.Defaults.PeerOrder.ToString();
                ChildOrderRule.SortOrder = PageTypeData.Defaults.ChildOrderRule;
                ArchivePageLink.PageLink = PageTypeData.Defaults.ArchivePageLink;
                DefaultFrame.CurrentFrame = PageTypeData.Defaults.DefaultFrame;
            }
        }

        protected void ValidatePeerOrder(object source, ServerValidateEventArgs args)
        {
            // Empty text leaves args.IsValid at the value the validator passed in, so an empty
            // peer order passes and is stored as -1; text such as "1.5" fails TryParse and is
            // rejected.
            if (!string.IsNullOrEmpty(PeerOrder.Text))
            {
                int param;
                args.IsValid = Int32.TryParse(PeerOrder.Text, out param);
            }
        }

    }

}
