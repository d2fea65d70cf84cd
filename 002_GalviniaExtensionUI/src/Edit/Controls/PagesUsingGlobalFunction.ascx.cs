/*
 * Lists the pages that reference the global function assigned to GlobalFunction, which must be set
 * before OnLoad. The DataBinding handler substitutes a translated placeholder entry when no pages
 * are found. Each real page links into the CMS edit interface through its language-switch page,
 * which is handed a return URL to the page's edit view in that page's language.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer;

using Galvinia.Extension.Controllers;
using Galvinia.Extension.Common;


namespace Galvinia.Extension.UI.Edit.Controls
{
    public class PagesUsingGlobalFunction : System.Web.UI.UserControl
    {
        /// <summary>
        /// The '_top' target replaces the whole browser window rather than a frame.
        /// </summary>
        private const string ATag = "<a href=\"{0}\" title=\"{1}\" target='_top'>{2}</a>";
        private const string ATagWithoutHref = "{0}";

        protected Repeater UsingPages;

        protected HiddenField NumberOfPages = new System.Web.UI.WebControls.HiddenField();

        public Core.ContentFunctionData GlobalFunction { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!IsPostBack)
            {
                UsingPages.DataSource = Global.GetReferencedPages(GlobalFunction);
                UsingPages.DataBind();
            }
        }

        protected void UsingPages_DataBinding(object sender, EventArgs e)
        {
            // Replaces the data source that OnLoad set; with no referencing pages, a writable
            // clone of the start page with a translated name and an empty LinkURL is listed
            // instead.
            PageDataCollection pages = Global.GetReferencedPages(GlobalFunction);

            if (pages == null || pages.Count < 1)
            {
                pages = new PageDataCollection();

                PageData nopageWritableClone = DataFactory.Instance.GetPage(PageReference.StartPage).CreateWritableClone();
                nopageWritableClone.PageName = Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/TemplateAndGlobal/GlobalFunction/nopage");
                nopageWritableClone.LinkURL = "";
                pages.Add(nopageWritableClone);
            }


            UsingPages.DataSource = pages;
        }

        /// <summary>
        /// Display page link in link, or just output plain text if you are in view mode and global function has not applied in pages.
        /// </summary>
        public string GetPageLink(PageData page)
        {
            if (page != null)
            {
                // An empty LinkURL marks the placeholder entry, which is printed as plain encoded
                // text.
                if (string.IsNullOrEmpty(page.LinkURL))
                {
                    return string.Format(ATagWithoutHref,
                                        page.PageName.ToHtmlEncoded()
                                        );
                }
                else
                {
                    string command = EPiServer.UriSupport.ResolveUrlFromUIBySettings("edit/");
                    //returnUrl
                    string returnUrl = System.Web.HttpUtility.UrlEncode(command + "default.aspx?id=" + page.PageLink.ID + "&epslanguage=" + page.LanguageID, System.Text.Encoding.UTF8);

                    //switch to pagelanguage url
                    command = command + "switchlanguage.aspx?language=" + page.LanguageID + "&epURL=" + returnUrl;

                    // The title carries the full encoded name, while the visible text is shortened
                    // by ToShorten.
                    return string.Format(ATag,
                        command,
                        page.PageName.ToHtmlEncoded(),
                        page.PageName.ToHtmlEncoded().ToShorten());
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
