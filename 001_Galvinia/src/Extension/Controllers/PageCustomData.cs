/*
 * Builds an XML description of the server-side Extension:ExtensionContentArea controls on a page,
 * given that page's URL. GetCustomPageData adds an admin view-mode flag and a fresh GUID to the
 * URL's query. It then asks GetCompiledPageHTML to download the rendered page and cut out the xml
 * block whose id equals that GUID. If the download throws, it falls back to
 * GetCustomPageDataByParsingTemplate, which reads the template file from disk and builds the XML
 * itself. Both paths resolve relative URLs against HttpContext.Current, so they only work during a
 * live request.
 */
using System;
using System.Web;
using System.Net;
using System.IO;
using System.Xml.Linq;
using Galvinia.Extension.Core;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Controllers
{
    internal class PageCustomData
    {
        private static readonly Logger logger = new Logger(typeof(PageCustomData));

        /// <summary>
        /// Builds the XML from the .aspx source instead of a rendered response, and the uid
        /// argument is not used. The page element carries fixed zero and empty values. Each control
        /// found adds one ca child, but only when its runat is server (in any letter case) and its
        /// id is non-empty; desc falls back to an empty string.
        /// </summary>
        private static string GetCustomPageDataByParsingTemplate(string url, string uid)
        {

            XElement xPage = new XElement("page",
                                          new XAttribute("sid", 0),
                                          new XAttribute("pid", 0),
                                          new XAttribute("wid", 0),
                                          new XAttribute("remotesite", ""),
                                          new XAttribute("guid", Guid.Empty),
                                          new XAttribute("shadowguid", Guid.Empty));
            XDocument xmldoc = new XDocument(new XDeclaration("1.0", "utf-8", null), xPage);
            // Only the local path is mapped to a physical file, so the query parameters the caller
            // appended play no part here.
            var uri = new Uri(HttpContext.Current.Request.Url, url);
            TextReader aspxFile = File.OpenText(HttpContext.Current.Server.MapPath(uri.LocalPath));
            logger.Info("Parsing file " + HttpContext.Current.Server.MapPath(uri.LocalPath) + " to get ExtensionContentArea list");
            var htmlReader = new EPiServer.HtmlParsing.HtmlStreamReader(aspxFile, EPiServer.HtmlParsing.ParserOptions.Default);
            foreach (var frag in htmlReader)
            {
                var x1 = frag as EPiServer.HtmlParsing.ElementFragment;
                if (x1 != null && x1.NameEquals("Extension:ExtensionContentArea") && x1.Attributes["runat"] != null &&
                    x1.Attributes["runat"].UnquotedValue.Equals("server", StringComparison.InvariantCultureIgnoreCase))
                {
                    string strId = string.Empty;
                    string strDescription = string.Empty;
                    EPiServer.HtmlParsing.AttributeFragment xAttId = null;
                    if (x1.Attributes.TryGetValue("id", out xAttId))
                    {
                        strId = xAttId.UnquotedValue;
                    }
                    xAttId = null;
                    if (x1.Attributes.TryGetValue("description", out xAttId))
                    {
                        strDescription = x1.Attributes["description"].UnquotedValue;
                    }
                    if (!string.IsNullOrEmpty(strId))
                    {
                        xPage.Add(new XElement("ca", new XAttribute("desc", strDescription ?? string.Empty),
                                               new XAttribute("id", strId)));
                    }
                }
            }
            // XDocument.ToString leaves out the XML declaration, so it is prepended by hand.
            return xmldoc.Declaration + xmldoc.ToString();
        }

        /// <summary>
        /// Sends the request with the current profile language as Accept-Language, using en when
        /// the profile has none. Returns the inner text of the matching xml block, or an empty
        /// string when the signature or a closing tag is missing. Download errors are logged and
        /// rethrown so GetCustomPageData can fall back to parsing the template.
        /// </summary>
        public static string GetCompiledPageHTML(string url, string uid)
        {
            string allPage = string.Empty;
            try
            {
                Uri uri = new Uri(HttpContext.Current.Request.Url, url);
                WebClient wc = new WebClient();
                wc.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.2; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.30)");
                string language = EPiServer.Personalization.EPiServerProfile.Current.Language;
                if (string.IsNullOrEmpty(language))
                {
                    language = "en";
                }
                wc.Headers.Add("Accept-language", language);
                Stream s = wc.OpenRead(uri.AbsoluteUri);
                StreamReader reader = new StreamReader(s);
                allPage = reader.ReadToEnd();
                reader.Close();
                s.Close();
                reader.Dispose();
                s.Dispose();
            }
            catch (Exception e)
            {
                logger.Error("Error when getting compiled HTML from the address: " + url);
                logger.Error(e.Message);
                throw e;
            }

            // For uid abc the signature is <xml id="abc". The lazy pattern captures everything up
            // to the nearest </xml>, and Singleline lets it span line breaks. IndexOf finds the
            // signature as written, and the case-insensitive regex then starts matching from that
            // position.
            string shortToMath = string.Format("<xml id=\"{0}\"", uid);
            string regPattern = shortToMath + "[^>]*?>(.*?)</xml>";
            int length = allPage.IndexOf(shortToMath);
            logger.Info("The signature:" + shortToMath);
            if (length > -1)
            {
                System.Text.RegularExpressions.Regex reg =
                    new System.Text.RegularExpressions.Regex(
                        regPattern,
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                        System.Text.RegularExpressions.RegexOptions.Singleline |
                        System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                var match = reg.Match(allPage, length);
                if (match.Success && match.Groups.Count > 1)
                {
                    return match.Groups[1].Value;
                }
            }
            return string.Empty;
        }

        public static string GetCustomPageData(string url)
        {
            // A new GUID is made for each call. It is sent as DE_UID, and GetCompiledPageHTML
            // looks for that same value as the id of the xml block in the response.
            string uid = Guid.NewGuid().ToString("D");
            url = HyperlinkAppender.AppendQuery(url, "DE_VM", ((int)ExtensionGeneric.ViewMode.ExtensionAdminMode).ToString("D"));
            url = HyperlinkAppender.AppendQuery(url, "DE_UID", uid);
            logger.Debug("Get Extension HTMLcomplied " + url);
            string content = string.Empty;
            try
            {
                content = GetCompiledPageHTML(url, uid);
            }
            catch (Exception ex)
            {
                logger.Warn("Can't make a request to server to get ExtenstionData from HttpResponse to aspx file. Now try to parse the aspx file by HtmlParse.", ex);
                // The fallback receives the URL with the added query, which it drops when it maps
                // the file.
                content = GetCustomPageDataByParsingTemplate(url, uid);
            }
            logger.Debug(content);
            return content;
        }
    }
}
