/*
 * Lists the most recent enabled images from club image galleries in a composer function. On the
 * first request only, Page_Load gathers either the selected club's gallery or the galleries of
 * every enabled public club. It then fetches the newest NumOfItem images across those galleries
 * into the repeater. GetClubLink and GetClubHeader map an image back to its owning club, giving an
 * empty string when there is none.
 */
namespace EPiServer.DemoSite.ComposerFunctions.LatestImages
{
	using System;
	using System.Linq;

	using Galvinia.Extension.Core;

	using EPiServer.Common;
	using EPiServer.Core;
	using EPiServer.DemoSite.Extensions;
	using EPiServer.UI;

	using EPiServer.Community.Club;
	using EPiServer.Community.ImageGallery;
	using EPiServer.Common.Sorting;
	using Image = EPiServer.Community.ImageGallery.Image;

	public class LatestImages : BaseContentFunction
	{
		private const string NumberOfItem = "NumOfItem";
		private const int DefaultNumOfItem = 6;

		protected System.Web.UI.WebControls.Repeater ImageList;

		protected int NumOfItem
		{
			get
			{
				// A missing value keeps 6, an unparsable one is reset to 6 after TryParse zeroes
				// it, and zero or negative becomes 6.
				int numberOfItem = LatestImages.DefaultNumOfItem;
				if (this.ContentFunctionData[LatestImages.NumberOfItem] != null && this.ContentFunctionData.Property[LatestImages.NumberOfItem].Value != null
					&& !int.TryParse(this.ContentFunctionData.Property[LatestImages.NumberOfItem].Value.ToString(), out numberOfItem))
				{
					numberOfItem = LatestImages.DefaultNumOfItem;
				}
				if (numberOfItem <= 0)
				{
					numberOfItem = LatestImages.DefaultNumOfItem;
				}
				return numberOfItem;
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
				return Translate("/general/latestimagecontentfunction/heading");
			}
		}

		//Returns the club selected in the content function, if any.
		protected Club SelectedClub
		{
			// Evaluated on each read, so each of Page_Load's two reads parses the setting and
			// calls GetClub.
			get
			{
				if (this.ContentFunctionData["ClubID"] != null && this.ContentFunctionData.Property["ClubID"].Value != null)
				{
					var clubID = this.ContentFunctionData.Property["ClubID"].Value as string;
					int result;
					// Only a non-empty numeric setting selects a club; otherwise null sends
					// Page_Load down the all-clubs path.
					if (!string.IsNullOrEmpty(clubID) && int.TryParse(clubID, out result))
					{
						return ClubHandler.Instance.GetClub(result);
					}
				}

				return null;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// get all image gallery, and get latest images from all gallery
				ImageGalleryCollection galleries = new ImageGalleryCollection();
				int totalCount;

				if (SelectedClub != null)
				{
					galleries.Add(SelectedClub.ImageGallery);
				}
				else
				{
					// all public clubs
					var clubs = ClubHandler.Instance.GetClubs(EntityStatus.Enabled, ClubHideStatus.All, null, 1, short.MaxValue, out totalCount);
					// Only clubs whose security status is Public contribute galleries.
					foreach (var club in clubs.Where(c => c.SecurityStatus == SecurityStatus.Public))
					{
						galleries.Add(club.ImageGallery);
					}
				}

				// Images from all gathered galleries are merged, sorted newest effective date
				// first, and cut to NumOfItem.
				var images = ImageGalleryHandler.Instance.GetImages(galleries, 1, NumOfItem, EntityStatus.Enabled, out totalCount, new ImageSortOrder(ImageSortField.EffectiveDate, SortingDirection.Descending));
				ImageList.DataSource = images ;
				ImageList.DataBind();
			}
			if (MinifiedHelper.Instance.DEBUG_FLAG)
			{
                Page.RegisterCSSFile("ComposerFunctions.LatestImages.Styles.LatestImages.css", "/Templates/DemoSite/ComposerFunctions/LatestImages/Styles/LatestImages.css");
			}
			else
			{
				Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
				Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
			}
		}

		protected string GetClubLink(Image image)
		{
			if (image == null)
			{
				return string.Empty;
			}
			var club = image.ImageGallery.GetBelongsToClub();

			// A gallery not owned by a club yields an empty link rather than an error.
			if (club == null)
			{
				return string.Empty;
			}

			return club.GetClubUri().ToString();
		}

		/// <summary>
		/// Same lookup as GetClubLink, returning the club's Header instead of its URI.
		/// </summary>
		protected string GetClubHeader(Image image)
		{
			if (image == null)
			{
				return string.Empty;
			}
			var club = image.ImageGallery.GetBelongsToClub();

			if (club == null)
			{
				return string.Empty;
			}

			return club.Header;
		}
	}
}
