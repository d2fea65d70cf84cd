/*
 * The choices offered in the view: the profiles and the timespan names.
 */
using System.Collections.Generic;
using System.Web;

namespace AnalyticsGadget.Models
{
	public class ReportMetaData
	{
		public List<Profile> Profiles { get; set; }
		public string[] Timespans { get; set; }
	}
}
