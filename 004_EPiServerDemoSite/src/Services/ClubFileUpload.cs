/*
 * Handles club file uploads posted to a web service and answers with serialized JSON.
 * FileUpload.Upload is the entry point: it passes the request's files to the abstract Process only
 * when at least one was posted, serializes whatever UploadResult comes back and returns it as a
 * UTF-8 stream. ClubFileUpload.Process resolves the club from the form and requires an
 * authenticated owner or administrator. It then stores the first file in the club directory,
 * replacing an existing file only when asked, and raises the static FileUploaded event on success.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.IO;
using System.Web.Hosting;
using EPiServer.Common.Security;
using EPiServer.Community;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.Demo.FileManager;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web.Hosting;
using System.Web;

namespace EPiServer.DemoSite.Services
{
    public abstract class FileUpload : IFileUpload
    {
        /// <summary>
        /// Read on each access from the community security context, so it reflects the user of the
        /// current request.
        /// </summary>
        public IUser CurrentUser
        {
            get
            {
                return CommunitySystem.CurrentContext.DefaultSecurity.CurrentUser;
            }
        }       

		/// <summary>
		/// Called only when the request has at least one file; its result is serialized exactly as
		/// returned.
		/// </summary>
		protected abstract UploadResult Process(HttpFileCollection files, HttpContext context);

        /// <param name="webContext">
        /// a webContext might be null if executed in ASPX
        /// </param>
        public System.IO.Stream Upload(HttpContext httpContext, WebOperationContext webContext)
        {
            // When webContext is null the content type is left as the host sets it.
            if (webContext != null)
                webContext.OutgoingResponse.ContentType = "text/html";

            // With no posted files, this default result is serialized unchanged.
            var result = new UploadResult();
            HttpFileCollection fileUploads;
            if (httpContext.Request.Files.Count > 0)
            {
                fileUploads = httpContext.Request.Files;
                result = Process(fileUploads, httpContext);
            }

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var json = serializer.Serialize(result);
            // Wrap the json in a textarea: by signaling the client that we are loading html
            // we retain all events such as upload progress.
            json = string.Format("<textarea>{0}</textarea>", json);
            var jsonBytes = Encoding.UTF8.GetBytes(json);
            return new MemoryStream(jsonBytes);
        }
    }

    public class ClubFileUpload : FileUpload
    {
        #region Public Events

        public delegate void FileUploadedEventHandler(object sender, FileManagerCommandEventArgs e);

        /// <summary>
        /// Static, so a handler subscribed once receives uploads from every ClubFileUpload
        /// instance.
        /// </summary>
        public static event FileUploadedEventHandler FileUploaded;

        #endregion

        #region Private Properties

        private Club CurrentClub { get; set; }       

        #endregion

        protected override UploadResult Process(HttpFileCollection fileUploads, HttpContext httpContext)
        {
            var result = new UploadResult();
            // int.Parse throws on a missing or non-numeric clubID; this happens before the try
            // block, so the exception leaves Process instead of becoming an error result.
            var clubID = int.Parse(httpContext.Request.Form["clubID"]);
            CurrentClub = ClubHandler.Instance.GetClub(clubID);

            #region Check for user access rights

            if (!httpContext.Request.IsAuthenticated || !IsAdminOrOwner(CurrentUser, CurrentClub))
            {
                result.IsSuccess = false;
                result.Message = LanguageManager.Instance.Translate("/general/permissiondenied");
                return result;
            }

            #endregion

            // Only the first posted file is stored; any others are ignored.
            var file = fileUploads[0];

            var fileName = Path.GetFileName(file.FileName);

            var fileTitle = httpContext.Request.Form["clubFileTitle"].Trim();
            // If the title still equals the translated placeholder text, the file name is used
            // instead; for example, an untouched title field when uploading report.pdf gives the
            // title report.pdf.
            fileTitle = string.Equals(LanguageManager.Instance.Translate("/club/files/entertitle"), fileTitle) ? fileName : fileTitle;

            var fileDescription = httpContext.Request.Form["clubFileDescription"];
            fileDescription = string.Equals(LanguageManager.Instance.Translate("/club/files/enterdescription"), fileDescription) ? string.Empty : fileDescription;
            // Any casing of true, such as True, allows replacement; a missing field means no
            // replacement.
            var isReplaced = string.Equals("true", httpContext.Request.Form["clubFileReplace"], StringComparison.OrdinalIgnoreCase);
            var clubDirectory = CurrentClub.GetClubFileDirectory();
            var existedFile = FileSystemUtility.GetFile(clubDirectory, fileName);

            if (existedFile != null && !isReplaced)
            {
                result.IsSuccess = false;
                result.Message = LanguageManager.Instance.Translate("/club/files/fileexisted");
                return result;
            }

            try
            {
                // The old file is deleted before the new one is created under the same name.
                if (existedFile != null)
                {
                    var collection = new VirtualFileBaseCollection();
                    collection.Add(existedFile);
                    FileSystemUtility.DeleteItems(collection);
                }

                var fileUnified = FileSystemUtility.CreateFile(clubDirectory, fileName, fileDescription, file.InputStream);
                fileUnified.Summary.Author = CurrentUser.Alias;
                fileUnified.Summary.Comments = fileDescription;
                fileUnified.Summary.Title = fileTitle;
                fileUnified.Summary.Subject = fileTitle;
                // The summary fields are set after the file is created and then saved with a
                // single update call.
                FileSystemUtility.UpdateFileSummary(fileUnified, null);

                // Raised only after both the file and its summary have been saved.
                OnFileUploaded(new FileManagerCommandEventArgs("ChildCollectionChanged", fileUnified));

                return new UploadResult
                {
                    IsSuccess = true,
                    UploadedFileUrl = fileUnified.VirtualPath,
                    FileName = fileUnified.Name,
                    Title = fileUnified.Summary.Title,
                    Description = fileUnified.Summary.Comments
                };
            }
            catch (Exception ex)
            {
                // Failures inside the try block, including during deletion of the old file, come
                // back as an unsuccessful result that carries the exception message.
                result.IsSuccess = false;
                result.Message = ex.Message;
                return result;
            }
        }

        private void OnFileUploaded(FileManagerCommandEventArgs e)
        {
            if (FileUploaded != null)
            {
                FileUploaded(this, e);
            }
        }

        private bool IsAdminOrOwner(IUser user, Club club)
        {
            // Grants access when the user's ID matches the club owner's ID, or when the user is an
            // administrator regardless of ownership.
            return (user != null && club != null && !object.ReferenceEquals(club.Owner, null)
                   && user.ID == club.Owner.ID) || user.IsAdmin();
        }
    }
}
