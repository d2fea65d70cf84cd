/*
 * Holds one sort field name and its direction for ReportQuery.
 */
namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class SortBy
    {
        public string DataField { get; set; }
        public SortDirection Direction { get; set; }
    }
}
