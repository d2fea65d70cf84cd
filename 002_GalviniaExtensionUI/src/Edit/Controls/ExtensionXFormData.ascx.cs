/*
 * Serves an edit-mode tab that lists the XForm properties on the current page's content functions
 * and lets an editor pick one, filter its postings by date and page, and then browse, sort, page,
 * delete or export them. On first display OnLoad fills the form dropdown, and on every request it
 * pushes the dropdown choice, the dates and the paging size into the Statistics postings control.
 * Search_Click binds the grid and keeps the found postings table in ViewState. The export handlers
 * later read the posting IDs of the checked grid rows, filter that stored table and write XML or
 * an HTML table as a download. A hidden field registered at prerender is how IsLocalPostBack
 * recognises later requests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using EPiServer;
using EPiServer.Core;
using EPiServer.BaseLibrary;
using EPiServer.DataAbstraction;
using EPiServer.Web.WebControls;
using EPiServer.PlugIn;
using EPiServer.Security;

using EPiServer.ClientScript;
using EPiServer.ClientScript.Events;

using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;

using ScriptManager = EPiServer.ClientScript.ScriptManager;

namespace Galvinia.Extension.UI.Edit.Controls
{
    [GuiPlugIn(
    DisplayName = "Composer XForm Data",
    Description = "Show Composer XForm Data",
    Area = PlugInArea.PageEditGenericTab,
    Url = "~/galvinia/plugin/extension/ui/edit/controls/extensionxformdata.ascx",
    LanguagePath = "/Galvinia/Plugin/Extension/ExtensionXFormData",
    RequiredAccess = AccessLevel.Edit)]
    public partial class ExtensionXFormData : EPiServer.UserControlBase, ICustomPlugInLoader
    {
        /// <summary>
        /// Cache behind ContentFunctions, filled on the first read and reused for the rest of this
        /// control's lifetime.
        /// </summary>
        List<Galvinia.Extension.Core.ContentFunctionData> innerFunctions;

        /// <summary>
        /// Holds the posting most recently loaded by DeleteXFormData; nothing else reads it.
        /// </summary>
        private EPiServer.XForms.XFormData xFormData;

        protected override void OnPreRender(EventArgs e)
        {
            // IsLocalPostBack looks for this field in the posted form. It is emitted on every
            // render, so the first request reports false and any postback from the rendered tab
            // reports true. The ClientID suffix keeps the name unique to this instance.
            this.Page.ClientScript.RegisterHiddenField("_isPostBack_" + this.ClientID, "True");

            base.OnPreRender(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // On first display the form list is built, and the grid and hit count stay hidden
            // until a search runs.
            if (!this.IsLocalPostBack)
            {
                ListForms();

                HitsCount.Text = string.Empty;
                Grid.Visible = false;
            }

            // Order matters: SetupButtons writes the raw dropdown value into
            // Statistics.PropertyName, and SetSearchValues then overwrites it with the parsed
            // property name when validation passes.
            SetupButtons();
            SetSearchValues();

            string pagingsizetext = Translate("/edit/editformdata/pagingsize");
            HitsPerPageRequiredValidator.ErrorMessage = String.Format(Translate("/validation/required"), pagingsizetext);
            // The literals 1 and 9999 only fill in the message text; they do not set the
            // validator's range.
            HitsPerPageRangeValidator.ErrorMessage = String.Format(Translate("/validation/outofrange"), pagingsizetext, "1", "9999");
        }

        /// <summary>
        /// Returns a one-table DataSet holding only the checked rows of the stored postings table.
        /// For example, if rows with IDs A and B are checked, the filter becomes PostingID in
        /// ('A','B') and Select returns those two rows.
        /// </summary>
        private DataSet DataforExport()
        {
            string strPostingID = "";

            strPostingID = GetSelectedRowsPostingID();

            DataRow[] rows;
            // The export handlers return early on an empty selection, so an empty in () list never
            // reaches this filter.
            rows = CurrentXFormPostingTable.Select("PostingID in (" + strPostingID + ")");

            // Clone copies only the schema, so the selected rows are brought over one by one with
            // ImportRow, which keeps their values.
            DataTable dt = CurrentXFormPostingTable.Clone();

            foreach (DataRow row in rows)
            {
                dt.ImportRow(row);
            }

            // The identifier columns are dropped only after the rows are copied, so they do not
            // appear in either export format.
            dt.Columns.Remove("ID");
            dt.Columns.Remove("PostingID");
            dt.AcceptChanges();
         
            DataSet dsContainer = new DataSet();
            dsContainer.Tables.Add(dt);
            dsContainer.Tables[0].TableName = "Record";
            dt.Dispose();

            return dsContainer;
        }

        /// <summary>
        /// Grid.Items holds only the rows of the page being shown, so only checked rows on the
        /// current page are deleted.
        /// </summary>
        protected void DeleteButton_Click(object sender, EventArgs e)
        {
            Label lblPostingID;
            CheckBox chkGridRow;
            foreach (DataGridItem item in Grid.Items)
            {
                chkGridRow = (CheckBox)item.FindControl("chkGridRow");
                if (chkGridRow.Checked)
                {
                    lblPostingID = (Label)item.FindControl("lblPostingID");
                    DeleteXFormData(lblPostingID.Text.ToString());
                }
            }

            // Refreshing clears the cached postings and searches again, so the deleted rows
            // disappear from the grid and the hit count.
            this.RefreshXFormData(sender, e);
        }

        protected void DeleteFoundPostingsButton_Click(object sender, EventArgs e)
        {
            // Unlike DeleteButton_Click, this deletes every posting matching the current search,
            // including those on other grid pages.
            foreach (DataRow row in Statistics.Posts.Rows)
            {
                this.DeleteXFormData(row["PostingID"].ToString());
            }

            RefreshXFormData(sender, e);
        }

        protected void DeleteXFormData(string sPostingID)
        {
            // Each posting is reloaded by its ID under the selected form's definition. The text
            // must parse as a GUID, or the Guid constructor throws.
            this.xFormData = EPiServer.XForms.XFormData.CreateInstance(new Guid(sPostingID), Statistics.FormDefinitionID);
            if (xFormData != null)
                xFormData.Delete();
        }

        private void EnableButtons()
        {
            // All four actions depend only on whether the current grid page has rows.
            ExportToExcelButton.Enabled = Grid.Items.Count > 0;
            DeleteButton.Enabled = Grid.Items.Count > 0;
            DeleteFoundPostings.Enabled = Grid.Items.Count > 0;
            ExportasXML.Enabled = Grid.Items.Count > 0;
        }

        protected void ExportasXMLButton_Click(object sender, EventArgs e)
        {
            // With nothing checked, an alert is queued for the next page load and the grid is
            // rebound so it renders again; no file is written.
            if (GetSelectedRowsPostingID().Length == 0)
            {
                ScriptManager.Current.AddEventListener(
                    this.Page,
                    new AlertEvent(
                        EventType.Load,
                        ClientScriptUtility.ToScriptSafeString(
                            base.TranslateForScript("/edit/editformdata/alertforselectingexportrow")
                        )
                    )
                );

                Grid.DataBind();

                return;
            }

            DataSet ds = new DataSet();
            // GetXml names the root element after the DataSet, which is NewDataSet by default, and
            // the replacement renames it to FormPostings.
            string xmlData = GetFormatedPostedDataSet().GetXml().Replace("NewDataSet", "FormPostings");
            Response.Clear();
            Response.AddHeader("content-disposition", "fileattachment;filename=xFormData.xml");
            Response.ContentType = "text/xml";
            Response.Write(xmlData);
            // Ending the response keeps the page's own HTML out of the downloaded file.
            Response.End();
        }

        protected void ExportToExcelButton_Click(object sender, EventArgs e)
        {
            if (GetSelectedRowsPostingID().Length == 0)
            {
                ScriptManager.Current.AddEventListener(
                    this.Page,
                    new AlertEvent(
                        EventType.Load,
                        ClientScriptUtility.ToScriptSafeString(
                            base.TranslateForScript("/edit/editformdata/alertforselectingexportrow")
                        )
                    )
                );

                Grid.DataBind();

                return;
            }

            DataSet ds = new DataSet();
            ds = GetFormatedPostedDataSet();

            Response.Clear();
            // The spreadsheet is really an HTML table sent with an Excel content type.
            Response.ContentType = "application/vnd.ms-excel";
            Response.ContentEncoding = System.Text.Encoding.Unicode;
            Response.AddHeader("content-disposition", "fileattachment;filename=xFormData.xls");
            // The FF FE byte-order mark announces UTF-16 little-endian, which matches
            // Encoding.Unicode set above, so the client decodes the text correctly.
            Response.BinaryWrite(new byte[] { 0xFF, 0xFE });
            using (StringWriter sw = new StringWriter())
            {
                using (HtmlTextWriter htw = new HtmlTextWriter(sw))
                {
                    //  Create a grid to hold the data
                    DataGrid dgForExcelExport = new DataGrid();
                    // This binds the formatted table, in which DATEPOSTED is already a string
                    // column.
                    dgForExcelExport.DataSource = ds.Tables[0];
                    dgForExcelExport.GridLines = GridLines.Both;
                    dgForExcelExport.HeaderStyle.Font.Bold = true;
                    dgForExcelExport.AllowPaging = false; //to export all pages, otherwise only exports the current one
                    dgForExcelExport.DataBind();

                    //  get the HTML for the control
                    dgForExcelExport.RenderControl(htw);

                    //  render the HTML to the response stream
                    Response.Write(sw.ToString());
                    Response.End();
                }
            }
        }

        /// <summary>
        /// remove the ID and PostingID columns and change DATEPOSTED to a string
        /// </summary>
        /// <returns>formatted Postings DataSet</returns>
        protected DataSet GetFormatedPostedDataSet()
        {        
            // Builds a fresh table named record with the same column names and copies the selected
            // rows into it by column name.
            DataSet ds = new DataSet();
            ds = DataforExport();
            
            DataTable dtFormatingContainer = new DataTable("record");

            DataColumn dc;
            foreach (DataColumn c in ds.Tables[0].Columns)
            {
                dc = new DataColumn();
                dc.ColumnName = c.ColumnName;
                // Columns created with new DataColumn() default to string anyway, so every copied
                // column ends up as a string; the name test ignores case.
                if (string.Compare(c.ColumnName, "DATEPOSTED", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    dc.DataType = Type.GetType("System.String");
                }

                dtFormatingContainer.Columns.Add(dc);
            }

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                dtFormatingContainer.ImportRow(row);
            }

            // The wrapping DataSet keeps the default name NewDataSet, which
            // ExportasXMLButton_Click renames.
            return new DataSet() { Tables = { dtFormatingContainer } };
        }

        /// <summary>
        /// Builds the quoted, comma-separated ID list that DataforExport uses as its filter.
        /// Checked rows A and B give 'A','B'; no checked rows give an empty string. Only rows on
        /// the current grid page are seen.
        /// </summary>
        private string GetSelectedRowsPostingID()
        {
            Label lblPostingID;
            CheckBox chkGridRow;

            string strPostingID = "";

            foreach (DataGridItem item in Grid.Items)
            {
                chkGridRow = (CheckBox)item.FindControl("chkGridRow");
                if (chkGridRow.Checked)
                {
                    if (strPostingID.Trim().Length == 0)
                    {
                        lblPostingID = (Label)item.FindControl("lblPostingID");
                        strPostingID = "'" + lblPostingID.Text.ToString() + "'";
                    }
                    else
                    {
                        lblPostingID = (Label)item.FindControl("lblPostingID");
                        strPostingID = strPostingID + ",'" + lblPostingID.Text.ToString() + "'";
                    }
                }
            }

            return strPostingID;
        }

        protected void Grid_DataBind(object sender, EventArgs e)
        {
            // Adds one BoundColumn per column of the postings table. DatePosted and User get
            // translated headers, and ID and PostingID stay bound but hidden.
            Grid.Visible = true;

            foreach (DataColumn column in Statistics.Posts.Columns)
            {
                BoundColumn bc = new BoundColumn();
                bc.HeaderText = column.Caption;
                switch (column.Caption)
                {
                    case "DatePosted":
                        bc.HeaderText = this.Translate("/edit/editformdata/date");
                        break;
                    case "User":
                        bc.HeaderText = this.Translate("/edit/editformdata/user");
                        break;
                    case "PostingID":
                    case "ID":
                        bc.Visible = false;
                        break;
                }
                bc.DataField = column.Caption;
                bc.HeaderStyle.CssClass = "epitableheading";
                Grid.Columns.Add(bc);
            }

            // The first grid column's header becomes a mark-all link that calls the client
            // function selectGridRow.
            Grid.Columns[0].HeaderText = "<a href='#' onclick='selectGridRow()' id='selectallHeading' >" + this.Translate("/admin/security/markall") + "</a>";
        }

        protected void Grid_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            //Reference the CheckBox 
            if ((e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // Only data rows get the OnCheckBoxClicked click handler; header and footer rows
                // have no checkbox.
                var eventObj = new CustomEvent(EventType.Click, "OnCheckBoxClicked");
                ScriptManager.Current.AddEventListener(e.Item.FindControl("chkGridRow"), eventObj);
            }
        }

        protected void Grid_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
        {
            // The sort kept in ViewState is applied to the postings view again before rebinding,
            // so the new page follows the same order.
            string sort = (string)ViewState["SortExpression"];
            if (sort != null)
            {
                Statistics.Posts.DefaultView.Sort = sort;
            }

            Grid.CurrentPageIndex = e.NewPageIndex;
            Grid.DataBind();

            EnableButtons();
        }

        protected void Grid_Sort(Object source, DataGridSortCommandEventArgs e)
        {
            DataView sortkey = Statistics.Posts.DefaultView;

            // The sort toggles per column. A first click on Date sorts ascending and stores Date,
            // a second click matches and stores Date DESC, and a third click no longer matches
            // Date DESC, so it sorts ascending again.
            if ((string)ViewState["SortExpression"] != e.SortExpression)
            {
                sortkey.Sort = e.SortExpression;
            }
            else
            {
                sortkey.Sort = e.SortExpression + " DESC";
            }

            ViewState["SortExpression"] = sortkey.Sort;
            // Sorting always returns to the first page.
            Grid.CurrentPageIndex = 0;
            Grid.DataBind();

            EnableButtons();
        }

        /// <summary>
        /// Determine if UI must be displayed
        /// </summary>
        /// <returns>PlugInDescriptors</returns>
        public PlugInDescriptor[] List()
        {
            // That the current page is a Extension page type
            if (!PageTypeManager.IsExtensionPageType(this.CurrentPage.PageTypeID))
            {
                // An empty array hides the tab on pages that are not Extension page types.
                return new PlugInDescriptor[] { };
            }

            // That at least one @ExtensionForm exists
            if (XForms.Count < 1)
            {
                // The tab is also hidden when no content function carries an XForm with a value.
                return new PlugInDescriptor[] { };
            }

            return new PlugInDescriptor[] {
                PlugInDescriptor.Load(typeof(ExtensionXFormData))
            };
        }

        /// <summary>
        /// Gets all @ContentFunction on the Current @ExtensionPage
        /// </summary>
        public IList<ContentFunctionData> ContentFunctions
        {
            get
            {
                if (innerFunctions == null)
                {
                    // The functions of the current page are loaded only once, and List and XForms
                    // both reuse the result.
                    innerFunctions = Global.GetAllInnerContentFunctions(CurrentPage.PageLink, true);
                }

                return this.innerFunctions;
            }
        }

        private void ReadStatisticsDates()
        {
            Statistics.BeginDate = BeginDate.Value;
            // An empty end date, which reads as MinValue, is widened to MaxValue so it sets no
            // upper limit.
            Statistics.EndDate = EndDate.Value == DateTime.MinValue ? DateTime.MaxValue : EndDate.Value;
        }

        protected void RefreshXFormData(object sender, EventArgs e)
        {
            // Clearing drops the postings the Statistics control has cached, so the search reads
            // them again.
            Statistics.Clear();

            this.Search_Click(sender, e);
        }

        protected void Search_Click(object sender, EventArgs e)
        {
            Grid.CurrentPageIndex = 0;
            Grid.VirtualItemCount = Statistics.Posts.Rows.Count;
            Grid.DataBind();

            if (Statistics.Posts.Rows.Count > 0)
            {
                // The table is kept in ViewState so that later export postbacks can filter it
                // without querying again. When nothing is found, the previous table stays, but the
                // grid is hidden and the actions are disabled.
                CurrentXFormPostingTable = Statistics.Posts;
                Grid.Visible = true;
            }
            else
            {
                Grid.Visible = false;
            }

            EnableButtons();

            HitsCount.Text = Statistics.Posts.Rows.Count.ToString() + " " + this.Translate("/edit/editformdata/matches");
        }

        private DataTable CurrentXFormPostingTable
        {
            get
            {
                // The getter returns null until a search has found rows.
                return this.ViewState["CurrentXFormPostingTable"] as DataTable;
            }
            set
            {
                this.ViewState["CurrentXFormPostingTable"] = value;
            }
        }

        private void SetSearchValues()
        {
            // If validation fails, the Statistics settings keep the raw dropdown value set by
            // SetupButtons.
            this.Page.Validate();

            if (Page.IsValid)
            {
                ReadStatisticsDates();

                if (PagingSize.Text.Length != 0)
                {
                    Grid.PageSize = int.Parse(PagingSize.Text);
                }

                if (SelectForm.SelectedItem != null)
                {
                    // The value has the form formName;functionLink;propertyName, as built by
                    // ListForms. A value with fewer than three parts leaves the earlier settings
                    // in place.
                    var arrInfo = SelectForm.SelectedValue.Split(';');

                    if (arrInfo.Length < 3)
                    {
                        return;
                    }

                    var propertyOfFunction = arrInfo[0];
                    var functionLink = arrInfo[1];
                    var propertyOfPage = arrInfo[2];

                    var property = propertyOfFunction.Split('_');

                    // When the stored property name is empty, the text before the first underscore
                    // of the form name is used instead; for example, Contact_Main;link; gives
                    // Contact.
                    Statistics.PropertyName = string.IsNullOrEmpty(propertyOfPage) ? property[0] : propertyOfPage;
                    Statistics.PageLink = new PageReference(functionLink);
                    Statistics.AllPages = ShowResultFromAllPages.Checked;
                }
            }
        }

        private void SetupButtons()
        {
            // Searching needs at least one form in the list.
            SearchButton.Enabled = !(SelectForm.Items.Count == 0);

            if (!this.IsLocalPostBack)
            {
                // On first display nothing is selected or found yet, so every action starts
                // disabled.
                DeleteButton.Enabled = false;
                ExportToExcelButton.Enabled = false;
                DeleteFoundPostings.Enabled = false;
                ExportasXML.Enabled = false;
            }

            if (SelectForm.Items.Count != 0)
            {
                // A drop-down list with items always has a selected item, so reading SelectedItem
                // here is guarded by the count check.
                Statistics.PropertyName = SelectForm.SelectedItem.Value;
            }

            // Deleting selected rows does not wait on the paging-size validators.
            DeleteButton.CausesValidation = false;

            // The confirm dialogs are registered on every request, so they stay attached after
            // each postback.
            ConfirmEvent confirmevent = new ConfirmEvent(EventType.Click, this.TranslateForScript("/edit/editformdata/confirmdelete"));
            ScriptManager.Current.AddEventListener(DeleteFoundPostings, confirmevent);
            ConfirmEvent confirmSelectedevent = new ConfirmEvent(EventType.Click, this.TranslateForScript("/edit/editformdata/confirmselecteddelete"));
            ScriptManager.Current.AddEventListener(DeleteButton, confirmSelectedevent);
        }

        public bool IsLocalPostBack
        {
            get { return Request.Form["_isPostBack_" + this.ClientID] != null; }
        }

        private void ListForms()
        {
            // Once the items exist they are kept across postbacks, so the list is built only on
            // the first call.
            if (SelectForm.Items.Count > 0)
            {
                return;
            }

            foreach (KeyValuePair<ContentFunctionData, PropertyXForm> xFormProperty in XForms)
            {
                ContentFunctionData functionData = xFormProperty.Key;
                PropertyXForm formProperty = xFormProperty.Value;

                // The display text reads "form name (function type name)", with TrimPrefix applied
                // to the type name.
                var text = string.Format("{0} ({1})", formProperty.Form.FormName, PageType.Load(functionData.FunctionTypeID).Name.TrimPrefix());

                var propertyName = string.Empty;
                // The property name is taken from the first PropertyXForm among the function's
                // properties and becomes the third part of the item value.
                foreach (PropertyData property in functionData.Property)
                {
                    if (property is PropertyXForm)
                    {
                        propertyName = property.Name;
                        break;
                    }
                }

                var value = string.Format("{0};{1};{2}", formProperty.Form.Name, functionData.ContentFunctionLink, propertyName);
                SelectForm.Items.Add(new ListItem(text, value));
            }
        }

        private Dictionary<ContentFunctionData, PropertyXForm> XForms
        {
            get
            {
                // The result is rebuilt on every access. Each content function is mapped to an
                // XForm property whose value is set; Dictionary.Add throws if one function has two
                // such properties.
                var result = new Dictionary<ContentFunctionData, PropertyXForm>();

                foreach (var function in ContentFunctions)
                {
                    var properties = ContentFunctionDataManager.GetContentFunctionOriginalProperties(function);
                    foreach (var prop in properties)
                    {
                        var xFormProp = prop as PropertyXForm;
                        if (xFormProp != null && xFormProp.Value != null)
                        {
                            result.Add(function, xFormProp);
                        }
                    }
                }

                return result;
            }
        }
    }
}
