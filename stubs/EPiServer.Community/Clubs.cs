// Stand-in for the community module's club memberships, club and blog look-ups and blog access
// rights, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Cache;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;
using EPiServer.Common.Sorting;

namespace EPiServer.Community.Club
{
    public enum SecurityStatus { Open, OpenMembership, Public, Closed, Private }

    public enum MembershipType { Member, Pending, Request, Banned }

    [Flags]
    public enum MembershipApproval { Approved = 1, Unapproved = 2, All = 3 }

    public enum MembershipSortField { UserIdentity, Created }

    public enum ClubSortField { Title, Created }

    public class MembershipSortOrder : SortOrder<MembershipSortField>
    {
        public MembershipSortOrder(MembershipSortField field, SortingDirection direction) : base(field, direction) { }
    }

    public class ClubSortOrder : SortOrder<ClubSortField>
    {
        public ClubSortOrder(ClubSortField field, SortingDirection direction) : base(field, direction) { }
    }

    /// <summary>A user's membership of a club: a member, or one waiting for approval.</summary>
    public class Membership : FrameworkEntityBase
    {
        public Membership(IUser user, Club club)
        {
            User = user;
            Club = club;
            MembershipType = MembershipType.Member;
            Created = DateTime.Now;
        }

        public IUser User { get; set; }
        public Club Club { get; set; }
        public MembershipType MembershipType { get; set; }
        public DateTime Created { get; set; }
    }

    public class MembershipCollection : CacheableCollectionBase<Membership, MembershipCollection> { }

    public class MembershipTypeCriterion : CriterionBase
    {
        public MembershipType Value { get; set; }

        internal override bool Matches(object value)
        {
            bool equal = (MembershipType)value == Value;
            return Operator == ComparisonOperator.NotEquals ? !equal : equal;
        }
    }

    public class ClubCriterion : EntityCriterion
    {
        public IntegerCriterion ID { get; set; }
        public StringCriterion Header { get; set; }

        protected override IEnumerable<KeyValuePair<CriterionBase, object>> Values(object entity)
        {
            var club = (Club)entity;
            yield return new KeyValuePair<CriterionBase, object>(ID, club.ID);
            yield return new KeyValuePair<CriterionBase, object>(Header, club.Header);
        }
    }

    /// <summary>Selects the memberships whose user, club and type meet the criteria set.</summary>
    public class MembershipQuery : QueryBase
    {
        public UserCriterion User { get; set; }
        public ClubCriterion Club { get; set; }
        public MembershipTypeCriterion MembershipType { get; set; }

        protected internal override IEnumerable Execute()
        {
            return ClubHandler.Instance.Memberships.Find<MembershipCollection>(m =>
                (User == null || User.Matches(m.User)) && (Club == null || Club.Matches(m.Club)) && (MembershipType == null || MembershipType.Matches(m.MembershipType)));
        }
    }

    public partial class ClubHandler
    {
        internal readonly EntityList<Membership> Memberships = new EntityList<Membership>();

        public Club GetClub(int id)
        {
            return Clubs.Find<ClubCollection>(c => c.ID == id).FirstOrDefault();
        }

        public void UpdateClub(Club club)
        {
            Store.EnsureSaved(club.Author);
            Store.EnsureSaved(club.Owner);
            Store.EnsureSaved(club.Logotype);
            club.SaveMetadata();
            Clubs.Update(club);
        }

        public Membership AddMembership(Membership membership)
        {
            Store.EnsureSaved(membership.User);
            Memberships.Remove(m => m.User.ID == membership.User.ID && m.Club.ID == membership.Club.ID);
            return Memberships.Add(membership);
        }

        public void RemoveMembership(Membership membership)
        {
            Memberships.Remove(m => m.ID == membership.ID);
        }

        /// <summary>The club's memberships: approved ones are those of members, unapproved those waiting.</summary>
        public MembershipCollection GetMembers(Club club, MembershipApproval approval, int page, int pageSize, out int totalItems, params MembershipSortOrder[] order)
        {
            IEnumerable<Membership> members = Memberships.Find<MembershipCollection>(m => m.Club.ID == club.ID
                && ((approval & MembershipApproval.Approved) != 0 && m.MembershipType == MembershipType.Member
                    || (approval & MembershipApproval.Unapproved) != 0 && (m.MembershipType == MembershipType.Pending || m.MembershipType == MembershipType.Request)));
            foreach (var sortOrder in Enumerable.Reverse(order ?? new MembershipSortOrder[0]))
            {
                members = sortOrder.Apply(members, (m, field) => field == MembershipSortField.Created ? (IComparable)m.Created : m.User.UserName);
            }
            var list = members.ToList();
            totalItems = list.Count;
            var result = new MembershipCollection();
            result.AddRange(list.Skip((int)Math.Min(int.MaxValue, (page - 1) * (long)pageSize)).Take(pageSize));
            return result;
        }

        public ClubCollection GetClubs(EntityStatus status, ClubHideStatus hideStatus, Common.Categories.ICategory category, int page, int pageSize, out int totalItems, params ClubSortOrder[] order)
        {
            int all;
            IEnumerable<Club> clubs = GetClubs(status, hideStatus, category, 1, int.MaxValue, out all);
            foreach (var sortOrder in (order ?? new ClubSortOrder[0]).Where(o => o != null).Reverse())
            {
                clubs = sortOrder.Apply(clubs, (c, field) => field == ClubSortField.Title ? (IComparable)c.Header : c.ID);
            }
            var list = clubs.ToList();
            totalItems = list.Count;
            var result = new ClubCollection();
            result.AddRange(list.Skip((int)Math.Min(int.MaxValue, (page - 1) * (long)pageSize)).Take(pageSize));
            return result;
        }
    }

    public partial class Club
    {
        /// <summary>Who sees the club and may join it; a club is public unless made otherwise.</summary>
        public SecurityStatus SecurityStatus { get; set; } = SecurityStatus.Public;

        /// <summary>Whether the user is the club's owner or an approved member.</summary>
        public bool IsClubMember(IUser user)
        {
            return user != null && ((Owner != null && Owner.ID == user.ID)
                || ClubHandler.Instance.Memberships.Find<MembershipCollection>(m => m.Club.ID == ID && m.User.ID == user.ID && m.MembershipType == MembershipType.Member).Count > 0);
        }
    }
}

namespace EPiServer.Community.Blog
{
    public enum EntrySortField { PublishDate, CreatedDate, Header }

    public class EntrySortOrder : SortOrder<EntrySortField>
    {
        public EntrySortOrder(EntrySortField field, SortingDirection direction) : base(field, direction) { }
    }

    public partial class BlogHandler
    {
        public Blog GetBlog(int id) { return Blogs.Find<BlogCollection>(b => b.ID == id).FirstOrDefault(); }

        public Entry GetEntry(int id) { return Entries.Find<EntryCollection>(e => e.ID == id).FirstOrDefault(); }

        public EntryComment GetEntryComment(int id) { return Comments.Find<EntryCommentCollection>(c => c.ID == id).FirstOrDefault(); }

        public void RemoveEntry(Entry entry)
        {
            Comments.Remove(c => c.Entry.ID == entry.ID);
            Entries.Remove(e => e.ID == entry.ID);
        }

        public void RemoveEntryComment(EntryComment comment)
        {
            Comments.Remove(c => c.ID == comment.ID);
        }

        public EntryCollection GetEntries(Blog blog, EntryPublishState publishState, EntityStatus status, int page, int pageSize, out int totalItems, params EntrySortOrder[] order)
        {
            int all;
            IEnumerable<Entry> entries = GetEntries(blog, publishState, status, 1, int.MaxValue, out all);
            foreach (var sortOrder in Enumerable.Reverse(order ?? new EntrySortOrder[0]))
            {
                entries = sortOrder.Apply(entries, (e, field) => field == EntrySortField.Header ? (IComparable)e.Header : field == EntrySortField.PublishDate ? e.PublicationStart : e.Created);
            }
            var list = entries.ToList();
            totalItems = list.Count;
            var result = new EntryCollection();
            result.AddRange(list.Skip((int)Math.Min(int.MaxValue, (page - 1) * (long)pageSize)).Take(pageSize));
            return result;
        }
    }

    public partial class Entry : Common.Reporting.IReportableEntity
    {
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime PublicationStart { get; set; } = DateTime.Now;
    }

    public partial class EntryComment : Common.Reporting.IReportableEntity
    {
        public DateTime Created { get; set; } = DateTime.Now;
    }
}

namespace EPiServer.Community.Blog.Security
{
    /// <summary>What a user asks to do with a blog.</summary>
    public class BlogAccessRights
    {
        public bool CreateEntry { get; set; }
        public bool Modify { get; set; }
    }

    public static class BlogAccessRightsExtensions
    {
        /// <summary>
        /// The blog's own author may do everything; members of the club whose blog it is may
        /// create entries; administrators may do everything.
        /// </summary>
        public static bool HasAccessRights(this IUser user, Blog blog, BlogAccessRights rights)
        {
            if (user == null || blog == null)
            {
                return false;
            }
            var author = blog.Author as UserAuthor;
            bool owner = (author != null && author.User.ID == user.ID) || user.Groups.Any(g => g.Name == "Administrators");
            if (owner)
            {
                return true;
            }
            var club = Club.ClubHandler.Instance.Clubs.Find<Club.ClubCollection>(c => (c.NewsBlog != null && c.NewsBlog.ID == blog.ID) || (c.MessageBlog != null && c.MessageBlog.ID == blog.ID)).FirstOrDefault();
            return !rights.Modify && rights.CreateEntry && club != null && club.IsClubMember(user);
        }
    }
}
