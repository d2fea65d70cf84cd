/*
 * Registers the blog entry script on every load. The string properties are set from outside and
 * are never read within this class.
 */
using System;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    public class EditBlogEntry : ControlBase
    {
        protected TinyMCE myTinyMCE;

        public string OnCreatedDelegate { get; set; }

        public string OnCreatedErrorDelegate { get; set; }

        public string OnUpdatedDelegate { get; set; }

        public string OnUpdatedErrorDelegate { get; set; }

        public string OnCancelledDelegate { get; set; }

        public string ServiceUrl { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.RegisterClientScriptFile("jquery.blogentry.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.blogentry.js"));            
        }        
    }
}
