/*
 * Master page for community pages: after base loading, it registers five stylesheets, builds the
 * browser title from page name, separator and site display name, and sets the html lang attribute
 * from the page's language branch.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.Extensions;
using EPiServer.Configuration;

namespace EPiServer.DemoSite.MasterPages
{
    public partial class Community : MasterPageBase
    {
        /// <summary>
        /// Settable by content pages before OnLoad runs, since the title is built there.
        /// </summary>
        private string titleSeparator = " - ";

        public string TitleSeparator
        {
            get { return titleSeparator; }
            set { titleSeparator = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Page.RegisterCSSFile("style.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/style.css"));
            Page.RegisterCSSFile("main.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/main.css"));
            Page.RegisterCSSFile("clubMessage.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/clubMessage.css"));
            Page.RegisterCSSFile("clubPhoto.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/clubPhoto.css"));
            Page.RegisterCSSFile("club.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/club.css"));

            // The cast throws unless every page using this master derives from PageBase.
            var currentPage = (PageBase)Page;
            // For example, page name Home, separator " - " and site name My Site give the title
            // "Home - My Site".
            this.Page.Title = string.Format(
                "{0}{1}{2}", 
                currentPage.CurrentPage.Property["PageName"].ToWebString(), 
                TitleSeparator, 
                Settings.Instance.SiteDisplayName);

            HtmlElement.Attributes["lang"] = currentPage.CurrentPage.LanguageBranch;
        }
    }
}
