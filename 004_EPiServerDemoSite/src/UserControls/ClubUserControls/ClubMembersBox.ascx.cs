/*
 * Adds this control's client assets to the hosting page on load. It registers a jQuery script and
 * a stylesheet, each resolved from the site's script or style root and keyed by file name.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Community.Club;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.Utilities;

namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    public class ClubMembersBox : ControlBase
    {
        #region Event Handler

        /// <summary>
        /// page load event handler
        /// </summary>
        /// <param name="e">event parameter</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The file-name key is passed alongside the resolved URL, so several instances of the
            // box on one page share a single registration under that key.
            Page.RegisterClientScriptFile("jquery.club.membersbox.js", UriSupport.ResolveUrlBySettings(Styles.ScriptRoot + "jquery.club.membersbox.js"));
            Page.RegisterCSSFile("ClubMembersBox.css", UriSupport.ResolveUrlBySettings(Styles.StyleRoot + "ClubMembersBox.css"));
        }
        #endregion
    }
}
