/*
 * Registers the block UI and club file upload scripts and the upload stylesheet on every load,
 * each under its own key. ServiceUrl gives the markup a fixed path to the image upload service.
 */
using System;
using System.Web.UI;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    public class ClubFileUpload : ControlBase
    {
        public string ServiceUrl
        {
            get { return "/Templates/DemoSite/Services/UploadImage.svc/"; }
        }
        
        protected void Page_Load(object sender, EventArgs e)
        {            
            Page.RegisterClientScriptFile("jquery.blockUI.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.blockUI.js"));
            Page.RegisterClientScriptFile("jquery.club.fileupload.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.fileupload.js"));
            Page.RegisterCSSFile("ClubFileUpload.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/ClubFileUpload.css"));
        }
    }
}
