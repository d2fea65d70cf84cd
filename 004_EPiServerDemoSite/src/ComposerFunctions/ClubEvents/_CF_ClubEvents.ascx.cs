/*
 * Shows a club's latest public calendar events in a composer function, with a heading and a link
 * to the club event page. The club comes from the function's "clubid" setting, then from a club
 * page host, then from the "clubid" query string. Page_Load binds the repeater on the first
 * request only, but registers the style and script files on every request. Heading, ClubEventUrl
 * and ShowAllEvents are computed from the settings each time they are read.
 */
namespace EPiServer.DemoSite.ComposerFunctions.ClubEvents
{
	using System;

	using Galvinia.Extension.Core;

	using EPiServer.Core;
	using EPiServer.Community.Calendar;
	using EPiServer.DemoSite.Pages;
	using EPiServer.Common;
	using EPiServer.Common.Sorting;
	using EPiServer.Community.Club;
	using EPiServer.DemoSite.Extensions;
	using EPiServer.Web;

	public class ClubEvents : BaseContentFunction
	{
		/// <summary>
		/// Setting name for how many events to list; DefaultNumOfItem is used when it is missing,
		/// unparsable, zero or negative.
		/// </summary>
		private const string NumberOfItem = "NumOfItem";
		private const string ShowAllEventsProperty = "ShowAllEvents";
		private const int DefaultNumOfItem = 2;
		/// <summary>
		/// Only a club found through the query string is kept here; a club from the setting or the
		/// host page is fetched again on each read.
		/// </summary>
		private Club _currentClub;

		protected System.Web.UI.WebControls.Repeater ListEvents;

		protected Club CurrentClub
		{
			get
			{
				// Try to get the club from the content function
				if (_currentClub == null)
				{
					// try fetch club from content function
					if (this.ContentFunctionData.Property["clubid"] != null)
					{
						int clubId;
						// A non-numeric setting leaves clubId at 0, so the next source is tried.
						int.TryParse(this.ContentFunctionData.Property["clubid"].Value as string, out clubId);
						if (clubId > 0)
						{
							return ClubHandler.Instance.GetClub(clubId);
						}
					}

					// Get The Current Club From Page
					if (this.Page is ClubPageBase)
					{
						return ((ClubPageBase)Page).CurrentClub;
					}					

					int id;
					int.TryParse(Request.QueryString["clubid"], out id);
					_currentClub = ClubHandler.Instance.GetClub(id);
				}
				
				return _currentClub;
			}
		}

		protected string Heading
		{
			get
			{
				if (this.ContentFunctionData["Heading"] != null && this.ContentFunctionData.Property["Heading"].Value != null)
				{
					var heading = this.ContentFunctionData.Property["Heading"].Value as string;
					if (!string.IsNullOrEmpty(heading))
					{
						return heading;
					}  
				}
				return Translate("/club/event/defaultheading");
			}
		}

		protected string ClubEventUrl
		{
			get
			{
				if (PageBase.ClubEventPage == null)
				{
					return string.Empty;
				}

				var clubEventPage = PageBase.ClubEventPage;
				var clubEventUrl = clubEventPage.LinkURL;

				if (CurrentClub != null)
				{
					// For example, a club with ID 5 gets clubid=5 added to the event page's link.
					clubEventUrl = UriSupport.AddQueryString(clubEventUrl, "clubid", CurrentClub.ID.ToString());
				}

				if (UrlRewriteProvider.IsFurlEnabled)
				{
					var rewrite = new UrlBuilder(clubEventUrl);
					// With friendly URLs on, the internal link, query string included, is
					// rewritten to its external form.
					Global.UrlRewriteProvider.ConvertToExternal(rewrite, clubEventPage.PageLink, System.Text.Encoding.UTF8);
					clubEventUrl = rewrite.ToString();
				}
				return clubEventUrl;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				if(CurrentClub != null && CurrentClub.Calendar != null)
				{
					int numOfItems = ClubEvents.DefaultNumOfItem;
					// A failed parse sets numOfItems to 0, so it is reset here: "abc" becomes 2,
					// "0" or "-3" parse but are reset by the next check, and "5" stays 5.
					if (this.ContentFunctionData[ClubEvents.NumberOfItem] != null && this.ContentFunctionData.Property[ClubEvents.NumberOfItem].Value != null
						&& !int.TryParse(this.ContentFunctionData.Property[ClubEvents.NumberOfItem].Value.ToString(), out numOfItems))
					{
						numOfItems = ClubEvents.DefaultNumOfItem;
					}
					if (numOfItems <= 0)
					{
						numOfItems = ClubEvents.DefaultNumOfItem;
					}

					// Reads page 1 with numOfItems per page, so only the newest public events by
					// start date are returned.
					EventCollection events = CalendarHandler.Instance.GetEvents(CurrentClub.Calendar, EventPublishState.Public, 1,
																					numOfItems, new EventSortOrder[] { new EventSortOrder(EventSortField.StartDate, SortingDirection.Descending) });
					ListEvents.DataSource = events;
					ListEvents.DataBind();					
				}
			}

			// Debug mode loads the function's own stylesheet; otherwise the merged, minified
			// script and stylesheet are registered.
			if (MinifiedHelper.Instance.DEBUG_FLAG)
			{
				Page.RegisterCSSFile("ComposerFunctions.ClubEvents.Styles.ClubEvents.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/ClubEvents/Styles/ClubEvents.css"));
			}
			else
			{
				Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
				Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
			}
		}

		/// <summary>
		/// Reads the setting's own string form rather than its Value, unlike the other settings
		/// here.
		/// </summary>
		protected string ShowAllEvents
		{
			get
			{
				var propertyData = ContentFunctionData.Property[ClubEvents.ShowAllEventsProperty];
				bool showAllEvents;
				// A value that parses as true shows the link; a missing, unparsable or false
				// value returns the "hidden" class.
				if (propertyData != null && !string.IsNullOrEmpty(propertyData.ToString()) && Boolean.TryParse(propertyData.ToString(), out showAllEvents) && showAllEvents)
					return string.Empty;
				return "hidden";
			}
		} 
	}
}
