/*
 * Renders a list of the pages below a root page chosen in the function's settings, with an
 * optional heading and dates. OnLoad registers the single Listing stylesheet in debug mode, or the
 * merged minified script and stylesheet otherwise, and then calls the base OnLoad, which raises
 * Page_Load. On the first request only, Page_Load points the PageList at the ListRoot page,
 * applies ListCount when it parses as an integer, and binds. The other members are helpers the
 * markup calls to turn page data and settings into dates, headings and flags.
 */
using System;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web.WebControls;

namespace EPiServer.DemoSite.ComposerFunctions.Listing
{
    public class Listing : BaseContentFunction
    {
        /// <summary>
        /// Names of properties read below: "Heading" and "PageStartPublish" are looked up on the
        /// listed pages, the others on the function's settings.
        /// </summary>
        private const string _headingProperty = "Heading";
        private const string _pageSavedProperty = "PageStartPublish";
        private const string _pageLinkProperty = "ListRoot";
        private const string _maxCountProperty = "ListCount";
        private const string _listHeadingProperty = "ListHeading";
        private const string _displayDateProperty = "DisplayDate";

        protected PageList EPiPageList;

        protected override void OnLoad(EventArgs e)
        {
            if (MinifiedHelper.Instance.DEBUG_FLAG)
            {
                Page.RegisterCSSFile("ComposerFunctions.Listing.Styles.Listing.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/Listing/Styles/Listing.css"));
            }
            else
            {
                Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
                Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
            }
            // Called after registration; the base OnLoad is what raises Page_Load.
            base.OnLoad(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding happens only on the first request and only when ListRoot has a value.
            if (!IsPostBack &&
                ContentFunctionData.Property[_pageLinkProperty] != null && ContentFunctionData.Property[_pageLinkProperty].Value != null)
            {
                // The ListRoot value is turned into a PageReference through its string form.
                EPiPageList.PageLink = new PageReference(ContentFunctionData.Property[_pageLinkProperty].Value.ToString());

                if (ContentFunctionData[_maxCountProperty] != null && ContentFunctionData.Property[_maxCountProperty].Value != null)
                {
                    int maxCount = 0;
                    // A value that does not parse leaves MaxCount at whatever the PageList already
                    // holds.
                    if (int.TryParse(ContentFunctionData.Property[_maxCountProperty].Value.ToString(), out maxCount))
                    {
                        EPiPageList.MaxCount = maxCount;
                    }
                }

                //bind the page list
                EPiPageList.DataBind();
            }
        }

        protected string GetFormattedDate(PageData page)
        {
            // Pages without a DateTime in PageStartPublish get an empty string instead of a date.
            if (!(page[_pageSavedProperty] is DateTime))
            {
                return string.Empty;
            }

            // Produces a two-digit day, the full month name and a four-digit year, in the current
            // thread culture.
            return ((DateTime)page[_pageSavedProperty]).ToString("dd MMMM yyyy"); ;
        }

        protected string ListHeading
        {
            get
            {
                object header = ContentFunctionData.Property[_listHeadingProperty] == null ? null : ContentFunctionData.Property[_listHeadingProperty].Value;
                // A missing setting and a non-string value both come back as an empty string.
                return header as string ?? string.Empty;
            }
        }
        protected string GetPageHeading(PageData page)
        {
            string heading = page[_headingProperty] as string;
            // A heading made only of whitespace counts as empty, so such pages fall back to
            // PageName.
            if (!string.IsNullOrEmpty(heading) && heading.Trim() != string.Empty)
            {
                return heading;
            }

            return page.PageName;
        }
        protected bool DisplayDate
        {
            get
            {
                object showDateProperty = ContentFunctionData.Property[_displayDateProperty] == null ? null : ContentFunctionData.Property[_displayDateProperty].Value;
                // Only a stored boolean true shows dates; a missing or non-boolean value means
                // false.
                return showDateProperty is bool ? (bool)showDateProperty : false;
            }
        }
        /// <summary>
        /// Text no longer than maxLength is returned unchanged, with no ellipsis. Longer text is
        /// cut to maxLength, then cut back to the last space or punctuation mark within its final
        /// 15 characters, and " ..." is appended. For maxLength 20 the search covers indices 19
        /// down to 5, and a separator at index 12 leaves 12 characters plus " ...".
        /// </summary>
        private string StripPreviewText(string previewText, int maxLength)
        {
            if (previewText.Length <= maxLength)
            {
                return previewText;
            }
            previewText = previewText.Substring(0, maxLength);

            int offset = previewText.Length > 15 ? 15 : previewText.Length - 1;

            // Strip everything after the last separator in the <= 15 last characters, to get a tidier cut-off
            int lastSpace = previewText.LastIndexOfAny(new char[] { ' ', '.', ',', '!', '?' }, previewText.Length - 1, offset);

            // If no separator is found, or the only one is at index 0, the hard cut at maxLength
            // is kept.
            if (lastSpace > 0)
            {
                previewText = previewText.Substring(0, lastSpace);
            }

            return previewText + " ...";
        }
    }
}
