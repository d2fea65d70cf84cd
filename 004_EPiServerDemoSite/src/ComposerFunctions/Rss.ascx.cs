/*
 * Reads an RSS feed from the URL in the function's settings and binds its item elements to a
 * repeater, trimmed to a maximum count. FeedSource caches either the parsed document or the error
 * message under a key built from the URL, for five minutes. A failing URL is therefore not fetched
 * again until that entry expires. Each request trims items beyond maxCount from a copy of the
 * cached document. Errors appear in ErrorMessage only for signed-in users, and when no feed is
 * available the repeater is hidden.
 */
using System;
using Galvinia.Extension.Core;
using System.Xml;
using System.Net;
using EPiServer.Core;
using EPiServer.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Security;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class Rss : BaseContentFunction
    {
        // Rss feed cache time
        private const uint RSS_CACHE_TIME = 60*5;
        /// <summary>
        /// Used when the maxCount setting is missing or is not an integer.
        /// </summary>
        private const int DEFAULT_MAX_COUNT = 10;

        protected Repeater RssList;
        protected Literal ErrorMessage;

        /// <summary>
        /// Only a stored boolean true turns descriptions on; a missing or non-boolean value means
        /// false.
        /// </summary>
        protected bool ShowDescription
        {
            get
            {
                object showDescription = ContentFunctionData.Property["ShowDescription"] == null ? null : ContentFunctionData.Property["ShowDescription"].Value;
                return showDescription is bool ? (bool)showDescription : false;
            }
        }
        protected bool ShowPublishedDate
        {
            get
            {
                object showDateTime = ContentFunctionData.Property["ShowPublishedDate"] == null ? null : ContentFunctionData.Property["ShowPublishedDate"].Value;
                return showDateTime is bool ? (bool)showDateTime : false;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var feedSource = FeedSource;
            if (feedSource != null)
            {
                // Binds every item element at any depth, after FeedSource has already cut the list
                // to maxCount.
                XmlNodeList nodeList = feedSource.SelectNodes("//item");

                RssList.DataSource = nodeList;
                RssList.DataBind();
            }
            else
            {
                RssList.Visible = false;
            }
        }

        /// <summary>
        /// Dates that DateTime.Parse accepts are re-rendered in the content language's specific
        /// culture; any other string is returned unchanged.
        /// </summary>
        protected string ParsePublishedDate(string pubDate)
        {
            string parsedDate;
            try
            {
                parsedDate = DateTime.Parse(pubDate).ToString(ContentLanguage.SpecificCulture);
            }
            catch
            {
                parsedDate = pubDate;
            }

            return parsedDate;
        }

        private XmlDocument FeedSource
        {
            get
            {
                // An empty URL means no feed, and OnLoad then hides the repeater.
                string feedUrl = ContentFunctionData.Property["RssUrl"].ToString();
                
                if (string.IsNullOrEmpty(feedUrl))
                {
                    return null;
                }

                PropertyData maxCoutProperty = ContentFunctionData.Property["maxCount"];
                int maxCount = 0;
                if (maxCoutProperty == null || maxCoutProperty.Value == null || !int.TryParse(maxCoutProperty.Value.ToString(), out maxCount))
                {
                    maxCount = DEFAULT_MAX_COUNT;
                }

                // A maxCount below 1, such as 0 or a negative setting, also yields no feed.
                if (maxCount < 1)
                {
                    return null;
                }

                // The key depends only on the URL, so functions that share a feed share one cache
                // entry even when their maxCount values differ.
                string cacheKey = string.Format("RssReader-{0}", feedUrl);
                object cacheData = Cache[cacheKey];

                XmlDocument rssFeedXml;

                if (cacheData == null)
                {
                    // New feed needs to be traversed and cached.
                    rssFeedXml = new XmlDocument();
                    // With no resolver, external resources referenced by the feed document, such
                    // as a DTD, are not fetched while loading.
                    rssFeedXml.XmlResolver = null;
                    try
                    {
                        rssFeedXml.Load(feedUrl);
                        // RSS_CACHE_TIME is 300 seconds, applied as an absolute expiry by
                        // InsertCacheData.
                        InsertCacheData(cacheKey, rssFeedXml, RSS_CACHE_TIME);

                    }
                    catch (XmlException ex)
                    {
                        ShowErrorMessage(ex.Message);
                        // The message is cached in place of a document, so for five minutes every
                        // request shows the same error without loading the URL again.
                        InsertCacheData(cacheKey, ex.Message, RSS_CACHE_TIME);
                        rssFeedXml = null;
                    }
                    catch (WebException ex)
                    {
                        ShowErrorMessage(ex.Message);
                        InsertCacheData(cacheKey, ex.Message, RSS_CACHE_TIME);
                        rssFeedXml = null;
                    }
                    catch (Exception)
                    {
                        // Other failures report only the URL, not the exception text.
                        string message = "URL: " + feedUrl;
                        ShowErrorMessage(message);
                        InsertCacheData(cacheKey, message, RSS_CACHE_TIME);
                        rssFeedXml = null;
                    }
                }
                else
                {
                    // A cached string is an earlier failure message rather than a feed.
                    rssFeedXml = cacheData as XmlDocument;
                    if (rssFeedXml == null)
                    {
                        ShowErrorMessage(cacheData as string);
                    }
                }
                if (rssFeedXml != null)
                {
                    // Trimming a clone keeps the cached document complete for other requests and
                    // other functions. With 12 items and maxCount 10, the loop removes items 11
                    // and then 10, working from the end.
                    XmlNode rssFeedNode = rssFeedXml.Clone();
                    XmlNodeList list = rssFeedNode.SelectNodes("//item");
                    if (list.Count > maxCount)
                    {
                        for (int i = list.Count - 1; i > maxCount - 1; i--)
                        {
                            list.Item(i).ParentNode.RemoveChild(list.Item(i));
                        }
                    }
                    return rssFeedNode as XmlDocument;
                }
                return rssFeedXml;
            }
        }

        /// <summary>
        /// The entry drops out cacheTime seconds after insertion, however often it is read.
        /// </summary>
        private void InsertCacheData(string cacheKey, object cacheData, uint cacheTime)
        {
            Cache.Insert(cacheKey, cacheData, null, DateTime.Now.AddSeconds(cacheTime), System.Web.Caching.Cache.NoSlidingExpiration);
        }

        private void ShowErrorMessage(string message)
        {
            // Anonymous visitors never see the error text.
            if (PrincipalInfo.Current.Principal.Identity.IsAuthenticated)
            {
                ErrorMessage.Visible = true;
                ErrorMessage.Text = string.Format(Translate("/function/rss/errorloading"), HttpUtility.HtmlEncode(message.Replace(Environment.NewLine, "<br />")));
            }
        }
    }
}
