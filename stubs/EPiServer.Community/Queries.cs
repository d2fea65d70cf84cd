// Stand-in for the community module's criteria queries (EPiServer.Common.Queries and the criteria of
// users, clubs and memberships): a query holds criteria on the entity's fields, and a group joins
// criteria with AND / OR; the query handler selects the stored entities that meet them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EPiServer.Common.Queries
{
    /// <summary>
    /// Decides in memory whether one entity meets a query: EntityCriterion.Matches takes from the
    /// derived class, such as UserCriterion, each criterion property paired with the entity's field
    /// value, skips properties left null, and requires every added group and every criterion
    /// outside the groups to match. A group folds its criteria left to right with no precedence, so
    /// A OR B AND C means (A OR B) AND C, and an empty group is true. A group criterion that is
    /// none of the entity's properties counts as met, and a null entity never matches.
    /// </summary>
    public enum LogicalOperator { And, Or }
    public enum ComparisonOperator { Equals, NotEquals, GreaterThan, LessThan }
    public enum WildCardType { None, Leading, Trailing, Both, Wildcard }

    /// <summary>A condition on one value of an entity.</summary>
    public abstract class CriterionBase
    {
        public ComparisonOperator Operator { get; set; }
        internal abstract bool Matches(object value);
    }

    public class StringCriterion : CriterionBase
    {
        public string Value { get; set; }
        public WildCardType WildCardType { get; set; }

        /// <summary>Equal text, ignoring case; with wild cards the value may stand anywhere (Wildcard, Both), first (Trailing) or last (Leading).</summary>
        internal override bool Matches(object value)
        {
            string text = value as string ?? string.Empty;
            string wanted = Value ?? string.Empty;
            bool match;
            switch (WildCardType)
            {
                case WildCardType.Wildcard:
                case WildCardType.Both:
                    match = text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
                    break;
                case WildCardType.Trailing:
                    match = text.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
                    break;
                case WildCardType.Leading:
                    match = text.EndsWith(wanted, StringComparison.OrdinalIgnoreCase);
                    break;
                default:
                    match = string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase);
                    break;
            }
            return Operator == ComparisonOperator.NotEquals ? !match : match;
        }
    }

    public class IntegerCriterion : CriterionBase
    {
        public int Value { get; set; }

        internal override bool Matches(object value)
        {
            int number = Convert.ToInt32(value);
            switch (Operator)
            {
                case ComparisonOperator.NotEquals: return number != Value;
                case ComparisonOperator.GreaterThan: return number > Value;
                case ComparisonOperator.LessThan: return number < Value;
                default: return number == Value;
            }
        }
    }

    /// <summary>Criteria joined left to right with AND or OR.</summary>
    public class CriteriaGroup
    {
        private readonly List<KeyValuePair<LogicalOperator, CriterionBase>> _criteria = new List<KeyValuePair<LogicalOperator, CriterionBase>>();

        public void AddCriterion(CriterionBase criterion) { AddCriterion(LogicalOperator.And, criterion); }

        public void AddCriterion(LogicalOperator logicalOperator, CriterionBase criterion)
        {
            _criteria.Add(new KeyValuePair<LogicalOperator, CriterionBase>(logicalOperator, criterion));
        }

        internal bool Matches(Func<CriterionBase, bool> test)
        {
            bool result = true;
            for (int i = 0; i < _criteria.Count; i++)
            {
                bool match = test(_criteria[i].Value);
                result = i == 0 ? match : _criteria[i].Key == LogicalOperator.Or ? result || match : result && match;
            }
            return result;
        }
    }

    /// <summary>Criteria on the fields of one kind of entity; the criteria set and the groups added must all be met.</summary>
    public abstract class EntityCriterion
    {
        private readonly List<CriteriaGroup> _groups = new List<CriteriaGroup>();

        public void AddCriteriaGroup(CriteriaGroup group) { _groups.Add(group); }

        /// <summary>The entity's value for each criterion object that this criterion holds.</summary>
        protected abstract IEnumerable<KeyValuePair<CriterionBase, object>> Values(object entity);

        internal bool Matches(object entity)
        {
            if (entity == null)
            {
                return false;
            }
            var values = Values(entity).ToList();
            Func<CriterionBase, bool> test = c => values.Where(v => ReferenceEquals(v.Key, c)).Select(v => c.Matches(v.Value)).DefaultIfEmpty(true).First();
            bool inGroups = _groups.All(g => g.Matches(test));
            var loose = values.Where(v => v.Key != null && !_groups.Any(g => GroupHolds(g, v.Key)));
            return inGroups && loose.All(v => v.Key.Matches(v.Value));
        }

        private static bool GroupHolds(CriteriaGroup group, CriterionBase criterion)
        {
            bool found = false;
            group.Matches(c => { found |= ReferenceEquals(c, criterion); return true; });
            return found;
        }
    }
}

namespace EPiServer.Common.Security
{
    using EPiServer.Common.Queries;

    public class UserCriterion : EntityCriterion
    {
        public IntegerCriterion ID { get; set; }
        public StringCriterion Alias { get; set; }
        public StringCriterion UserName { get; set; }
        public StringCriterion EMail { get; set; }
        public StringCriterion GivenName { get; set; }
        public StringCriterion SurName { get; set; }

        protected override IEnumerable<KeyValuePair<CriterionBase, object>> Values(object entity)
        {
            var user = (IUser)entity;
            yield return new KeyValuePair<CriterionBase, object>(ID, user.ID);
            yield return new KeyValuePair<CriterionBase, object>(Alias, user.Alias);
            yield return new KeyValuePair<CriterionBase, object>(UserName, user.UserName);
            yield return new KeyValuePair<CriterionBase, object>(EMail, user.EMail);
            yield return new KeyValuePair<CriterionBase, object>(GivenName, user.GivenName);
            yield return new KeyValuePair<CriterionBase, object>(SurName, user.SurName);
        }
    }
}
