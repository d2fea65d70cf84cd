using System;

using EPiServer.Community.Blog;
using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="EntryComment"/>
    /// </summary>
    public class BlogEntryCommentDeserializer : IEntityDeserializer
    {
        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="EntryComment"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string header = context.RequiredValue<string>("Header");
            string body = context.RequiredValue<string>("Body");
            var entry = (Entry)context.Deserialize("Entry");
            var author = (IAuthor)context.Deserialize("Author");

            // A new comment is always created; existing comments are never looked up.
            var entryComment = new EntryComment(entry, header, body, author);

            // The comment is published under its original id, making it available to the entry
            // deserializer that adds it.
            context.PublishEntity(entryComment, originalId);

            return entryComment;
        }
    }
}
