/*
 * Fetches Google Analytics data through the GData AnalyticsService: it lists the account's
 * profiles and turns a ReportQuery into a data-feed request whose entries become ReportData rows
 * of a Report. Every call builds a new service with app-settings credentials through
 * CreateServiceProxy. Only the profile list is cached, in a static field that all callers share
 * for the life of the process. Query enum values become "ga:"-prefixed field names, and each
 * returned value is keyed by its requested dimension name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

using EPiServer.DemoSite.Gadgets.Models.Analytics;

using Google.GData.Analytics;

namespace EPiServer.DemoSite.Gadgets.Controllers.Analytics
{
    public static class StatisticsHelper
    {
        private const string DataFeedUrl = "https://www.google.com/analytics/feeds/data";
        /// <summary>
        /// Null until Profiles first succeeds, so a query that throws leaves it null and the next
        /// read tries again.
        /// </summary>
        private static List<Profile> _profiles;

        public static List<Profile> Profiles
        {
            get
            {
                if (_profiles == null)
                {
                    var profiles = new List<Profile>();

                    var service = CreateServiceProxy();
                    var feedUrl = new AccountQuery();
                    // An AccountQuery returns one entry per profile that the credentials can read.
                    var feed = service.Query(feedUrl);

                    Profile profile;
                    foreach (AccountEntry entry in feed.Entries)
                    {
                        profile = new Profile 
                        { 
                            ID = entry.ProfileId.Value, 
                            Name = entry.Title.Text
                        };

                        profiles.Add(profile);
                    }

                    // Assigned only after the loop finishes, so a failure part way through caches
                    // nothing.
                    _profiles = profiles;
                }

                return _profiles;
            }
        }

        public static string[] Timespans
        {
            get
            {
                var list = new List<string>();

                // Yields the Timespan names ordered by their underlying values, and builds a new
                // array on every read.
                foreach (var value in Enum.GetValues(typeof(Timespan)))
                {
                    list.Add(value.ToString());
                }

                return list.ToArray();
            }
        }

        public static Profile DefaultProfile
        {
            get
            {
                // Throws ArgumentOutOfRangeException when the account has no profiles.
                return Profiles[0];
            }
        }

        public static Report GetReport(ReportQuery query)
        {
            var report = new Report();
            report.CurrentTimespan = query.Timespan;

            var dataItems = new List<ReportData>();

            report.CurrentProfileID = query.ProfileID;

            string dimensions = string.Empty;
            string metrics = string.Empty;
            string sortBy = string.Empty;

            foreach (var dimension in query.Dimensions)
            {
                if (dimensions != string.Empty)
                {
                    dimensions += ",";
                }

                // Lower-cases only the first letter and adds the "ga:" prefix, so Month then Date
                // gives "ga:month,ga:date".
                dimensions += "ga:" + dimension.ToString().Substring(0, 1).ToLower() + dimension.ToString().Substring(1);
            }

            // The whole metric name is lower-cased, so Visits becomes "ga:visits".
            metrics = "ga:" + query.Metric.ToString().ToLower();

            foreach (var s in query.SortyByList)
            {
                if (sortBy != string.Empty)
                {
                    sortBy += ",";
                }

                // A leading minus requests descending order, as in "-ga:visits". ReportQuery has
                // already lower-cased the field name.
                if (s.Direction == SortDirection.Descending)
                {
                    sortBy += "-";
                }

                sortBy += "ga:" + s.DataField;
            }

            var dataQuery = new DataQuery(DataFeedUrl);
            dataQuery.Ids = query.ProfileID;
            dataQuery.Metrics = metrics;
            dataQuery.Dimensions = dimensions;
            dataQuery.Sort = sortBy;

            // Zero or a negative value leaves the service's default row count.
            if (query.MaxRecords > 0)
            {
                dataQuery.NumberToRetrieve = query.MaxRecords;
            }

            // Dates are sent only when set, in yyyy-MM-dd form. ReportQuery.SetTimespan fills
            // both.
            if (query.StartDate != null)
            {
                dataQuery.GAStartDate = query.StartDate.Value.ToString("yyyy-MM-dd");
            }

            if (query.StopDate != null)
            {
                dataQuery.GAEndDate = query.StopDate.Value.ToString("yyyy-MM-dd");
            }

            var service = CreateServiceProxy();
            var feed = service.Query(dataQuery);

            foreach (var entry in feed.Entries)
            {
                var dataEntry = (DataEntry)entry;
                var dataItem = new ReportData();

                // Each row key is the requested dimension at the same index, so the response must
                // list dimensions in request order.
                for (int i = 0; i < dataEntry.Dimensions.Count; i++)
                {
                    string key = query.Dimensions[i].ToString();
                    string value = dataEntry.Dimensions[i].Value;

                    if (key.ToLower() == DimensionType.Date.ToString().ToLower())
                    {
                        // The API returns dates as yyyyMMdd, and they are rewritten as dd/MM-yyyy.
                        // A malformed value throws FormatException.
                        value = DateTime.ParseExact(value, "yyyyMMdd", null).ToString("dd/MM-yyyy");
                    }

                    dataItem.Add(key, value);
                }

                // Reads only the first metric, because the query sends a single metric.
                dataItem.Value = dataEntry.Metrics[0].IntegerValue;

                dataItems.Add(dataItem);
            }

            report.DataItems = dataItems;

            return report;
        }

        /// <summary>
        /// Returns null when no profile has the ID and throws InvalidOperationException when more
        /// than one does.
        /// </summary>
        private static Profile GetProfile(string profile)
        {
            IEnumerable<Profile> profiles = from p in Profiles where p.ID == profile select p;
            return profiles.SingleOrDefault();
        }

        private static AnalyticsService CreateServiceProxy()
        {
            // With no username in app settings, the service is returned without credentials.
            string username = ConfigurationManager.AppSettings["AnalyticsGadget.Username"];
            string password = ConfigurationManager.AppSettings["AnalyticsGadget.Password"];

            var service = new AnalyticsService("AnalyticsSampleApp");

            if (!string.IsNullOrEmpty(username))
            {
                service.setUserCredentials(username, password);
            }

            return service;
        }
    }
}
