// Stand-in for Google.GData.Analytics (the old Google Data API client for Analytics): the feeds and
// entries that AnalyticsService.Query hands back, with only the members that StatisticsHelper reads.
// They are plain read-only holders of what VisitData.cs computed from the local visit-data file.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Google.GData.Analytics
{
    /// <summary>
    /// The profiles found in the visit data: one entry per table id.
    /// </summary>
    public class AccountFeed
    {
        internal AccountFeed(IList<AccountEntry> entries)
        {
            Entries = new ReadOnlyCollection<AccountEntry>(entries);
        }

        public IList<AccountEntry> Entries { get; private set; }
    }

    /// <summary>
    /// One profile: its table id and its name.
    /// </summary>
    public class AccountEntry
    {
        internal AccountEntry(string profileId, string title)
        {
            ProfileId = new ProfileId(profileId);
            Title = new EntryTitle(title);
        }

        /// <summary>The table id, for example "ga:1234567"; this is what DataQuery.Ids takes.</summary>
        public ProfileId ProfileId { get; private set; }

        /// <summary>The profile's name.</summary>
        public EntryTitle Title { get; private set; }
    }

    /// <summary>
    /// The table id of an account entry.
    /// </summary>
    public class ProfileId
    {
        internal ProfileId(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// The title of an account entry.
    /// </summary>
    public class EntryTitle
    {
        internal EntryTitle(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    /// <summary>
    /// The rows of one report, already sorted and cut to the requested number.
    /// </summary>
    public class DataFeed
    {
        internal DataFeed(IList<DataEntry> entries)
        {
            Entries = new ReadOnlyCollection<DataEntry>(entries);
        }

        public IList<DataEntry> Entries { get; private set; }
    }

    /// <summary>
    /// One report row: the dimension values in the order the query named the dimensions, and the
    /// metric sums in the order the query named the metrics.
    /// </summary>
    public class DataEntry
    {
        internal DataEntry(IList<Dimension> dimensions, IList<Metric> metrics)
        {
            Dimensions = new ReadOnlyCollection<Dimension>(dimensions);
            Metrics = new ReadOnlyCollection<Metric>(metrics);
        }

        public IList<Dimension> Dimensions { get; private set; }

        public IList<Metric> Metrics { get; private set; }
    }

    /// <summary>
    /// One dimension value of a row (dates as yyyyMMdd, months as MM, hours as HH).
    /// </summary>
    public class Dimension
    {
        internal Dimension(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// One metric sum of a row.
    /// </summary>
    public class Metric
    {
        internal Metric(int integerValue)
        {
            IntegerValue = integerValue;
        }

        public int IntegerValue { get; private set; }
    }
}
