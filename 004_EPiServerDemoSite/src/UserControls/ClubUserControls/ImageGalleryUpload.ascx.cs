/*
 * Controls the gallery upload form. It registers the form and upload scripts on every load and, on
 * first load, shows the upload container only to users allowed to upload to the current club.
 * DataBind then runs on every request.
 */
using System;
using System.Linq;
using EPiServer.Community.Club;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Utilities;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    public class ImageGalleryUpload : ControlBase
    {
        private const string UploadService = "/Templates/DemoSite/Services/UploadImage.svc/{0}";

        protected System.Web.UI.HtmlControls.HtmlGenericControl ImageGalleryUploadContainer;
        protected System.Web.UI.HtmlControls.HtmlInputButton btnUpload;

        protected string UploadServiceUrl
        {
            get
            {
                // string.Format writes the enum member name, so the path ends in
                // ".../UploadImage.svc/UploadGalleryImage".
                return string.Format(UploadService, UploadType.UploadGalleryImage);
            } 
        }

        protected bool HasPermissionToUpload
        {
            get
            {
                // Anonymous visitors, and pages without a club, cannot upload.
                if (CurrentUser == null || CurrentClub == null)
                    return false;

                // Admins and the club owner can upload without a membership lookup. Other users
                // need the club among their joined clubs, matched by ID.
                if (CurrentUser.IsAdmin() ||
                    (CurrentClub.Owner != null && CurrentClub.Owner.ID == CurrentUser.ID))
                {
                    return true;
                }

                var clubCollection = CurrentUser.GetJoinedClubs();
                return clubCollection != null && clubCollection.Any(c => c.ID == CurrentClub.ID);
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            Page.RegisterClientScriptFile("jquery.form.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.form.js"));
            Page.RegisterClientScriptFile("jquery.dynamic.form.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.dynamic.form.js"));
            Page.RegisterClientScriptFile("jquery.imagegalleryupload.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.imagegalleryupload.js"));

            if (!Page.IsPostBack)
            {
                // Visibility is set through the display style, so the container is still rendered
                // and only hidden.
                ImageGalleryUploadContainer.Style["display"] = HasPermissionToUpload ? "block" : "none";
            }


            DataBind();
        }        
    }
}
