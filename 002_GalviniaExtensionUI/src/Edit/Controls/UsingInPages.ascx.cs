/*
 * User control that lists a collection of EPiServer pages in a DataGrid. DataBind copies
 * DataSource to the grid before the base binding runs.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Galvinia.Extension.Common;
using EPiServer.Core;

namespace Galvinia.Extension.UI.Edit.Controls
{
    public class UsingInPages : System.Web.UI.UserControl
    {
        private static readonly Logger logger = new Logger(typeof(UsingInPages));

        protected DataGrid pageList;

        private PageDataCollection _DataSource;

        public PageDataCollection DataSource
        {
            get { return _DataSource; }
            set { _DataSource = value; }
        }

        public override void DataBind()
        {
            // The grid may be absent, for example when the markup has no pageList; the base
            // binding still runs.
            if (pageList != null)
            {
                pageList.DataSource = DataSource;
            }
            base.DataBind();
        }
    }
}
