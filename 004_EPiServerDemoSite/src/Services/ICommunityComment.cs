/*
 * A WCF contract for listing, reporting, deleting and posting comments on blog entries, images and
 * page entities. Each operation takes a JSON POST whose body is one object with a member named
 * after each parameter, and replies with a CommunityCommentResult as JSON.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using EPiServer.DemoSite.Services.DTO;

namespace EPiServer.DemoSite.Services
{
    [ServiceContract]
    public interface ICommunityComment
    {
        /// <summary>
        /// The JSON serializer reads an enum parameter as its number, so a client sends 1 for
        /// Image.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        CommunityCommentResult GetCommentList(CommentableEntityType entityType, string entityID);

        /// <summary>
        /// A comment is identified by its integer ID together with the entity type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        CommunityCommentResult ReportComment(CommentableEntityType entityType, int commentID);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        CommunityCommentResult DeleteComment(CommentableEntityType entityType, int commentID);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        CommunityCommentResult PostComment(CommentableEntityType entityType, string entityID, string header, string body);
    }
}
