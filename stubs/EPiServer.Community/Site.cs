// Stand-in for the rest of the community module that the demo site calls: the community context,
// users' own pages with their galleries and portraits (EPiServer.Community.MyPage), online status,
// addresses of community objects (EPiServer.Common.Uri), and a club's gallery, calendar and logotype;
// in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Data;
using EPiServer.Common.Security;
using EPiServer.Community.MyPage.DataAccess;

namespace EPiServer.Community
{
    /// <summary>The community as the current request sees it.</summary>
    public class CommunitySystem
    {
        private static readonly CommunitySystem _context = new CommunitySystem();

        public static CommunitySystem CurrentContext
        {
            get { return _context; }
        }

        public SecurityHandler DefaultSecurity
        {
            get { return SecurityHandler.Instance; }
        }
    }
}

namespace EPiServer.Community.MyPage
{
    /// <summary>A user's own page: a gallery of his (with a child gallery "Portrait") and his portrait.</summary>
    public class MyPage : ExtendableEntityBase
    {
        internal MyPage(IUser user)
        {
            User = user;
        }

        public IUser User { get; private set; }
        public ImageGallery.ImageGallery ImageGallery { get; internal set; }
        public ImageGallery.Image Portrait { get; set; }
    }

    public class MyPageHandler
    {
        public static readonly MyPageHandler Instance = new MyPageHandler();

        /// <summary>The user's page, made with its galleries when first asked for; null for no user or one not stored.</summary>
        public MyPage GetMyPage(IUser user)
        {
            if (user == null || user.ID <= 0)
            {
                return null;
            }
            lock (MyPageStore.Pages)
            {
                var page = MyPageStore.Pages.Find<List<MyPage>>(p => p.User.ID == user.ID).FirstOrDefault();
                if (page == null)
                {
                    page = new MyPage(user);
                    var galleries = ImageGallery.ImageGalleryHandler.Instance;
                    page.ImageGallery = galleries.AddImageGallery(new ImageGallery.ImageGallery(user.UserName, string.Empty, new EntityReference(page)));
                    galleries.AddImageGallery(new ImageGallery.ImageGallery("Portrait", string.Empty, new EntityReference(page)) { Parent = page.ImageGallery });
                    page = MyPageStore.Pages.Add(page);
                }
                return page;
            }
        }

        /// <summary>Stores the page, and first its portrait when that is a new image.</summary>
        public void UpdateMyPage(MyPage page)
        {
            Store.EnsureSaved(page.Portrait);
            page.SaveMetadata();
            MyPageStore.Pages.Update(page);
        }
    }
}

namespace EPiServer.Community.MyPage.DataAccess
{
    internal static class MyPageStore
    {
        public static readonly EntityList<MyPage> Pages = new EntityList<MyPage>();
    }
}

namespace EPiServer.Community.OnlineStatus
{
    /// <summary>Which users are online: a user is online from his first request signed in until he logs off.</summary>
    public class OnlineStatusHandler
    {
        private readonly HashSet<int> _online = new HashSet<int>();

        public static readonly OnlineStatusHandler Instance = new OnlineStatusHandler();

        internal void LogOnUser(IUser user)
        {
            lock (_online)
            {
                _online.Add(user.ID);
            }
        }

        public void LogOffUser(IUser user)
        {
            lock (_online)
            {
                _online.Remove(user.ID);
            }
        }
    }
}

namespace EPiServer.Common.Uri
{
    /// <summary>Maps community objects to addresses; a site derives its own.</summary>
    public abstract class UriProvider
    {
        /// <summary>The site's address, that relative links are resolved against: that of the current request, or the appSetting cms:siteUrl.</summary>
        protected System.Uri BaseUri
        {
            get
            {
                var context = System.Web.HttpContext.Current;
                return context != null ? new System.Uri(context.Request.Url.GetLeftPart(UriPartial.Authority) + "/")
                    : new System.Uri(System.Configuration.ConfigurationManager.AppSettings["cms:siteUrl"] ?? "http://localhost/");
            }
        }

        public abstract System.Uri GetUri(object obj);
    }
}

namespace EPiServer.Community.Club
{
    public partial class Club
    {
        public string LanguageID { get; set; }
        public ImageGallery.ImageGallery ImageGallery { get; internal set; }
        public Calendar.Calendar Calendar { get; internal set; }

        /// <summary>The club's logotype; a new image set here is stored when the club is updated.</summary>
        public ImageGallery.Image Logotype { get; set; }
    }
}

namespace EPiServer.Community.Blog
{
    public partial class Blog
    {
        /// <summary>The entity the blog belongs to (a club for club blogs), or null.</summary>
        public EntityReference OwnedBy { get; internal set; }
    }

    public partial class Entry
    {
        public string LanguageID { get; set; }
        public string SenderIP { get; set; }

        /// <summary>Whether the user wrote the entry, under his name or a pseudonym.</summary>
        public bool BelongsToUser(IUser user)
        {
            var userAuthor = Author as UserAuthor;
            var anonymous = Author as AnonymousAuthor;
            var writer = userAuthor != null ? userAuthor.User : anonymous != null ? anonymous.User : null;
            return user != null && writer != null && writer.ID == user.ID;
        }
    }
}
