/*
 * Shows the current club's presentation image and description, and hides itself when there is no
 * current club. On first load BindClubInfo passes the club logo URL, alt text and club ID to the
 * image control, and enables uploading only for the club owner or an admin.
 */
using System;
using EPiServer.Community;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Utilities;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{    
    public class ClubInfo : ControlBase
    {
        protected InstantChangeClubDescription instantChangeClubDescription;
        protected InstantChangeImage instantChangeImage;

        protected void Page_Load(object sender, EventArgs e)
        {             
            // The stylesheet is registered on every request, including postbacks.
            Page.RegisterCSSFile("club.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/club.css"));
            if (!IsPostBack)
            {
                if (CurrentClub == null)
                {
                    // Hides the whole control, so neither child control is populated.
                    Visible = false;
                    return;
                }
                BindClubInfo();
            }            
        }

        private void BindClubInfo()
        {  
            // The image control also needs the club ID and upload type, so it uploads a logo for
            // this club.
            instantChangeImage.ImageUrl = CurrentClub.GetPresentationImageUri(ImageSize.PostCardLarge).ToString();  
            instantChangeImage.ImageAlternateText = string.Format(Translate("/club/presentationimagealttext"),
                                                                  CurrentClub.Header.FormatContentText()); 
            instantChangeImage.ObjectIdToUpload = CurrentClub.ID.ToString();
            instantChangeImage.UploadType = UploadType.UploadClubLogo;
            instantChangeImage.HasUploadAccessRight = IsAdminOrOwner(CurrentUser);

            instantChangeClubDescription.DisplayClub = CurrentClub;
        }

        private bool IsAdminOrOwner(EPiServer.Common.Security.IUser user)
        {
            // The request must be authenticated. After that, either the user's ID matches the club
            // owner's ID, or the user is an admin.
            return Request.IsAuthenticated &&
                   ((user != null && CurrentClub != null && CurrentClub.Owner != null &&
                    user.ID == CurrentClub.Owner.ID) ||
                    (user.IsAdmin()));
        }
    }
}
