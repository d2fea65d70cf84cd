/*
 * Handles a club logo upload. It reads the club id from the posted form and lets only an
 * authenticated club owner or administrator proceed. It then checks every file name for an image
 * format and stores each posted file as the club's logo. Rejections return an UploadResult with
 * IsSuccess false and a translated message, before anything is stored. On success the result
 * carries the URL of a thumbnail made from the stored logo.
 */
using System.Web;
using EPiServer.Common.Security;
using EPiServer.Community.Club;
using EPiServer.Common;
using EPiServer.Community.ImageGallery;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.Services
{
    internal class ClubLogoUpload : FileUpload
    {
        protected override UploadResult Process(HttpFileCollection fileUploads, HttpContext httpContext)
        {
            UploadResult result = new UploadResult();

            // int.Parse throws if the objectIdToUpload form field is missing or not numeric, so a
            // malformed request fails here rather than with a result message.
            int clubId = int.Parse(httpContext.Request.Form["objectIdToUpload"]);
            Club originalClub = ClubHandler.Instance.GetClub(clubId);

            if (!httpContext.Request.IsAuthenticated || !IsAdminOrOwner(CurrentUser, originalClub))
            {
                result.IsSuccess = false;
                result.Message = LanguageManager.Instance.Translate("/general/permissiondenied");
                return result;
            }

            // The logo is set on a clone, so the club instance returned by GetClub is left as it
            // was fetched.
            Club club = originalClub.Clone() as Club;

            // All names are checked before any file is stored, so one invalid file rejects the
            // whole batch and leaves the club unchanged.
            for (int i = 0; i < fileUploads.Count; i++)
            {
                if (!Utilities.Validation.ValidImageFile(fileUploads[i].FileName))
                {
                    result.IsSuccess = false;
                    result.Message = LanguageManager.Instance.Translate("/general/imageformatinvalid");
                    return result;
                }
            }

            // Each file replaces the logo and saves the club in turn, so with several files the
            // last one ends up as the logo and its thumbnail URL is returned.
            for (int i = 0; i < fileUploads.Count; i++)
            {
                if (club != null)
                {
                    EPiServer.Community.ImageGallery.Image image = new EPiServer.Community.ImageGallery.Image(
                        club.ImageGallery,                        
                        club.Header,
                        string.Empty,
                        AuthorHandler.Instance.ChangeAuthor(null, new UserAuthor(CurrentUser)),
                        fileUploads[i].InputStream);

                    club.Logotype = image;

                    ClubHandler.Instance.UpdateClub(club);

                    // The club is read again after the update, so the thumbnail is built from the
                    // logo as stored rather than from the unsaved image object.
                    originalClub = ClubHandler.Instance.GetClub(clubId);

                    // The thumbnail is 193 by 133, made with ReduceAndCrop.
                    Thumbnail thumbnail = ImageGalleryHandler.Instance.GetThumbnail
                                                (originalClub.Logotype, 193, 133, ThumbnailFormat.ReduceAndCrop);
                    result.UploadedFileUrl = thumbnail.Url;
                }
            }

            result.IsSuccess = true;
            result.Message = LanguageManager.Instance.Translate("/common/uploadedsucessfully");
            return result;
        }

        /// <summary>
        /// True when the user owns the club, compared by ID, or when the user is an administrator;
        /// a missing club or owner only rules out the ownership branch.
        /// </summary>
        private bool IsAdminOrOwner(IUser user, Club club)
        {
            return (user != null && club != null && club.Owner != null &&
                    user.ID == club.Owner.ID) ||
                   user.IsAdmin();
        }
    }
}
