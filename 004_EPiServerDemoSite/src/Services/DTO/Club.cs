/*
 * Flat data-transfer shape of a club for the service layer. It carries the owner and the club's
 * news and message blogs as plain IDs rather than objects. The creation time is held both as a
 * string and as a DateTime.
 */
using System;
using EPiServer.Community.Club;

namespace EPiServer.DemoSite.Services.DTO
{
	public class Club: IJsonizableObject
    {

        public int ID { get; set; }
		
		public string Header { get; set; }

		public int OwnerID { get; set; }

		public string Body { get; set; }

		public string Created { get; set; }

		public DateTime CreatedDate { get; set; }

		public bool IsHidden { get; set; }		

		public int NumberOfMember { get; set; }

		public bool IsReported { get; set; }

		public string ReportTitle { get; set; }

	    public SecurityStatus SecurityStatus { get; set; }

        public int NewsBlogID { get; set; }

        public int MessageBlogID { get; set; }	
	}
}
