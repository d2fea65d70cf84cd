/*
 * Supplies an inline club-description editor with its data. That data is the club on display, its
 * name and description HTML-encoded, a link to that club's page, and the service address that the
 * page script sends the new description to. Every value derived from the club falls back to an
 * empty string when DisplayClub is null.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
	using PageBase = EPiServer.DemoSite.Pages.PageBase;
	/// <summary>
	/// A user control used for changing club description instantly
	/// </summary>
	public class InstantChangeClubDescription : ControlBase
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			// The script that performs the instant edit is registered on each load.
			Page.RegisterClientScriptFile("jquery.instantclubdescription.js", UriSupport.ResolveUrlBySettings(Styles.ScriptRoot + "jquery.instantclubdescription.js"));
		}

		public string ServiceUrl
		{
			get
			{
				return Styles.ServicesRoot + "ClubService.svc/SaveClubDescription";
			}
		}

		public EPiServer.Community.Club.Club DisplayClub
		{
			get;
			set;
		}

		#region Help methods

		protected String ClubDescription
		{
			get
			{
				return DisplayClub != null ? DisplayClub.Body.ToHtmlEncoded() : string.Empty;
			}
		}

		protected String ClubName
		{
			get
			{
				return DisplayClub != null ? DisplayClub.Header.ToHtmlEncoded() : string.Empty;
			}
		}

		protected string ClubPageLink
		{
			get
			{
				// Both the club and a configured club page are needed. For example, a club with ID
				// 42 yields the club page URL with clubid=42 added to its query string.
				if (DisplayClub == null || PageBase.ClubPage == null)
				{
					return string.Empty;
				}

				return UriSupport.AddQueryString(PageBase.ClubPage.LinkURL, "clubid", DisplayClub.ID.ToString());
			}
		}

		#endregion
	}
}
