/*
 * Builds the browser breakdown for an analytics gadget by filling in the two hooks of the base
 * statistics controller. The base Index and Update actions load the gadget's stored profile ID and
 * timespan, pass them to GetReport, and render the view found under the folder named by
 * StatisticName.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using EPiServer.DemoSite.Gadgets.Models.Analytics;
using EPiServer.DemoSite.Gadgets;
using EPiServer.Shell.Web;
using EPiServer.Shell.Gadgets;
using EPiServer.Data.Dynamic;
using System.Web.Security;

namespace EPiServer.DemoSite.Gadgets.Controllers.Analytics
{
    /// <summary>
    /// Statistics for visitors from various browsers controller.
    /// </summary>
    [Gadget(Title = "Statistics - Browsers", ClientScriptInitMethod = "", ResourceType = typeof(StatisticsBrowsersController), IconUrl = "~/Templates/DemoSite/Gadgets/ClientResources/Analytics/IconStatisticsBrowsers.png")]
    [CssResource("~/Templates/DemoSite/Gadgets/ClientResources/Analytics/Style.css")]    
    public class StatisticsBrowsersController : BaseStatisticsController
    {
        /// <summary>
        /// The base class puts this value into the view path, so it must match the view folder
        /// name, giving
        /// "~/Templates/DemoSite/Gadgets/Views/Analytics/StatisticsBrowsers/Index.ascx".
        /// </summary>
        protected override String StatisticName
        {
            get { return "StatisticsBrowsers"; }
        }

        public static String Title { get; set; }       

        /// <summary>
        /// Get a report for this view.
        /// </summary>
        /// <param name="profileID">The profile ID</param>
        /// <param name="timespan">The timespan of the report</param>
        /// <returns>A statistics report.</returns>
        protected override Report GetReport(string profileID, Timespan timespan)
        {
            // The profile ID comes from the gadget's saved settings, or from the helper's default
            // profile when the gadget has no stored settings yet.
            ReportQuery query = new ReportQuery(profileID, MetricType.Visits);            
            query.AddDimension(DimensionType.Browser);
            query.AddSortBy(MetricType.Visits, SortDirection.Descending);
            // The browser name is added as the second sort key, after visit count, in ascending
            // order, while the demographics report sorts its country key descending.
            query.AddSortBy(DimensionType.Browser, SortDirection.Ascending);
            // A new gadget gets the Month timespan, which LoadSettings saves when it finds no
            // settings for the gadget ID.
            query.SetTimespan(timespan);
            return StatisticsHelper.GetReport(query);
        }                
    }
}
