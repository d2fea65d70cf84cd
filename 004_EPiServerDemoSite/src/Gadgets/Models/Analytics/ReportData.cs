/*
 * Holds one report row: dimension values keyed by dimension name, plus the row's integer metric.
 */
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class ReportData
    {
        private Dictionary<string, string> _data;

        public ReportData()
        {
            _data = new Dictionary<string, string>();
        }

        public void Add(string key, string value)
        {
            // Uses indexer assignment, so a repeated key replaces the earlier value.
            _data[key] = value;
        }

        public string this[string key]
        {
            get
            {
                // Throws KeyNotFoundException for a dimension the row lacks.
                return _data[key];
            }
        }

        public string[] Keys
        {
            get
            {
                return _data.Keys.ToArray();
            }
        }

        public int Value
        {
            get;
            set;
        }
    }
}
