using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Galvinia.Extension.Common
{
    /// <summary>
    /// String helpers used when names and texts are shown in the edit and admin screens.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly Regex HtmlTags = new Regex("<[^>]*>", RegexOptions.Compiled);
        private static readonly Regex Words = new Regex(@"[\w-]+", RegexOptions.Compiled);

        /// <summary>
        /// Removes the colon-separated prefixes: "aa bb:cc dd" gives "cc dd". Null stays null.
        /// </summary>
        public static string TrimPrefix(this string s)
        {
            return s == null ? null : s.Substring(s.LastIndexOf(':') + 1);
        }

        /// <summary>
        /// Cuts the text to at most numberOfChars characters, ending in "..." when it was cut,
        /// after removing its HTML tags when asked to.
        /// </summary>
        public static string ToShorten(this string source, int numberOfChars = 30, bool removeHtml = false)
        {
            if (source == null)
            {
                return null;
            }
            string text = removeHtml ? source.StripHTMLTags() : source;
            return text.Length <= numberOfChars ? text : text.Substring(0, Math.Max(0, numberOfChars - 3)) + "...";
        }

        public static string StripHTMLTags(this string source)
        {
            return source == null ? null : HtmlTags.Replace(source, string.Empty);
        }

        /// <summary>
        /// The distinct words of the text, without its HTML, separated by spaces.
        /// </summary>
        public static string ExtractKeyWords(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            var words = Words.Matches(HttpUtility.HtmlDecode(text.StripHTMLTags())).Cast<Match>().Select(m => m.Value);
            return string.Join(" ", words.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The address with the query parameter set to the value, as HyperlinkAppender.AppendQuery.
        /// </summary>
        public static string AppendQuery(this string url, string newParam, string newValue)
        {
            return HyperlinkAppender.AppendQuery(url, newParam, newValue);
        }

        public static string ToHtmlEncoded(this string s)
        {
            return HttpUtility.HtmlEncode(s);
        }

        /// <summary>
        /// The text as the content of a JavaScript string literal, without the quotes.
        /// </summary>
        public static string ToJavaScriptEncoded(this string s)
        {
            return HttpUtility.JavaScriptStringEncode(s);
        }
    }
}
