/*
 * Defines the profile data returned by login and registration: contact and personal fields, photo,
 * interests both as text and as a list, activities, user ID, an administrator flag and the
 * selectable genders, plus the success flag and message.
 */
using System.Collections.Generic;
using EPiServer.DemoSite.Services.DTO;

namespace EPiServer.DemoSite.Services
{
    public class UserProfile : IMessage, IJsonizableObject
    {
        public string Email { get; set; }

        public string Name { get; set; }

        public string Birthdate { get; set; }

        public string Gender { get; set; }

        public string Location { get; set; }

        public string Photo { get; set; }

        public string InterestsText { get; set; }

        public IEnumerable<string> Interests { get; set; }
        
        public IEnumerable<string> Activities { get; set; }
        
        public bool IsSuccess { get; set; }
        
        public string Message { get; set; }

        public int UserID { get; set; }

        public bool IsAdmin { get; set; }

        public IEnumerable<string> Genders { get; set; }        
    }
}
