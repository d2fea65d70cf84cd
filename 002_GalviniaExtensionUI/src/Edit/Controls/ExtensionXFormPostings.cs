/*
 * Turns XForm postings into a DataTable and shows it as a grid. Posts builds the table lazily
 * through ConvertTable, which fetches postings through GetPostedData. Each posting gets fixed
 * columns for posting id, running number, date and user, plus one column per form field, added
 * when that field is first seen. The table is cached until Clear drops it, and its row count is
 * reported through SetNumberOfVotes. FormDefinitionID, PageLink, FunctionLink, AllFunctions,
 * BeginDate and EndDate choose the postings, so change them before Posts is first read or call
 * Clear afterwards.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.XForms;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace Galvinia.Extension.UI.Edit.Controls
{
    [ToolboxItem(false)]
    public class ExtensionXFormPostings : ExtensionXFormStatistics, IEnumerable
    {
        public const string POSTINGID_COLUMN = "PostingID";
        public const string ID_COLUMN = "ID";
        public const string DATEPOSTED_COLUMN = "DatePosted";
        public const string USER_COLUMN = "User";
        /// <summary>
        /// Suffix added to a form field whose name matches one of the four fixed column names,
        /// ignoring case, so field data never overwrites those columns.
        /// </summary>
        public const string SYSTEM_COLUMS_EXTENSION = "(2)";
        private static readonly Logger log = new Logger(typeof(ExtensionXFormPostings));
        private DataTable table;

        public override void Clear() 
        {
            this.table = null;
            base.Clear();
        }

        // Load
        private IList<XFormData> GetPostedData(XForm form) 
        {
            // With AllFunctions set, postings from every inner content function under PageLink
            // within the date range are joined into one list. Otherwise only the postings of
            // FunctionLink are read.
            if (this.AllFunctions) 
            {
                List<XFormData> allPodtedData = new List<XFormData>();

                IList<ContentFunctionData> allFunctions = Global.GetAllInnerContentFunctions(this.PageLink, true);
                foreach (ContentFunctionData functionData in allFunctions) 
                {
                    IList<XFormData> postedData = form.GetPostedData(this.BeginDate, this.EndDate, functionData.ContentFunctionLink.GetGuid());
                    allPodtedData.AddRange(postedData);
                }
                return allPodtedData;
            }
            return form.GetPostedData(this.BeginDate, this.EndDate, this.FunctionLink.GetGuid());
        }

        // Convert
        private void ConvertTable() 
        {
            XForm formDefinition = XForm.CreateInstance(this.FormDefinitionID);
            // An unknown form leaves the table null, so Posts returns an empty table and tries the
            // conversion again on its next read.
            if (formDefinition == null) 
            {
                return;
            }

            IList<XFormData> postings = this.GetPostedData(formDefinition);

            this.table = new DataTable();
            this.table.Columns.Add(POSTINGID_COLUMN, typeof(string));
            this.table.Columns.Add(ID_COLUMN, typeof(int));
            this.table.Columns.Add(DATEPOSTED_COLUMN, typeof(DateTime));
            this.table.Columns.Add(USER_COLUMN, typeof(string));

            int id = 0;
            foreach (XFormData posting in postings) 
            {
                DataRow row = this.table.NewRow();
                row[POSTINGID_COLUMN] = posting.Id;
                // Running number from 0 in the order the postings were returned; it is not the
                // posting's own id.
                row[ID_COLUMN] = id++;
                row[DATEPOSTED_COLUMN] = Convert.ToDateTime(posting.DatePosted);
                if (posting.UserName != null) 
                {
                    row[USER_COLUMN] = posting.UserName;
                }
                log.Debug("Posting:" + posting.Data.OuterXml);

                // Each child element of the first instance element becomes a column. For example,
                // a field named User is stored under User(2). A column added for a later posting
                // leaves earlier rows with DBNull in that column. Values are HTML-encoded before
                // they are stored.
                foreach (XmlNode node in posting.Data.GetElementsByTagName("instance")[0].ChildNodes) 
                {
                    string controlName = node.LocalName;
                    if (controlName.Equals(POSTINGID_COLUMN, StringComparison.OrdinalIgnoreCase) || controlName.Equals(ID_COLUMN, StringComparison.OrdinalIgnoreCase) || controlName.Equals(DATEPOSTED_COLUMN, StringComparison.OrdinalIgnoreCase) || controlName.Equals(USER_COLUMN, StringComparison.OrdinalIgnoreCase)) 
                    {
                        controlName += SYSTEM_COLUMS_EXTENSION;
                    }
                    log.Debug("Value" + controlName);
                    if (!this.table.Columns.Contains(controlName)) 
                    {
                        this.table.Columns.Add(controlName); 
                    }

                    row[controlName] = HttpContext.Current.Server.HtmlEncode(node.InnerText);
                }
                this.table.Rows.Add(row);
            }

            this.SetNumberOfVotes(this.table.Rows.Count);
        }

        protected override void CreateChildControls() 
        {
            DataGrid dataGrid = new DataGrid();
            dataGrid.DataSource = this.Posts;
            this.Controls.Add(dataGrid);
            dataGrid.DataBind();
        }

        public IEnumerator GetEnumerator() 
        {
            // Enumerates the DataRowView items of the table's default view, so callers see any
            // sort or filter set on that view.
            return this.Posts.DefaultView.GetEnumerator();
        }


        public DataTable Posts 
        {
            get 
            {
                // A null table triggers a conversion on each read until one succeeds; Clear resets
                // the cache.
                if (this.table == null) 
                {
                    this.ConvertTable();
                }
                if (this.table != null) 
                {
                    return this.table;
                }
                return new DataTable();
            }
        }
    }
}
