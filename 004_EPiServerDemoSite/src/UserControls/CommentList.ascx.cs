/*
 * Hosts a comment list for the entity given by EntityType and EntityID. It exposes the community
 * comment service path and, on every load, registers the block-UI plugin, the comment list script
 * and its stylesheet.
 */
using System;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

namespace EPiServer.DemoSite.UserControls
{
    public class CommentList : ControlBase
    {
        public CommentableEntityType EntityType { get; set; }

        public string EntityID { get; set; }

        public string ServiceUrl
        {
            get { return "/Templates/DemoSite/Services/CommunityComment.svc/"; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Register javascript file to page.
            Page.RegisterClientScriptFile("jquery.blockUI.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.blockUI.js"));
            // The block-UI plugin is registered before the comment list script.
            Page.RegisterClientScriptFile("jquery.commentlist.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.commentlist.js"));

            // Register css to page.
            Page.RegisterCSSFile("CommentList.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/CommentList.css"));
        }
    }
}
