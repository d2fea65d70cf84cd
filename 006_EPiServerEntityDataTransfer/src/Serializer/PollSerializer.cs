using System;
using System.Collections.Generic;
using EPiServer.Community.Poll.Queries;
using EPiServer.Common.Queries;
using EPiServer.Community.Poll;
using EPiServer.Common;
using EPiServer.Common.Categories;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer for polls
    /// </summary>
    public class PollSerializer : IEntitySerializer, IGetEntities
    {
        /// <summary>
        /// Serializes a specific entity into a serialization context.
        /// </summary>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            // The cast throws if the entity passed in is not a Poll. This serializer is registered
            // only for that type.
            Poll poll = (Poll)value;

            context.WriteNameValue("Header", poll.Header);
            context.WriteNameValue("Body", poll.Body);
            // Dates and booleans are written culture-invariantly so that installations with
            // different locales read them back the same way.
            context.WriteNameValue("StartDate", context.ToInvariantString(poll.StartDate));
            context.WriteNameValue("EndDate", context.ToInvariantString(poll.EndDate));
            context.WriteNameValue("IsActive", context.ToInvariantString(poll.IsActive));
            // The author is serialized as a nested entity, and its own serializer is chosen from
            // the runtime type of the author.
            context.Serialize("Author", (IEntity)poll.Author);
            // Choices and categories are each written as a named collection of child entities.
            context.SerializeCollection<Choice>("Choices", poll.Choices);
            context.SerializeCollection<ICategory>("Categories", poll.Categories);
        }

        /// <summary>
        /// Gets all entities of the type that the serializer can serialize.
        /// </summary>
        public IEnumerable<IEntity> GetAll()
        {
            PollQuery query = new PollQuery();
            // The cached result is dropped first, so the export reflects the current polls rather
            // than a stale query result.
            QueryHandler.Instance.RemoveQueryResultCache(query);
            PollCollection resultSet = QueryHandler.Instance.GetQueryResult<Poll, PollCollection>(query);
            // A null result yields an empty sequence instead of throwing.
            if (resultSet != null)
            {
                foreach (Poll poll in resultSet)
                {
                    yield return poll;
                }
            }
        }

        /// <summary>
        /// Gets all other serializers that the serializer is dependent on. 
        /// </summary>
        public IEnumerable<Type> DependOn()
        {
            // Declares no dependencies on other serializers.
            yield break;
        }
    }
}
