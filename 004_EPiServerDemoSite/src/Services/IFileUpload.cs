/*
 * Declares an upload handler that is given the current HTTP and WCF contexts and returns a stream.
 */
namespace EPiServer.DemoSite.Services
{
    using System.IO;
    using System.ServiceModel.Web;
    using System.Web;

    public interface IFileUpload
    {
        Stream Upload(HttpContext httpContext, WebOperationContext webContext);
    }
}
