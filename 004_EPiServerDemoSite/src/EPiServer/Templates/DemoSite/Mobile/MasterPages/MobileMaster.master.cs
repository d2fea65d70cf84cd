using System;
using System.Web;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.Templates.DemoSite.Mobile.MasterPages
{
    public partial class MobileMaster : System.Web.UI.MasterPage
    {
        private log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MobileMaster));

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.RegisterCSSFile("mobile.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/Mobile.css"));
            this.Page.RegisterCSSFile("xform.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/xform.css"));

            // The scroll to hide the address bar runs only on the first load, never on postbacks.
            if (!IsPostBack)
                if (Request.UserAgent != null && Request.UserAgent.Contains("iPhone"))
                    Page.ClientScript.RegisterStartupScript(GetType(), "iphone", "setTimeout(function() { window.scrollTo(0, 1) }, 100);", true);
        }

        public void RegularSite_Click(object sender, EventArgs e)
        {
            PageData startPage = DataFactory.Instance.GetPage(PageReference.StartPage);

            // This name must match the cookie the mobile rewriter reads.
            string cookieName = "epimobile";

            //if a cookie named "epimobile" exists, the mobile redirect is skipped,
            //in order to display the regular site
            try
            {
                HttpCookie cookie = new HttpCookie(cookieName);
                // Clears every cookie already queued on this response, not only this one.
                Response.Cookies.Clear();
                Response.Cookies.Add(cookie);

                // A subkey named like the cookie makes the value "epimobile=false", which is
                // exactly what the rewriter compares against.
                cookie.Values.Add(cookieName, "false");
                //event though we clear the cookies, we still need to set
                //an expire for the cookie and remove it at when the session ends
                Response.Cookies[cookieName].Expires = DateTime.Now.AddDays(1);
            }
            catch (Exception ex)
            {
                // A cookie failure is only logged, and the redirect still happens.
                _logger.Error(ex.Message, ex);
            }

            // Response.Redirect ends the request by default.
            Response.Redirect(startPage.ToFriendlyUrl());
        }
    }
}
