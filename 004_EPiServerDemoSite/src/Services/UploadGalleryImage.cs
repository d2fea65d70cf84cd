/*
 * Handles uploading one or more images into a club's image gallery. The club id and a list of
 * titles come from the posted form. Non-administrators must be members of the club, and every file
 * name must be a valid image before anything is stored. Each file becomes a gallery image titled
 * by the entry at the same position, and the IDs of the stored images are returned joined by "|".
 * A framework error stops the loop, keeps the images already added and turns the result into an
 * upload error.
 */
using System;
using System.Web;
using EPiServer.Common;
using EPiServer.Community.ImageGallery;
using EPiServer.Common.Exceptions;
using EPiServer.DemoSite.Extensions;
using EPiServer.Core;
using EPiServer.Community.Club;

namespace EPiServer.DemoSite.Services
{
    public class UploadGalleryImage : FileUpload
    {
        protected override UploadResult Process(HttpFileCollection fileUploads, HttpContext httpContext)
        {
            int clubId = int.Parse(httpContext.Request.Form["clubID"]);
            // Titles are separated by the literal sequence shown, and title i belongs to file i,
            // so the client must send them in the same order as the files.
            string[] imageTitles = httpContext.Request.Form["imageTitles"].Split(new string[] { "@#!~^" }, StringSplitOptions.None);

            Club club = ClubHandler.Instance.GetClub(clubId);
            UploadResult result = new UploadResult();

            // Administrators skip the membership check; for anyone else a missing club is treated
            // as no access.
            if (!CurrentUser.IsAdmin())
            {                
                if (club == null || (club != null && !club.IsClubMember(CurrentUser)))
                {
                    result.IsSuccess = false;
                    result.Message = LanguageManager.Instance.Translate("/club/noclubaccessbody");
                    return result;
                }
            }            

            for (int i = 0; i < fileUploads.Count; i++)
            {
                if (!Utilities.Validation.ValidImageFile(fileUploads[i].FileName))
                {
                    result.IsSuccess = false;
                    result.Message = LanguageManager.Instance.Translate("/general/imageformatinvalid");
                    return result;
                }
            }

            // Success is set before storing, so the loop only has to flip it on the first failure.
            result.IsSuccess = true;
            result.Message = LanguageManager.Instance.Translate("/common/uploadedsucessfully");

            for (int i = 0; i < fileUploads.Count; i++)
            {
                HttpPostedFile fileUpload = fileUploads[i];

                // New images take the status of the club gallery they are added to.
                EPiServer.Community.ImageGallery.Image image = new EPiServer.Community.ImageGallery.Image(
                                        club.ImageGallery, 
                                        imageTitles[i], 
                                        string.Empty,
                                        new UserAuthor(CurrentUser),
                                        fileUpload.InputStream) 
                              { Status = club.ImageGallery.Status };

                // The gallery is marked as belonging to the club before the image is added.
                image.ImageGallery.SetBelongsToClub(club);

                try
                {
                    EPiServer.Community.ImageGallery.Image newImage = ImageGalleryHandler.Instance.AddImage(image);
                    // IDs accumulate with a trailing separator, for example "12|15|", which is
                    // trimmed at the end to "12|15".
                    result.UploadedFileUrl += newImage.ID.ToString() + "|";
                }
                catch (FrameworkException)
                {
                    result.IsSuccess = false;
                    result.Message = LanguageManager.Instance.Translate("/common/uploaderror");
                    break;
                }
            }

            // After the uploads the club gallery is saved again through a clone.
            if (club.ImageGallery != null)
            {
                ImageGallery imageGallery = club.ImageGallery.Clone() as ImageGallery;
                if (imageGallery != null)
                {
                    ImageGalleryHandler.Instance.UpdateImageGallery(imageGallery);
                }
            }
            
            // If the first add failed, no ID was appended and UploadedFileUrl is still null, so
            // the trim is skipped.
            if (result.UploadedFileUrl != null)
            {
                result.UploadedFileUrl = result.UploadedFileUrl.TrimEnd('|');
            }
            
            return result;
        }
    }
}
