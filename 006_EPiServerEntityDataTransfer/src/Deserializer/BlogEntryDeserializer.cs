using System;

using EPiServer.Common;
using EPiServer.Community.Blog;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="Entry"/>
    /// </summary>
    public class BlogEntryDeserializer : EntityDeserializerBase, IEntityDeserializer
    {
        private BlogHandler _blogHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="BlogEntryDeserializer"/>.
        /// </summary>
        /// <param name="blogHandler"></param>
        public BlogEntryDeserializer(BlogHandler blogHandler)
        {
            if (blogHandler == null)
            {
                throw new ArgumentNullException("blogHandler");
            }

            _blogHandler = blogHandler;
        }

        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="Entry"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string header = context.RequiredValue<string>("Header");
            string body = context.RequiredValue<string>("Body");
            var author = (IAuthor)context.Deserialize("Author");
            // The blog must already be resolvable, since the entry's constructor needs it.
            var blog = (Blog)context.Deserialize("Blog");

            var entry = new Entry(blog, header, body, author);
            // The entry is saved before its metadata and comments, so both have a stored entry to
            // attach to.
            entry = (Entry)((ICloneable)context.SaveEntity(entry, originalId)).Clone();

            DeserializeCommonMetadata(context, entry, author);

            // A second update stores the metadata set after the first save.
            _blogHandler.UpdateEntry(entry);
            DeserializeBlogEntryComments(context);

            return entry;
        }

        private void DeserializeBlogEntryComments(IDeserializerContext context)
        {
            context.DeserializeCollection("Comments", com =>
            {
                // Comments are added through the handler one at a time, as each one is read.
                _blogHandler.AddEntryComment((EntryComment)com);
            });
        }
    }
}
