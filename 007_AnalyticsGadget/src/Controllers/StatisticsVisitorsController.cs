/*
 * Visitors gadget: counts visits over time, and the length of the timespan sets the time unit of
 * each row.
 */
using System.Web;
using System.Web.Mvc;
using AnalyticsGadget.Models;
using EPiServer.Shell.Gadgets;

namespace AnalyticsGadget.Controllers
{
	[Gadget(Name = "Statistics - Visitors", Title = "Visitor Statistics", IconUrl = "Content/analytics.png")]
    public class StatisticsVisitorsController : BaseStatisticsController
    {
        protected override Report GetReport(string profileID, Timespan timespan)
        {
            var query = new ReportQuery(profileID, MetricType.Visits);
            // Year gives one row per month, about 12 rows; Month and Week give one row per date,
            // about 31 or 8 rows; Day gives one row per hour. Any other value adds no dimension,
            // so the query asks for visits with no breakdown.
            switch (timespan)
            {
                case Timespan.Year:
                    query.AddDimension(DimensionType.Month);
                    query.AddSortBy(DimensionType.Month, SortDirection.Ascending);
                    break;
                case Timespan.Month:
                case Timespan.Week:
                    query.AddDimension(DimensionType.Date);
                    query.AddSortBy(DimensionType.Date, SortDirection.Ascending);
                    break;
                case Timespan.Day:
                    query.AddDimension(DimensionType.Hour);
                    query.AddSortBy(DimensionType.Hour, SortDirection.Ascending);
                    break;
                default:
                    break;
            }
            query.SetTimespan(timespan);
            return StatisticsHelper.GetReport(query);
        }
    }
}
