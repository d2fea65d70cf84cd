/*
 * A report is a list of rows, each with named string fields and one integer value that Total,
 * MinValue and MaxValue aggregate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AnalyticsGadget.Models
{
	public class Report
	{
		public Report()
		{
			CurrentTimespan = Timespan.Day;
		}

		public string Name { get; set; }
		public Timespan CurrentTimespan { get; set; }
		public string CurrentProfileID { get; set; }
		public List<ReportData> DataItems { get; set; }

		public int Total
		{
			get
			{
				// DataItems must be set before any aggregate is read. On an empty list, Sum
				// returns 0, but Min and Max throw InvalidOperationException.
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

	public class ReportData
	{
		private Dictionary<string, string> _data;

		public ReportData()
		{
			_data = new Dictionary<string, string>();
		}
		public void Add(string key, string value)
		{
			// Adding a key that already exists replaces its value instead of throwing.
			_data[key] = value;
		}
		/// <summary>
		/// Reading a key that is absent throws KeyNotFoundException.
		/// </summary>
		public string this[string key] { get { return _data[key]; } }
		public string[] Keys { get { return _data.Keys.ToArray(); } }
		public int Value { get; set; }
	}
}
