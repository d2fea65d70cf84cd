/*
 * Hosts the club file UI. It exposes the club service path and, on every load including postbacks,
 * registers the file script and its stylesheet.
 */
using System;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class for club files.
    /// </summary>
    public class ClubFile : ControlBase
    {
        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected ClubFileUpload ClubFileUpload;

        /// <summary>
        /// Gets content url of this user control.
        /// </summary>
        public string ServiceUrl
        {
            // A fixed relative path, the same one used by the other club controls.
            get { return "/Templates/DemoSite/Services/ClubService.svc/"; }
        }

        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.RegisterClientScriptFile("jquery.club.file.js", 
                UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.file.js")); // Register javascript file to page.

            // Registered on every load, like the script above.
            Page.RegisterCSSFile("clubFile.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/clubFile.css"));
        }
    }
}
