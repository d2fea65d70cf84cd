using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using EPiServer.Data.Dynamic;
using EPiServer.DemoSite.Gadgets.Models.Analytics;

namespace EPiServer.DemoSite.Gadgets.Controllers.Analytics
{
    /// <summary>
    /// The base controller for statistics for reports.
    /// </summary>
    /// <remarks>A controller is needed for updating the settings for each report - this is also a base
    /// controller created for holding the setting as well as retrieving them.</remarks>
    public abstract class BaseStatisticsController : Controller
    {
        /// <summary>
        /// Names the folder under the Analytics views that holds this report's Index.ascx, so it
        /// must match an existing folder name exactly.
        /// </summary>
        protected abstract String StatisticName { get; }

        /// <summary>
        /// Get a report that is used for building the view.
        /// </summary>
        /// <param name="profileID">The profile ID to get the report for.</param>
        /// <param name="timespan">Which timespan to get the report for.</param>
        /// <returns>A report.</returns>
        protected abstract Report GetReport(String profileID, Timespan timespan);

        /// <summary>
        /// Build the view based on what report type it is and it's settings.
        /// </summary>
        /// <param name="GadgetId">The ID of the gadget</param>
        /// <returns>A rendered view using the report type and setttings.</returns>
        public ActionResult Index(Guid GadgetId)
        {
            ReportSettings settings = this.LoadSettings(GadgetId);

            // Profiles and timespans are passed along with the report so the view can offer both
            // lists for changing the settings.
            ReportModel report = new ReportModel() 
            {
                Report = this.GetReport(settings.ProfileID, settings.Timespan),
                MetaData = new ReportMetaData() 
                {
                    Profiles = StatisticsHelper.Profiles,
                    Timespans = StatisticsHelper.Timespans                
                }
            };

            // The view path is built from StatisticName, so each subclass renders its own view
            // with the same model.
            return View(String.Format("~/Templates/DemoSite/Gadgets/Views/Analytics/{0}/Index.ascx", StatisticName), report);
        }

        /// <summary>
        /// Update the view to represent a new setting for the profile and timespan.
        /// </summary>
        /// <param name="profileID">The id of which profile to get a report for.</param>
        /// <param name="timespan">Which timespan to get data for.</param>
        /// <param name="GadgetId">The ID of the gadget</param>
        [AcceptVerbs(HttpVerbs.Post), ValidateInput(false)]
        public ActionResult Update(String profileID, Timespan timespan, Guid GadgetId)
        {
            // Loading first keeps the existing stored record, so saving updates it instead of
            // adding a second record for the same gadget.
            ReportSettings settings = this.LoadSettings(GadgetId);
            settings.Timespan = timespan;
            settings.ProfileID = profileID;

            // Settings are saved before the report is fetched, so the new choice is kept even if
            // getting the report fails.
            this.SaveSettings(settings);

            ReportModel report = new ReportModel()
            {
                Report = this.GetReport(settings.ProfileID, settings.Timespan),
                MetaData = new ReportMetaData()
                {
                    Profiles = StatisticsHelper.Profiles,
                    Timespans = StatisticsHelper.Timespans
                }
            };

            return View(String.Format("~/Templates/DemoSite/Gadgets/Views/Analytics/{0}/Index.ascx", StatisticName), report);
        }

        /// <summary>
        /// Save settings to the dynamic data store.
        /// </summary>
        /// <param name="settings">The settings to save</param>
        protected void SaveSettings(ReportSettings settings)
        {
            // The store is created on first use, so saving works even before any gadget has loaded
            // its settings.
            DynamicDataStore store = DynamicDataStoreFactory.Instance.GetStore("AnalyticsGadgetStore") ??
                DynamicDataStoreFactory.Instance.CreateStore("AnalyticsGadgetStore", typeof(ReportSettings));

            store.Save(settings);
        }

        /// <summary>
        /// Load settings from dynamic data store.
        /// </summary>
        /// <param name="gadgetId">The ID of the gadget</param>
        /// <returns>The settings that where last saved.</returns>
        protected ReportSettings LoadSettings(Guid gadgetId)
        {
            DynamicDataStore store = DynamicDataStoreFactory.Instance.GetStore("AnalyticsGadgetStore") ??
                DynamicDataStoreFactory.Instance.CreateStore("AnalyticsGadgetStore", typeof(ReportSettings));

            // Settings are keyed by the gadget ID, so each gadget instance keeps its own profile
            // and timespan; if more than one record shares an ID, only the first is used.
            ReportSettings settings = store.Find<ReportSettings>("GadgetId", gadgetId).FirstOrDefault();

            if (settings != null)
            {
                return settings;
            }

            // A gadget with no saved settings gets the default profile and a one-month timespan,
            // and these are saved at once so later loads and updates find the same record.
            settings = new ReportSettings() 
            {
                GadgetId = gadgetId,
                ProfileID = StatisticsHelper.DefaultProfile.ID,
                Timespan = Timespan.Month
            };

            store.Save(settings);

            return settings;
        }
    }
}
