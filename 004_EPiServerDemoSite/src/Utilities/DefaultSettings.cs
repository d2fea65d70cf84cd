/*
 * Holds the names and defaults shared across the community site: the administrators group, feed
 * action names, profile attribute names, image paths and formats, the OpenID hashing seed and the
 * club file folders.
 */
#region

using System;
using System.Collections.Specialized;

#endregion

namespace EPiServer.DemoSite.Utilities
{
    /// <summary>
    /// Defines default settings for Community application
    /// </summary>
    public static class DefaultSettings
    {
        /// <summary>
        /// IsAdmin compares group names to this with ==, so the match is exact and case-sensitive.
        /// </summary>
        public const string AdministratorsGroupName = "Administrators";

        #region Action defined

        public const string ActionCreateClub = "actionCreateClub";
        public const string ActionBlogComment = "actionBlogComment";
        public const string ActionProductComment = "actionProductComment";
        public const string ActionBlogEntry = "actionBlogEntry";
        public const string ActionClubMembership = "actionClubMembership";
        public const string ActionImageUpload = "actionImageUpload";

        #endregion

        #region Profile attributes defined

        /// <summary>
        /// GetUserProfile reads the attributes with these names. It splits Interests on commas and
        /// trims each part, so "Golf, Ski" becomes two interests.
        /// </summary>
        public const string ATTRIB_GENDER = "Gender";
        public const string ATTRIB_INTERESTS = "Interests";
        public const string ATTRIB_DESCRIPTION = "Description";
        public const string ATTRIB_LOCATION = "Location";

        #endregion

        /// <summary>
        /// Specify image root url
        /// </summary>
        public const string ImageUrl = Constant.TemplatePath + "Styles/Images/";

        public static DateTime DefaultUserBirthdate
        {
            get
            {
                return new DateTime(1970, 1, 1);
            }
        }

        public static StringCollection ImageFormats
        {
            get
            {
                // A new collection is built on each read, so changing it has no effect on other
                // callers. The entries are lowercase and have no dot, to match how ValidImageFile
                // cuts the extension.
                return new StringCollection()
                {
                    "jpg", "jpeg", "gif", "png"
                };
            }
        }

        #region Feed action type

        /// <summary>
        /// GetRelatedProducts compares this page property, as text, with each club category ID
        /// written as a decimal string.
        /// </summary>
        public const string CommunityCategoryPropertyName = "CommunityCategory";

        /// <summary>
        /// The message on the club wall
        /// </summary>
        public const string ActionClubWallEntry = "actionClubWallEntry";

        #endregion

        #region Open ID value

        /// <summary>
        /// HasValidPassword appends this seed to the user's PasswordSalt and compares the SHA-256
        /// hex of the result with Password. Changing the seed makes every stored password fail that
        /// check.
        /// </summary>
        public const string SECURITY_SEED = "EPiServer.DemoSite.SECURITY_SEED";

        #endregion

        #region Preview Text Length

        public const int PreviewTextLength = 150;

        public static TimeSpan NumberOfPosts
        {
            get
            {
                return new TimeSpan(TimeSpan.MinValue.Ticks);
            }
        }
        #endregion

        #region Club file storage values

        /// <summary>
        /// GetClubFileDirectory nests CLUB_FILE_FOLDER inside this folder and then the club ID
        /// inside that, creating any folder that is missing. Renaming either constant points
        /// lookups at new, empty folders.
        /// </summary>
        public const string VPP_NAME = "Overlook";
        public const string CLUB_FILE_FOLDER = "ClubFiles";

        #endregion

        public const string ClubWallMessageContext = "MessageBlog";
    }
}
