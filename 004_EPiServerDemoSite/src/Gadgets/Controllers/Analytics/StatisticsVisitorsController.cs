/*
 * Builds a dashboard gadget's visits report. It picks a grouping dimension for the chosen
 * timespan, sorts ascending on that dimension, sets the date window and passes the query to
 * StatisticsHelper.GetReport.
 */
using EPiServer.DemoSite.Gadgets.Models.Analytics;
using EPiServer.Shell.Gadgets;
using EPiServer.Shell.Web;

namespace EPiServer.DemoSite.Gadgets.Controllers.Analytics
{
    [CssResource("~/Templates/DemoSite/Gadgets/ClientResources/Analytics/Style.css")]
    [Gadget(
        Title = "Statistics - Visitors",
        ClientScriptInitMethod = "",
        ResourceType = typeof(StatisticsVisitorsController),
        IconUrl = "~/Templates/DemoSite/Gadgets/ClientResources/Analytics/IconStatisticsVisitors.png")]
    public class StatisticsVisitorsController : BaseStatisticsController
    {
        protected override string StatisticName
        {
            get
            {
                return "StatisticsVisitors";
            }
        }

        /// <summary>
        /// Static, so one value is shared by every instance of the gadget.
        /// </summary>
        public static string Title
        {
            get;
            set;
        }

        protected override Report GetReport(string profileID, Timespan timespan)
        {
            var query = new ReportQuery(profileID, MetricType.Visits);

            // Year groups by month, Month and Week group by day, and Day groups by hour. Any other
            // value leaves only the metric in the query.
            switch (timespan)
            {
                case Timespan.Year:
                    query.AddDimension(DimensionType.Month);
                    query.AddSortBy(DimensionType.Month, SortDirection.Ascending);
                    break;
                case Timespan.Month:
                    query.AddDimension(DimensionType.Date);
                    query.AddSortBy(DimensionType.Date, SortDirection.Ascending);
                    break;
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

            // Sets the date window ending now and records the timespan that GetReport copies into
            // Report.CurrentTimespan. Without this call, no dates are sent.
            query.SetTimespan(timespan);
            return StatisticsHelper.GetReport(query);
        }
    }
}
