/*
 * Stores a list of interests as one comma-joined string in a long-string property and compares it
 * with the current community user's Interests attribute. Interests splits and joins the stored
 * value. HasValues is false when there is no current user.
 */
using System;
using System.Linq;
using EPiServer.Community;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.PlugIn;

namespace EPiServer.DemoSite.CustomProperties
{
    [Serializable]
    [PageDefinitionTypePlugInAttribute]
    public class InterestSelector : PropertyLongString
    {
        private Common.Security.IUser CurrentUser
        {
            get { return CommunitySystem.CurrentContext.DefaultSecurity.CurrentUser; }
        }

        public string[] Interests
        {
            get
            {
                if (Value == null)
                {
                    return new string[0];
                }

                // A stored "a,b" reads back as the two entries "a" and "b".
                return Value.ToString().Split(',');
            }
            set { Value = string.Join(",", value); }
        }

        public bool HasValues()
        {
            if (CurrentUser != null) { 
                var interests = CurrentUser.GetAttributeValue<string>("Interests") ?? string.Empty;
                // Matches on substrings: this is true when any stored interest occurs anywhere in
                // the user's attribute text, so a stored "Golf" matches "Golf,Tennis". A missing
                // attribute counts as empty text.
                return Interests.Any(interests.Contains);
            }
            return false;
        }

        public override IPropertyControl CreatePropertyControl()
        {
            return new InterestSelectorControl();
        }
    }
}
