// Stand-in for Google.GData.Analytics (the old Google Data API client for Analytics): the local
// visit data that takes the place of the outside analytics server, and the computation of the feeds
// from it. Nothing here opens a network connection.
//
// WHERE THE FILE IS
//   The appSetting "AnalyticsGadget.DataFile" (System.Configuration.ConfigurationManager.AppSettings,
//   so web.config in the site, App.config in a program); when that setting is absent or empty, the
//   environment variable ANALYTICS_DATA_FILE. A relative path, or one starting with "~/", is taken
//   from the application's base folder (AppDomain.CurrentDomain.BaseDirectory: the site root under
//   ASP.NET). The file is read again on every query, so edits show at once. With neither setting
//   given, or with no file at that path, a query throws.
//
// FORMAT (UTF-8 text, CSV, one visit per line)
//   timestamp,ids,profile,browser,country,city,pageviews,visitortype
//   2010-03-15 14:05,ga:1234567,Demo site,Firefox,Sweden,Stockholm,3,New
//   2010-03-15 16:40,ga:1234567,Demo site,Internet Explorer,"Washington, D.C.",Washington,1,Returning
//
//   - Blank lines and lines whose first character is '#' are skipped. A line whose first field is
//     "timestamp" (any case) is a header and is skipped.
//   - Fields are separated by commas; a field may be put in double quotes to hold commas, with ""
//     for a quote inside it. Spaces around a field are trimmed.
//   - timestamp:   when the visit started, local time of the profile: "yyyy-MM-dd HH:mm",
//                  "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm[:ss]" or just "yyyy-MM-dd" (hour 00).
//   - ids:         the profile's table id, for example "ga:1234567" (what DataQuery.Ids names).
//   - profile:     the profile's name; the account feed takes it from the id's first line.
//   - browser, country, city: free text.
//   - pageviews:   whole number, 0 or more, pages seen in the visit.
//   - visitortype: "New" or "Returning" (any case).
//   Any other line is an error (FormatException with the line number).
//
// DIMENSIONS (DataQuery.Dimensions, "ga:" + name, any case)
//   date (yyyyMMdd), year (yyyy), month (MM), day (dd, day of month), hour (HH),
//   browser, country, city, visitortype (the file's value as written).
// METRICS (DataQuery.Metrics)
//   visits (number of visits), pageviews (sum of pageviews), newvisits (visits whose visitortype is
//   New), bounces (visits with exactly one pageview).
//   A name outside these lists is refused (ArgumentException): the file holds no data for it.
//
// COMPUTATION OF A DATA FEED
//   1. Keep the visits whose table id is one of DataQuery.Ids (comma-separated; compared exactly,
//      except that a missing "ga:" prefix on either side is allowed) and whose day lies within
//      GAStartDate..GAEndDate, both included; an unset date leaves that side open.
//   2. Group by the values of the requested dimensions (no dimensions: all kept visits form one
//      row, and no visits give no row); each row sums every requested metric.
//   3. Rows are first ordered by their dimension values, ascending, ordinal; then DataQuery.Sort is
//      applied key by key ("-" before a key means descending; metrics compare as numbers, dimensions
//      as ordinal strings). A sort key must be one of the query's dimensions or metrics.
//   4. Cut to NumberToRetrieve rows (1000 when it is zero or less).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Google.GData.Analytics
{
    /// <summary>
    /// One visit read from the data file.
    /// </summary>
    internal sealed class Visit
    {
        public DateTime Timestamp;
        public string Ids;
        public string Profile;
        public string Browser;
        public string Country;
        public string City;
        public int Pageviews;
        public string VisitorType;
        public bool IsNew;
    }

    /// <summary>
    /// Reads the visit-data file and computes account and data feeds from it.
    /// </summary>
    internal static class VisitData
    {
        internal const string AppSettingName = "AnalyticsGadget.DataFile";
        internal const string EnvironmentVariableName = "ANALYTICS_DATA_FILE";
        internal const int DefaultMaxResults = 1000;

        private static readonly string[] TimestampFormats =
        {
            "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd"
        };

        private static readonly Dictionary<string, Func<Visit, string>> DimensionValues =
            new Dictionary<string, Func<Visit, string>>(StringComparer.OrdinalIgnoreCase)
            {
                { "date", v => v.Timestamp.ToString("yyyyMMdd", CultureInfo.InvariantCulture) },
                { "year", v => v.Timestamp.ToString("yyyy", CultureInfo.InvariantCulture) },
                { "month", v => v.Timestamp.ToString("MM", CultureInfo.InvariantCulture) },
                { "day", v => v.Timestamp.ToString("dd", CultureInfo.InvariantCulture) },
                { "hour", v => v.Timestamp.ToString("HH", CultureInfo.InvariantCulture) },
                { "browser", v => v.Browser },
                { "country", v => v.Country },
                { "city", v => v.City },
                { "visitortype", v => v.VisitorType },
            };

        private static readonly Dictionary<string, Func<Visit, long>> MetricValues =
            new Dictionary<string, Func<Visit, long>>(StringComparer.OrdinalIgnoreCase)
            {
                { "visits", v => 1 },
                { "pageviews", v => v.Pageviews },
                { "newvisits", v => v.IsNew ? 1 : 0 },
                { "bounces", v => v.Pageviews == 1 ? 1 : 0 },
            };

        /// <summary>
        /// The path of the data file: the appSetting, else the environment variable.
        /// </summary>
        internal static string GetDataFilePath()
        {
            string path = ConfigurationManager.AppSettings[AppSettingName];
            if (string.IsNullOrEmpty(path))
            {
                path = Environment.GetEnvironmentVariable(EnvironmentVariableName);
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException(
                    "No analytics data file is configured: set the appSetting '" + AppSettingName +
                    "' or the environment variable " + EnvironmentVariableName + ".");
            }
            path = path.Trim();
            if (path.StartsWith("~/", StringComparison.Ordinal) || path.StartsWith("~\\", StringComparison.Ordinal))
            {
                path = path.Substring(2);
            }
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }
            return path;
        }

        /// <summary>
        /// Reads every visit in the configured data file.
        /// </summary>
        internal static List<Visit> Load()
        {
            string path = GetDataFilePath();
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The analytics data file was not found.", path);
            }
            return Parse(File.ReadAllLines(path, Encoding.UTF8), path);
        }

        internal static List<Visit> Parse(IEnumerable<string> lines, string source)
        {
            var visits = new List<Visit>();
            int lineNumber = 0;
            foreach (string rawLine in lines)
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                List<string> fields = SplitCsv(line, source, lineNumber);
                if (string.Equals(fields[0], "timestamp", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (fields.Count != 8)
                {
                    throw Error(source, lineNumber, "expected 8 fields, found " + fields.Count);
                }

                var visit = new Visit();
                if (!DateTime.TryParseExact(fields[0], TimestampFormats, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out visit.Timestamp))
                {
                    throw Error(source, lineNumber, "bad timestamp '" + fields[0] + "'");
                }
                visit.Ids = fields[1];
                if (visit.Ids.Length == 0)
                {
                    throw Error(source, lineNumber, "the table id is empty");
                }
                visit.Profile = fields[2];
                visit.Browser = fields[3];
                visit.Country = fields[4];
                visit.City = fields[5];
                if (!int.TryParse(fields[6], NumberStyles.None, CultureInfo.InvariantCulture, out visit.Pageviews))
                {
                    throw Error(source, lineNumber, "bad pageviews '" + fields[6] + "'");
                }
                visit.VisitorType = fields[7];
                if (string.Equals(visit.VisitorType, "New", StringComparison.OrdinalIgnoreCase))
                {
                    visit.IsNew = true;
                }
                else if (!string.Equals(visit.VisitorType, "Returning", StringComparison.OrdinalIgnoreCase))
                {
                    throw Error(source, lineNumber, "visitortype must be New or Returning, not '" + fields[7] + "'");
                }
                visits.Add(visit);
            }
            return visits;
        }

        private static FormatException Error(string source, int lineNumber, string message)
        {
            return new FormatException("Analytics data file " + source + ", line " + lineNumber + ": " + message + ".");
        }

        private static List<string> SplitCsv(string line, string source, int lineNumber)
        {
            var fields = new List<string>();
            var current = new StringBuilder();
            int i = 0;
            while (true)
            {
                // Start of a field: skip leading spaces, then read it quoted or plain.
                while (i < line.Length && (line[i] == ' ' || line[i] == '\t'))
                {
                    i++;
                }
                current.Length = 0;
                if (i < line.Length && line[i] == '"')
                {
                    i++;
                    while (true)
                    {
                        if (i >= line.Length)
                        {
                            throw Error(source, lineNumber, "unclosed quote");
                        }
                        if (line[i] == '"')
                        {
                            if (i + 1 < line.Length && line[i + 1] == '"')
                            {
                                current.Append('"');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        current.Append(line[i]);
                        i++;
                    }
                    while (i < line.Length && (line[i] == ' ' || line[i] == '\t'))
                    {
                        i++;
                    }
                    if (i < line.Length && line[i] != ',')
                    {
                        throw Error(source, lineNumber, "text after a closing quote");
                    }
                    fields.Add(current.ToString());
                }
                else
                {
                    while (i < line.Length && line[i] != ',')
                    {
                        current.Append(line[i]);
                        i++;
                    }
                    fields.Add(current.ToString().Trim());
                }
                if (i >= line.Length)
                {
                    return fields;
                }
                i++; // the comma
            }
        }

        /// <summary>
        /// One entry per distinct table id, in order of first appearance.
        /// </summary>
        internal static AccountFeed BuildAccountFeed(IEnumerable<Visit> visits)
        {
            var entries = new List<AccountEntry>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (Visit visit in visits)
            {
                if (seen.Add(visit.Ids))
                {
                    string title = string.IsNullOrEmpty(visit.Profile) ? visit.Ids : visit.Profile;
                    entries.Add(new AccountEntry(visit.Ids, title));
                }
            }
            return new AccountFeed(entries);
        }

        private static string StripPrefix(string id)
        {
            id = id.Trim();
            return id.StartsWith("ga:", StringComparison.OrdinalIgnoreCase) ? id.Substring(3) : id;
        }

        private static List<string> SplitNames(string list, string what)
        {
            var names = new List<string>();
            if (string.IsNullOrEmpty(list))
            {
                return names;
            }
            foreach (string part in list.Split(','))
            {
                string name = part.Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                if (!name.StartsWith("ga:", StringComparison.OrdinalIgnoreCase) || name.Length == 3)
                {
                    throw new ArgumentException("The " + what + " '" + name + "' does not have the form ga:name.");
                }
                names.Add(name.Substring(3));
            }
            return names;
        }

        private static DateTime? ParseDay(string value, string what)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            DateTime day;
            if (!DateTime.TryParseExact(value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
            {
                throw new ArgumentException("The " + what + " '" + value + "' is not a date of the form yyyy-MM-dd.");
            }
            return day;
        }

        private sealed class Row
        {
            public string[] Dimensions;
            public long[] Metrics;
        }

        private sealed class SortKey
        {
            public bool Descending;
            public int DimensionIndex = -1;
            public int MetricIndex = -1;
        }

        /// <summary>
        /// Filters, groups, sums, sorts and cuts, as described at the top of this file.
        /// </summary>
        internal static DataFeed BuildDataFeed(IEnumerable<Visit> visits, DataQuery query)
        {
            // The query's parts.
            var ids = new HashSet<string>(
                (query.Ids ?? string.Empty).Split(',').Select(StripPrefix).Where(s => s.Length > 0),
                StringComparer.Ordinal);
            if (ids.Count == 0)
            {
                throw new ArgumentException("The data query names no table id (Ids).");
            }

            List<string> dimensionNames = SplitNames(query.Dimensions, "dimension");
            var dimensionFuncs = new List<Func<Visit, string>>();
            foreach (string name in dimensionNames)
            {
                Func<Visit, string> f;
                if (!DimensionValues.TryGetValue(name, out f))
                {
                    throw new ArgumentException("The dimension 'ga:" + name + "' is not held in the analytics data file.");
                }
                dimensionFuncs.Add(f);
            }

            List<string> metricNames = SplitNames(query.Metrics, "metric");
            if (metricNames.Count == 0)
            {
                throw new ArgumentException("The data query names no metric.");
            }
            var metricFuncs = new List<Func<Visit, long>>();
            foreach (string name in metricNames)
            {
                Func<Visit, long> f;
                if (!MetricValues.TryGetValue(name, out f))
                {
                    throw new ArgumentException("The metric 'ga:" + name + "' is not held in the analytics data file.");
                }
                metricFuncs.Add(f);
            }

            var sortKeys = new List<SortKey>();
            if (!string.IsNullOrEmpty(query.Sort))
            {
                foreach (string part in query.Sort.Split(','))
                {
                    string field = part.Trim();
                    if (field.Length == 0)
                    {
                        continue;
                    }
                    var key = new SortKey();
                    if (field.StartsWith("-", StringComparison.Ordinal))
                    {
                        key.Descending = true;
                        field = field.Substring(1).Trim();
                    }
                    string name = SplitNames(field, "sort field")[0];
                    key.DimensionIndex = dimensionNames.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                    if (key.DimensionIndex < 0)
                    {
                        key.MetricIndex = metricNames.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                    }
                    if (key.DimensionIndex < 0 && key.MetricIndex < 0)
                    {
                        throw new ArgumentException("The sort field 'ga:" + name + "' is neither a dimension nor a metric of the query.");
                    }
                    sortKeys.Add(key);
                }
            }

            DateTime? start = ParseDay(query.GAStartDate, "start date");
            DateTime? end = ParseDay(query.GAEndDate, "end date");
            int maxResults = query.NumberToRetrieve > 0 ? query.NumberToRetrieve : DefaultMaxResults;

            // 1 and 2: filter, group and sum.
            var rows = new Dictionary<string, Row>(StringComparer.Ordinal);
            var order = new List<Row>();
            foreach (Visit visit in visits)
            {
                if (!ids.Contains(StripPrefix(visit.Ids)))
                {
                    continue;
                }
                DateTime day = visit.Timestamp.Date;
                if ((start.HasValue && day < start.Value) || (end.HasValue && day > end.Value))
                {
                    continue;
                }
                string[] values = dimensionFuncs.Select(f => f(visit) ?? string.Empty).ToArray();
                // Each value is prefixed with its length, so no two value lists share a key.
                string groupKey = string.Concat(values.Select(v => v.Length.ToString(CultureInfo.InvariantCulture) + ":" + v));
                Row row;
                if (!rows.TryGetValue(groupKey, out row))
                {
                    row = new Row { Dimensions = values, Metrics = new long[metricFuncs.Count] };
                    rows.Add(groupKey, row);
                    order.Add(row);
                }
                for (int m = 0; m < metricFuncs.Count; m++)
                {
                    row.Metrics[m] += metricFuncs[m](visit);
                }
            }

            // 3: the requested keys first, then all dimensions ascending to settle ties.
            Comparison<Row> compare = (a, b) =>
            {
                foreach (SortKey key in sortKeys)
                {
                    int c = key.DimensionIndex >= 0
                        ? string.CompareOrdinal(a.Dimensions[key.DimensionIndex], b.Dimensions[key.DimensionIndex])
                        : a.Metrics[key.MetricIndex].CompareTo(b.Metrics[key.MetricIndex]);
                    if (c != 0)
                    {
                        return key.Descending ? -c : c;
                    }
                }
                for (int d = 0; d < a.Dimensions.Length; d++)
                {
                    int c = string.CompareOrdinal(a.Dimensions[d], b.Dimensions[d]);
                    if (c != 0)
                    {
                        return c;
                    }
                }
                return 0;
            };
            order.Sort(compare);

            // 4: cut, and turn the rows into entries.
            var entries = new List<DataEntry>();
            foreach (Row row in order.Take(maxResults))
            {
                entries.Add(new DataEntry(
                    row.Dimensions.Select(v => new Dimension(v)).ToList(),
                    row.Metrics.Select(v => new Metric(checked((int)v))).ToList()));
            }
            return new DataFeed(entries);
        }
    }
}
