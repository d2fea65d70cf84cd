/*
 * Demographics gadget: counts visits per country over the saved timespan, most visits first.
 */
using System.Web;
using System.Web.Mvc;
using AnalyticsGadget.Models;
using EPiServer.Shell.Gadgets;

namespace AnalyticsGadget.Controllers
{
	[Gadget(Name = "Statistics - Demographics", Title = "Demographics", IconUrl = "Content/analytics.png")]
    public class StatisticsDemographicsController : BaseStatisticsController
    {
        protected override Report GetReport(string profileID, Timespan timespan)
        {
            var query = new ReportQuery(profileID, MetricType.Visits);
            query.AddDimension(DimensionType.Country);
            query.AddSortBy(MetricType.Visits, SortDirection.Descending);
            // Sorts by country in descending order among countries with equal visit counts, so
            // ties run Z to A.
            query.AddSortBy(DimensionType.Country, SortDirection.Descending);
            query.SetTimespan(timespan);
            return StatisticsHelper.GetReport(query);
        }
    }
}
