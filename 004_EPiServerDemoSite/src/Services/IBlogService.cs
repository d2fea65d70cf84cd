using System.ServiceModel;
using System.ServiceModel.Web;
using EPiServer.DemoSite.Services.DTO;

namespace EPiServer.DemoSite.Services
{
    /// <summary>
    /// Blog operations called from script; JSON body keys must match the parameter names.
    /// </summary>
    [ServiceContract]
    public interface IBlogService
    {
        /// <summary>
        /// Creates club blog entry
        /// </summary>
        /// <param name="blogID"></param>
        /// <param name="title"></param>
        /// <param name="postText"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BlogServiceResult CreateEntry(int blogID, string title, string postText, string languageID);

        /// <summary>
        /// Updates a blog entry
        /// </summary>
        /// <param name="entryID"></param>
        /// <param name="title"></param>
        /// <param name="postText"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BlogServiceResult UpdateEntry(int entryID, string title, string postText);

        /// <summary>
        /// Lists club blog entries
        /// </summary>
        /// <param name="blogID"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BlogServiceResult ListBlogEntries(int blogID);

        /// <summary>
        /// Remove blog entry
        /// </summary>
        /// <param name="clubID"></param>
        /// <param name="entryID"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BlogServiceResult RemoveBlogEntry(int clubID, int entryID);
    }        
}
