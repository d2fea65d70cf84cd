// Stand-in for the community module's blogs, clubs and polls (EPiServer.Community.Blog, .Club and
// .Poll with their Queries namespaces), kept in memory.
using System;
using System.Collections;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Cache;
using EPiServer.Common.Categories;
using EPiServer.Common.Data;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;
using EPiServer.Community.Blog;
using EPiServer.Community.Poll;

namespace EPiServer.Community.Blog
{
    public enum BlogType
    {
        Standard,
        ClubNews,
        ClubMessages
    }

    [Flags]
    public enum EntryPublishState
    {
        Published = 1,
        Unpublished = 2
    }

    public partial class Blog : ExtendableEntityBase
    {
        public Blog(string header, string body, IAuthor author)
        {
            Header = header;
            Body = body;
            Author = author;
        }

        public string Header { get; set; }
        public string Body { get; set; }
        public IAuthor Author { get; set; }
        internal BlogType Type { get; set; }

        public int NumEntries
        {
            get { return BlogHandler.Instance.Entries.Find<EntryCollection>(e => e.Blog.ID == ID).Count; }
        }
    }

    public class BlogCollection : CacheableCollectionBase<Blog, BlogCollection> { }

    /// <summary>An entry of a blog. Entries are published when they are added.</summary>
    public partial class Entry : ExtendableEntityBase
    {
        public Entry(Blog blog, string header, string body, IAuthor author)
        {
            Blog = blog;
            Header = header;
            Body = body;
            Author = author;
        }

        public Blog Blog { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public IAuthor Author { get; set; }

        public int NumComments
        {
            get { return BlogHandler.Instance.Comments.Find<EntryCommentCollection>(c => c.Entry.ID == ID).Count; }
        }
    }

    public class EntryCollection : CacheableCollectionBase<Entry, EntryCollection> { }

    public partial class EntryComment : FrameworkEntityStatusBase
    {
        public EntryComment(Entry entry, string header, string body, IAuthor author)
        {
            Entry = entry;
            Header = header;
            Body = body;
            Author = author;
        }

        public Entry Entry { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public IAuthor Author { get; set; }
    }

    public class EntryCommentCollection : CacheableCollectionBase<EntryComment, EntryCommentCollection> { }

    public partial class BlogHandler : IEntityProvider
    {
        internal readonly EntityList<Blog> Blogs = new EntityList<Blog>();
        internal readonly EntityList<Entry> Entries = new EntityList<Entry>();
        internal readonly EntityList<EntryComment> Comments = new EntityList<EntryComment>();

        public static readonly BlogHandler Instance = new BlogHandler();

        public Blog AddBlog(Blog blog)
        {
            Store.EnsureSaved(blog.Author);
            blog.SaveMetadata();
            return Blogs.Add(blog);
        }

        public void UpdateBlog(Blog blog)
        {
            Store.EnsureSaved(blog.Author);
            blog.SaveMetadata();
            Blogs.Update(blog);
        }

        /// <summary>Removes the blog with its entries and their comments.</summary>
        public void RemoveBlog(Blog blog)
        {
            Comments.Remove(c => c.Entry.Blog.ID == blog.ID);
            Entries.Remove(e => e.Blog.ID == blog.ID);
            Blogs.Remove(b => b.ID == blog.ID);
        }

        /// <summary>The blogs of a type; an author, when given, narrows them to his.</summary>
        public BlogCollection GetBlogs(BlogType blogType, IAuthor author, int page, int pageSize, out int totalItems)
        {
            return Blogs.Page<BlogCollection>(b => b.Type == blogType && (author == null || b.Author.ID == author.ID), page, pageSize, out totalItems);
        }

        public Entry AddEntry(Entry entry)
        {
            Store.EnsureSaved(entry.Author);
            entry.SaveMetadata();
            return Entries.Add(entry);
        }

        public void UpdateEntry(Entry entry)
        {
            Store.EnsureSaved(entry.Author);
            entry.SaveMetadata();
            Entries.Update(entry);
        }

        public EntryCollection GetEntries(Blog blog, EntryPublishState publishState, EntityStatus status, int page, int pageSize, out int totalItems)
        {
            // Only the Published flag is tested here, and it is tested against the state asked for
            // rather than against each entry's publication start. So asking for Unpublished alone
            // always gives no entries in this stub, while the library returns the entries not yet
            // published.
            return Entries.Page<EntryCollection>(e => e.Blog.ID == blog.ID && (publishState & EntryPublishState.Published) != 0 && (e.Status & status) != 0,
                page, pageSize, out totalItems);
        }

        public EntryComment AddEntryComment(EntryComment comment)
        {
            EntityValidator.ValidateIsCommittedEntity(comment.Entry, "entry");
            Store.EnsureSaved(comment.Author);
            return Comments.Add(comment);
        }

        public EntryCommentCollection GetEntryComments(Entry entry, EntityStatus status, int page, int pageSize, out int totalItems)
        {
            return Comments.Page<EntryCommentCollection>(c => c.Entry.ID == entry.ID && (c.Status & status) != 0, page, pageSize, out totalItems);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            if (entity is Entry)
            {
                return AddEntry((Entry)entity);
            }
            return entity is EntryComment ? (IEntity)AddEntryComment((EntryComment)entity) : AddBlog((Blog)entity);
        }

        /// <summary>
        /// This stub never builds an entity from a database row and always throws
        /// NotSupportedException, unlike the library's providers, which create the entity from the
        /// reader's current row.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }
    }
}

namespace EPiServer.Community.Blog.Queries
{
    /// <summary>Selects every stored blog.</summary>
    public class BlogQuery : QueryBase
    {
        protected internal override IEnumerable Execute()
        {
            return BlogHandler.Instance.Blogs.Find<BlogCollection>(b => true);
        }
    }
}

namespace EPiServer.Community.Club
{
    [Flags]
    public enum ClubHideStatus
    {
        Visible = 1,
        Hidden = 2,
        Show = Visible,
        All = Visible | Hidden
    }

    /// <summary>A club; when it is added it gets a news blog and a message blog of its own.</summary>
    public partial class Club : ExtendableEntityBase
    {
        public Club(string header, string body, IAuthor author)
        {
            Header = header;
            Body = body;
            Author = author;
        }

        public string Header { get; set; }
        public string Body { get; set; }
        public IAuthor Author { get; set; }
        public IUser Owner { get; set; }
        public bool IsHidden { get; set; }
        public Blog.Blog NewsBlog { get; internal set; }
        public Blog.Blog MessageBlog { get; internal set; }
    }

    public class ClubCollection : CacheableCollectionBase<Club, ClubCollection> { }

    public partial class ClubHandler : IEntityProvider
    {
        internal readonly EntityList<Club> Clubs = new EntityList<Club>();

        public static readonly ClubHandler Instance = new ClubHandler();

        public Club AddClub(Club club)
        {
            Store.EnsureSaved(club.Author);
            Store.EnsureSaved(club.Owner);
            club.SaveMetadata();
            club.NewsBlog = AddClubBlog(club, BlogType.ClubNews);
            club.MessageBlog = AddClubBlog(club, BlogType.ClubMessages);
            club.ImageGallery = ImageGallery.ImageGalleryHandler.Instance.AddImageGallery(new ImageGallery.ImageGallery(club.Header, club.Body, new EntityReference(club)));
            club.Calendar = Calendar.CalendarHandler.Instance.AddCalendar(new Calendar.Calendar(club.Header, new EntityReference(club)));
            Store.EnsureSaved(club.Logotype);
            return Clubs.Add(club);
        }

        /// <summary>Removes the club with its blogs and polls.</summary>
        public void RemoveClub(Club club)
        {
            BlogHandler.Instance.RemoveBlog(club.NewsBlog);
            BlogHandler.Instance.RemoveBlog(club.MessageBlog);
            PollHandler.Instance.Polls.Remove(p => p.ClubID == club.ID);
            Clubs.Remove(c => c.ID == club.ID);
        }

        /// <summary>The clubs of the statuses and hide states; a category, when given, narrows them to its clubs.</summary>
        public ClubCollection GetClubs(EntityStatus status, ClubHideStatus hideStatus, ICategory category, int page, int pageSize, out int totalItems)
        {
            return Clubs.Page<ClubCollection>(c => (c.Status & status) != 0
                && (hideStatus & (c.IsHidden ? ClubHideStatus.Hidden : ClubHideStatus.Visible)) != 0
                && (category == null || c.Categories.Any(k => k.ID == category.ID)), page, pageSize, out totalItems);
        }

        public PollCollection GetClubPolls(Club club, int page, int pageSize, out int totalItems)
        {
            return PollHandler.Instance.Polls.Page<PollCollection>(p => p.ClubID == club.ID, page, pageSize, out totalItems);
        }

        /// <summary>Makes the poll one of the club's, storing it first when it is new.</summary>
        public void AddClubPoll(Club club, Poll.Poll poll)
        {
            Store.EnsureSaved(poll);
            poll.ClubID = club.ID;
            Store.Save();
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return AddClub((Club)entity);
        }


        /// <summary>
        /// This stub always throws here instead of building a club from the reader's current row as
        /// the library does.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }

        private static Blog.Blog AddClubBlog(Club club, BlogType type)
        {
            return BlogHandler.Instance.AddBlog(new Blog.Blog(club.Header, club.Body, club.Author) { Type = type, OwnedBy = new EntityReference(club) });
        }
    }
}

namespace EPiServer.Community.Club.Queries
{
    /// <summary>Selects every stored club.</summary>
    public class ClubQuery : QueryBase
    {
        protected internal override IEnumerable Execute()
        {
            return ClubHandler.Instance.Clubs.Find<ClubCollection>(c => true);
        }
    }
}

namespace EPiServer.Community.Poll
{
    public class Choice : FrameworkEntityBase
    {
        public Choice(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public int Order { get; set; }
    }

    public class ChoiceCollection : CacheableCollectionBase<Choice, ChoiceCollection> { }

    public class Poll : FrameworkEntityStatusBase
    {
        private ChoiceCollection _choices = new ChoiceCollection();
        private CategoryCollection _categories = new CategoryCollection();

        public Poll(string header, string body, IAuthor author)
        {
            Header = header;
            Body = body;
            Author = author;
            ClubID = -1;
        }

        public string Header { get; set; }
        public string Body { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsActive { get; set; }
        public IAuthor Author { get; set; }
        public ChoiceCollection Choices { get { return _choices; } }
        public CategoryCollection Categories { get { return _categories; } }
        internal int ClubID { get; set; }
    }

    public class PollCollection : CacheableCollectionBase<Poll, PollCollection> { }

    public class PollHandler : IEntityProvider
    {
        internal readonly EntityList<Poll> Polls = new EntityList<Poll>();
        private readonly EntityList<Choice> _choices = new EntityList<Choice>();

        public static readonly PollHandler Instance = new PollHandler();

        /// <summary>Stores the poll with its choices, its author and its categories.</summary>
        public Poll AddPoll(Poll poll)
        {
            Store.EnsureSaved(poll.Author);
            foreach (var category in poll.Categories)
            {
                Store.EnsureSaved(category);
            }
            foreach (var choice in poll.Choices.Where(c => c.ID == -1))
            {
                _choices.Add(choice);
            }
            return Polls.Add(poll);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return AddPoll((Poll)entity);
        }


        /// <summary>
        /// This stub always throws here instead of building a poll from the reader's current row as
        /// the library does.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }
    }
}

namespace EPiServer.Community.Poll.Queries
{
    /// <summary>Selects every stored poll.</summary>
    public class PollQuery : QueryBase
    {
        protected internal override IEnumerable Execute()
        {
            return PollHandler.Instance.Polls.Find<PollCollection>(p => true);
        }
    }
}
