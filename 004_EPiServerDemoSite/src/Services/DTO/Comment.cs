/*
 * Defines the JSON shapes for community comments. Comment holds one comment with its header, plain
 * and HTML body, author, presentation image, report flag, page details, and post date both as a
 * DateTime and as a preformatted string. CommunityCommentResult wraps a list of them with a
 * success flag and message.
 */
using System;
using System.Collections.Generic;

namespace EPiServer.DemoSite.Services.DTO
{
    public class Comment : IJsonizableObject
    {
        public int ID { get; set;}

        public string Header { get; set; }

        public string Body { get; set;}

        public string HtmlBody { get; set;}

        public int AuthorID { get; set; }

        public string AuthorName { get; set; }

        public string PresentationImage { get; set; }

        public bool IsReported { get; set; }

        public DateTime PostDate { get; set; }

        public string PostDateString { get; set; }

        public string PageName { get; set; }

        public string PageLink { get; set; }
    }

    public class CommunityCommentResult : IMessage, IJsonizableObject
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public IEnumerable<Comment> Items { get; set; }
    }
}
