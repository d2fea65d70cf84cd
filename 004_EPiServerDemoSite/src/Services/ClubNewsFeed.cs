/*
 * Defines the JSON result of a club news feed request: a success flag and message, plus feed items
 * that each carry the author, posting date, item type, HTML content, attached images, report state
 * and page details.
 */
using System;
using System.Collections.Generic;
using EPiServer.Community.NewsFeed;
using EPiServer.DemoSite.Services.DTO;
using System.Runtime.Serialization;

namespace EPiServer.DemoSite.Services
{
    public class ClubNewsFeed : IMessage, IJsonizableObject
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public IEnumerable<ClubNewsFeedItem> Items { get; set; }
    }

    public class ClubNewsFeedItem
    {
        public int EntityID { get; set; }

        public string AuthorFullName { get; set; }

        public string AuthorAvatarUrl { get; set; }

        public string PostedDate { get; set; }

        /// <summary>
        /// Excluded from data contract serialization, so only the formatted PostedDate string
        /// reaches the client.
        /// </summary>
        [IgnoreDataMember]
        public DateTime PostedDateObject { get; set; }

        public FeedItemType ItemType { get; set; }

        public bool HasRemoveAccessRight { get; set; }

        public string HtmlContent { get; set; }

        /// <summary>
        /// Image here resolves to the Image DTO in this same Services namespace, not to the image
        /// gallery entity.
        /// </summary>
        public IEnumerable<Image> Images { get; set; }

        public bool IsReported { get; set;}

        public string ReportTitle { get; set; }

        public string PageName { get; set; }

        public string PageLink { get; set; }
    }
}
