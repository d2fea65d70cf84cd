/*
 * Lists the members attending a club event through a repeater and registers the attendees script
 * and member box style sheet on each load. The count and the repeater are filled only when a
 * caller sets AttendedMember and calls DataBind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.Services.DTO;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    public class Attendees : ControlBase
    {
        protected Repeater AttendeesList;

        public IEnumerable<ClubMemberItem> AttendedMember { get; set; }
        public int CurrentEventID { get; set; }
        protected int NumberOfAttendees { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Page.RegisterClientScriptFile("jquery.club.event.attendees.js",
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.event.attendees.js"));

            Page.RegisterCSSFile("ClubMembersBox.css",
                    UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/ClubMembersBox.css"));
        }

        /// <summary>
        /// Replaces the base DataBind and binds only the repeater; with AttendedMember null it
        /// returns and NumberOfAttendees stays 0.
        /// </summary>
        public override void DataBind()
        {
            if (AttendedMember == null) return;

            NumberOfAttendees = AttendedMember.Count();
            AttendeesList.DataSource = AttendedMember;
            AttendeesList.DataBind();
        }
    }
}
