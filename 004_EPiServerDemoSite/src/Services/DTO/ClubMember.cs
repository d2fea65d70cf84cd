/*
 * Defines the JSON result for club member lists: a success flag and message, with items giving
 * each member's user ID, display name, image source, tooltip text and interests.
 */
using System.Collections.Generic;

namespace EPiServer.DemoSite.Services.DTO
{
    public class ClubMember : IMessage, IJsonizableObject
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public IEnumerable<ClubMemberItem> Items { get; set; }
    }

    public class ClubMemberItem : IJsonizableObject
    {
        public int UserID {get; set;}

        public string ToolTipText {get; set;}

        public string DisplayName {get; set;}

        public string ImageSrc {get; set;}

        public string Interests {get; set;}
    }
}
