/*
 * Master page for product pages: registers the style and main stylesheets, sets the title to page
 * name, separator and site display name, and copies the page language branch into the html lang
 * attribute.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.MasterPages
{
    public partial class Product : MasterPageBase
    {
        /// <summary>
        /// Format placeholders, in order: page name, separator, site display name.
        /// </summary>
        private const string _title = "{0}{1}{2}";
        private string _titleSeparator = " - ";

        public string TitleSeparator
        {
            get { return _titleSeparator; }
            set { _titleSeparator = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Page.RegisterCSSFile("style.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/style.css"));
            Page.RegisterCSSFile("main.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/main.css"));

            // Pages using this master must derive from PageBase or the cast throws.
            var currentPage = (Pages.PageBase)Page;
            this.Page.Title = string.Format(
                _title, 
                currentPage.CurrentPage.Property["PageName"].ToWebString(), 
                TitleSeparator, 
                EPiServer.Configuration.Settings.Instance.SiteDisplayName);

            HtmlElement.Attributes["lang"] = currentPage.CurrentPage.LanguageBranch;
        }
    }
}
