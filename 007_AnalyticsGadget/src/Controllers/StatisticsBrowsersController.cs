/*
 * Browser gadget: counts visits per browser over the saved timespan, busiest browsers first.
 */
using System.Web;
using System.Web.Mvc;
using AnalyticsGadget.Models;
using EPiServer.Shell.Gadgets;

namespace AnalyticsGadget.Controllers
{
	[Gadget(Name = "Statistics - Browsers", Title = "Browser Statistics", IconUrl = "Content/analytics.png")]
    public class StatisticsBrowsersController : BaseStatisticsController
    {
        protected override Report GetReport(string profileID, Timespan timespan)
        {
            var query = new ReportQuery(profileID, MetricType.Visits);
            query.AddDimension(DimensionType.Browser);
            query.AddSortBy(MetricType.Visits, SortDirection.Descending);
            // Sorts by browser name A to Z among browsers with equal visit counts; the field is
            // stored as "browser".
            query.AddSortBy(DimensionType.Browser, SortDirection.Ascending);
            query.SetTimespan(timespan);
            return StatisticsHelper.GetReport(query);
        }
    }
}
