using System;

using EPiServer.Community.Blog;
using EPiServer.Common;
using EPiServer.EntityDataTransfer.Transfer;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="Blog"/>
    /// </summary>
    public class BlogDeserializer : EntityDeserializerBase, IEntityDeserializer, IEntityCommand
    {
        private BlogHandler _blogHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="BlogDeserializer"/>.
        /// </summary>
        /// <param name="blogHandler"></param>
        public BlogDeserializer(BlogHandler blogHandler)
        {
            if (blogHandler == null)
            {
                throw new ArgumentNullException("blogHandler");
            }

            _blogHandler = blogHandler;
        }

        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="Blog"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string header = context.RequiredValue<string>("Header");
            string body = context.RequiredValue<string>("Body");

            // The author is resolved before the blog is built, because a new blog needs it in its
            // constructor.
            var author = (IAuthor)context.Deserialize("Author");

            // Update if available, otherwise create a new blog.
            var blog = context.CurrentTarget as Blog ?? new Blog(header, body, author);
            // Save to ensure the blog is available to reference.
            blog = (Blog)((ICloneable)context.SaveEntity(blog, originalId)).Clone();

            // Header, body and author are set again because a reused target blog still holds its
            // old values.
            blog.Header = header;
            blog.Body = body;
            blog.Author = author;
            blog.Status = context.RequiredValue<EntityStatus>("Status");

            // Metadata is applied after the save, since attributes and tags need a stored entity.
            DeserializeCommonMetadata(context, blog, author);

            _blogHandler.UpdateBlog(blog);

            // Entries are read with an empty handler, so each entry is only deserialized here; the
            // blog itself keeps no reference to it.
            context.DeserializeCollection("Entries", entity =>
            {
            });

            return blog;
        }


        #region IEntityCommand Members

        /// <summary>
        /// Carried out on certain <see cref="IEntityCommand">commands</see>.
        /// </summary>
        /// <param name="context">Context holding data used to execute command.</param>
        public void ExecuteCommand(IDeserializerContext context)
        {
            var command = context.RequiredValue<string>("Command");

            switch (command)
            {
                case "Delete":
                    // Deleting works by blog type, and every blog of that type is removed.
                    var blogType = context.RequiredValue <BlogType>("BlogType");

                    // Remove all blogs for this type :-(
                    int totalCount = 0;
                    // Page 1 with int.MaxValue as page size fetches every blog in a single call.
                    var blogs = _blogHandler.GetBlogs(blogType, null, 1, int.MaxValue, out totalCount);

                    foreach (var blog in blogs)
                    {
                        _blogHandler.RemoveBlog(blog);
                    }
                    break;
            }
        }

        #endregion
    }
}
