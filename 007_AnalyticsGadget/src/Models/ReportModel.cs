/*
 * The view model: the report, plus the profile and timespan choices.
 */
using System.Web;

namespace AnalyticsGadget.Models
{
    public class ReportModel
    {
        public Report Report { get; set; }
		public ReportMetaData MetaData { get; set; }
	}
}
