/*
 * Rebuilds a poll from the named values that PollSerializer writes. Header, body and author are
 * read first because the Poll constructor needs them. The dates and the active flag are set next,
 * and the choices and categories are attached one at a time through callbacks.
 */
using System;
using System.Linq;
using EPiServer.Community.Poll;
using EPiServer.Common;
using EPiServer.Common.Categories;
using EPiServer.Common.Security;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer for polls
    /// </summary>
    public class PollDeserializer : IEntityDeserializer
    {
        /// <summary>
        /// Deserializes a entity from a deserialization context.
        /// </summary>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string header = context.RequiredValue<string>("Header");
            string body = context.RequiredValue<string>("Body");
            IAuthor author = (IAuthor)context.Deserialize("Author");

            Poll poll = new Poll(header, body, author);
            poll.StartDate = context.RequiredValue<DateTime>("StartDate");
            poll.EndDate = context.RequiredValue<DateTime>("EndDate");
            // Read with Value rather than RequiredValue, unlike the other scalar fields.
            poll.IsActive = context.Value<bool>("IsActive");
            // Each deserialized item is cast and added to the poll's own collection as it is
            // produced.
            context.DeserializeCollection("Choices", e => poll.Choices.Add((Choice)e));
            context.DeserializeCollection("Categories", category => poll.Categories.Add((ICategory)category));

            return poll;
        }
    }
}
