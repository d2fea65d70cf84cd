/*
 * Site master page. On each load it registers the site stylesheets, builds the browser title from
 * the page name and the site display name, and sets the html element's lang attribute to the
 * page's language branch. MasterPageBase adds the meta tags and scripts.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EPiServer.Core;
using EPiServer.Web;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.MasterPages
{
    public partial class Common : MasterPageBase
    {
        #region Public property

        public string TitleSeparator
        {
            get
            {
                return _titleSeparator;
            }
            set
            {
                _titleSeparator = value;
            }
        }

        #endregion

        #region Membe variable
        /// <summary>
        /// With this default, a page named "About" on a site named "Demo" gets the title "About -
        /// Demo".
        /// </summary>
        private string _titleSeparator = " - ";
        #endregion

        #region Event handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.RegisterCSSFile("style.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/style.css"));
            this.Page.RegisterCSSFile("main.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/main.css"));
            this.Page.RegisterCSSFile("clubMessage.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/clubMessage.css"));
            this.Page.RegisterCSSFile("clubPhoto.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/clubPhoto.css"));
            this.Page.RegisterCSSFile("club.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/club.css"));

            // A direct cast, so a page not derived from PageBase throws InvalidCastException here.
            PageBase currentPage = (PageBase)Page;

            Page.Title = string.Format("{0}{1}{2}",
                currentPage.CurrentPage.Property["PageName"].ToWebString(),
                    TitleSeparator, Configuration.Settings.Instance.SiteDisplayName);

            this.HtmlElement.Attributes["lang"] = currentPage.CurrentPage.LanguageBranch;
        }

        #endregion
    }
}
