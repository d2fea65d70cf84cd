/*
 * Lists the current club's most recent events in a repeater, and for each row binds a nested
 * Attendees control with that event's ID and attendee data. The list is bound only on the first
 * request, not on postbacks. ItemPerPage and ImagePerRow fall back to built-in defaults when unset
 * or non-positive. Per-row helpers decide whether the attend and edit/remove buttons appear.
 */
#region

using System;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Services;
using EPiServer.Web;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class for club's events.
    /// </summary>
    public class ClubEvents : ControlBase
    {
        /// <summary>
        /// Used when ImagePerRow is zero or negative.
        /// </summary>
        private const int defaultImagePerRow = 6;
        /// <summary>
        /// Used when ItemPerPage is zero or negative.
        /// </summary>
        private const int defaultItemPerPage = 32767;
        /// <summary>
        /// Default prefix for item IDs; PrefixId can replace it.
        /// </summary>
        private string prefixId = "ces_";
        private int itemPerPage;
        private int imagePerRow;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected Repeater EventList;

        /// <summary>
        /// Gets content url of this user control.
        /// </summary>
        public string ServiceUrl
        {
            get { return "/Templates/DemoSite/Services/ClubService.svc/"; }
        }

        /// <summary>
        /// Gets or sets prefix of item id.
        /// </summary>
        public string PrefixId
        {
            get { return prefixId; }
            set { prefixId = value; }
        }

        /// <summary>
        /// Gets or sets item per page.
        /// </summary>
        public int ItemPerPage
        {
            get
            {
                // For example, a value of 0 or -5 yields 32767, and a value of 10 yields 10.
                return (itemPerPage <= 0)
                            ? defaultItemPerPage
                            : itemPerPage;
            }
            set { itemPerPage = value; }
        }

        /// <summary>
        /// Gets or sets image per row.
        /// </summary>
        public int ImagePerRow
        {
            get
            {
                // If ImagePerRow is left unset, 6 is returned.
                return (imagePerRow <= 0)
                            ? defaultImagePerRow
                            : imagePerRow;
            }
            set { imagePerRow = value; }
        }

        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Register javascript file to page.
            Page.RegisterClientScriptFile("jquery.club.events.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.events.js"));
            Page.RegisterClientScriptFile("jquery.club.event.attendees.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.event.attendees.js"));

            // Register css to page.
            Page.RegisterCSSFile("ClubMembersBox.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/ClubMembersBox.css"));

            // The list is bound only on the first request. Postbacks skip this call.
            if (!IsPostBack)
            {
                DataBind();
            }
        }

        /// <summary>
        /// Binds all element in this user control.
        /// </summary>
        public override void DataBind()
        {
            // Binding expressions on the control evaluate first. The event list then gets its data
            // source and is bound explicitly, and only when a club is current.
            base.DataBind();

            // Check whether it is valid to get latest events from club.
            if (CurrentClub != null) // Valid
            {
                // Get events of current club.
                EventList.DataSource = CurrentClub.GetMostRecentClubEvents(ItemPerPage, CurrentUser);
                // Bind to data.
                EventList.DataBind();
            }
        }

        /// <summary>
        /// Determines whether it is able to display attend button for each event.
        /// </summary>
        /// <param name="item">Item is checked.</param>
        /// <returns>True if we are able to display; otherwise, returns false.</returns>
        protected bool IsDisplayAttendButton(ClubEventItem item)
        {
            // Shown only to a signed-in user, and only for an event that user has not attended.
            return CurrentUser != null && item != null && !item.IsAttended;
        }

        /// <summary>
        /// Determines whether we have Edit/Remove access right (just owner and administrator) on current item.
        /// </summary>
        /// <param name="item">Item that is checked about access right.</param>
        /// <returns>True if we have access rightt; otherwise, returns false.</returns>
        protected bool HasAccessRight(ClubEventItem item)
        {
            // Uses the item's own HasEditRemoveAccessRight flag, and also requires a signed-in
            // user.
            return CurrentUser != null && item != null && item.HasEditRemoveAccessRight;
        }

        /// <summary>
        /// Handles 'ItemDataBound' event of repeater.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void EventList_OnItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows carry no data item, so they are skipped.
            if(e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return;
            
            // The as cast yields null for any other data type, and such rows are left untouched.
            ClubEventItem newsFeedItem = e.Item.DataItem as ClubEventItem;
            if (newsFeedItem != null)
            {
                // The item template must contain an Attendees control with the ID AttendeeList.
                Attendees attendeeList = (Attendees) e.Item.FindControl("AttendeeList");
                attendeeList.AttendedMember = newsFeedItem.AttendedMember;
                attendeeList.CurrentEventID = newsFeedItem.EventID;
                // The attendee data and event ID are assigned before DataBind because the nested
                // binding uses them.
                attendeeList.DataBind();
            }
        }
    }
}
