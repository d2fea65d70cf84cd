using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using EPiServer.Common.Categories;
using EPiServer.Community.Club;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.UserControls;
using EPiServer.Web;
using EPiServer.Common;
using Galvinia.Extension.Core;
namespace EPiServer.DemoSite.ComposerFunctions
{
  using PageBase = EPiServer.DemoSite.Pages.PageBase;
  public partial class ClubInfo : BaseContentFunction
  {
    /// <summary>
    /// Club lookup order: the block's own clubid setting, then the current club page, then the
    /// clubid query value. Each read looks the club up again, because nothing is cached.
    /// </summary>
    protected Club DisplayClub
    {
      get
      {
        // Check club id item in ContentFunctionData  first
        int clubId = 0;
        if (ContentFunctionData.Property["clubid"] != null)
        {
          int.TryParse(ContentFunctionData.Property["clubid"].Value as string, out clubId);
          // Zero or an unparsable setting falls through to the page and query checks.
          if (clubId > 0)
          {
            return ClubHandler.Instance.GetClub(clubId);
          }
        }

        // If the page is a club page, return its current club
        ClubPageBase clubPage = Page as ClubPageBase;
        if (clubPage != null)
        {
          return clubPage.CurrentClub;
        }

        // Otherwise use the club id from the query string
        int.TryParse(Request.QueryString["clubid"], out clubId);
        // A missing or bad query value leaves clubId at 0, which is passed to GetClub as it is.
        return ClubHandler.Instance.GetClub(clubId);
      }
    }

    protected string ClubPageLink
    {
      get
      {
        if (DisplayClub != null && PageBase.ClubPage != null)
        {
          // Add Club id to ClubPage URL
          return UriSupport.AddQueryString(PageBase.ClubPage.LinkURL, "clubid", DisplayClub.ID.ToString());
        }
        return string.Empty;
      }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      this.Page.RegisterCSSFile("club.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/club.css"));
      if (!IsPostBack)
      {
        // Outside edit mode a block with no club is hidden; in edit mode it stays visible so
        // editors can still place it.
        if (DisplayClub == null && !this.IsEditMode)
        {
          Visible = false;
          return;
        }
        BindClubInfo();
      }
    }

    private void BindClubInfo()
    {
      // Also reached in edit mode with no club, where only the image is hidden.
      if (DisplayClub == null)
      {
        instantChangeImage.Visible = false;
        return;
      }
      // We will trigger postback etc..so we will not allow user to upload change image
      instantChangeImage.HasUploadAccessRight = false;

      instantChangeImage.ImageUrl = DisplayClub.GetPresentationImageUri(ImageSize.PostCardLarge).ToString();
      instantChangeImage.ImageAlternateText = string.Format(Translate("/club/presentationimagealttext"), DisplayClub.Header.FormatContentText()); ;
    }
  }
}
