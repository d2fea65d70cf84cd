/*
 * Writes a blog entry's header, body, blog and author, then its common metadata, and finally its
 * comments. Comments are fetched from the blog handler only when the entry reports any, and are
 * read in a single page sized to that count.
 */
using System;


using EPiServer.Community.Blog;
using EPiServer.Common;
using EPiServer.Common.Attributes;
using EPiServer.Common.Categories;
using EPiServer.Common.Tags;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer class for <see cref="Entry"/>
    /// </summary>
    public class BlogEntrySerializer : EntitySerializerBase, IEntitySerializer
    {
        private BlogHandler _blogHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="BlogEntrySerializer"/>.
        /// </summary>
        /// <param name="blogHandler"></param>
        public BlogEntrySerializer(BlogHandler blogHandler)
        {
            if (blogHandler == null)
            {
                throw new ArgumentNullException("blogHandler");
            }

            _blogHandler = blogHandler;
        }

        /// <summary>
        /// Serializes <paramref name="value"/> using <paramref name="context"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            Entry entry = (Entry)value;

            context.WriteNameValue("Header", entry.Header);
            context.WriteNameValue("Body", entry.Body);
            context.Serialize("Blog", entry.Blog);
            context.Serialize("Author", entry.Author);

            // Attributes, tags and categories are written by EntitySerializerBase, after the
            // entry's own fields.
            SerializeCommonMetadata(context, entry);

            int numComments = entry.NumComments;

            // With zero comments, no Comments collection is written at all.
            if (numComments > 0)
            {
                int totalInCollection;

                // Page 1 with a page size of numComments fetches every comment in one call. The
                // combined status flags include published, removed and unapproved comments.
                var comments = _blogHandler.GetEntryComments(entry, EntityStatus.Published | EntityStatus.Removed | EntityStatus.Unapproved, 1, numComments, out totalInCollection);

                context.SerializeCollection("Comments", comments);
            }
        }
    }
}
