// Stand-in for Google.GData.Analytics (the old Google Data API client for Analytics): the service
// and its two queries, with only the members that StatisticsHelper calls.
//
// AnalyticsService.Query does the work locally, with no network: the account feed lists the profile
// ids present in the visit-data file, and the data feed is computed from the visits in that file
// (filter by table id and date range, group by dimensions, sum metrics, sort, cut to max results).
// Where the file lives: the appSetting "AnalyticsGadget.DataFile" (read through
// System.Configuration.ConfigurationManager), or, when that is absent or empty, the environment
// variable ANALYTICS_DATA_FILE. The file format is described at the top of VisitData.cs.
// setUserCredentials only records the user name and password; nothing is checked or sent.
using System;

namespace Google.GData.Analytics
{
    /// <summary>
    /// Runs account and data queries against the local visit-data file.
    /// </summary>
    public class AnalyticsService
    {
        private readonly string applicationName;
        private string userName;
        private string password;

        public AnalyticsService(string applicationName)
        {
            this.applicationName = applicationName;
        }

        /// <summary>
        /// Records the credentials for this service object. They are not checked and not sent
        /// anywhere: the local data file is open to every caller.
        /// </summary>
        public void setUserCredentials(string username, string password)
        {
            this.userName = username;
            this.password = password;
        }

        /// <summary>
        /// One entry per distinct table id in the data file, in order of first appearance; the
        /// entry's title is the profile name given on that id's first line (the id when blank).
        /// </summary>
        public AccountFeed Query(AccountQuery feedQuery)
        {
            if (feedQuery == null)
            {
                throw new ArgumentNullException("feedQuery");
            }
            return VisitData.BuildAccountFeed(VisitData.Load());
        }

        /// <summary>
        /// Computes the data feed for the query from the visits in the data file.
        /// </summary>
        public DataFeed Query(DataQuery feedQuery)
        {
            if (feedQuery == null)
            {
                throw new ArgumentNullException("feedQuery");
            }
            return VisitData.BuildDataFeed(VisitData.Load(), feedQuery);
        }
    }

    /// <summary>
    /// Asks for the list of profiles (table ids) the data holds.
    /// </summary>
    public class AccountQuery
    {
        public AccountQuery()
        {
        }
    }

    /// <summary>
    /// Asks for one report. Field names are "ga:" followed by the name, compared without regard to
    /// case; several are joined by commas. See VisitData.cs for the dimensions and metrics known.
    /// </summary>
    public class DataQuery
    {
        /// <summary>
        /// The feed address is only kept: the feed is computed locally and the address is never
        /// contacted.
        /// </summary>
        private readonly string baseUri;

        public DataQuery(string baseUri)
        {
            this.baseUri = baseUri;
        }

        /// <summary>Table id(s) of the profile, for example "ga:1234567"; several joined by commas.</summary>
        public string Ids { get; set; }

        /// <summary>Metrics to sum, for example "ga:visits,ga:pageviews". At least one is required.</summary>
        public string Metrics { get; set; }

        /// <summary>Dimensions to group by, for example "ga:browser"; none gives one row of totals (if any visit matches).</summary>
        public string Dimensions { get; set; }

        /// <summary>Sort keys in order, for example "-ga:visits,ga:browser" ("-" = descending).</summary>
        public string Sort { get; set; }

        /// <summary>Maximum number of entries returned; zero or less means the default of 1000.</summary>
        public int NumberToRetrieve { get; set; }

        /// <summary>First day included, "yyyy-MM-dd"; when not set there is no lower bound.</summary>
        public string GAStartDate { get; set; }

        /// <summary>Last day included, "yyyy-MM-dd"; when not set there is no upper bound.</summary>
        public string GAEndDate { get; set; }
    }
}
