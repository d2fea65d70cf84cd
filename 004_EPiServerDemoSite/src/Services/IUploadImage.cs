/*
 * Declares four parameterless POST operations that each return a raw stream. Since no arguments
 * are bound, any uploaded content has to be read from the incoming request itself.
 */
namespace EPiServer.DemoSite.Services
{
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [ServiceContract]
    public interface IUploadImage
    {
        /// <summary>
        /// A returned Stream is written to the response as it is, so the JSON format and wrapping
        /// settings do not shape that body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.Wrapped,
                   ResponseFormat = WebMessageFormat.Json)]
        Stream UploadClubLogo();

        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.Wrapped,
                   ResponseFormat = WebMessageFormat.Json)]
        Stream UploadUserAvatar();

        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.Wrapped,
                   ResponseFormat = WebMessageFormat.Json)]
        Stream UploadGalleryImage();

        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.Wrapped,
                   ResponseFormat = WebMessageFormat.Json)]
        Stream UploadClubFile();
    }
}
