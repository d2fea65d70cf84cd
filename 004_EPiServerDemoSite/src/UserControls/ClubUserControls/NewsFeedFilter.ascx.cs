#region

using System;
using EPiServer.Community.Club;
using EPiServer.Community;
using EPiServer.DemoSite.Extensions;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class that handles actions of club news feed latest messages user control.
    /// </summary>
    public class NewsFeedFilter : ControlBase
    {
        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected ClubMessage Message;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected ImageGalleryUpload ImageGalleryUpload;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected ImageGalleryView ImageGallery;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected SearchMember SearchMemberBox;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected SendInvitation SendInvitationBox;

        /// <summary>
        /// Handles user's action.
        /// </summary>
        protected ClubMembersBox MembersBox;

        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Register javascript file to page.
            Page.RegisterClientScriptFile("jquery.club.filter.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.club.filter.js"));
        }
    }
}
