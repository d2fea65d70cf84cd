/*
 * Defines the JSON shapes for club files. ClubFile describes one file with its club, title,
 * description, author, post date and download URL, and ClubFileResult wraps a list of them with a
 * success flag and message.
 */
using System.Collections.Generic;

namespace EPiServer.DemoSite.Services.DTO
{
    public class ClubFile : IJsonizableObject
    {
        public string ID { get; set; }
        
        public int ClubID { get; set; }

        public string FileName { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int AuthorID { get; set; }

        public string AuthorName { get; set; }

        public string PostDate { get; set; }

        public string DownloadUrl { get; set; }
    }

    public class ClubFileResult : IMessage, IJsonizableObject
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public IEnumerable<ClubFile> Items { get; set; }
    }
}
