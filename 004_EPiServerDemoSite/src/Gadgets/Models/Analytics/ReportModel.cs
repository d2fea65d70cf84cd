/*
 * Pairs a report with its profile and timespan choices.
 */
namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class ReportModel
    {
        public Report Report { get; set; }
        public ReportMetaData MetaData { get; set; }
    }
}
