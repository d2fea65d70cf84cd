/*
 * Exposes community club features as a WCF service: the club wall, abuse reports and removals,
 * gallery images, member lists and search, calendar events and registrations, club files, the club
 * description and email invitations. Most public methods load the club by id through ClubHandler,
 * check CurrentUser with the private access helpers at the end of the class, call the matching
 * community handler and wrap the outcome in a DTO. Success is reported through IsSuccess with
 * Items, and refusals usually through a translated Message. The handlers are reached through their
 * static Instance members, and the signed-in user comes from CurrentUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Text;
using System.Net.Mail;
using System.Collections;
using System.Web;
using System.Web.Hosting;
using EPiServer.Community.Club;
using EPiServer.Common.Security;
using EPiServer.Community.Blog;
using EPiServer.DemoSite.Extensions;
using EPiServer.Common.Comments;
using EPiServer.Common.Reporting;
using EPiServer.Common.Categories;
using EPiServer.Common.Sorting;
using EPiServer.Community.Calendar;
using EPiServer.Community.NewsFeed;
using EPiServer.Common;
using EPiServer.Community.ImageGallery;
using EPiServer.DemoSite.Utilities;
using EPiServer.Mail.Configuration;
using EPiServer.DemoSite.Services.DTO;
using EPiServer.Community.Club.Queries;
using EPiServer.Common.Queries;
using EPiServer.Core;
using EPiServer.Web;
using EPiServer.Web.Hosting;
using Club = EPiServer.Community.Club.Club;

namespace EPiServer.DemoSite.Services
{
    /// <summary>
    /// Allowed compatibility mode lets the service run with ASP.NET compatibility, which
    /// HttpContext.Current in CreateWallEntry depends on when it reads the caller's address.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class ClubService : ServiceBase, IClubService
    {
        #region Club wall

        /// <summary>
        /// Rejects null or empty content before the club is loaded. Only admins and club members
        /// can post. On success the single stored entry is returned as a news feed item shaped for
        /// the poster and the club.
        /// </summary>
        public ClubNewsFeed PostWall(int clubId, string messageContent, string currentLanguageID)
        {
            if (string.IsNullOrEmpty(messageContent))
            {
                return new ClubNewsFeed { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/filter/invalidwallmessage") };
            }

            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            // IsAdminOrMember returns false for a null user, so anonymous callers get the
            // no-access message instead of an exception here.
            if (IsAdminOrMember(CurrentUser, currentClub))
            {
                Entry postEntry = CreateWallEntry(currentClub, messageContent, CurrentUser, currentLanguageID);
                return new ClubNewsFeed { IsSuccess = true, Items = new List<ClubNewsFeedItem> { postEntry.ToNewsFeedItem(CurrentUser, currentClub) } };
            }

            return new ClubNewsFeed { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/noclubaccessbody") };
        }

        /// <summary>
        /// Order matters: the entry is stored first, then wrapped in a news feed story, which is
        /// stored and only then published. The story and the return value both use the stored
        /// objects returned by the handlers rather than the unsaved instances.
        /// </summary>
        private Entry CreateWallEntry(Club currentClub, string entryBody, IUser currentUser, string currentLanguageID)
        {
            // The entry goes into the club's MessageBlog, takes its title from CreateTitle and
            // records the request's host address. Its publication starts at the moment of posting.
            Entry newEntry = new Entry(currentClub.MessageBlog, CreateTitle(), entryBody, new UserAuthor(currentUser))
            {
                LanguageID = currentLanguageID,
                SenderIP = HttpContext.Current.Request.UserHostAddress,
                PublicationStart = DateTime.Now
            };

            newEntry = BlogHandler.Instance.AddEntry(newEntry);

            EntityCollection entityCollection = new EntityCollection { newEntry };

            // The story carries the action name "actionClubWallEntry", flagged for both MiniFeed
            // and NewsFeed. Its author is whatever ChangeAuthor returns for the current user, it
            // holds the one new entry and it is attached to the club.
            NewsFeedStory newsfeedStory = new NewsFeedStory(
               new NewsFeedAction("actionClubWallEntry", NewsFeedActionCapability.MiniFeed | NewsFeedActionCapability.NewsFeed),
               AuthorHandler.Instance.ChangeAuthor((IAuthor)null, new UserAuthor(currentUser)),
               entityCollection,
               currentClub);

            newsfeedStory = NewsFeedHandler.Instance.AddStory(newsfeedStory);

            // The story is published only into the poster's own user-type feed, not into a feed of
            // the club.
            NewsFeed newsfeed = NewsFeedHandler.Instance.GetNewsFeedByUser(currentUser, NewsFeedType.User);

            // If the user has no such feed, the story stays stored but unpublished, and the entry
            // is still returned.
            if (newsfeed != null)
            {
                NewsFeedHandler.Instance.PublishStory(newsfeed, newsfeedStory);
            }

            return newEntry;
        }

        /// <summary>
        /// Joins the translated "posted by" text and the current user's presentation name with one
        /// space. The title therefore names CurrentUser, which is also the author in the only call
        /// from CreateWallEntry.
        /// </summary>
        private string CreateTitle()
        {
            return string.Format("{0} {1}", LanguageManager.Instance.Translate("/club/postedby"), CurrentUser.GetPresentationName(100));
        }

        /// <summary>
        /// Only members or admins of the club may report. The integer itemType selects the kind of
        /// entity: Message maps to a blog entry and ProductComment to a comment. Any other value
        /// finds nothing and returns IsSuccess false with no message.
        /// </summary>
        public ClubNewsFeed ReportAsAbuse(int clubId, int entityId, int itemType, string entityUrl)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            if (IsAdminOrMember(CurrentUser, currentClub))
            {
                // Enum.Parse accepts a numeric string, so an integer such as 99 with no named
                // member still parses. It then matches neither case below and leaves
                // reportableEntity null.
                FeedItemType feedItemType = (FeedItemType)Enum.Parse(typeof(FeedItemType), itemType.ToString());
                IReportableEntity reportableEntity = null;

                switch (feedItemType)
                {
                    case FeedItemType.Message:
                        reportableEntity = BlogHandler.Instance.GetEntry(entityId);
                        break;
                    case FeedItemType.ProductComment:
                        reportableEntity = CommentHandler.Instance.GetComment(entityId);
                        break;
                }

                if (reportableEntity != null)
                {
                    // The report's reason text is the translated inappropriate-content string, and
                    // the caller's URL is stored on the report.
                    Report report = new Report(reportableEntity, new UserAuthor(CurrentUser), LanguageManager.Instance.Translate("/club/inappropriatecontent"))
                    {
                        Url = entityUrl
                    };

                    ReportHandler.Instance.AddReport(report);

                    // The default item is replaced by the entity re-fetched after the report is
                    // added. Comments are converted without the club argument that blog entries
                    // use.
                    var reportedItem = new ClubNewsFeedItem();

                    switch (feedItemType)
                    {
                        case FeedItemType.Message:
                            reportedItem = BlogHandler.Instance.GetEntry(entityId).ToNewsFeedItem(CurrentUser, currentClub);
                            break;
                        case FeedItemType.ProductComment:
                            reportedItem = CommentHandler.Instance.GetComment(entityId).ToNewsFeedItem(CurrentUser);
                            break;
                    }

                    return new ClubNewsFeed { IsSuccess = true, Items = new List<ClubNewsFeedItem> { reportedItem } };
                }

                return new ClubNewsFeed { IsSuccess = false };
            }

            return new ClubNewsFeed { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/noclubaccessbody") };
        }

        /// <summary>
        /// The club membership check comes first, and then each item type has its own remove-rights
        /// check. Entries are checked against both club and entry, while comments are checked
        /// against the comment alone. On success only the id and type come back, which is enough to
        /// identify the removed item.
        /// </summary>
        public ClubNewsFeed Remove(int clubId, int entityId, int itemType)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            if (IsAdminOrMember(CurrentUser, currentClub))
            {
                FeedItemType feedItemType = (FeedItemType)Enum.Parse(typeof(FeedItemType), itemType.ToString());

                switch (feedItemType)
                {
                    case FeedItemType.Message:
                        Entry entry = BlogHandler.Instance.GetEntry(entityId);
                        if (CurrentUser.HasRemoveAccessRights(currentClub, entry))
                        {
                            BlogHandler.Instance.RemoveEntry(entry);
                            return new ClubNewsFeed { IsSuccess = true, Items = new List<ClubNewsFeedItem> { new ClubNewsFeedItem { EntityID = entityId, ItemType = FeedItemType.Message } } };
                        }
                        break;
                    case FeedItemType.ProductComment:
                        IComment comment = CommentHandler.Instance.GetComment(entityId);
                        if (CurrentUser.HasRemoveAccessRights(comment))
                        {
                            CommentHandler.Instance.RemoveComment(comment);
                            return new ClubNewsFeed { IsSuccess = true, Items = new List<ClubNewsFeedItem> { new ClubNewsFeedItem { EntityID = entityId, ItemType = FeedItemType.ProductComment } } };
                        }
                        break;
                }

                // Reached both when the user lacks remove rights and when itemType matches neither
                // handled type.
                return new ClubNewsFeed { IsSuccess = false, Message = LanguageManager.Instance.Translate("/general/permissiondenied") };
            }

            return new ClubNewsFeed { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/noclubaccessbody") };
        }

        #endregion

        #region Club gallery

        /// <summary>
        /// Takes pipe-separated image ids and returns the images that still exist. For example,
        /// "12|40|7" performs three lookups, and any id whose image is gone is dropped. A null or
        /// empty string returns success with no items. A non-numeric or empty segment, as in
        /// "12||7", makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public ClubNewsFeed RefreshGalleryImages(string imageIDs)
        {
            ClubNewsFeed clubNewsFeed = new ClubNewsFeed { IsSuccess = true };

            if (string.IsNullOrEmpty(imageIDs))
            {
                return clubNewsFeed;
            }

            string[] iIDs = imageIDs.Split('|');
            ImageCollection allNewImages = new ImageCollection();

            foreach (var image in iIDs.Select(id => Convert.ToInt32(id)).Select(tmpID => ImageGalleryHandler.Instance.GetImage(tmpID)))
            {
                if (image != null)
                {
                    allNewImages.Add(image);
                }
            }

            // The collection's own count is passed as the limit, so no image found above is cut
            // from the result.
            clubNewsFeed.Items = allNewImages.ToNewsFeedCollection(allNewImages.Count);
            return clubNewsFeed;
        }

        /// <summary>
        /// Requires only an existing image and a signed-in user. The reason is the common
        /// inappropriate-content text, read through the base Translate helper.
        /// </summary>
        public ClubNewsFeed ReportImageAsAbuse(int imageID)
        {
            IReportableEntity reportableEntity = ImageGalleryHandler.Instance.GetImage(imageID);

            if (reportableEntity != null && CurrentUser != null)
            {
                Report report = new Report(reportableEntity, new UserAuthor(CurrentUser), Translate("/common/inappropriatecontent"));
                ReportHandler.Instance.AddReport(report);

                // The image is fetched again after the report is stored, and that fresh copy is
                // what the client receives.
                ImageCollection images = new ImageCollection { ImageGalleryHandler.Instance.GetImage(imageID) };

                return new ClubNewsFeed { IsSuccess = true, Items = images.ToNewsFeedCollection(images.Count) };
            }

            return new ClubNewsFeed { IsSuccess = false };
        }

        /// <summary>
        /// Removal is allowed for admins, for the owner of the club the gallery belongs to, and for
        /// the image's own author.
        /// </summary>
        public ClubNewsFeed RemoveGalleryImage(int imageID)
        {
            EPiServer.Community.ImageGallery.Image image = ImageGalleryHandler.Instance.GetImage(imageID);
            Club currentClub = image.ImageGallery.GetBelongsToClub();

            // IsOwner returns false for a null club, so an image in a gallery outside any club can
            // still be removed by an admin or its author.
            if (CurrentUser.IsAdmin() || IsOwner(CurrentUser, currentClub) || IsImageOwner(image, CurrentUser))
            {
                ImageCollection images = new ImageCollection { image };
                // The result DTO is built before RemoveImage so the image is converted while it
                // still exists.
                ClubNewsFeed clubNewsFeed = new ClubNewsFeed { IsSuccess = true, Items = images.ToNewsFeedCollection(images.Count) };
                ImageGalleryHandler.Instance.RemoveImage(image);
                return clubNewsFeed;
            }

            return new ClubNewsFeed { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/noclubaccessbody") };
        }

        #endregion

        #region Club members

        /// <summary>
        /// Has two paths. An empty query lists approved memberships, sorted by user identity in
        /// ascending order. Any other text searches the club's Member-type memberships by user
        /// fields. An unknown club returns IsSuccess false with no message, and both paths map each
        /// user through ToDtoClubMemberItem.
        /// </summary>
        public EPiServer.DemoSite.Services.DTO.ClubMember GetClubMembers(int clubID, string query)
        {
            EPiServer.DemoSite.Services.DTO.ClubMember clubMemberResult = new DTO.ClubMember { IsSuccess = false };

            Club currentClub = ClubHandler.Instance.GetClub(clubID);

            if (currentClub == null)
            {
                return clubMemberResult;
            }

            if (string.IsNullOrEmpty(query))
            {
                int totalRows;
                // Asks for page 1 with a page size of Int16.MaxValue (32767), so every club with
                // fewer approved members than that comes back on one page.
                MembershipCollection membershipCollection = ClubHandler.Instance.GetMembers(currentClub,
                    MembershipApproval.Approved, 1, Int16.MaxValue, out totalRows,
                    new MembershipSortOrder(MembershipSortField.UserIdentity, SortingDirection.Ascending));

                IEnumerable<IUser> users = from m in membershipCollection select m.User;

                clubMemberResult.IsSuccess = true;
                clubMemberResult.Items = users.Select(u => u.ToDtoClubMemberItem()).ToList();

                return clubMemberResult;
            }

            // Unlike the empty-query path, this search filters on membership type Member rather
            // than on approval status, and it applies no sort order.
            MembershipQuery membershipQuery = new MembershipQuery();

            UserCriterion userCriterion = new UserCriterion();
            CriteriaGroup criteria = new CriteriaGroup();

            // The same raw query text with wildcard matching is applied to five user fields.
            userCriterion.Alias = new StringCriterion { Value = query, WildCardType = WildCardType.Wildcard };
            userCriterion.UserName = new StringCriterion { Value = query, WildCardType = WildCardType.Wildcard };
            userCriterion.EMail = new StringCriterion { Value = query, WildCardType = WildCardType.Wildcard };
            userCriterion.GivenName = new StringCriterion { Value = query, WildCardType = WildCardType.Wildcard };
            userCriterion.SurName = new StringCriterion { Value = query, WildCardType = WildCardType.Wildcard };

            // The first criterion has no operator and the other four are joined with Or. A user
            // matches when any one of alias, user name, email, given name or surname matches.
            criteria.AddCriterion(userCriterion.Alias);
            criteria.AddCriterion(LogicalOperator.Or, userCriterion.UserName);
            criteria.AddCriterion(LogicalOperator.Or, userCriterion.EMail);
            criteria.AddCriterion(LogicalOperator.Or, userCriterion.GivenName);
            criteria.AddCriterion(LogicalOperator.Or, userCriterion.SurName);

            // Adding the Or group to the user criterion makes it evaluate as one unit inside the
            // membership query.
            userCriterion.AddCriteriaGroup(criteria);
            membershipQuery.User = userCriterion;

            ClubCriterion clubCriterion = new ClubCriterion();
            // Restricts results to the requested club, with an exact id match.
            clubCriterion.ID = new IntegerCriterion { Value = clubID, Operator = ComparisonOperator.Equals };
            membershipQuery.Club = clubCriterion;

            MembershipTypeCriterion membershipTypeCriterion = new MembershipTypeCriterion();
            membershipTypeCriterion.Value = MembershipType.Member;
            membershipTypeCriterion.Operator = ComparisonOperator.Equals;
            membershipQuery.MembershipType = membershipTypeCriterion;

            // Runs the combined user, club and membership-type query through the generic
            // QueryHandler.
            MembershipCollection membershipCol = QueryHandler.Instance.GetQueryResult<Membership, MembershipCollection>(membershipQuery);
            IEnumerable<IUser> usersColtemp = from m in membershipCol select m.User;

            clubMemberResult.IsSuccess = true;
            clubMemberResult.Items = usersColtemp.Select(u => u.ToDtoClubMemberItem()).ToList();

            return clubMemberResult;
        }

        #endregion

        #region Club event

        /// <summary>
        /// Checks run in order: the club exists, it has a calendar, the caller is admin or owner,
        /// both date-times parse and validate, and the start is in the future and before the end.
        /// An eventId above zero updates an existing event, while zero or a negative value creates
        /// a new one.
        /// </summary>
        public ClubEvent SaveEvent(int clubId, int eventId, string eventTitle, string eventDescription, string eventDate, string startTime, string endTime, string hostedBy, string location, int categoryId)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            if (currentClub == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/clubnotfound") };
            }

            if (currentClub.Calendar == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/clubcalendarnotfound") };
            }

            if (!IsAdminOrOwner(CurrentUser, currentClub))
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/general/permissiondenied") };
            }

            // Validate start & end date
            DateTime startDate;
            DateTime endDate;

            // Both times are combined with the same eventDate, so an event cannot cross midnight.
            // For example, start "22:00" with end "01:00" makes the end earlier than the start,
            // and the next check rejects it.
            if (!GetDate(eventDate, startTime, out startDate) || !GetDate(eventDate, endTime, out endDate))
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/datetimeinvalid") };
            }

            // The start must be strictly later than now and strictly earlier than the end, so
            // equal start and end times are rejected.
            if (startDate <= DateTime.Now || startDate >= endDate)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/startdateinvalid") };
            }

            if (eventId > 0) // update event
            {
                Event existed = CalendarHandler.Instance.GetEvent(eventId);
                // The event must belong to this club's calendar. An id from another club's
                // calendar gets the same not-existed message as a missing id.
                if (existed != null && existed.Calendar.ID == currentClub.Calendar.ID)
                {
                    Event updatedEvent = UpdateEvent(existed, eventTitle, eventDescription, startDate, endDate, hostedBy, location, categoryId);
                    // Both branches of SaveEvent pass true as the third argument of ToEventItem,
                    // while LoadEvent passes false.
                    return new ClubEvent { IsSuccess = true, Items = new List<ClubEventItem> { updatedEvent.ToEventItem(CurrentUser, currentClub, true) } };
                }

                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/eventnotexisted") };
            }
            else // Add new event
            {
                Event newEvent = CreateEvent(currentClub, eventTitle, eventDescription, startDate, endDate, hostedBy, location, categoryId);
                return new ClubEvent { IsSuccess = true, Items = new List<ClubEventItem> { newEvent.ToEventItem(CurrentUser, currentClub, true) } };
            }
        }

        /// <summary>
        /// Registration opens at creation time and closes at the event's end. MaxNumRegistrations
        /// is Int32.MaxValue, and the event is published, visible and public. The stored event
        /// returned by AddEvent is what the caller converts.
        /// </summary>
        private Event CreateEvent(Club currentClub, string eventTitle, string eventDescription, DateTime eventStartDate, DateTime eventEndDate, string hostedBy, string location, int categoryId)
        {
            UserAuthor author = new UserAuthor(CurrentUser);
            Event newEvent = new Event(currentClub.Calendar, eventTitle, eventDescription, author, eventStartDate, eventEndDate, hostedBy, location)
            {
                RegistrationStartDate = DateTime.Now,
                RegistrationEndDate = eventEndDate,
                Published = true,
                MaxNumRegistrations = Int32.MaxValue,
                Hidden = false,
                SecurityStatus = SecurityStatus.Public
            };

            // The as-cast yields null when the lookup returns nothing or something other than a
            // Category, and the event is then saved with no category.
            Category category = CategoryHandler.Instance.GetCategory(categoryId) as Category;
            if (category != null)
            {
                newEvent.Categories.Add(category);
            }

            return CalendarHandler.Instance.AddEvent(newEvent);
        }

        /// <summary>
        /// Edits a clone of the loaded event, saves it through UpdateEvent and returns the clone.
        /// Registration end follows the new end date, while registration start and the registration
        /// limit keep their old values.
        /// </summary>
        private Event UpdateEvent(Event currentEvent, string eventTitle, string eventDescription, DateTime eventStartDate, DateTime eventEndDate, string hostedBy, string location, int categoryId)
        {
            Event updateEvent = currentEvent.Clone() as Event;

            updateEvent.Header = eventTitle;
            updateEvent.ArrangerName = hostedBy;
            updateEvent.Place = location;
            updateEvent.SecurityStatus = SecurityStatus.Public;
            updateEvent.StartDate = eventStartDate;
            updateEvent.EndDate = eventEndDate;
            updateEvent.RegistrationEndDate = eventEndDate;
            updateEvent.Body = eventDescription;

            // Categories are replaced only when there are none or the first one differs from
            // categoryId. If the first already matches, any further categories are kept. Otherwise
            // all are cleared and at most the one new category is added.
            if (updateEvent.Categories.Count == 0 || updateEvent.Categories[0].ID != categoryId)
            {
                updateEvent.Categories.Clear();

                Category category = CategoryHandler.Instance.GetCategory(categoryId) as Category;
                if (category != null)
                {
                    updateEvent.Categories.Add(category);
                }
            }

            CalendarHandler.Instance.UpdateEvent(updateEvent);

            return updateEvent;
        }

        /// <summary>
        /// Reading needs only admin or member access, not ownership. The event must sit in this
        /// club's calendar, just as SaveEvent and RemoveEvent require.
        /// </summary>
        public ClubEvent LoadEvent(int clubId, int eventId)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            if (currentClub == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/clubnotfound") };
            }

            if (currentClub.Calendar == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/clubcalendarnotfound") };
            }

            if (!IsAdminOrMember(CurrentUser, currentClub))
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/noclubaccessbody") };
            }

            Event currentEvent = CalendarHandler.Instance.GetEvent(eventId);

            if (currentEvent != null && currentEvent.Calendar.ID == currentClub.Calendar.ID)
            {
                return new ClubEvent { IsSuccess = true, Items = new List<ClubEventItem> { currentEvent.ToEventItem(CurrentUser, currentClub, false) } };
            }

            return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/eventnotexisted") };
        }

        public ClubEvent LoadEventList(int clubId)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            if (currentClub == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/clubnotfound") };
            }

            if (currentClub.Calendar == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/clubcalendarnotfound") };
            }

            // Asks GetMostRecentClubEvents for up to Int16.MaxValue events for the current user. A
            // null result is reported with the not-existed message.
            IEnumerable<ClubEventItem> clubEvents = currentClub.GetMostRecentClubEvents(Int16.MaxValue, CurrentUser);

            if (clubEvents != null)
            {
                return new ClubEvent { IsSuccess = true, Items = clubEvents };
            }

            return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/eventnotexisted") };
        }

        /// <summary>
        /// Deleting needs admin or owner access, and the event must belong to this club's calendar.
        /// The reply carries only the removed event's id.
        /// </summary>
        public ClubEvent RemoveEvent(int clubId, int eventId)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            if (currentClub == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/clubnotfound") };
            }

            if (currentClub.Calendar == null)
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/clubcalendarnotfound") };
            }

            if (!IsAdminOrOwner(CurrentUser, currentClub))
            {
                return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/general/permissiondenied") };
            }

            Event currentEvent = CalendarHandler.Instance.GetEvent(eventId);

            if (currentEvent != null && currentEvent.Calendar.ID == currentClub.Calendar.ID)
            {
                CalendarHandler.Instance.RemoveEvent(currentEvent);
                return new ClubEvent { IsSuccess = true, Items = new List<ClubEventItem> { new ClubEventItem { EventID = eventId } } };
            }

            return new ClubEvent { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/eventnotexisted") };
        }

        /// <summary>
        /// Requires a club with a calendar and a signed-in user. Registration is added only when
        /// IsClubEventAvailable allows it for this user. Every refusal from that check is reported
        /// with the event-full message. On success the registrant comes back as a member item.
        /// </summary>
        public EPiServer.DemoSite.Services.DTO.ClubMember AttendRegistration(int clubId, int eventId)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);

            if (currentClub == null)
            {
                return new EPiServer.DemoSite.Services.DTO.ClubMember { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/clubnotfound") };
            }

            if (currentClub.Calendar == null)
            {
                return new EPiServer.DemoSite.Services.DTO.ClubMember { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/clubcalendarnotfound") };
            }

            if (CurrentUser == null)
            {
                return new EPiServer.DemoSite.Services.DTO.ClubMember { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/noclubaccessbody") };
            }

            Event currentEvent = CalendarHandler.Instance.GetEvent(eventId);

            if (currentEvent != null)
            {
                if (currentEvent.IsClubEventAvailable(CurrentUser))
                {
                    UserAuthor author = new UserAuthor(CurrentUser);
                    Registration model = new Registration(currentEvent, author);
                    CalendarHandler.Instance.AddRegistration(model);

                    return new EPiServer.DemoSite.Services.DTO.ClubMember { IsSuccess = true, Items = new List<DTO.ClubMemberItem> { CurrentUser.ToDtoClubMemberItem() } };
                }

                return new EPiServer.DemoSite.Services.DTO.ClubMember { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/eventfull") };
            }

            return new EPiServer.DemoSite.Services.DTO.ClubMember { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/event/eventnotexisted") };
        }

        #endregion

        #region Club file

        /// <summary>
        /// Lists files in the club's file directory, newest Changed time first. A listing mode
        /// equal to "Compact" in any letter case keeps the first two files. A null listingMode
        /// throws NullReferenceException on Equals. An unknown club returns IsSuccess false.
        /// </summary>
        public EPiServer.DemoSite.Services.DTO.ClubFileResult GetClubFileList(int clubID, string listingMode)
        {
            EPiServer.DemoSite.Services.DTO.ClubFileResult clubFileResult = new DTO.ClubFileResult { IsSuccess = false };

            Club club = ClubHandler.Instance.GetClub(clubID);

            if (club == null)
            {
                return clubFileResult;
            }

            // The query is deferred, so the directory is read when Items is enumerated, not here.
            // DownloadUrl keeps VirtualPath up to the last occurrence of the file name and appends
            // the encoded name. For example, "/files/club/Report 1.pdf" with the name "Report
            // 1.pdf" becomes "/files/club/" followed by the encoded name.
            IEnumerable<DTO.ClubFile> fileList = from f in club.GetClubFileDirectory().GetFiles()
                                                 orderby f.Changed descending
                                                 select new DTO.ClubFile
                                                 {
                                                     ID = f.GetFileID(),
                                                     FileName = f.Name,
                                                     Title = f.Summary.Title,
                                                     Description = f.Summary.Comments,
                                                     ClubID = club.ID,
                                                     PostDate = f.Changed.FormatDateTimeSince(),
                                                     DownloadUrl = string.Format("{0}{1}", f.VirtualPath.Substring(0, f.VirtualPath.LastIndexOf(f.Name)), f.Name.ToUriDataEncoded())
                                                 };

            if (listingMode.Equals(ClubFileListingMode.Compact.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                fileList = fileList.Take(2);
            }

            clubFileResult.Items = fileList;
            clubFileResult.IsSuccess = true;
            return clubFileResult;
        }

        /// <summary>
        /// Only admins or the club owner may delete. Files are matched by comparing GetFileID with
        /// the fileID string. When no file matches, the call still reports success.
        /// </summary>
        public EPiServer.DemoSite.Services.DTO.ClubFileResult DeleteClubFile(int clubID, string fileID)
        {
            EPiServer.DemoSite.Services.DTO.ClubFileResult clubFileResult = new DTO.ClubFileResult { IsSuccess = false };

            Club club = ClubHandler.Instance.GetClub(clubID);

            if (club == null || !IsAdminOrOwner(CurrentUser, club))
            {
                return clubFileResult;
            }

            UnifiedFile deleteFile = club.GetClubFileDirectory()
                                                      .GetFiles()
                                                      .FirstOrDefault(file => file.GetFileID() == fileID);

            if (deleteFile != null)
            {
                deleteFile.Delete();
            }

            clubFileResult.IsSuccess = true;
            return clubFileResult;
        }

        #endregion

        #region Club description

        /// <summary>
        /// The result starts as the translated save-error message. On success the Message field
        /// carries back the saved description text.
        /// </summary>
        public CommonMessage SaveClubDescription(int currentClubId, string description)
        {
            CommonMessage result = new DTO.CommonMessage { IsSuccess = false, Message = Translate("/club/saveclubdescriptionserror") };
            Club club = ClubHandler.Instance.GetClub(currentClubId);

            if (club == null)
            {
                return result;
            }

            // The new body is set on a clone, and the clone is passed to UpdateClub. The as-cast
            // gives null if the clone is not a Club, and the check on the next condition catches
            // that.
            Club currentClub = club.Clone() as Club;

            if (IsAdminOrOwner(CurrentUser, club) && currentClub != null)
            {
                currentClub.Body = description;
                ClubHandler.Instance.UpdateClub(currentClub);

                return new DTO.CommonMessage { IsSuccess = true, Message = description };
            }

            return result;
        }

        #endregion

        #region Invite member

        /// <summary>
        /// Only admins or the club owner can invite. The list is lowercased, parsed into addresses
        /// and validated as a whole, and if validation fails nothing is sent. Each address is then
        /// mailed separately. Failures are collected into one message instead of stopping the
        /// batch.
        /// </summary>
        public InviteMember InviteMemberByEmail(string listEmail, string invationMessage, int clubId, bool enableSsl)
        {
            Club currentClub = ClubHandler.Instance.GetClub(clubId);
            // Check authentication
            if (currentClub == null || !IsAdminOrOwner(CurrentUser, currentClub))
            {
                return new InviteMember { IsSuccess = false, Message = LanguageManager.Instance.Translate("/general/permissiondenied") };
            }

            string[] emailAddresses = Validation.Instance.ParseEmailAddress(listEmail.ToLower());

            if (Validation.Instance.IsValidEmailAddresses(emailAddresses))
            {
                bool mailResult = true;
                List<string> errorEmail = new List<string>();

                // The Where filter sends the mail as it is evaluated, so every address is mailed
                // during this loop. Each failed address is recorded as parsed, without the Trim
                // used for sending.
                foreach (string email in emailAddresses.Where(email => !SendMail(email.Trim(), invationMessage, currentClub, enableSsl)))
                {
                    errorEmail.Add(email);
                    mailResult = false;
                }

                if (!mailResult)
                {
                    // The translated template receives the failed addresses joined by ", ".
                    return new InviteMember { IsSuccess = false, Message = string.Format(LanguageManager.Instance.Translate("/club/mail/problemwithsomeemail"), String.Join(", ", errorEmail.ToArray())) };
                }

                return new InviteMember { IsSuccess = true, Message = LanguageManager.Instance.Translate("/club/mail/sentemail") };
            }

            return new InviteMember { IsSuccess = false, Message = LanguageManager.Instance.Translate("/club/mail/invalidateemailaddress") };
        }

        #endregion

        #region Check data, exception

        /// <summary>
        /// Null-safe: a missing user, club or club owner yields false, and otherwise the user and
        /// owner ids are compared.
        /// </summary>
        private static bool IsOwner(IUser user, Club currentClub)
        {
            return user != null && currentClub != null && currentClub.Owner != null && user.ID == currentClub.Owner.ID;
        }

        /// <summary>
        /// A null user gives false. Admins pass without any membership lookup, and all other users
        /// need IsClubMember to return true.
        /// </summary>
        private static bool IsAdminOrMember(IUser user, Club club)
        {
            return user != null && (user.IsAdmin() || club.IsClubMember(user));
        }

        /// <summary>
        /// The image's author is cast directly to UserAuthor, so an author of any other IAuthor
        /// type throws InvalidCastException. Ownership is a match of user ids.
        /// </summary>
        private static bool IsImageOwner(EPiServer.Community.ImageGallery.Image image, IUser user)
        {
            return ((UserAuthor)image.Author).User.ID == user.ID;
        }

        /// <summary>
        /// Same owner test as IsOwner, except admins pass regardless of the club. A null club gives
        /// false for non-admins.
        /// </summary>
        private static bool IsAdminOrOwner(IUser user, Club club)
        {
            return user != null && (user.IsAdmin() || (club != null && club.Owner != null && user.ID == club.Owner.ID));
        }

        #endregion

        #region Send mail

        /// <summary>
        /// Sends one invitation from the default from-address in the EPiServer mail section. The
        /// parameterless SmtpClient takes its host settings from the application configuration. Any
        /// exception becomes false, so one bad address does not stop the caller's loop.
        /// </summary>
        private bool SendMail(string emailAddress, string messageInvation, Club currentClub, bool enableSsl)
        {
            string mailFrom = EPiServerMailSection.Instance.CurrentSite.EditorElement.DefaultFromAddress;
            StringBuilder bodyMessage = BuidBodyMessage(emailAddress, messageInvation, currentClub);

            try
            {
                MailMessage invitationMessage = new MailMessage(new MailAddress(mailFrom), new MailAddress(emailAddress)) { Subject = LanguageManager.Instance.Translate("/club/mail/invitesubject"), Body = bodyMessage.ToString() };
                SmtpClient smtp = new SmtpClient { EnableSsl = enableSsl };
                smtp.Send(invitationMessage);
                invitationMessage.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the invitation text from a translated template. The seven arguments fill
        /// placeholders {0} to {6}: a blank-line separator, the sender's name, the club header, the
        /// personal message block, the join link, another separator and a single newline.
        /// </summary>
        private StringBuilder BuidBodyMessage(string emailAddress, string messageInvation, Club currentClub)
        {
            string newline = Environment.NewLine + Environment.NewLine;
            // Uses the sender's trimmed "given surname" when it is not empty. Otherwise it uses
            // the email, or the user name when the email is empty. For example, a user with empty
            // given name, surname and email is shown by user name.
            string userInfo = string.Format("{0} {1}", CurrentUser.GivenName, CurrentUser.SurName).Trim() == string.Empty
                ? CurrentUser.EMail == string.Empty ? CurrentUser.UserName : CurrentUser.EMail
                : String.Format("{0} {1}", CurrentUser.GivenName, CurrentUser.SurName).Trim();

            StringBuilder invateMessage = new StringBuilder();

            // A personal message that equals the translated placeholder text, ignoring case, is
            // left out. Only the blank-line separator is inserted in its place.
            if (!messageInvation.Equals(Translate("/club/personalmessage"), StringComparison.OrdinalIgnoreCase))
            {
                invateMessage.AppendFormat("{0}{1}{2}", newline, messageInvation, newline);
            }
            else
            {
                invateMessage.AppendFormat("{0}", newline);
            }

            // Create message content
            StringBuilder bodyMessage = new StringBuilder();
            bodyMessage.AppendFormat(LanguageManager.Instance.Translate("/club/mail/invitebody"),
                newline, userInfo, currentClub.Header, invateMessage,
                GetInvitationLink(emailAddress, currentClub.ID), newline, Environment.NewLine);

            return bodyMessage;
        }

        /// <summary>
        /// Returns an absolute link to the page referenced by the start page's JoinClubPage
        /// property, with username, clubid and code query parameters. The code is GetMD5Hash of the
        /// user name, the club id and a fixed seed string concatenated in that order. For example,
        /// user "u1" and club 5 hash "u15" followed by the seed. When the club id is unknown, the
        /// result is an empty string.
        /// </summary>
        protected string GetInvitationLink(string userName, int clubId)
        {
            string codeSource = string.Format("{0}{1}{2}", userName, clubId, "EPiServer.DemoSite.SECURITY_SEED");
            Club club = ClubHandler.Instance.GetClub(clubId);
            PageData parent = DataFactory.Instance.GetPage(PageReference.StartPage);

            if (club != null)
            {
                PageReference pageRef = parent["JoinClubPage"] as PageReference;
                PageData pageData = DataFactory.Instance.GetPage(pageRef);

                // The page's link is made absolute first, and the three query parameters are then
                // appended one at a time.
                string joinClubLink = UriSupport.AbsoluteUrlFromUIBySettings(pageData.LinkURL);
                joinClubLink = UriSupport.AddQueryString(joinClubLink, "username", userName);
                joinClubLink = UriSupport.AddQueryString(joinClubLink, "clubid", clubId.ToString());
                joinClubLink = UriSupport.AddQueryString(joinClubLink, "code", codeSource.GetMD5Hash());
                var builder = new UrlBuilder(joinClubLink);

                // When friendly URLs are enabled, the builder is converted to its external form
                // for the join page. Otherwise the raw link is returned.
                if (UrlRewriteProvider.IsFurlEnabled)
                {
                    // Call the appropriate provider to convert this URL
                    Global.UrlRewriteProvider.ConvertToExternal(builder, pageData.PageLink, System.Text.Encoding.UTF8);
                }

                return builder.ToString();
            }

            return string.Empty;
        }

        #endregion

        #region Convert date

        /// <summary>
        /// Joins the date and time with a space and parses the result with DateTime.TryParse using
        /// the current culture. The &amp;= means the result is true only when parsing succeeds and
        /// ValidateDateTime also accepts the value. On a failed parse, TryParse leaves
        /// DateTime.MinValue in dateTime, and that value is still passed to the validator.
        /// </summary>
        private bool GetDate(string dateValue, string timeValue, out DateTime dateTime)
        {
            bool result = false;
            result = DateTime.TryParse(string.Format("{0} {1}", dateValue, timeValue), out dateTime);
            result &= Validation.Instance.ValidateDateTime(dateTime);
            return result;
        }

        #endregion
    }
}
