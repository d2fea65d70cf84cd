/*
 * Serves a statistics gadget whose report settings are stored per gadget instance. Index loads the
 * gadget's settings and asks the subclass's GetReport for data. It then renders the "Index" view
 * with the lists of profiles and timespans. Update first overwrites the stored profile and
 * timespan with the posted values and saves them, then builds the same model. Settings are read
 * and written through one dynamic data store, which is created the first time it is needed.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AnalyticsGadget.Models;
using EPiServer.Data.Dynamic;

namespace AnalyticsGadget.Controllers
{
    public abstract class BaseStatisticsController : Controller
    {
        public ActionResult Index(Guid GadgetId)
        {
            var settings = LoadSettings(GadgetId);
            var model = new ReportModel { 
				Report = GetReport(settings.ProfileID, settings.Timespan),
				MetaData = new ReportMetaData {
					Profiles = StatisticsHelper.Profiles,
					Timespans = StatisticsHelper.Timespans
				} 
			};

            return View("Index", model);
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public ActionResult Update(string profileID, Timespan timespan, Guid GadgetId) {
            var settings = LoadSettings(GadgetId);
            settings.Timespan = timespan;
            settings.ProfileID = profileID;
            SaveSettings(settings);

            var model = new ReportModel
			{
				Report = GetReport(settings.ProfileID, settings.Timespan),
				MetaData = new ReportMetaData
				{
					Profiles = StatisticsHelper.Profiles,
					Timespans = StatisticsHelper.Timespans
				}
			};

			return View("Index", model);
		}

        /// <summary>
        /// Each subclass picks the dimensions and sort order; the profile and timespan always come
        /// from the saved settings.
        /// </summary>
        protected abstract Report GetReport(string profileID, Timespan timespan);

        protected DynamicDataStore GetReportSettingsStore()
        {
            var store = DynamicDataStoreFactory.Instance.GetStore("AnalyticsGadgetStore");
            // When no store exists yet, it is created with ReportSettings as its mapped type, so
            // later Find and Save calls work on that shape.
            if (store == null)
            {
                store = DynamicDataStoreFactory.Instance.CreateStore("AnalyticsGadgetStore", typeof(ReportSettings));
            }
            
            return store;
        }

        protected void SaveSettings(ReportSettings settings) {
            var store = GetReportSettingsStore();
            store.Save(settings);
        }

        protected ReportSettings LoadSettings(Guid gadgetId) {
            var store = GetReportSettingsStore();
            // Looks the record up by gadget Guid; if several records share a Guid, only the first
            // one returned is used.
            var settings = (ReportSettings)store.Find("GadgetId", gadgetId).FirstOrDefault();

            if (settings != null)
                return settings;

            // On a gadget's first load, the defaults are the default profile and one month, and
            // they are saved right away so the next load finds them.
            settings = new ReportSettings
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
