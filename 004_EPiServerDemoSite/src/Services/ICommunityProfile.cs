/*
 * Declares the WCF web contract for profile actions that the browser calls with JSON POST
 * requests. Each operation reads its arguments from one JSON object whose member names match the
 * parameter names. SaveInterests and SaveProfile wrap their string result in an object. Login,
 * Register and ResetPassword send the returned object as the bare JSON body.
 */
namespace EPiServer.DemoSite.Services
{
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Web;

    using EPiServer.Community;
    using EPiServer.DemoSite.Services.DTO;

    [ServiceContract]
    public interface ICommunityProfile
    {
        /// <summary>
        /// Wrapped also covers the response, so the string arrives inside an object under the
        /// operation's result member, such as SaveInterestsResult.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.Wrapped,
                   ResponseFormat = WebMessageFormat.Json)]
        string SaveInterests(string interests);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   ResponseFormat = WebMessageFormat.Json)]
        UserProfile Login(string username, string password, bool isPersistent);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   ResponseFormat = WebMessageFormat.Json)]
        UserProfile Register(string email, string password, bool enableSsl);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   BodyStyle = WebMessageBodyStyle.Wrapped,
                   ResponseFormat = WebMessageFormat.Json)]
        string SaveProfile(string name, string email, string birthDate, string gender, string location);

      [OperationContract]
      [WebInvoke(Method = "POST",
                 BodyStyle = WebMessageBodyStyle.WrappedRequest,
                 ResponseFormat = WebMessageFormat.Json)]
        CommonMessage ResetPassword(string email, bool enableSsl);
    }
}
