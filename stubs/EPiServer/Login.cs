// Stand-in for the CMS's sign-in page (a sign-in service, not rebuilt): the site's forms
// authentication login address (~/Login.aspx), checking the users that web.config names.
using System.Web;
using System.Web.Security;

namespace EPiServer.Security
{
    /// <summary>A plain sign-in form; a right name and password signs in and goes back to ReturnUrl.</summary>
    public class LoginHandler : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string name = context.Request.Form["username"], password = context.Request.Form["password"];
            if (name != null && password != null && FormsAuthentication.Authenticate(name, password))
            {
                FormsAuthentication.RedirectFromLoginPage(name, false);
                return;
            }
            context.Response.ContentType = "text/html";
            context.Response.Write("<html><body><form method=\"post\">" + (name != null ? "<p>Wrong name or password.</p>" : "") +
                "<input name=\"username\" /> <input name=\"password\" type=\"password\" /> <input type=\"submit\" value=\"Log in\" /></form></body></html>");
        }
    }
}
