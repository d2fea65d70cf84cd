/*
 * Fetches Google Analytics data through the GData client and shapes it into Report objects.
 * Profiles queries the account feed once and caches the profile list in a static field shared by
 * the whole process; DefaultProfile and GetProfile read from that cache. GetReport builds the
 * comma-separated dimension, metric and sort strings from a ReportQuery and sends one data-feed
 * query. It turns each returned entry into a ReportData row keyed by dimension name. Every query
 * builds a fresh service from credentials in the application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Analytics;
using AnalyticsGadget.Models;
using System.Configuration;

namespace AnalyticsGadget
{
    public static class StatisticsHelper
    {
        /// <summary>
        /// Base address of the feed that GetReport's DataQuery is sent to.
        /// </summary>
        const string DataFeedUrl = "https://www.google.com/analytics/feeds/data";

        /// <summary>
        /// Filled on the first successful read of Profiles and never cleared, so later reads reuse
        /// the same list without querying again. If the query throws, the field stays null and the
        /// next read retries.
        /// </summary>
        private static List<Profile> _profiles;
        public static List<Profile> Profiles
        {
            get
            {
                try
                {
                    if (_profiles == null)
                    {
                        List<Profile> profiles = new List<Profile>();

                        //Create an instance of our analytics service
                        AnalyticsService service = CreateServiceProxy();

                        //Create a feed query instance for our service
                        AccountQuery query = new AccountQuery();

                        //Query the service to obtain our feed
                        AccountFeed feed = service.Query(query);

                        //Iterate through the feed    
                        foreach (AccountEntry entry in feed.Entries)
                        {
                            Profile profile = new Profile();
                            // Stored as the profile ID that GetProfile compares against.
                            profile.ID = entry.ProfileId.Value;
                            profile.Name = entry.Title.Text;
                            profiles.Add(profile);
                        }
                        // Assigned only after the whole feed is read, so a failure partway through
                        // caches no partial list.
                        _profiles = profiles;
                    }
                    return _profiles;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        public static string[] Timespans
        {
            get
            {
                List<string> items = new List<string>();
                // Enum.GetValues returns members in value order, giving "Day", "Week", "Month",
                // "Year".
                foreach (Timespan t in Enum.GetValues(typeof(Timespan)))
                {
                    items.Add(t.ToString());
                }
                return items.ToArray();
            }
        }
        public static Profile DefaultProfile
        {
            get
            {
                // Reading this may trigger the account query. It throws
                // ArgumentOutOfRangeException when the account has no profiles.
                return Profiles[0];
            }
        }

        public static Report GetReport(ReportQuery query)
        {
            Report report = new Report();
            report.CurrentTimespan = query.Timespan;
            List<ReportData> reportData = new List<ReportData>();

            report.CurrentProfileID = query.ProfileID;
            
            // Each string starts empty and gets a comma only before its second and later items.
            // For example, dimensions Browser and City give "ga:browser,ga:city", while an empty
            // list leaves the string empty.
            string dimensions = string.Empty;
            string metric = string.Empty;
            string sortdir = string.Empty;
            
            foreach (DimensionType dt in query.Dimensions)
            {
                if (dimensions != string.Empty)
                {
                    dimensions += ",";
                }
                // Lower-cases the first letter of the enum name, so BrowserVersion becomes "ga:browserVersion".
                dimensions += "ga:" + dt.ToString().Substring(0, 1).ToLower() + dt.ToString().Substring(1);
            }
            // The whole name is lower-cased, so TimeOnPage becomes "ga:timeonpage".
            metric = "ga:" + query.Metric.ToString().ToLower();

            foreach (SortBy sb in query.SortyByList)
            {
                if (sortdir != string.Empty)
                {
                    sortdir += ",";
                }
                if (sb.Direction == SortDirection.Descending)
                {
                    sortdir += "-";
                }
                // DataField is appended as given, so a descending entry with DataField "visits"
                // adds "-ga:visits".
                sortdir += "ga:" + sb.DataField;
            }

            DataQuery dataquery = new DataQuery(DataFeedUrl);

            dataquery.Ids = query.ProfileID;
            dataquery.Metrics = metric;
            dataquery.Dimensions = dimensions;
            dataquery.Sort = sortdir;
            // Zero or a negative count leaves NumberToRetrieve unset.
            if (query.MaxRecords > 0)
            {
                dataquery.NumberToRetrieve = query.MaxRecords;
            }
            // A null date leaves that end of the range unset; a set date is sent as year-month-day
            // with dashes.
            if (query.StartDate != null)
            {
                dataquery.GAStartDate = query.StartDate.Value.ToString("yyyy-MM-dd");
            }
            if (query.StopDate != null)
            {
                dataquery.GAEndDate = query.StopDate.Value.ToString("yyyy-MM-dd");
            }

            AnalyticsService service = CreateServiceProxy();

            //Query the service to obtain our feed
            DataFeed datafeed = service.Query(dataquery);

            //Iterate through the feed    
            foreach (DataEntry entry in datafeed.Entries)
            {
                ReportData item = new ReportData();

                // Feed dimensions are paired with query.Dimensions by position, so the code relies
                // on the feed returning them in the requested order. The enum name, such as
                // "City", becomes the row key.
                for (int i = 0; i < entry.Dimensions.Count; i++)
                {
                    string key = query.Dimensions[i].ToString();
                    string value = entry.Dimensions[i].Value;
                    if (key.ToLower() == DimensionType.Date.ToString().ToLower())
                    {
                        // ParseExact throws FormatException if the value is not exactly eight
                        // digits in yyyyMMdd form.
                        value = DateTime.ParseExact(value, "yyyyMMdd", null).ToString("dd/MM-yyyy");
                    }
                    item.Add(key, value);
                }
                
                // Only the first metric is read, matching the single metric requested, and its
                // IntegerValue becomes the row value.
                item.Value = entry.Metrics[0].IntegerValue;
                reportData.Add(item);
            }
            report.DataItems = reportData;
            return report;
        }
        /// <summary>
        /// Returns the cached profile with the given ID, or null when none matches. SingleOrDefault
        /// throws InvalidOperationException if two profiles share the ID.
        /// </summary>
        private static Profile GetProfile(string profile)
        {
            IEnumerable<Profile> q = Profiles.Where(p => p.ID == profile);
            return q.SingleOrDefault();
        }
        /// <summary>
        /// Builds a new service on each call from the AnalyticsGadget.Username and
        /// AnalyticsGadget.Password app settings.
        /// </summary>
        private static AnalyticsService CreateServiceProxy()
        {
            string username = ConfigurationManager.AppSettings["AnalyticsGadget.Username"];
            string password = ConfigurationManager.AppSettings["AnalyticsGadget.Password"];

            AnalyticsService service =
               new AnalyticsService("AnalyticsSampleApp");
            // With no username configured, no credentials are set. The password is passed exactly
            // as read, even when it is null.
            if (!string.IsNullOrEmpty(username))
            {
                service.setUserCredentials(username, password);
            }
            
            return service;
        }
    }
}
