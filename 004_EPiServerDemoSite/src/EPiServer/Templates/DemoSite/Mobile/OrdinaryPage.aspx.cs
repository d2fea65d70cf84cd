/*
 * Mobile code-behind for an ordinary page: before base loading, it fills the image from the page's
 * Image property and registers the comment list stylesheet, and it exposes a heading for the
 * markup.
 */
using System;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.Web.WebControls;
using EPiServer.Core;
using EPiServer.SpecializedProperties;
using System.Web.UI.HtmlControls;

namespace EPiServer.Templates.DemoSite.Mobile
{
    public partial class OrdinaryPage : PageBase
    {
        protected override void OnLoad(EventArgs e)
        {
            if (this.CurrentPage["Image"] != null)
            {
                // A non-string Image value yields null here, leaving the image without a source.
                string img = this.CurrentPage["Image"] as string;
                OrdinaryImage.Src = img;
                OrdinaryImage.Alt = CurrentPage.PageName + " Uploaded Image";
            }

            this.Page.RegisterCSSFile("CommentList.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/CommentList.css"));

            base.OnLoad(e);
        }

        #region Helpers

        /// <summary>
        /// Gets the page heading. Uses heading page property if present.
        /// Fallback to page name.
        /// </summary>
        /// <value>The page heading.</value>
        public string Heading
        {
            get
            {
                // An empty or missing Heading property falls back to the page name.
                return CurrentPage["Heading"] as string ?? CurrentPage.PageName;
            }
        }

        #endregion
    }
}
