/*
 * One sort key: the name of the data field and the direction.
 */
using System.Web;

namespace AnalyticsGadget.Models
{
    public class SortBy
    {
        public string DataField {get; set;}
        public SortDirection Direction { get; set; }
    }
}
