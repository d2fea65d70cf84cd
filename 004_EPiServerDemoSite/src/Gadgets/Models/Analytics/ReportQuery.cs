/*
 * Describes one analytics request: a profile, a single metric, ordered dimensions and sort fields,
 * an optional date window and a row limit. Callers add dimensions and sorts, then call
 * SetTimespan. StatisticsHelper.GetReport then reads it all back to build the GData query.
 */
using System;
using System.Collections.Generic;

namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class ReportQuery
    {
        private List<DimensionType> _dimensionList;
        private List<SortBy> _sortyByList;

        public ReportQuery(string profileID, MetricType metric)
        {
            ProfileID = profileID;
            Metric = metric;
            _dimensionList = new List<DimensionType>();
            _sortyByList = new List<SortBy>();
        }

        public DateTime? StartDate { get; set; }
        public DateTime? StopDate { get; set; }

        public string ProfileID { get; private set; }
        public MetricType Metric { get; private set; }
        public Timespan Timespan { get; private set; }

        public DimensionType[] Dimensions
        {
            get
            {
                // Returns a copy, so editing the array leaves the query unchanged. The order
                // follows the AddDimension calls and fixes which key each returned value gets.
                return _dimensionList.ToArray();
            }
        }

        public SortBy[] SortyByList
        {
            get
            {
                return _sortyByList.ToArray();
            }
        }

        public int MaxRecords
        {
            get;
            set;
        }

        public void AddSortBy(DimensionType dimension, SortDirection direction)
        {
            // Stores the enum name with its first letter lower-cased; the helper adds the "ga:" prefix.
            AddSortBy(dimension.ToString().Substring(0, 1).ToLower() + dimension.ToString().Substring(1), direction);     
        }

        public void AddSortBy(MetricType metric, SortDirection direction)
        {
            // Lower-cases the whole name, so Visits becomes "visits". The dimension overload keeps
            // the rest of the name's casing.
            AddSortBy(metric.ToString().ToLower(), direction);     
        }

        private void AddSortBy(string dataField, SortDirection direction)
        {
            _sortyByList.Add(new SortBy { DataField = dataField, Direction = direction });
        }

        public void AddDimension(DimensionType dimension)
        {
            _dimensionList.Add(dimension);
        }

        public void SetTimespan(Timespan timespan)
        {
            // StopDate becomes the local current time and StartDate one span earlier, so Week
            // gives now minus 7 days. Any other value leaves StartDate as it was.
            this.Timespan = timespan;

            StopDate = DateTime.Now;

            switch (timespan)
            {
                case Timespan.Year:
                    StartDate = StopDate.Value.AddYears(-1);
                    break;
                case Timespan.Month:
                    // AddMonths clamps to the last day of the month, so from the 31st it lands on
                    // the 30th of a 30-day month.
                    StartDate = StopDate.Value.AddMonths(-1);
                    break;
                case Timespan.Week:
                    StartDate = StopDate.Value.AddDays(-7);
                    break;
                case Timespan.Day:
                    StartDate = StopDate.Value.AddDays(-1);
                    break;
                default:
                    break;
            }
        }
    }
}
