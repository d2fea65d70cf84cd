/*
 * Polls a search URL from the browser and renders the results into the control through a jQuery
 * template. The server side only reads settings and builds a script block. TwitterSearchURL,
 * Query, ItemPerPage and PoolingInterval come from the function's settings, are clamped or
 * defaulted, and are written into that script. A per-request counter in HttpContext.Items gives
 * each instance's JavaScript variables and render function a distinct numeric suffix. The
 * placeholder is shown only in Display view mode and with a valid URL, while the script is
 * registered either way.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;
using EPiServer.Core;
using System.Web.UI;

namespace EPiServer.DemoSite.ComposerFunctions.TwitterSearch
{
    public class TwitterSearch : BaseContentFunction
    {
        protected PlaceHolder phTweet;

        /// <summary>
        /// Returns the setting only when it parses as an absolute URI; a relative, malformed or
        /// non-string value gives null.
        /// </summary>
        protected string TwitterSearchURL
        {
            get
            {
                PropertyData property = ContentFunctionData.Property.Get("TwitterSearchURL");
                if (property != null && property.Value != null)
                {
                    string url = property.Value as string;
                    try
                    {
                        // Built only as a check; the original string is returned, not the Uri's
                        // normalized form.
                        Uri uri = new Uri(url);
                        return url;
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
        }
        protected string Query
        {
            get
            {
                PropertyData property = ContentFunctionData.Property.Get("Query");
                if (property != null)
                {
                    return property.Value as string;
                }
                return null;
            }
        }
        /// <summary>
        /// Seconds from the setting, at least 30, returned in milliseconds for setInterval. A
        /// setting of 45 gives 45000, while 10 or no setting gives 30000. The cast throws if the
        /// stored value is not an int.
        /// </summary>
        protected int PoolingInterval
        {
            get
            {
                int poolingInterval = 30;
                if (ContentFunctionData.Property.Get("PoolingInterval") != null && ContentFunctionData.Property.Get("PoolingInterval").Value != null)
                {
                    poolingInterval = (int)ContentFunctionData.Property.Get("PoolingInterval").Value;
                }
                if (poolingInterval < 30)
                {
                    poolingInterval = 30;
                }
                return poolingInterval * 1000;
            }
        }
        /// <summary>
        /// Results per request: no setting, or a value of 0 or less, gives 15, values above 100
        /// give 100, and anything else is kept.
        /// </summary>
        protected int ItemPerPage
        {
            get
            {
                int itemPerPage = 0;
                if (ContentFunctionData.Property.Get("ItemPerPage") != null && ContentFunctionData.Property.Get("ItemPerPage").Value != null)
                {
                    itemPerPage = (int)ContentFunctionData.Property.Get("ItemPerPage").Value;
                }
                if (itemPerPage <= 0)
                {
                    itemPerPage = 15;
                }
                else if (itemPerPage > 100)
                {
                    itemPerPage = 100;
                }
                return itemPerPage;
            }
        }
        protected bool EnableRunning
        {
            get
            {
                // Only the Display view mode counts as running.
                return ViewMode == ExtensionGeneric.ViewMode.Display;
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            // Registered once per control, keyed by ClientID, on every request: a postback's
            // answer shows the placeholder too.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), this.ClientID.ToString(), RegisterClientScriptRenderTweets());
            base.OnLoad(e);
            // Hiding the placeholder does not stop the registered script block from being emitted.
            phTweet.Visible = !string.IsNullOrEmpty(TwitterSearchURL) && EnableRunning;
        }
        public string RegisterClientScriptRenderTweets()
        {
            // The suffix for this instance: the first call in a request uses 0, and later calls
            // use 1, 2 and so on.
            int TwitterSearchContentRendred = 0;

            // HttpContext.Items lasts for one request, so numbering restarts at 0 on each request.
            if (HttpContext.Current.Items["twitterSearch"] == null)
            {
                HttpContext.Current.Items["twitterSearch"] = 0;
            }
            else
            {
                TwitterSearchContentRendred = (int)HttpContext.Current.Items["twitterSearch"];
                TwitterSearchContentRendred++;
                HttpContext.Current.Items["twitterSearch"] = TwitterSearchContentRendred;
            }

            StringBuilder script = new StringBuilder();
            script.Append("<script type='text/javascript'>");
            // URL and query are placed into the script as quoted literals, encoded for a
            // JavaScript string.
            string url = HttpUtility.JavaScriptStringEncode(TwitterSearchURL);
            string query = HttpUtility.JavaScriptStringEncode(Query);
            // On document ready, the script fetches once and then repeats the fetch every
            // PoolingInterval milliseconds. The interval is not started when a handler already
            // exists or an earlier render has failed.
            script.Append("'" + url + "';" + "var ITEM_PER_PAGE" + TwitterSearchContentRendred + " = " + ItemPerPage + ";" + "var repeatHandler" + TwitterSearchContentRendred + ";" + "var FLAG_runningJSONPError" + TwitterSearchContentRendred + " = false; " + "jQuery(document).ready(function () {" + "getTweetData('" + url + "', " + "   {" + "       rpp: " + ItemPerPage + "," + "       q: '" + query + "'," + "       callback: 'renderTweets" + TwitterSearchContentRendred + " '" + "   });" + "if (!repeatHandler" + TwitterSearchContentRendred + " && !FLAG_runningJSONPError" + TwitterSearchContentRendred + ") { " + "    " + "repeatHandler" + TwitterSearchContentRendred + " = setInterval(function () {" + "       getTweetData(" + "'" + url + "'" + ", " + "           {" + "       rpp: " + ItemPerPage + "," + "       q: '" + query + "'," + "       callback: 'renderTweets" + TwitterSearchContentRendred + " '" + "           }); " + "    }," + PoolingInterval + ");" + "}" + "});");
            // The render callback named in the request. It empties the element with this control's
            // ClientID and, when results arrive, fills it from the jQuery template element whose
            // id is the ClientID plus "_Template".
            script.Append("function renderTweets" + TwitterSearchContentRendred + "(data){");
            script.Append("try{");
            script.Append("jQuery('");
            script.Append("#" + this.ClientID + "').empty();");
            script.Append("if (data.results.length > 0) {");
            script.Append("jQuery('#" + this.ClientID + "_Template').tmpl(data.results).appendTo('#" + this.ClientID + "');");
            script.Append("}" + "FLAG_runningJSONPError" + TwitterSearchContentRendred + " = false;");
            // Any exception while rendering sets this instance's error flag, which makes
            // getTweetData return early, so polling stops sending requests.
            script.Append("}" + "catch(exception){" + "FLAG_runningJSONPError" + TwitterSearchContentRendred + " = true;" + "}" + "}");
            // Loads the URL as a script with caching turned off and the request data as
            // parameters, so the response is expected to call the named callback with the results.
            script.Append("function getTweetData(tweetUrl, requestData) { " + "if(FLAG_runningJSONPError" + TwitterSearchContentRendred + ")" + "return;" + "jQuery.ajax({" + "dataType: 'script', " + " async: false,  " + "  scriptCharset: 'utf-8',    " + "cache: false,     " + "data: requestData,      " + "url: tweetUrl  " + "    });   " + "         }");
            script.Append("</script>");
            return script.ToString();
        }
    }
}
