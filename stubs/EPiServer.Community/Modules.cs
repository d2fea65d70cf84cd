// Stand-in for more of the community module: sorting, comments on any entity, abuse reports,
// visit counts, club memberships, and the look-ups by id that the demo site uses; in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common.Cache;
using EPiServer.Common.Data;
using EPiServer.Common.Security;
using EPiServer.Common.Sorting;

namespace EPiServer.Common.Sorting
{
    public enum SortingDirection { Ascending, Descending }

    /// <summary>A field to sort by and its direction.</summary>
    public abstract class SortOrder<TField>
    {
        protected SortOrder(TField field, SortingDirection direction)
        {
            Field = field;
            Direction = direction;
        }

        public TField Field { get; private set; }
        public SortingDirection Direction { get; private set; }

        /// <summary>The items in this order, by the value that the field gives each.</summary>
        internal IEnumerable<T> Apply<T>(IEnumerable<T> items, Func<T, TField, IComparable> value)
        {
            return Direction == SortingDirection.Ascending ? items.OrderBy(i => value(i, Field)) : items.OrderByDescending(i => value(i, Field));
        }
    }
}

namespace EPiServer.Common.Comments
{
    public interface IComment : Reporting.IReportableEntity
    {
        EntityReference CommentedEntity { get; }
        string Header { get; }
        string Body { get; }
        IAuthor Author { get; }
        DateTime Created { get; }
        EntityStatus Status { get; }
    }

    /// <summary>A comment on any entity (a page entity, say).</summary>
    public class Comment : FrameworkEntityStatusBase, IComment, Reporting.IReportableEntity
    {
        public Comment(IEntity commentedEntity, string header, string body, IAuthor author)
        {
            CommentedEntity = new EntityReference(commentedEntity);
            Header = header;
            Body = body;
            Author = author;
            Created = DateTime.Now;
        }

        public EntityReference CommentedEntity { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public IAuthor Author { get; set; }
        public DateTime Created { get; set; }
    }

    public class CommentCollection : CacheableCollectionBase<IComment, CommentCollection> { }

    public enum CommentSortField { Created, DateCreated, Header }

    public class CommentSortOrder : SortOrder<CommentSortField>
    {
        public CommentSortOrder(CommentSortField field, SortingDirection direction) : base(field, direction) { }
    }

    public class CommentHandler : IEntityProvider
    {
        private readonly EntityList<IComment> _comments = new EntityList<IComment>();

        public static readonly CommentHandler Instance = new CommentHandler();

        public IComment AddComment(IComment comment)
        {
            Store.EnsureSaved(comment.Author);
            return _comments.Add(comment);
        }

        public void RemoveComment(IComment comment)
        {
            _comments.Remove(c => c.ID == comment.ID);
        }

        public IComment GetComment(int id)
        {
            return _comments.Find<CommentCollection>(c => c.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// The comments on the entity (of its type and id) with the statuses, created between the
        /// two dates; an author, when given, narrows them to his.
        /// </summary>
        public CommentCollection GetComments(IEntity entity, IAuthor author, DateTime createdFrom, DateTime createdTo, EntityStatus status, int page, int pageSize, out int totalItems, params CommentSortOrder[] order)
        {
            var all = _comments.Find<CommentCollection>(c => c.CommentedEntity != null && c.CommentedEntity.Entity.GetType() == entity.GetType() && c.CommentedEntity.Entity.ID == entity.ID
                && (c.Status & status) != 0 && c.Created >= createdFrom && c.Created <= createdTo && (author == null || (c.Author != null && c.Author.ID == author.ID)));
            IEnumerable<IComment> sorted = all;
            foreach (var sortOrder in Enumerable.Reverse(order ?? new CommentSortOrder[0]))
            {
                sorted = sortOrder.Apply(sorted, (c, field) => field == CommentSortField.Header ? (IComparable)c.Header : c.Created);
            }
            var list = sorted.ToList();
            totalItems = list.Count;
            var result = new CommentCollection();
            result.AddRange(list.Skip((int)Math.Min(int.MaxValue, (page - 1) * (long)pageSize)).Take(pageSize));
            return result;
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return AddComment((IComment)entity);
        }


        /// <summary>
        /// The real handler builds a comment from the current row of the data reader it is given;
        /// this stub always throws NotSupportedException, because its comments are kept only in
        /// memory.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }
    }
}

namespace EPiServer.Common.Reporting
{
    /// <summary>An entity that visitors can report as inappropriate.</summary>
    public interface IReportableEntity : IEntity { }

    /// <summary>A visitor's report of an entity, with his reason.</summary>
    public class Report : FrameworkEntityStatusBase
    {
        public Report() { }

        public Report(IReportableEntity reportedEntity, IAuthor author, string description)
        {
            ReportedEntity = reportedEntity;
            Author = author;
            Description = description;
            Created = DateTime.Now;
        }

        public IReportableEntity ReportedEntity { get; set; }
        public IAuthor Author { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }

        /// <summary>The address at which the reported entity was seen.</summary>
        public string Url { get; set; }
    }

    public class ReportCollection : CacheableCollectionBase<Report, ReportCollection> { }

    public class ReportHandler
    {
        private readonly EntityList<Report> _reports = new EntityList<Report>();

        public static readonly ReportHandler Instance = new ReportHandler();

        public Report AddReport(Report report)
        {
            Store.EnsureSaved(report.Author);
            return _reports.Add(report);
        }

        /// <summary>The reports made about the entity.</summary>
        public ReportCollection GetReports(IReportableEntity entity)
        {
            return _reports.Find<ReportCollection>(r => r.ReportedEntity != null && r.ReportedEntity.GetType() == entity.GetType() && r.ReportedEntity.ID == entity.ID);
        }
    }
}

namespace EPiServer.Common.Visits
{
    /// <summary>Counts visits to entities.</summary>
    public class VisitHandler
    {
        private Dictionary<string, int> Visits { get { return Store.Get<Dictionary<string, int>>("Visits"); } }

        public static readonly VisitHandler Instance = new VisitHandler();

        private static string Key(IEntity entity) { return entity.GetType().FullName + ":" + entity.ID; }

        public void AddVisit(IEntity entity)
        {
            lock (Store.Sync)
            {
                int count;
                Visits.TryGetValue(Key(entity), out count);
                Visits[Key(entity)] = count + 1;
                Store.Save();
            }
        }

        public int GetNumVisits(IEntity entity)
        {
            lock (Store.Sync)
            {
                int count;
                return Visits.TryGetValue(Key(entity), out count) ? count : 0;
            }
        }
    }
}
