/*
 * Exposes the upload endpoints as a WCF service. Each operation creates the matching FileUpload
 * subclass for club logos, user avatars, gallery images or club files, hands it the current
 * HttpContext and WebOperationContext, and returns the Stream that Upload produces. UploadResult
 * is the common result those processors fill: a success flag, a message, the uploaded file URL,
 * and an optional file name, title and description.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Runtime.Serialization;
using EPiServer.DemoSite.Services.DTO;

namespace EPiServer.DemoSite.Services
{
    /// <summary>
    /// ASP.NET compatibility is only allowed, so HttpContext.Current, which every operation passes
    /// on, is available only when the hosting configuration turns that mode on.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class UploadImage : IUploadImage
    {
        /// <summary>
        /// Upload club logo
        /// </summary>
        public Stream UploadClubLogo()
        {
            ClubLogoUpload upload = new ClubLogoUpload();
            // The upload object reads the request, checks permissions and writes the result; this
            // method only picks which kind of upload runs.
            return upload.Upload(HttpContext.Current, WebOperationContext.Current);
        }

        /// <summary>
        /// Uploads the user avatar.
        /// </summary>
        public Stream UploadUserAvatar()
        {
            UserAvatarUpload upload = new UserAvatarUpload();
            return upload.Upload(HttpContext.Current, WebOperationContext.Current);
        }

        /// <summary>
        /// Uploads the gallery image.
        /// </summary>
        public Stream UploadGalleryImage()
        {
            UploadGalleryImage upload = new UploadGalleryImage();
            return upload.Upload(HttpContext.Current, WebOperationContext.Current);
        }

        /// <summary>
        /// Uploads the club file.
        /// </summary>
        public Stream UploadClubFile()
        {
            ClubFileUpload upload = new ClubFileUpload();
            return upload.Upload(HttpContext.Current, WebOperationContext.Current);
        }
    }

    
    /// <summary>
    /// Processors fill UploadedFileUrl differently: ClubLogoUpload and UserAvatarUpload put an
    /// image URL in it, while UploadGalleryImage stores image IDs separated by "|".
    /// </summary>
    [DataContract]
    public class UploadResult : IMessage, IJsonizableObject
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is success.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is success; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the uploaded file URL.
        /// </summary>
        /// <value>The uploaded file URL.</value>
        public string UploadedFileUrl { get; set; }
        
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
    }
}
