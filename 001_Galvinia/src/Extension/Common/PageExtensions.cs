/*
 * Extension methods that add a script include or a stylesheet link to a Web Forms page. Each one
 * returns silently when the page is null.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Galvinia.Extension.Common
{
    public static class PageExtensions
    {
        public static void RegisterClientScriptFile(this Page page, string key, string rootRelativePath)
        {
            if(page == null) return ;
            page.ClientScript.RegisterClientScriptInclude(key, rootRelativePath);
        }

        public static void RegisterCSSFile(this Page page, string key, string rootRelativePath)
        {
            if (page == null) return;
            var ctrlHead = page.Header as HtmlHead;
            // Needs a server-side head. The key doubles as the link's control ID, so a second call
            // with the same key adds nothing.
            if (ctrlHead == null || ctrlHead.FindControl(key) != null) return;

            var styleLink = new HtmlLink() { ID = key };
            styleLink.Attributes.Add("href", rootRelativePath);
            styleLink.Attributes.Add("rel", "stylesheet");
            styleLink.Attributes.Add("type", "text/css");
            ctrlHead.Controls.Add(styleLink);
        }
    }
}
