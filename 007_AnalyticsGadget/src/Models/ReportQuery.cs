/*
 * Builds an analytics query. The profile and metric are fixed when it is created. Dimensions and
 * sort fields are added in call order. The date window is derived from a timespan. Sort fields are
 * stored as strings: metric names fully lower-cased, dimension names with only the first letter
 * lower-cased. Dimensions and SortyByList return fresh arrays, so changing them leaves the query
 * unchanged. SetTimespan reads the clock, so the window ends at the moment it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AnalyticsGadget.Models
{
    public class ReportQuery
    {
        private List<DimensionType> _dimensionList;
        private List<SortBy> _sortyByList;

        public ReportQuery(string profileID, MetricType metric)
		{
			this.ProfileID = profileID;
			this.Metric = metric;

            _dimensionList = new List<DimensionType>();
            _sortyByList = new List<SortBy>();
        }


		public DateTime? StartDate { get; set; }
		public DateTime? StopDate { get; set; }
		public string ProfileID { get; private set; }
        public MetricType Metric { get; private set; }
        public Timespan Timespan { get; private set; }
        public DimensionType[] Dimensions { get { return _dimensionList.ToArray(); } }
        public SortBy[] SortyByList { get { return _sortyByList.ToArray(); } }
        public int MaxRecords { get; set; }

        /// <summary>
        /// Dimension sort fields are stored as the enum name with its first letter lower-cased,
        /// e.g. DimensionType.BrowserVersion becomes "browserVersion".
        /// </summary>
        public void AddSortBy(DimensionType dimension, SortDirection direction)
        {
            AddSortBy(dimension.ToString().Substring(0, 1).ToLower() + dimension.ToString().Substring(1), direction);
        }

        public void AddSortBy(MetricType metric, SortDirection direction)
        {
            // MetricType.Visits becomes "visits".
            AddSortBy(metric.ToString().ToLower(), direction);
        }

        private void AddSortBy(string dataField, SortDirection direction)
        {
            // Sort entries are kept in the order they are added, and duplicates are not merged.
            _sortyByList.Add(new SortBy { DataField = dataField, Direction = direction });
        }

        public void AddDimension(DimensionType dimension)
        {
            _dimensionList.Add(dimension);
        }

        public void SetTimespan(Timespan timespan)
        {
            this.Timespan = timespan;
            
            // The window ends at the current local time, so two queries built moments apart get
            // slightly different windows.
            this.StopDate = DateTime.Now;
            // Month uses calendar arithmetic: a stop date of 31 March gives a start of 28 or 29
            // February. A timespan that is not listed leaves StartDate unchanged, which is null
            // unless it was set earlier.
            switch (timespan)
            {
                case Timespan.Day:
                    this.StartDate = StopDate.Value.AddDays(-1);
                    break;
                case Timespan.Week:
                    this.StartDate = StopDate.Value.AddDays(-7);
                    break;
                case Timespan.Month:
                    this.StartDate = StopDate.Value.AddMonths(-1);
                    break;
                case Timespan.Year:
                    this.StartDate = StopDate.Value.AddYears(-1);
                    break;
            }
        }
    }
}
