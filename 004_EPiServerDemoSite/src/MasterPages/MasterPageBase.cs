/*
 * Base master page that prepares each page during Init. It adds meta tags from the current page's
 * properties, registers the jQuery scripts and, when the page and configuration allow it, adds the
 * Google Analytics tracking snippet. The hosting page must derive from PageBase and have a
 * server-side head.
 */
using System;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

namespace EPiServer.DemoSite.MasterPages
{
    public abstract class MasterPageBase : MasterPage
    {
        #region Event handlers

        /// <summary>
        /// Raises the <see cref="E:Init"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // Base Init runs first. The meta tags then go into Page.Header, which is null unless
            // the head element has runat=server.
            base.OnInit(e);
            CreateMetaData();
            // jQuery core is registered first, ahead of the jQuery UI and plugin scripts that
            // build on it. Each script has its own key.
            this.Page.RegisterClientScriptFile("jquery", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery-1.4.2.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.core.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.core.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.widget.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.widget.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.dialog.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.dialog.js"));
            this.Page.RegisterClientScriptFile("jquery.ui.position.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ui.position.js"));
            this.Page.RegisterClientScriptFile("jquery.inputswap.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.inputswap.js"));
            this.Page.RegisterClientScriptFile("jquery.tools.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.tools.min.js"));
            this.Page.RegisterClientScriptFile("jquery.date.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.date.js"));
            this.Page.RegisterClientScriptFile("json2.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/json2.js"));
            this.Page.RegisterClientScriptFile("jquery.ez-bg-resize.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.ez-bg-resize.js"));
            this.Page.RegisterClientScriptFile("jquery.background.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.background.js"));
            this.Page.RegisterClientScriptFile("jquery.tooltip.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.tooltip.js"));
            this.Page.RegisterClientScriptFile("jquery.tooltip.dynamic.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.tooltip.dynamic.js"));
            this.Page.RegisterClientScriptFile("jquery.tmpl.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.tmpl.js"));
            PageBase pb = Page as PageBase;
            string AnalyticsAccID = ConfigurationManager.AppSettings["AnalyticsGadget.ID"];
           
            // Tracking needs a PageBase page, any non-null UseGoogleAnalytics value and a
            // non-empty AnalyticsGadget.ID setting. The property's value itself is never
            // inspected.
            if (pb != null && pb.CurrentPage["UseGoogleAnalytics"] != null && !string.IsNullOrEmpty(AnalyticsAccID))
            {
                // Queues the account ID and a page view in _gaq, then inserts ga.js asynchronously
                // before the first script tag. It uses the ssl host on https pages.
                string script  = @"
                    var _gaq = _gaq || [];
                    _gaq.push(['_setAccount', '"+ AnalyticsAccID +@"']);
                    _gaq.push(['_trackPageview']);

                    (function () {
                        var ga = document.createElement('script'); ga.type = 'text/javascript'; ga.async = true;
                        ga.src = ('https:' == document.location.protocol ? 'https://ssl' : 'http://www') + '.google-analytics.com/ga.js';
                        var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(ga, s);
                    })();
                ";

                // Keyed by page type and "GoogleAnalytics", so it is emitted once per page. The
                // true argument wraps it in script tags.
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "GoogleAnalytics", script, true);
            }
        }

        #endregion

        #region Private section

        private void CreateMetaData()
        {
            // Dereferences the as-cast result, so a page that is not a PageBase throws
            // NullReferenceException.
            PageData page = (Page as PageBase).CurrentPage;
            if (page != null)
            {
                // The keywords and description tags are added only for non-empty strings, and the
                // description has its HTML tags stripped.
                string keywords = GetPropertyString("MetaKeywords", page);
                if (!keywords.Equals(string.Empty))
                {
                    CreateMetaTag("keywords", keywords, false);
                }

                string description = GetPropertyString("MetaDescription", page);
                if (!description.Equals(string.Empty))
                {
                    CreateMetaTag("description", description.StripHtmlTags(), false);
                }

                // Always added, as an http-equiv tag.
                CreateMetaTag("Content-Type", string.Format("text/html; charset={0}", "UTF-8"), true);

                // DateTime.MinValue counts as unset and writes no tag. "R" formats in the RFC 1123
                // pattern.
                if (page.Created != DateTime.MinValue)
                {
                    CreateMetaTag("creation_date", page.Created.ToString("R"), false);
                }

                if (page.Changed != DateTime.MinValue)
                {
                    CreateMetaTag("last-modified", page.Changed.ToString("R"), false);
                }

                // Changed supplies both last-modified and revised.
                if (page.Changed != DateTime.MinValue)
                {
                    CreateMetaTag("revised", page.Changed.ToString("R"), false);
                }
            }
        }

        private void CreateMetaTag(string name, string content, bool httpEquiv)
        {
            HtmlMeta htmlMeta = new HtmlMeta();

            // True renders the http-equiv attribute instead of name, as for Content-Type.
            if (httpEquiv)
            {
                htmlMeta.HttpEquiv = name;
            }
            else
            {
                htmlMeta.Name = name;
            }
            htmlMeta.Content = content;
            this.Page.Header.Controls.Add(htmlMeta);
        }

        /// <summary>
        /// Adds a tag only when the property value is a string. A missing or non-string property
        /// adds nothing.
        /// </summary>
        private void CreateMetaTag(string name, string propertyName, PageData pageData, bool httpEquiv)
        {
            string metaValue = pageData[propertyName] as string;
            if (metaValue != null)
            {
                CreateMetaTag(name, metaValue, httpEquiv);
            }
        }

        private static string GetPropertyString(string PropertyName, PageData pageData)
        {
            // A missing or non-string property becomes string.Empty, which the callers' checks
            // then skip.
            return pageData[PropertyName] as string ?? string.Empty;
        }

        #endregion
    }
}
