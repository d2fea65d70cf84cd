/*
 * Writes a club's header, body, author, owner, status, news and message blogs, shared metadata and
 * every attached poll into a serializer context, and enumerates all clubs for export. The handler
 * passed to the constructor is used only to fetch polls. Club listing goes through the shared
 * query handler instead. DependOn reports the attribute and user types.
 */
using System;
using System.Collections.Generic;
using EPiServer.Common;
using EPiServer.Community.Poll;
using EPiServer.Community.Club;
using EPiServer.Community.Club.Queries;
using EPiServer.Common.Queries;

namespace EPiServer.EntityDataTransfer.Serializer
{
    public class ClubSerializer : EntitySerializerBase, IEntitySerializer, IGetEntities
    {
        private ClubHandler _clubHandler;

        public ClubSerializer(ClubHandler clubHandler)
        {
            if (clubHandler == null)
            {
                throw new ArgumentNullException("clubHandler");
            }

            _clubHandler = clubHandler;
        }

        public void Serialize(ISerializerContext context, IEntity value)
        {
            EPiServer.Community.Club.Club club = (EPiServer.Community.Club.Club)value;

            context.WriteNameValue("Header", club.Header);
            context.WriteNameValue("Body", club.Body);
            context.Serialize("Author", club.Author);
            context.Serialize("Owner", club.Owner);
            // Status is read through the framework base class and written as invariant text, so it
            // does not depend on the current culture.
            context.WriteNameValue("Status", context.ToInvariantString(((FrameworkEntityStatusBase)club).Status));
            context.Serialize("NewsBlog", club.NewsBlog);
            context.Serialize("MessageBlog", club.MessageBlog);

            SerializeCommonMetadata(context, club);

            // The first one-item page is fetched only for its out count. For example, 3 polls give
            // totalPolls 3, and the second call then fetches page 1 with size 3, so all polls
            // arrive in one page. With no polls, nothing is written for Polls.
            int totalPolls = -1;
            _clubHandler.GetClubPolls(club, 1, 1, out totalPolls);
            if (totalPolls > 0)
            {
                PollCollection polls = _clubHandler.GetClubPolls(club, 1, totalPolls, out totalPolls);
                context.SerializeCollection("Polls", polls);
            }
        }

        public IEnumerable<IEntity> GetAll()
        {
            ClubQuery query = new ClubQuery();
            // The cached result for this query is dropped first, so the export reads the current
            // clubs rather than a cached list.
            QueryHandler.Instance.RemoveQueryResultCache(query);
            ClubCollection clubs = QueryHandler.Instance.GetQueryResult<EPiServer.Community.Club.Club, ClubCollection>(query);
            // A null result yields no clubs instead of failing.
            if (clubs != null)
            {
                foreach (EPiServer.Community.Club.Club club in clubs)
                {
                    yield return club;
                }
            }
        }

        public IEnumerable<Type> DependOn()
        {
            yield return typeof(EPiServer.Common.Attributes.Attribute);
            yield return typeof(EPiServer.Common.Security.User);
        }
    }
}
