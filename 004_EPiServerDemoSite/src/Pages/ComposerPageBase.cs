/*
 * Base page for pages edited through the page extension. An ExtensionPageHandler is created with
 * the page and initialized in OnInit, and its view mode later decides how the page renders. On
 * load the page registers the jQuery UI mouse, draggable and droppable scripts. When the debug
 * flag is off it also registers the merged minified stylesheet and script. In edit mode the whole
 * render is captured into a string, so the extension's own jQuery script tags can be stripped
 * before output.
 */
using System;
using System.Text.RegularExpressions;
using Galvinia.Extension.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

namespace EPiServer.DemoSite.Pages
{
    public class ComposerPageBase : PageBase
    {
        public ComposerPageBase()
            : base()
        {
            _extensionPageHandler = new ExtensionPageHandler();
        }

        private ExtensionPageHandler _extensionPageHandler;
        protected ExtensionPageHandler CurrentExtensionPageHandler
        {
            get { return _extensionPageHandler; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Runs after base initialization and before Render, which reads the handler's ViewMode
            // through IsEditOnPage.
            _extensionPageHandler.Initialize(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.Page.RegisterClientScriptFile("jquery.ui.mouse.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.mouse.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.draggable.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.draggable.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.droppable.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.droppable.js"));

            // When the debug flag is set, the merged minified files are not registered.
            if (!MinifiedHelper.Instance.DEBUG_FLAG)
            {
                this.Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
                this.Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
            }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            // Outside edit mode, output goes straight to the writer; only edit mode buffers the
            // whole page.
            if (this.IsEditOnPage)
            {
                System.IO.StringWriter stringWriter = new System.IO.StringWriter();
                base.Render(new System.Web.UI.HtmlTextWriter(stringWriter));
                string outputHtml = stringWriter.ToString();
                outputHtml = this.RemoveConflictScriptTags(outputHtml);
                writer.Write(outputHtml);
            }
            else
            {
                base.Render(writer);
            }
        }

        /// <summary>
        /// Compiled once and shared by all pages. It matches a script tag whose src points at the
        /// extension's jQuery or jQuery UI files, in any letter case.
        /// </summary>
        private static Regex _regexToReplaceScriptTags = new Regex("<script [^>]*src=.*Galvinia/Plugin/Extension/UI/Js/(jquery-1.3.2.js|jquery-1.3.2.min.js|jquery-ui.min.js|jquery-ui.js).*></script>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Every match is replaced with an empty string; the rest of the HTML is left unchanged.
        /// </summary>
        private string RemoveConflictScriptTags(string outputHtml)
        {
            return _regexToReplaceScriptTags.Replace(outputHtml, string.Empty);
        }

        protected bool IsEditOnPage
        {
            get { return this._extensionPageHandler.ViewMode == ExtensionGeneric.ViewMode.Edit; }
        }
    }
}
