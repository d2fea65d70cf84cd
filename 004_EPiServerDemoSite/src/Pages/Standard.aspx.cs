/*
 * Standard content page; it adds only an empty Page_Load handler to the behaviour of
 * ComposerPageBase.
 */
using System;
using EPiServer;
using EPiServer.DemoSite;
using System.Web.UI.WebControls;
using EPiServer.Security;
using System.Web.Security;
using EPiServer.Community.Club;
using System.Web;
using EPiServer.Community.MyPage;

namespace EPiServer.DemoSite.Pages
{
    public class Standard : ComposerPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
