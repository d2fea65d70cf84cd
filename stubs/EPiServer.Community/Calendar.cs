// Stand-in for the community module's calendars and news feeds (EPiServer.Community.Calendar and
// .NewsFeed), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Cache;
using EPiServer.Common.Data;
using EPiServer.Common.Security;
using EPiServer.Common.Sorting;

namespace EPiServer.Community.Calendar
{
    public class Calendar : FrameworkEntityBase
    {
        public Calendar(string name, EntityReference ownedBy)
        {
            Name = name;
            OwnedBy = ownedBy;
        }

        public string Name { get; set; }
        public EntityReference OwnedBy { get; set; }
    }

    public class Event : ExtendableEntityBase
    {
        public Event(Calendar calendar, string header, string body, IAuthor author, DateTime startDate, DateTime endDate, string arrangerName, string place)
        {
            Calendar = calendar;
            Header = header;
            Body = body;
            Author = author;
            StartDate = startDate;
            EndDate = endDate;
            ArrangerName = arrangerName;
            Place = place;
        }

        public Calendar Calendar { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public IAuthor Author { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ArrangerName { get; set; }
        public string Place { get; set; }
        public DateTime RegistrationStartDate { get; set; }
        public DateTime RegistrationEndDate { get; set; }
        public bool Published { get; set; }
        public bool Hidden { get; set; }
        public int MaxNumRegistrations { get; set; }
        public Club.SecurityStatus SecurityStatus { get; set; }

        public int NumRegistrations
        {
            get { return CalendarHandler.Instance.Registrations.Find<RegistrationCollection>(r => r.Event.ID == ID).Count; }
        }
    }

    public class EventCollection : CacheableCollectionBase<Event, EventCollection> { }

    /// <summary>Public events are those published and not hidden.</summary>
    [Flags]
    public enum EventPublishState { Public = 1, NotPublic = 2 }

    public enum EventSortField { StartDate }

    public class EventSortOrder : SortOrder<EventSortField>
    {
        public EventSortOrder(EventSortField field, SortingDirection direction) : base(field, direction) { }
    }

    /// <summary>An author's registration for an event.</summary>
    public class Registration : FrameworkEntityBase
    {
        public Registration(Event evt, IAuthor author)
        {
            Event = evt;
            Author = author;
            Created = DateTime.Now;
        }

        public Event Event { get; set; }
        public IAuthor Author { get; set; }
        public DateTime Created { get; set; }
    }

    public class RegistrationCollection : CacheableCollectionBase<Registration, RegistrationCollection> { }

    public class CalendarHandler : IEntityProvider
    {
        private readonly EntityList<Calendar> _calendars = new EntityList<Calendar>();
        private readonly EntityList<Event> _events = new EntityList<Event>();
        internal readonly EntityList<Registration> Registrations = new EntityList<Registration>();

        public static readonly CalendarHandler Instance = new CalendarHandler();

        public Calendar AddCalendar(Calendar calendar)
        {
            return _calendars.Add(calendar);
        }

        public Event AddEvent(Event evt)
        {
            Store.EnsureSaved(evt.Calendar);
            Store.EnsureSaved(evt.Author);
            evt.SaveMetadata();
            return _events.Add(evt);
        }

        public void UpdateEvent(Event evt)
        {
            evt.SaveMetadata();
            _events.Update(evt);
        }

        /// <summary>Removes the event with its registrations.</summary>
        public void RemoveEvent(Event evt)
        {
            Registrations.Remove(r => r.Event.ID == evt.ID);
            _events.Remove(e => e.ID == evt.ID);
        }

        public Event GetEvent(int id)
        {
            return _events.Find<EventCollection>(e => e.ID == id).FirstOrDefault();
        }

        public EventCollection GetEvents(Calendar calendar, EventPublishState publishState, int page, int pageSize, params EventSortOrder[] order)
        {
            IEnumerable<Event> events = _events.Find<EventCollection>(e => e.Calendar.ID == calendar.ID
                && (publishState & (e.Published && !e.Hidden ? EventPublishState.Public : EventPublishState.NotPublic)) != 0);
            foreach (var sortOrder in Enumerable.Reverse(order ?? new EventSortOrder[0]))
            {
                events = sortOrder.Apply(events, (e, field) => e.StartDate);
            }
            var result = new EventCollection();
            result.AddRange(events.Skip((int)Math.Min(int.MaxValue, (page - 1) * (long)pageSize)).Take(pageSize));
            return result;
        }

        /// <summary>Stores the registration; refused when the event is full or its author is registered already.</summary>
        public Registration AddRegistration(Registration registration)
        {
            var evt = registration.Event;
            if (evt.NumRegistrations >= evt.MaxNumRegistrations)
            {
                throw new InvalidOperationException("The event is full.");
            }
            Store.EnsureSaved(registration.Author);
            if (GetRegistrations(evt).Any(r => SameUser(r.Author, registration.Author)))
            {
                throw new InvalidOperationException("The author is registered for the event already.");
            }
            return Registrations.Add(registration);
        }

        public RegistrationCollection GetRegistrations(Event evt)
        {
            return Registrations.Find<RegistrationCollection>(r => r.Event.ID == evt.ID);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            if (entity is Registration)
            {
                return AddRegistration((Registration)entity);
            }
            return entity is Event ? (IEntity)AddEvent((Event)entity) : AddCalendar((Calendar)entity);
        }

        /// <summary>
        /// In this stub every call throws NotSupportedException, unlike the EPiServer Common
        /// providers, which build the entity from the reader's current row.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }

        private static bool SameUser(IAuthor a, IAuthor b)
        {
            var ua = a as UserAuthor;
            var ub = b as UserAuthor;
            return ua != null && ub != null ? ua.User.ID == ub.User.ID : a.ID == b.ID;
        }
    }
}

namespace EPiServer.Community.NewsFeed
{
    [Flags]
    public enum NewsFeedActionCapability
    {
        LoginName = 1,
        MiniFeed = 2,
        NewsFeed = 4,
        PublishInMemberFeed = 8,
        PublishInClubFeed = 16
    }

    /// <summary>What a story tells was done (by its name) and where it may be shown.</summary>
    public class NewsFeedAction
    {
        public NewsFeedAction(string name, NewsFeedActionCapability capabilities)
        {
            Name = name;
            Capabilities = capabilities;
        }

        public string Name { get; private set; }
        public NewsFeedActionCapability Capabilities { get; private set; }
    }

    /// <summary>A story: an actor did an action on a target, with related entities.</summary>
    public class NewsFeedStory : FrameworkEntityBase
    {
        public NewsFeedStory(NewsFeedAction action, IAuthor actor, EntityCollection relatedEntities, IEntity target)
        {
            Action = action;
            Actor = actor;
            RelatedEntities = relatedEntities ?? new EntityCollection();
            Target = target;
            Created = DateTime.Now;
        }

        public NewsFeedAction Action { get; private set; }
        public IAuthor Actor { get; private set; }
        public EntityCollection RelatedEntities { get; private set; }
        public IEntity Target { get; private set; }
        public DateTime Created { get; private set; }
    }

    public enum NewsFeedType { Public, User, Member }

    /// <summary>One of a user's feeds, holding the stories published in it, newest first.</summary>
    public class NewsFeed : FrameworkEntityBase
    {
        internal readonly List<NewsFeedStory> Stories = new List<NewsFeedStory>();

        internal NewsFeed(IUser user, NewsFeedType type)
        {
            User = user;
            Type = type;
        }

        public IUser User { get; private set; }
        public NewsFeedType Type { get; private set; }
    }

    public class NewsFeedHandler
    {
        private readonly EntityList<NewsFeedStory> _stories = new EntityList<NewsFeedStory>();
        private readonly EntityList<NewsFeed> _feeds = new EntityList<NewsFeed>();

        public static readonly NewsFeedHandler Instance = new NewsFeedHandler();

        public NewsFeedStory AddStory(NewsFeedStory story)
        {
            Store.EnsureSaved(story.Actor);
            return _stories.Add(story);
        }

        /// <summary>The user's feed of that type, made when first asked for; null for no user or one not stored.</summary>
        public NewsFeed GetNewsFeedByUser(IUser user, NewsFeedType type)
        {
            if (user == null || user.ID <= 0)
            {
                return null;
            }
            lock (_feeds)
            {
                return _feeds.Find<List<NewsFeed>>(f => f.User.ID == user.ID && f.Type == type).FirstOrDefault() ?? _feeds.Add(new NewsFeed(user, type));
            }
        }

        /// <summary>Puts the stored story at the top of the feed.</summary>
        public void PublishStory(NewsFeed feed, NewsFeedStory story)
        {
            if (story.ID <= 0)
            {
                throw new ArgumentException("The story has not been stored yet.", "story");
            }
            lock (Store.Sync)
            {
                feed.Stories.Insert(0, story);
                Store.Save();
            }
        }
    }
}
