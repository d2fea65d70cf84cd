#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EPiServer.Common;
using EPiServer.Common.Attributes;
using EPiServer.Common.Comments;
using EPiServer.Common.Queries;
using EPiServer.Common.Reporting;
using EPiServer.Common.Security;
using EPiServer.Common.Sorting;
using EPiServer.Community.Blog;
using EPiServer.Community.Calendar;
using EPiServer.Community.Club;
using EPiServer.Community.ImageGallery;
using EPiServer.Community.MyPage;
using EPiServer.Core;
using EPiServer.DemoSite.Services;
using EPiServer.DemoSite.Utilities;
using EPiServer.Globalization;
using EPiServer.Web;
using EPiServer.Web.Hosting;
using GalleryImage = EPiServer.Community.ImageGallery.Image;

#endregion

namespace EPiServer.DemoSite.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Width and height of each ImageSize, in the order of its values.
        /// </summary>
        private static readonly int[,] ImageSizes = { { 35, 35 }, { 115, 85 }, { 153, 300 }, { 419, 617 }, { 1067, 800 }, { 391, 508 }, { 193, 133 }, { 97, 67 }, { 600, 600 }, { 800, 800 }, { 90, 90 } };

        private static readonly Regex ScriptCode = new Regex(@"<script[^>]*>(.*?</script\s*>)?|\son\w+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]*)|javascript:", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// The attribute of an image gallery that holds the ID of the club it belongs to.
        /// </summary>
        private const string BelongsToClubAttribute = "BelongsToClub";

        #region other extension
        public static void RegisterClientScriptFile(this Page page, string scriptKey, string url)
        {
            // The key is scoped to the page type, so a second include with the same key is ignored
            // and a script loads once per page.
            page.ClientScript.RegisterClientScriptInclude(page.GetType(), scriptKey, url);
        }

        public static bool HasValidPassword(this EPiServer.Common.Security.IOpenIdUser user)
        {
            // Compares case-insensitively, so hex hashes in either case match the stored password.
            return user.PasswordSalt.HashString(DefaultSettings.SECURITY_SEED).ToUpper() == user.Password.ToUpper();
        }
        #endregion

        #region Page
        public static void RegisterCSSFile(this Page page, string key, string url)
        {
            Galvinia.Extension.Common.PageExtensions.RegisterCSSFile(page, key, url);
        }

        /// <summary>
        /// Includes the script at the end of the page's form, once per key.
        /// </summary>
        public static void RegisterStartupClientScriptFile(this Page page, string scriptKey, string url)
        {
            page.ClientScript.RegisterStartupScript(page.GetType(), scriptKey, string.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", url), false);
        }

        /// <summary>
        /// Adds a meta tag of type T to the page's head (a page without a server-side head gets
        /// none); a null name leaves the name attribute out.
        /// </summary>
        public static void RegisterMetaTag<T>(this Page page, string name, string content, params KeyValuePair<string, string>[] attributes) where T : HtmlMeta, new()
        {
            if (page.Header == null)
            {
                return;
            }
            var meta = new T { Content = content };
            if (name != null)
            {
                meta.Name = name;
            }
            foreach (var attribute in attributes)
            {
                meta.Attributes[attribute.Key] = attribute.Value;
            }
            page.Header.Controls.Add(meta);
        }

        /// <summary>
        /// The object as JSON, ready to be put in a JavaScript string literal of the page.
        /// </summary>
        public static string ToJSON(this Page page, IJsonizableObject obj)
        {
            return HttpUtility.JavaScriptStringEncode(obj.ToJSON());
        }

        /// <summary>
        /// The link to the booking page of the booking type with the product chosen; empty when that
        /// booking page is not set on the start page.
        /// </summary>
        public static string GetBookingPageLinkURL(this PageBase pageBase, BookingType bookingType, PageData product)
        {
            PageData[] bookingPages = { Pages.PageBase.ConferenceBookingPage, Pages.PageBase.AccomodationBookingPage, Pages.PageBase.ActivityBookingPage,
                                        Pages.PageBase.SpaBookingPage, Pages.PageBase.GolfBookingPage, Pages.PageBase.SkiBookingPage };
            PageData bookingPage = (int)bookingType < bookingPages.Length ? bookingPages[(int)bookingType] : null;
            return bookingPage == null || product == null ? string.Empty : bookingPage.ToFriendlyUrl("productId", product.PageLink.ID.ToString());
        }
        #endregion

        #region String
        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes, in lowercase hex.
        /// </summary>
        public static string GetMD5Hash(this string text)
        {
            return ToHex(MD5.Create(), text);
        }

        /// <summary>
        /// The SHA-256 hash of the text followed by the seed, in lowercase hex.
        /// </summary>
        public static string HashString(this string text, string seed)
        {
            return ToHex(SHA256.Create(), text + seed);
        }

        public static string ToHtmlEncoded(this string text)
        {
            return Galvinia.Extension.Common.StringExtensions.ToHtmlEncoded(text);
        }

        public static string ToShorten(this string text, int numberOfChars = 30)
        {
            return Galvinia.Extension.Common.StringExtensions.ToShorten(text, numberOfChars);
        }

        public static string ToJavaScriptEncoded(this string text)
        {
            return Galvinia.Extension.Common.StringExtensions.ToJavaScriptEncoded(text);
        }

        public static string StripHtmlTags(this string text)
        {
            return Galvinia.Extension.Common.StringExtensions.StripHTMLTags(text);
        }

        /// <summary>
        /// The HTML without its script elements, event handler attributes and "javascript:" links.
        /// </summary>
        public static string StripJavaScriptCode(this string html)
        {
            return html == null ? null : ScriptCode.Replace(html, string.Empty);
        }

        /// <summary>
        /// Plain text made ready for HTML: encoded, with its line breaks as &lt;br /&gt;.
        /// </summary>
        public static string FormatContentText(this string text)
        {
            return HttpUtility.HtmlEncode(text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "<br />");
        }

        public static string ToUriDataEncoded(this string text)
        {
            return Uri.EscapeDataString(text ?? string.Empty);
        }

        public static string ToJSON(this IJsonizableObject obj)
        {
            return new JavaScriptSerializer().Serialize(obj);
        }

        /// <summary>
        /// How long ago the time was, in minutes, hours or days; the short date after a week.
        /// </summary>
        public static string FormatDateTimeSince(this DateTime time)
        {
            TimeSpan since = DateTime.Now - time;
            if (since.Ticks < 0 || since.TotalDays >= 7)
            {
                return time.ToShortDateString();
            }
            return since.TotalHours < 1 ? string.Format(Translate("/general/time/minutesago"), (int)since.TotalMinutes)
                : since.TotalDays < 1 ? string.Format(Translate("/general/time/hoursago"), (int)since.TotalHours)
                : string.Format(Translate("/general/time/daysago"), (int)since.TotalDays);
        }
        #endregion

        #region User
        /// <summary>
        /// Throws for a null user.
        /// </summary>
        public static bool IsAdmin(this IUser user)
        {
            return user.Groups.Any(g => g.Name == DefaultSettings.AdministratorsGroupName);
        }

        /// <summary>
        /// The user's profile as the profile panel shows it; includeChoices adds the genders and
        /// activities (interest choices) to pick from. A null user gives an empty profile.
        /// </summary>
        public static UserProfile GetUserProfile(this IUser user, bool includeChoices = true)
        {
            if (user == null)
            {
                return new UserProfile();
            }
            string interests = GetAttributeText(user, DefaultSettings.ATTRIB_INTERESTS);
            return new UserProfile
            {
                UserID = user.ID,
                Email = user.EMail,
                Name = string.Format("{0} {1}", user.GivenName, user.SurName).Trim(),
                Birthdate = user.BirthDate.ToString(Translate("/general/time/shortdatepatternfullyear"), ContentLanguage.SpecificCulture),
                Gender = GetAttributeText(user, DefaultSettings.ATTRIB_GENDER),
                Location = GetAttributeText(user, DefaultSettings.ATTRIB_LOCATION),
                Photo = user.GetPortraitUri(ImageSize.ThumbnailFormat1).ToString(),
                InterestsText = interests,
                Interests = interests.Split(',').Select(i => i.Trim()).Where(i => i.Length > 0).ToList(),
                IsAdmin = user.IsAdmin(),
                Genders = includeChoices ? GetChoices(user, DefaultSettings.ATTRIB_GENDER) : null,
                Activities = includeChoices ? GetChoices(user, DefaultSettings.ATTRIB_INTERESTS) : null
            };
        }

        public static Services.DTO.ClubMemberItem ToDtoClubMemberItem(this IUser user)
        {
            return new Services.DTO.ClubMemberItem
            {
                UserID = user.ID,
                DisplayName = string.IsNullOrEmpty(user.Alias) ? user.UserName : user.Alias,
                ToolTipText = string.Format("{0} {1}", user.GivenName, user.SurName).Trim(),
                ImageSrc = user.GetPortraitUri(ImageSize.Tiny).ToString(),
                Interests = GetAttributeText(user, DefaultSettings.ATTRIB_INTERESTS)
            };
        }

        /// <summary>
        /// The clubs the user owns or is an approved member of.
        /// </summary>
        public static IEnumerable<Club> GetJoinedClubs(this IUser user)
        {
            int total;
            return ClubHandler.Instance.GetClubs(EntityStatus.Active, ClubHideStatus.All, null, 1, int.MaxValue, out total).Where(c => c.IsClubMember(user)).ToList();
        }

        /// <summary>
        /// The user's portrait at the size, or the site's placeholder image when he has none.
        /// </summary>
        public static Uri GetPortraitUri(this IUser user, ImageSize size)
        {
            var myPage = user == null ? null : MyPageHandler.Instance.GetMyPage(user) as MyPage;
            return ToImageUri(myPage == null ? null : myPage.Portrait, size);
        }

        /// <summary>
        /// Administrators, the club owner and the entry's author may remove a wall entry.
        /// </summary>
        public static bool HasRemoveAccessRights(this IUser user, Club club, Entry entry)
        {
            return user != null && entry != null && (user.IsAdmin() || (club != null && club.Owner != null && club.Owner.ID == user.ID) || IsAuthor(entry.Author, user));
        }

        /// <summary>
        /// Administrators and the comment's author may remove a comment.
        /// </summary>
        public static bool HasRemoveAccessRights(this IUser user, EntryComment comment)
        {
            return user != null && (user.IsAdmin() || IsAuthor(comment.Author, user));
        }

        public static bool HasRemoveAccessRights(this IUser user, ImageComment comment)
        {
            return user != null && (user.IsAdmin() || IsAuthor(comment.Author, user));
        }

        public static bool HasRemoveAccessRights(this IUser user, IComment comment)
        {
            return user != null && (user.IsAdmin() || IsAuthor(comment.Author, user));
        }
        #endregion

        #region Club
        public static Services.DTO.Club ToDtoClub(this Page page, Club club)
        {
            if (club == null)
            {
                return null;
            }
            int members;
            ClubHandler.Instance.GetMembers(club, MembershipApproval.Approved, 1, 1, out members);
            return new Services.DTO.Club
            {
                ID = club.ID,
                Header = club.Header,
                Body = club.Body,
                OwnerID = club.Owner != null ? club.Owner.ID : 0,
                IsHidden = club.IsHidden,
                NumberOfMember = members,
                SecurityStatus = club.SecurityStatus,
                NewsBlogID = club.NewsBlog != null ? club.NewsBlog.ID : 0,
                MessageBlogID = club.MessageBlog != null ? club.MessageBlog.ID : 0
            };
        }

        public static Uri GetClubUri(this Club club)
        {
            return ToUri(Pages.PageBase.ClubPage, "clubid", club.ID.ToString());
        }

        public static Uri GetClubUri(this Club club, int imageID)
        {
            return ToUri(Pages.PageBase.ClubPage, "clubid", club.ID.ToString(), "imageid", imageID.ToString());
        }

        public static Uri GetClubBlogUri(this Club club)
        {
            return ToUri(Pages.PageBase.ClubBlogPage, "clubid", club.ID.ToString());
        }

        public static Uri GetClubEventUri(this Club club)
        {
            return ToUri(Pages.PageBase.ClubEventPage, "clubid", club.ID.ToString());
        }

        /// <summary>
        /// The club's logo at the size, or the site's placeholder image when it has none.
        /// </summary>
        public static Uri GetPresentationImageUri(this Club club, ImageSize size)
        {
            return ToImageUri(club.Logotype, size);
        }

        /// <summary>
        /// The club's folder of files, "Overlook/ClubFiles/{club ID}/" under the site's root, made
        /// when it is missing.
        /// </summary>
        public static UnifiedDirectory GetClubFileDirectory(this Club club)
        {
            var root = HostingEnvironment.VirtualPathProvider.GetDirectory(HostingEnvironment.ApplicationVirtualPath ?? "/") as UnifiedDirectory;
            return root == null ? null : root.CreateSubdirectory(DefaultSettings.VPP_NAME).CreateSubdirectory(DefaultSettings.CLUB_FILE_FOLDER).CreateSubdirectory(club.ID.ToString());
        }

        /// <summary>
        /// Whether the user's membership of the club is banned or waits for approval.
        /// </summary>
        public static bool IsBannedOrNotApproved(this Club club, IUser user)
        {
            var query = new MembershipQuery
            {
                User = new UserCriterion { ID = new IntegerCriterion { Value = user.ID, Operator = ComparisonOperator.Equals } },
                Club = new ClubCriterion { ID = new IntegerCriterion { Value = club.ID, Operator = ComparisonOperator.Equals } }
            };
            return QueryHandler.Instance.GetQueryResult<Membership, MembershipCollection>(query).Any(m => m.MembershipType != MembershipType.Member);
        }

        /// <summary>
        /// The product pages below the root that carry one of the club's categories as their
        /// community category.
        /// </summary>
        public static IEnumerable<PageData> GetRelatedProducts(this Club club, PageReference root)
        {
            var categories = club.Categories.Select(c => c.ID.ToString()).ToList();
            return DataFactory.Instance.GetDescendents(root).Select(link => DataFactory.Instance.GetPage(link))
                .Where(p => p.IsProductPage() && categories.Contains(p[DefaultSettings.CommunityCategoryPropertyName] as string)).ToList();
        }

        public static IEnumerable<ClubNewsFeedItem> GetMostRecentWallMessages(this Club club, int count, IUser user)
        {
            int total;
            return BlogHandler.Instance.GetEntries(club.MessageBlog, EntryPublishState.Published, EntityStatus.Active, 1, count, out total,
                new EntrySortOrder(EntrySortField.PublishDate, SortingDirection.Descending)).Select(e => e.ToNewsFeedItem(user, club)).ToList();
        }

        /// <summary>
        /// The comments on the club's related products, each with its product's name and link.
        /// </summary>
        public static List<ClubNewsFeedItem> GetProductComments(this Club club, IUser user)
        {
            var items = new List<ClubNewsFeedItem>();
            foreach (var page in club.GetRelatedProducts(PageReference.StartPage))
            {
                int total;
                var entity = page.GetPageEntity();
                var comments = entity == null ? new CommentCollection() : CommentHandler.Instance.GetComments(entity, null, DateTime.MinValue, DateTime.Now, EntityStatus.Approved, 1, int.MaxValue, out total);
                items.AddRange(comments.Select(c => c.ToNewsFeedItem(user)).Select(i => { i.PageName = page.PageName; i.PageLink = page.LinkURL; return i; }));
            }
            return items;
        }

        /// <summary>
        /// The newest images of the club's gallery, as feed items of up to imagePerRow images each.
        /// </summary>
        public static IEnumerable<ClubNewsFeedItem> GetMostRecentImages(this Club club, int count, int imagePerRow)
        {
            int total;
            return ImageGalleryHandler.Instance.GetImages(new ImageGalleryCollection { club.ImageGallery }, 1, count, EntityStatus.Active, out total,
                new ImageSortOrder(ImageSortField.Created, SortingDirection.Descending)).ToNewsFeedCollection(imagePerRow);
        }

        /// <summary>
        /// The club's newest members, each as a feed item telling he joined.
        /// </summary>
        public static IEnumerable<ClubNewsFeedItem> GetMostRecentMembers(this Club club, int count)
        {
            int total;
            return ClubHandler.Instance.GetMembers(club, MembershipApproval.Approved, 1, count, out total, new MembershipSortOrder(MembershipSortField.Created, SortingDirection.Descending))
                .Select(m =>
                {
                    var item = NewFeedItem(m.User.ID, FeedItemType.Member, new UserAuthor(m.User), m.Created, null);
                    item.HtmlContent = string.Format(Translate("/club/newmember"), item.AuthorFullName.ToHtmlEncoded());
                    return item;
                }).ToList();
        }

        public static IEnumerable<ClubEventItem> GetMostRecentClubEvents(this Club club, int count, IUser user)
        {
            return club.Calendar == null ? null : CalendarHandler.Instance.GetEvents(club.Calendar, EventPublishState.Public, 1, count,
                new EventSortOrder[] { new EventSortOrder(EventSortField.StartDate, SortingDirection.Descending) }).Select(e => e.ToEventItem(user, club, true)).ToList();
        }
        #endregion

        #region Blog, comments, images and events
        public static ClubNewsFeedItem ToNewsFeedItem(this Entry entry, IUser user, Club club)
        {
            var item = NewFeedItem(entry.ID, FeedItemType.Message, entry.Author, entry.PublicationStart, entry);
            item.HasRemoveAccessRight = user.HasRemoveAccessRights(club, entry);
            item.HtmlContent = entry.Body.FormatContentText();
            return item;
        }

        public static ClubNewsFeedItem ToNewsFeedItem(this IComment comment, IUser user)
        {
            var item = NewFeedItem(comment.ID, FeedItemType.ProductComment, comment.Author, comment.Created, comment as IReportableEntity);
            item.HasRemoveAccessRight = user.HasRemoveAccessRights(comment);
            item.HtmlContent = comment.Body.FormatContentText();
            return item;
        }

        /// <summary>
        /// The images as feed items: each author's images in rows of up to imagesPerItem.
        /// </summary>
        public static IEnumerable<ClubNewsFeedItem> ToNewsFeedCollection(this ImageCollection images, int imagesPerItem)
        {
            int perItem = Math.Max(1, imagesPerItem);
            return images.GroupBy(i => i.Author == null ? 0 : i.Author.ID)
                .SelectMany(g => g.Select((image, index) => new { image, index }).GroupBy(x => x.index / perItem, x => x.image))
                .Select(row =>
                {
                    var first = row.First();
                    var item = NewFeedItem(first.ID, FeedItemType.Image, first.Author, first.Created, null);
                    item.Images = row.Select(ToServiceImage).ToList();
                    return item;
                }).ToList();
        }

        /// <summary>
        /// Null for a null entry.
        /// </summary>
        public static Services.DTO.BlogEntry ToDtoBlogEntry(this Entry entry)
        {
            if (entry == null)
            {
                return null;
            }
            var report = FirstReport(entry);
            return new Services.DTO.BlogEntry
            {
                ID = entry.ID,
                Title = entry.Header,
                HtmlContent = entry.Body.StripJavaScriptCode(),
                AuthorFullName = entry.Author == null ? string.Empty : entry.Author.Name,
                PostedDate = entry.PublicationStart.FormatDateTimeSince(),
                PostedDateObject = entry.PublicationStart,
                IsReported = report != null,
                ReportTitle = report == null ? null : report.Description
            };
        }

        public static Services.DTO.Comment ToDtoComment(this IComment comment)
        {
            return ToDtoComment(comment.ID, comment.Header, comment.Body, comment.Author, comment.Created, comment as IReportableEntity);
        }

        public static Services.DTO.Comment ToDtoComment(this EntryComment comment)
        {
            return ToDtoComment(comment.ID, comment.Header, comment.Body, comment.Author, comment.Created, comment);
        }

        public static Services.DTO.Comment ToDtoComment(this ImageComment comment)
        {
            return ToDtoComment(comment.ID, comment.Header, comment.Body, comment.Author, comment.Created, comment);
        }

        /// <summary>
        /// The Entry's address on the blog entry page, with the club that owns its blog.
        /// </summary>
        public static Uri GetEntryUri(this Entry entry)
        {
            var club = entry.Blog == null || entry.Blog.OwnedBy == null ? null : entry.Blog.OwnedBy.Entity as Club;
            return ToUri(Pages.PageBase.BlogEntryPage, "clubid", club == null ? null : club.ID.ToString(), "entryid", entry.ID.ToString());
        }

        /// <summary>
        /// The club a gallery belongs to: the one set by SetBelongsToClub, else the one that owns it.
        /// </summary>
        public static Club GetBelongsToClub(this ImageGallery gallery)
        {
            return gallery.GetAttributeValues<int>(BelongsToClubAttribute).Select(id => ClubHandler.Instance.GetClub(id)).FirstOrDefault()
                ?? (gallery.OwnedBy == null ? null : gallery.OwnedBy.Entity as Club);
        }

        /// <summary>
        /// Kept when the gallery is updated next.
        /// </summary>
        public static void SetBelongsToClub(this ImageGallery gallery, Club club)
        {
            gallery.SetAttributeValue(BelongsToClubAttribute, club.ID);
        }

        /// <summary>
        /// htmlEncode gives the texts encoded for showing in HTML (the event list); without it they
        /// are as stored (the edit form).
        /// </summary>
        public static ClubEventItem ToEventItem(this Event clubEvent, IUser user, Club club, bool htmlEncode)
        {
            var attendees = GetAttendees(clubEvent);
            Func<string, string> text = s => htmlEncode ? s.ToHtmlEncoded() : s;
            return new ClubEventItem
            {
                EventID = clubEvent.ID,
                EventTitle = text(clubEvent.Header),
                HostedBy = text(clubEvent.ArrangerName),
                Location = text(clubEvent.Place),
                PostedDate = clubEvent.StartDate.ToShortDateString(),
                PostedLongDate = clubEvent.StartDate.ToLongDateString(),
                PeriodTime = string.Format("{0:HH:mm} - {1:HH:mm}", clubEvent.StartDate, clubEvent.EndDate),
                HasEditRemoveAccessRight = user != null && (user.IsAdmin() || (club.Owner != null && club.Owner.ID == user.ID)),
                HtmlContent = htmlEncode ? clubEvent.Body.FormatContentText() : clubEvent.Body,
                IsAttended = user != null && attendees.Any(a => a.ID == user.ID),
                AttendedMember = attendees.Select(a => a.ToDtoClubMemberItem()).ToList()
            };
        }

        /// <summary>
        /// Whether the user may still register: registration is open, the event is not full and
        /// he is not registered yet.
        /// </summary>
        public static bool IsClubEventAvailable(this Event clubEvent, IUser user)
        {
            var attendees = GetAttendees(clubEvent);
            return user != null && DateTime.Now >= clubEvent.RegistrationStartDate && DateTime.Now <= clubEvent.RegistrationEndDate
                && attendees.Count < clubEvent.MaxNumRegistrations && attendees.All(a => a.ID != user.ID);
        }

        /// <summary>
        /// A hash of the file's virtual path, which tells the files of a folder apart.
        /// </summary>
        public static string GetFileID(this UnifiedFile file)
        {
            return file.VirtualPath.GetMD5Hash();
        }
        #endregion

        #region Pages
        /// <summary>
        /// The community entity of the page; null when it has none.
        /// </summary>
        public static PageEntity.PageEntity GetPageEntity(this PageData page)
        {
            return PageEntity.PageEntityHandler.GetPageEntityByGUID(page.PageGuid);
        }

        /// <summary>
        /// The page of the entity; null when it no longer exists.
        /// </summary>
        public static PageData GetPage(this PageEntity.PageEntity entity)
        {
            var pageLink = PermanentLinkUtility.FindPageReference(entity.PageGUID);
            return PageReference.IsNullOrEmpty(pageLink) ? null : DataFactory.Instance.GetPage(pageLink);
        }

        /// <summary>
        /// Whether the page is a conference, accommodation or activity product (its template ends in
        /// "Product.aspx").
        /// </summary>
        public static bool IsProductPage(this PageData page)
        {
            var pageType = DataAbstraction.PageType.Load(page.PageTypeID);
            return pageType != null && pageType.FileName != null && pageType.FileName.EndsWith("Product.aspx", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The page's address with the query parameters (name, value pairs; a null value is left
        /// out), in its friendly form when friendly addresses are on.
        /// </summary>
        public static string ToFriendlyUrl(this PageData page, params string[] query)
        {
            string url = page.LinkURL;
            for (int i = 0; i + 1 < query.Length; i += 2)
            {
                url = query[i + 1] == null ? url : UriSupport.AddQueryString(url, query[i], query[i + 1]);
            }
            var builder = new UrlBuilder(url);
            if (UrlRewriteProvider.IsFurlEnabled)
            {
                Global.UrlRewriteProvider.ConvertToExternal(builder, page.PageLink, Encoding.UTF8);
            }
            return builder.ToString();
        }
        #endregion

        #region Helpers
        private static string Translate(string key)
        {
            return LanguageManager.Instance.Translate(key);
        }

        private static string ToHex(HashAlgorithm algorithm, string text)
        {
            using (algorithm)
            {
                return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)).Select(b => b.ToString("x2")));
            }
        }

        private static Uri ToUri(PageData page, params string[] query)
        {
            return page == null ? null : new Uri(UriSupport.AbsoluteUrlBySettings(page.ToFriendlyUrl(query)), UriKind.RelativeOrAbsolute);
        }

        private static Uri ToImageUri(GalleryImage image, ImageSize size)
        {
            string url = image == null ? Styles.Images + "noThumbnail-medium.png"
                : ImageGalleryHandler.Instance.GetThumbnail(image, ImageSizes[(int)size, 0], ImageSizes[(int)size, 1], ThumbnailFormat.ReduceAndCrop).Url;
            // Mono reads a path from the root as a file address unless told it is relative.
            return new Uri(url, url.StartsWith("/") ? UriKind.Relative : UriKind.RelativeOrAbsolute);
        }

        private static string GetAttributeText(IAttributeExtendableEntity entity, string name)
        {
            return entity.GetAttributeValues<string>(name).FirstOrDefault() ?? string.Empty;
        }

        private static List<string> GetChoices(IUser user, string name)
        {
            return user.GetAttributes().Where(a => a.Name == name).SelectMany(a => a.Choices).Select(c => c.Text).ToList();
        }

        private static bool IsAuthor(IAuthor author, IUser user)
        {
            var userAuthor = author as UserAuthor;
            return userAuthor != null && userAuthor.User != null && userAuthor.User.ID == user.ID;
        }

        private static Report FirstReport(IReportableEntity entity)
        {
            return entity == null ? null : ReportHandler.Instance.GetReports(entity).FirstOrDefault();
        }

        private static ClubNewsFeedItem NewFeedItem(int id, FeedItemType type, IAuthor author, DateTime posted, IReportableEntity reported)
        {
            var report = FirstReport(reported);
            var userAuthor = author as UserAuthor;
            return new ClubNewsFeedItem
            {
                EntityID = id,
                ItemType = type,
                AuthorFullName = author == null ? string.Empty : author.Name,
                AuthorAvatarUrl = (userAuthor == null ? null : userAuthor.User).GetPortraitUri(ImageSize.Tiny).ToString(),
                PostedDate = posted.FormatDateTimeSince(),
                PostedDateObject = posted,
                IsReported = report != null,
                ReportTitle = report == null ? null : report.Description
            };
        }

        private static Services.DTO.Comment ToDtoComment(int id, string header, string body, IAuthor author, DateTime created, IReportableEntity reported)
        {
            var report = FirstReport(reported);
            var userAuthor = author as UserAuthor;
            return new Services.DTO.Comment
            {
                ID = id,
                Header = header,
                Body = body,
                HtmlBody = body.FormatContentText(),
                AuthorID = userAuthor == null ? 0 : userAuthor.User.ID,
                AuthorName = author == null ? string.Empty : author.Name,
                PresentationImage = (userAuthor == null ? null : userAuthor.User).GetPortraitUri(ImageSize.Tiny).ToString(),
                IsReported = report != null,
                PostDate = created,
                PostDateString = created.FormatDateTimeSince()
            };
        }

        private static Services.Image ToServiceImage(GalleryImage image)
        {
            var report = FirstReport(image);
            var userAuthor = image.Author as UserAuthor;
            return new Services.Image
            {
                ID = image.ID,
                Title = image.Name,
                Description = image.Description,
                Url = ToImageUri(image, ImageSize.Small).ToString(),
                ViewUrl = ToImageUri(image, ImageSize.ImageGalleryLarge).ToString(),
                IsReported = report != null,
                ReportTitle = report == null ? null : report.Description,
                AuthorName = image.Author == null ? string.Empty : image.Author.Name,
                OwnerID = userAuthor == null ? 0 : userAuthor.User.ID
            };
        }

        /// <summary>
        /// The users registered for the event.
        /// </summary>
        private static List<IUser> GetAttendees(Event clubEvent)
        {
            return CalendarHandler.Instance.GetRegistrations(clubEvent).Select(r => r.Author).OfType<UserAuthor>().Select(a => a.User).ToList();
        }
        #endregion
    }
}
