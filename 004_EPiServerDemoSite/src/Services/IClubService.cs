using System.ServiceModel;
using System.ServiceModel.Web;
using EPiServer.DemoSite.Services.DTO;

namespace EPiServer.DemoSite.Services
{
    /// <summary>
    /// Club operations called from script as JSON POST; wrapped requests mean the body is an object
    /// whose property names match the parameter names.
    /// </summary>
    [ServiceContract]
    public interface IClubService
    {
        #region wall post

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubNewsFeed PostWall(int clubId, string messageContent, string currentLanguageID);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubNewsFeed ReportAsAbuse(int clubId, int entityId, int itemType, string entityUrl);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubNewsFeed Remove(int clubId, int entityId, int itemType);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubNewsFeed RefreshGalleryImages(string imageIDs);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubNewsFeed ReportImageAsAbuse(int imageID);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubNewsFeed RemoveGalleryImage(int imageID);

        #endregion

        #region invite

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        InviteMember InviteMemberByEmail(string listEmail, string messageInvation, int clubId, bool enableSsl);
        #endregion

        #region club event

        /// <summary>
        /// Saves event of community.
        /// </summary>
        /// <param name="clubId">ID of the club.</param>
        /// <param name="eventId">ID of the event.</param>
        /// <param name="eventTitle">Title of the event.</param>
        /// <param name="eventDescription">Description of the event.</param>
        /// <param name="eventDate">Date of the event.</param>
        /// <param name="startTime">Start time of the event.</param>
        /// <param name="endTime">End time of the event.</param>
        /// <param name="hostedBy">Host of the event.</param>
        /// <param name="location">Location of the event.</param>
        /// <param name="categoryId">Category of the event.</param>
        /// <returns>Returns an instance of ClubEvent.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubEvent SaveEvent(int clubId, int eventId, string eventTitle, string eventDescription, string eventDate, string startTime, string endTime, string hostedBy, string location, int categoryId);

        /// <summary>
        /// Removes event of community.
        /// </summary>
        /// <param name="clubId">ID of the club.</param>
        /// <param name="eventId">ID of the event.</param>
        /// <returns>Returns an instance of ClubEvent.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubEvent RemoveEvent(int clubId, int eventId);

        /// <summary>
        /// Loads information of a calendar event.
        /// </summary>
        /// <param name="clubId">ID of the club.</param>
        /// <param name="eventId">ID of the event.</param>
        /// <returns>Returns an instance of ClubEvent.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubEvent LoadEvent(int clubId, int eventId);

        /// <summary>
        /// Loads the list of calendar events of a club.
        /// </summary>
        /// <param name="clubId">ID of the club.</param>
        /// <returns>Returns an instance of ClubEvent.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubEvent LoadEventList(int clubId);

        /// <summary>
        /// Attends the register CLUB event.
        /// </summary>
        /// <param name="clubId">The club id.</param>
        /// <param name="eventId">The event id.</param>
        /// <returns>Returns an instance of ClubMember.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubMember AttendRegistration(int clubId, int eventId);
        #endregion

        /// <summary>
        /// Gets the Club Member list
        /// </summary>
        /// <param name="clubID"></param>
        /// <param name="query"></param>
        /// <returns>Returns an instance of ClubMember.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubMember GetClubMembers(int clubID, string query);

        /// <summary>
        /// Gets the club file list
        /// </summary>
        /// <param name="clubID">current club id</param>
        /// <returns>Returns an instance of ClubFileResult.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubFileResult GetClubFileList(int clubID, string listingMode);

        /// <summary>
        /// Delete the club file by ID
        /// </summary>
        /// <param name="clubID">current club id</param>
        /// <param name="fileID">selected file id </param>
        /// <returns>Returns an instance of ClubFileResult.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ClubFileResult DeleteClubFile(int clubID, string fileID);

        /// <summary>
        /// Save club description
        /// </summary>
        /// <param name="currentClubId">current club id</param>
        /// <param name="description">club description</param>
        /// <returns>Returns an instance of CommonMessage.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        CommonMessage SaveClubDescription(int currentClubId, string description);
    }
}
