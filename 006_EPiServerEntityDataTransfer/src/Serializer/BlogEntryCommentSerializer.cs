using EPiServer.Community.Blog;
using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer class for <see cref="EntryComment"/>
    /// </summary>
    public class BlogEntryCommentSerializer : IEntitySerializer
    {
        /// <summary>
        /// Serializes <paramref name="value"/> using <paramref name="context"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            EntryComment comment = (EntryComment)value;

            context.WriteNameValue("Body", comment.Body);
            context.WriteNameValue("Header", comment.Header);
            // The entry and author are written as nested entities, so the comment can be linked
            // again when it is read back.
            context.Serialize("Entry", comment.Entry);
            context.Serialize("Author", comment.Author);
        }
    }
}
