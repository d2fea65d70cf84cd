/*
 * Data carriers for club events. ClubEventItem holds one event with its dates already formatted as
 * strings, the edit/remove and attendance flags, and the attending members. ClubEvent wraps a list
 * of these items with a success flag and a message.
 */
using System.Collections.Generic;
using EPiServer.DemoSite.Services.DTO;

namespace EPiServer.DemoSite.Services
{
	public class ClubEventItem
	{
		public int EventID { get; set; }
		public string EventTitle { get; set; }
		public string HostedBy { get; set; }
		public string Location { get; set; }
		/// <summary>
		/// Both posted-date fields are strings, so any date formatting happens before the item is
		/// filled.
		/// </summary>
		public string PostedDate { get; set; }
		public string PostedLongDate { get; set; }
		public string PeriodTime { get; set; }
		public bool HasEditRemoveAccessRight { get; set; }
		public string HtmlContent { get; set; }
		public bool IsAttended { get; set; }
		public IEnumerable<ClubMemberItem> AttendedMember { get; set; }
	}

	public class ClubEvent : IMessage, IJsonizableObject
	{

		/// <summary>
		/// Checks whether the attempt to get items was successful
		/// </summary>
		public bool IsSuccess { get; set; }

		/// <summary>
		/// Descriptive message to give detail on the Events or
		/// inform of error
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Collection of Event items
		/// </summary>
		public IEnumerable<ClubEventItem> Items { get; set; }
	}
}
