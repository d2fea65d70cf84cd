/*
 * The stored record for one gadget: its Guid key, the chosen profile and timespan, and the store
 * identity in Id.
 */
using System;
using System.Web;
using EPiServer.Data.Dynamic;

namespace AnalyticsGadget.Models
{
	public class ReportSettings : IDynamicData
	{
		public Guid GadgetId { get; set; }
		public string ProfileID { get; set; }
		public Timespan Timespan { get; set; }

		public EPiServer.Data.Identity Id { get; set; }
	}
}
