// Stand-in for the CMS edit UI's view-mode transfer page (Settings.UIUrl + "edit/viewmodetransfer.aspx",
// registered in web.config): it opens the page address given in epUrl.
using System.Web;

namespace EPiServer.UI.Edit
{
    public class ViewModeTransfer : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Redirect(context.Request.QueryString["epUrl"], false);
        }
    }
}
