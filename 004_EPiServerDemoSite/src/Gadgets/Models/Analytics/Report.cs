/*
 * Holds one query's result: its timespan, its profile and its rows, with aggregates over the row
 * values.
 */
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class Report
    {
        public Report()
        {
            // Stays Day until GetReport copies the query's timespan.
            CurrentTimespan = Timespan.Day;
        }

        public string Name { get; set; }

        public Timespan CurrentTimespan { get; set; }
        public string CurrentProfileID { get; set; }

        public List<ReportData> DataItems { get; set; }

        /// <summary>
        /// On an empty list Sum gives 0, while MinValue and MaxValue throw
        /// InvalidOperationException. All three throw when DataItems is null.
        /// </summary>
        public int Total
        {
            get
            {
                return DataItems.Sum(di => di.Value);
            }
        }

        public int MinValue
        {
            get
            {                
                return DataItems.Min(di => di.Value);
            }
        }

        public int MaxValue
        {
            get
            {
                return DataItems.Max(di => di.Value);
            }
        }
    }
}
