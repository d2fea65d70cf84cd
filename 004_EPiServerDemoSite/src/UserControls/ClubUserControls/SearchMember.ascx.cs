/*
 * On every load, after the base load handling, registers the search-member stylesheet.
 */
#region

using System;
using EPiServer.DemoSite.Extensions;

#endregion

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    /// <summary>
    /// Class that handles SearchMember user control.
    /// </summary>
    public class SearchMember : ControlBase
    {
        /// <summary>
        /// Raises the 'Load' event.
        /// </summary>
        /// <param name="e">An 'System.EventArgs' object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Load handlers run first, and the stylesheet is registered afterwards.
            base.OnLoad(e);

            // Register CSS file to page.
            Page.RegisterCSSFile("SearchMember.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/SearchMember.css"));
        }
    }
}
