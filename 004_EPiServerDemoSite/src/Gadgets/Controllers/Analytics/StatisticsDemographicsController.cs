/*
 * Builds the visitor-by-country report for an analytics gadget on top of the base statistics
 * controller. The base actions read or create the gadget's settings in the dynamic data store,
 * call GetReport with the stored profile and timespan, and render the view whose folder is
 * StatisticName.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using EPiServer.DemoSite.Gadgets.Models.Analytics;
using EPiServer.DemoSite.Gadgets;
using EPiServer.Shell.Web;
using EPiServer.Shell.Gadgets;
using System.Xml.XPath;

namespace EPiServer.DemoSite.Gadgets.Controllers.Analytics
{
    /// <summary>
    /// Statistics for visitor demogrpahics (mainly country).
    /// </summary>
    [Gadget(Title = "Statistics - Demographics", ClientScriptInitMethod = "", ResourceType = typeof(StatisticsDemographicsController), IconUrl = "~/Templates/DemoSite/Gadgets/ClientResources/Analytics/IconStatisticsDemographics.png")]
    [CssResource("~/Templates/DemoSite/Gadgets/ClientResources/Analytics/Style.css")]    
    public class StatisticsDemographicsController : BaseStatisticsController
    {
        /// <summary>
        /// The base class uses this value as the view folder name, so renaming it also requires
        /// renaming "~/Templates/DemoSite/Gadgets/Views/Analytics/StatisticsDemographics/".
        /// </summary>
        protected override String StatisticName
        {
            get { return "StatisticsDemographics"; }
        }

        public static String Title { get; set; }        

        /// <summary>
        /// Get the report for this view.
        /// </summary>
        /// <param name="profileID">The profile ID</param>
        /// <param name="timespan">The timespan for the report</param>
        /// <returns>A statistics report.</returns>
        protected override Report GetReport(string profileID, Timespan timespan)
        {
            // Visits is the only metric; each row of the result is one country dimension value
            // with its visit count.
            ReportQuery query = new ReportQuery(profileID, MetricType.Visits);
            query.AddDimension(DimensionType.Country);
            query.AddSortBy(MetricType.Visits, SortDirection.Descending);
            // Countries are the second sort key, after visits, and run descending, unlike the
            // ascending browser key in the browsers report.
            query.AddSortBy(DimensionType.Country, SortDirection.Descending);
            // The timespan is either the one just posted to Update, which saves it first, or the
            // stored one, with Month as the default for new gadgets.
            query.SetTimespan(timespan);
            return StatisticsHelper.GetReport(query);
        }
    }    
}
