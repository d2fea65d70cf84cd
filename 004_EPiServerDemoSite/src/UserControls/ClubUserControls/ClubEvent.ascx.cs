/*
 * Shows one club event. The event is resolved lazily from the ClubEventId request parameter, and
 * its date, times and text fields are exposed to the markup as strings. The text fields are
 * JavaScript-encoded, and every field falls back to an empty string when there is no event.
 * Page_Load registers the event script, a masked-input plugin, the jQuery UI pieces with a
 * timepicker add-on, and the matching theme stylesheets. OnLoad then writes the event ID into a
 * hidden field. The add button is offered only to admins and the club owner.
 */
#region

using System;
using System.Web.UI.WebControls;
using EPiServer.Community.Calendar;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class for club's events.
    /// </summary>
    public class ClubEvent : ControlBase
    {
        /// <summary>
        /// Cache behind CurrentEvent. It stays null until the getter resolves a parsable
        /// ClubEventId or a caller assigns a value.
        /// </summary>
        private Event currentEvent;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected ClubEvents ClubEventsControl;

        /// <summary>
        /// Holds id of current event.
        /// </summary>
        protected HiddenField hdfClubEventId;

        /// <summary>
        /// Gets content url of this user control.
        /// </summary>
        public string ServiceUrl
        {
            get { return "/Templates/DemoSite/Services/ClubService.svc/"; }
        }

        /// <summary>
        /// Gets or sets the event which is currently defined.
        /// </summary>
        public Event CurrentEvent
        {
            get
            {
                // The lookup runs only while nothing is cached and the parameter is present.
                // Request.Params searches the query string, form, cookies and server variables.
                if (currentEvent == null && !string.IsNullOrEmpty(Request.Params["ClubEventId"]))
                {
                    int eventId = 0;
                    // A non-numeric value such as "abc" fails TryParse and leaves the event null
                    // without throwing. A lookup that returns null leaves the cache empty, so the
                    // next read repeats it.
                    if (int.TryParse(Request.Params["ClubEventId"], out eventId))
                    {
                        currentEvent = CalendarHandler.Instance.GetEvent(eventId);
                    }
                }

                return currentEvent;
            }
            // An assigned event overrides the request parameter. Assigning null makes the next
            // read consult the parameter again.
            set { currentEvent = value; }
        }

        /// <summary>
        /// Gets event date of current event of this user control.
        /// </summary>
        public string EventDate
        {
            // The short date format follows the current thread culture.
            get { return (CurrentEvent != null ? CurrentEvent.StartDate.ToShortDateString() : string.Empty); }
        }

        /// <summary>
        /// Gets start time of current event of this user control.
        /// </summary>
        public string StartTime
        {
            // "HH:mm" is a 24-hour format, so a 2:30 PM start renders as "14:30".
            get { return (CurrentEvent != null ? CurrentEvent.StartDate.ToString("HH:mm") : string.Empty); }
        }

        /// <summary>
        /// Gets end time of current event of this user control.
        /// </summary>
        public string EndTime
        {
            get { return (CurrentEvent != null ? CurrentEvent.EndDate.ToString("HH:mm") : string.Empty); }
        }

        /// <summary>
        /// Gets header of current event of this user control.
        /// </summary>
        public string Header
        {
            get
            {
                // Encoded so the header can be embedded in script.
                return (CurrentEvent != null ? Extensions.ExtensionMethods.ToJavaScriptEncoded(CurrentEvent.Header) : string.Empty);
            }
        }

        /// <summary>
        /// Gets hosted person (by) of current event of this user control.
        /// </summary>
        public string HostedBy
        {
            get
            {
                return (CurrentEvent != null ? Extensions.ExtensionMethods.ToJavaScriptEncoded(CurrentEvent.ArrangerName) : string.Empty);
            }
        }

        /// <summary>
        /// Gets location (place) of current event of this user control.
        /// </summary>
        public string Location
        {
            get { return (CurrentEvent != null ? Extensions.ExtensionMethods.ToJavaScriptEncoded(CurrentEvent.Place) : string.Empty); }
        }

        /// <summary>
        /// Gets description of current event of this user control.
        /// </summary>
        public string Description
        {
            get { return (CurrentEvent != null ? Extensions.ExtensionMethods.ToJavaScriptEncoded(CurrentEvent.Body) : string.Empty); }
        }

        /// <summary>
        /// Determines to display add button to event tab.
        /// </summary>
        /// <returns>True if we can display it; otherwise, returns false.</returns>
        protected bool IsDisplayAddButton()
        {
            // Requires a signed-in user and a current club. After that, an admin qualifies, or the
            // user whose ID matches the club owner's. A club with no owner is open to admins only.
            return CurrentUser != null
                   && CurrentClub != null
                   && (CurrentUser.IsAdmin() || (CurrentClub.Owner != null && CurrentClub.Owner.ID == CurrentUser.ID));
        }

        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Register javascript file to page.
            Page.RegisterClientScriptFile("jquery.club.event.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.event.js"));

            // The jQuery UI files below are registered core first, then mouse, widget, slider and
            // datepicker, then the timepicker add-on, which builds on the slider and datepicker.
            Page.RegisterClientScriptFile("jquery.maskedinput-1.2.2.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.maskedinput-1.2.2.min.js"));

            Page.RegisterClientScriptFile("jquery.ui.core.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.core.js"));
            Page.RegisterClientScriptFile("jquery.ui.mouse.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.mouse.js"));
            Page.RegisterClientScriptFile("jquery.ui.widget.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.widget.js"));
            Page.RegisterClientScriptFile("jquery.ui.slider.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.slider.js"));
            Page.RegisterClientScriptFile("jquery.ui.datepicker.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.datepicker.js"));
            Page.RegisterClientScriptFile("jquery-ui-timepicker-addon-0.6.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery-ui-timepicker-addon-0.6.js"));

            // Theme stylesheets for the datepicker, slider and timepicker widgets registered
            // above.
            Page.RegisterCSSFile("smoothness.jquery.ui.core.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.core.css"));
            Page.RegisterCSSFile("smoothness.jquery.ui.datepicker.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.datepicker.css"));
            Page.RegisterCSSFile("smoothness.jquery.ui.slider.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.slider.css"));
            Page.RegisterCSSFile("smoothness.jquery.ui.theme.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.theme.css"));
            Page.RegisterCSSFile("smoothness.jquery.ui.timepicker.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/JQueryUIThemes/smoothness/jquery.ui.timepicker.css"));
        }

        /// <summary>
        /// Raises the 'Load' event.
        /// </summary>
        /// <param name="e">An 'System.EventArgs' object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises the Load event, so Page_Load's registrations run before the
            // hidden field is set.
            base.OnLoad(e);

            // Writes "-1" when no event resolves, so the field always holds a numeric string.
            hdfClubEventId.Value = (CurrentEvent != null ? CurrentEvent.ID.ToString() : "-1");
        }
    }
}
