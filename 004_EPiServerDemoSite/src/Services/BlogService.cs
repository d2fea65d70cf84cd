/*
 * Exposes blog entry operations as a web service: creating, updating, listing and removing
 * entries. Each public method loads the blog, entry or club through the handler singletons, checks
 * the current user's rights, performs the change and wraps the outcome in a BlogServiceResult
 * holding a success flag, a translated message and entry DTOs. Creation and update delegate to
 * private helpers that stamp the sender IP. Creation also records a news feed story.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using EPiServer.Common;
using EPiServer.Common.Security;
using EPiServer.Common.Sorting;
using EPiServer.Community.Blog;
using EPiServer.Community.Blog.Security;
using EPiServer.Community.Club;
using EPiServer.Community.NewsFeed;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Services.DTO;
using System.Linq;
using System.Web;

namespace EPiServer.DemoSite.Services
{
    /// <summary>
    /// Allows the service to run with ASP.NET compatibility, which the HttpContext.Current lookups
    /// for the sender IP depend on when the host enables it.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class BlogService : ServiceBase, IBlogService
    {
        #region IBlogService Members

        /// <summary>
        /// Creates an entry
        /// </summary>
        public BlogServiceResult CreateEntry(int blogID, string title, string postText, string languageID)
        {
            // The result starts as a failure, so an unknown blog returns it with no message.
            BlogServiceResult result = new BlogServiceResult{IsSuccess = false};
            var blog = BlogHandler.Instance.GetBlog(blogID);
            if (blog == null)
                return result;
            // Anonymous callers and users without the CreateEntry right on this blog fall to the
            // no-permission branch.
            if (CurrentUser != null && CurrentUser.HasAccessRights(blog, new BlogAccessRights {CreateEntry = true}))
            {
                var senderIP = HttpContext.Current.Request.UserHostAddress;
                // DateTime.Now is passed as the publication start, so the new entry is published
                // immediately.
                var blogEntry = DoCreateEntry(blog, CurrentUser, title, postText, DateTime.Now, senderIP, languageID);
                result.IsSuccess = true;
                result.Message = LanguageManager.Instance.Translate(("/blog/addentrysuccess"));
                result.Items = new List<DTO.BlogEntry>{blogEntry.ToDtoBlogEntry()};
            }
            else
            {
                result.IsSuccess = false;
                result.Message = LanguageManager.Instance.Translate(("/blog/nocreatepermission"));
            }
            return result;
        }

        /// <summary>
        /// Updates a blog entry
        /// </summary>
        public BlogServiceResult UpdateEntry(int entryID, string title, string postText)
        {
            var result = new BlogServiceResult{IsSuccess = false};
            var entry = BlogHandler.Instance.GetEntry(entryID);
            if (entry == null)
            {
                result.Message = Translate("/blog/entrydoesnotexist");
                return result;
            }
            // Rights are checked against the entry's parent blog, using the Modify right rather
            // than a per-entry check.
            if (CurrentUser != null && CurrentUser.HasAccessRights(entry.Blog, new BlogAccessRights {Modify = true}))
            {
                var senderIP = HttpContext.Current.Request.UserHostAddress;
                var blogEntry = DoUpdateEntry(entryID, title, postText, DateTime.Now, senderIP);
                result.IsSuccess = true;
                result.Message = Translate("/blog/updateentrysuccess");
                result.Items = new List<DTO.BlogEntry>{blogEntry.ToDtoBlogEntry()};
            }
            else
            {
                result.Message = Translate("/blog/noupdatepermission");
            }
            return result;
        }

        /// <summary>
        /// Lists the blog entries
        /// </summary>
        public BlogServiceResult ListBlogEntries(int blogID)
        {
            var blog = BlogHandler.Instance.GetBlog(blogID);
            if (blog == null)
                return new BlogServiceResult{IsSuccess = false};

            var totalcnt = 0;
            // Reads page 1 with a page size of 32767 of published, active entries, newest first;
            // the total count is not used.
            var entries = BlogHandler.Instance.GetEntries(blog, EntryPublishState.Published, EntityStatus.Active, 1, 32767, out totalcnt, new EntrySortOrder(EntrySortField.PublishDate, SortingDirection.Descending));
            return new BlogServiceResult{IsSuccess = true, Items = entries.Select(entry => entry.ToDtoBlogEntry())};
        }

        /// <summary>
        /// Removes a blog entry
        /// </summary>
        public BlogServiceResult RemoveBlogEntry(int clubID, int entryID)
        {
            var club = ClubHandler.Instance.GetClub(clubID);
            // A missing user or an unknown club falls through to a failure result with no message.
            if (CurrentUser != null && club != null)
            {
                // Only the club owner or an admin may remove an entry.
                if (!IsAdminOrOwner(CurrentUser, club))
                   return new BlogServiceResult {IsSuccess = false, Message = Translate("/general/permissiondenied")};

                var entry = BlogHandler.Instance.GetEntry(entryID);
                // The entry must sit in the club's news or message blog; otherwise removal is
                // refused with a bare failure.
                if( entry != null && BelongsToClub(entry, club) )
                {
                    BlogHandler.Instance.RemoveEntry(entry);
                    // The DTO is built from the in-memory entry after it has been removed from
                    // storage.
                    return new BlogServiceResult {IsSuccess = true, Items = new List<DTO.BlogEntry>{entry.ToDtoBlogEntry()}};
                }
            }
            return new BlogServiceResult {IsSuccess = false};
        }
        #endregion

        private Entry DoCreateEntry(Blog blog, IUser user, string title, string postText, DateTime startPublish, string senderIP, string languageID)
        {
            // Builds the author entity from the user, passing null as the existing author.
            var authorEntity = AuthorHandler.Instance.ChangeAuthor(null, new UserAuthor(user));
            var entry = new Entry(blog, title, postText, authorEntity)
            {
                PublicationStart = startPublish,
                SenderIP = senderIP,
                LanguageID = languageID
            };

            // The entry returned by AddEntry replaces the local one, so the story below refers to
            // the stored instance.
            entry = BlogHandler.Instance.AddEntry(entry);
            var relatedObject = new EntityCollection();
            relatedObject.Add(entry.Blog);

            // save the event story
            NewsFeed usersFeed = NewsFeedHandler.Instance.GetNewsFeedByUser(user, NewsFeedType.Public);
            // The story is always stored, but it is published only when the user has a public
            // feed.
            var newsFeedStory = new NewsFeedStory(new NewsFeedAction("actionBlogEntry", NewsFeedActionCapability.LoginName), authorEntity, relatedObject, entry);
            newsFeedStory = NewsFeedHandler.Instance.AddStory(newsFeedStory);
            if (usersFeed != null)
            {
                NewsFeedHandler.Instance.PublishStory(usersFeed, newsFeedStory);
            }
            return entry;
        }

        private Entry DoUpdateEntry(int editEntryId, string title, string postText, DateTime startPublish,
                                    string senderIP)
        {
            var tmpEntry = BlogHandler.Instance.GetEntry(editEntryId);
            if (tmpEntry == null)
                return null;

            // The fetched entry is cloned and the clone is edited; a clone that is not an Entry
            // yields null.
            var entry = tmpEntry.Clone() as Entry;
            if (entry == null)
                return null;

            // Only the header, body and sender IP change; other stored fields keep their values.
            entry.Header = title;
            entry.Body = postText;
            entry.SenderIP = senderIP;
            BlogHandler.Instance.UpdateEntry(entry);

            return entry;
        }

        /// <summary>
        /// Matches on blog IDs. For example, an entry in blog 7 belongs to a club whose NewsBlog or
        /// MessageBlog has ID 7, while an entry with no blog belongs to no club.
        /// </summary>
        private static bool BelongsToClub(Entry entry, EPiServer.Community.Club.Club club)
        {
            if (entry.Blog == null)
                return false;
            var blogID = entry.Blog.ID;
            return (club.NewsBlog != null && club.NewsBlog.ID == blogID)
                   || (club.MessageBlog != null && club.MessageBlog.ID == blogID);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the null checks guard only the owner
        /// comparison, and the admin test on CurrentUser is applied on its own.
        /// </summary>
        private bool IsAdminOrOwner(IUser user, EPiServer.Community.Club.Club club)
        {
            return (user != null && club != null && club.Owner != null && user.ID == club.Owner.ID
                    || CurrentUser.IsAdmin());
        }
    }
}
