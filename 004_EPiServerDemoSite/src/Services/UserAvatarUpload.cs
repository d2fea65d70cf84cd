/*
 * Handles uploading a user's avatar. The target user id comes from the posted form, and only an
 * authenticated request by that same user or by an administrator may proceed. All file names must
 * be valid images before anything is saved. Each file is stored as a new active image in the
 * owner's MyPage gallery headed portrait, or in the MyPage root gallery when no child has that
 * header, and is set as the MyPage portrait. The result returns the owner's portrait thumbnail
 * URL.
 */
using System;
using System.Web;
using System.Linq;
using EPiServer.Common.Security;
using EPiServer.Common;
using EPiServer.Community;
using EPiServer.Community.ImageGallery;
using EPiServer.Community.MyPage;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.Services
{
    internal class UserAvatarUpload : FileUpload
    {
        protected override UploadResult Process(HttpFileCollection fileUploads, HttpContext httpContext)
        {
            UploadResult result = new UploadResult();

            // int.Parse throws if objectIdToUpload is missing or not a number.
            int avatarOwnerId = int.Parse(httpContext.Request.Form["objectIdToUpload"]);
            IUser avatarOwner = CommunitySystem.CurrentContext.DefaultSecurity.GetUser(avatarOwnerId);

            if (!httpContext.Request.IsAuthenticated || !IsAdminOrCurrentUser(CurrentUser, avatarOwner))
            {
                result.IsSuccess = false;
                result.Message = LanguageManager.Instance.Translate("/general/permissiondenied");
                return result;
            }

            MyPage originalMyPage = (MyPageHandler.Instance.GetMyPage(avatarOwner)) as MyPage;
            // The portrait is set on a clone of the MyPage returned by the handler.
            var myPage = originalMyPage.Clone() as MyPage;

            for (int i = 0; i < fileUploads.Count; i++)
            {
                if (!Utilities.Validation.ValidImageFile(fileUploads[i].FileName))
                {
                    result.IsSuccess = false;
                    result.Message = LanguageManager.Instance.Translate("/general/imageformatinvalid");
                    return result;
                }
            }

            for (int i = 0; i < fileUploads.Count; i++)
            {
                // The header match ignores case, so "Portrait" also qualifies, and FirstOrDefault
                // takes the first such child gallery.
                var imageGallery = myPage.ImageGallery.Children.Where(gallery =>
                        gallery.Header.Equals("portrait", StringComparison.OrdinalIgnoreCase)).FirstOrDefault()
                                ?? myPage.ImageGallery;

                if (imageGallery != null)
                {
                    // The image title is the translated useravatar format filled with the owner's
                    // alias.
                    EPiServer.Community.ImageGallery.Image image = new EPiServer.Community.ImageGallery.Image(
                        imageGallery,
                        string.Format(LanguageManager.Instance.Translate("/common/useravatar"), avatarOwner.Alias),
                        string.Empty,
                        AuthorHandler.Instance.ChangeAuthor(null, new UserAuthor(myPage.User)),
                        fileUploads[i].InputStream)
                    {
                        Status = EntityStatus.Active
                    };

                    // Every file overwrites the portrait and saves the page, so with several files
                    // the last one remains.
                    myPage.Portrait = image;
                    MyPageHandler.Instance.UpdateMyPage(myPage);

                    // The URL is read from the owner after the update, at the ThumbnailFormat1
                    // size.
                    result.UploadedFileUrl = avatarOwner.GetPortraitUri(ImageSize.ThumbnailFormat1).ToString();
                }
            }

            result.IsSuccess = true;
            result.Message = LanguageManager.Instance.Translate("/common/uploadedsucessfully");
            return result;
        }

        /// <summary>
        /// Determines whether the user is the avatar owner or an administrator.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="avatarOwner">The avatar owner.</param>
        private static bool IsAdminOrCurrentUser(IUser user, IUser avatarOwner)
        {
            // A null user gives false; otherwise the user passes by matching the owner's ID or by
            // being an administrator.
            return (user != null && (user.ID == (avatarOwner).ID ||
                                     user.IsAdmin()));
        }
    }
}
