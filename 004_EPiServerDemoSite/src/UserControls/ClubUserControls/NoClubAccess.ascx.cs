#region

using System;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class that handles the case that we have not club to work with.
    /// </summary>
    public class NoClubAccess : ControlBase
    {
        /// <summary>
        /// Handles 'Page_Load' event of user control.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Event argument that contains event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
