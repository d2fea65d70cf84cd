/*
 * Writes a blog's header, body, status, author and shared metadata, then its entries, and lists
 * the blogs returned by an uncached query for export. DependOn names the attribute, user and club
 * types as the blog export's dependencies.
 */
using System.Collections.Generic;
using EPiServer.Community.Blog;
using EPiServer.Common;
using EPiServer.Common.Cache;
using EPiServer.Common.Queries;
using EPiServer.Community.Blog.Queries;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Receives a EPiServer <see cref="Blog"/> and serializes the data from it.
    /// </summary>
    public class BlogSerializer : EntitySerializerBase, IEntitySerializer, IGetEntities
    {
        private BlogHandler _blogHandler;

        /// <summary>
        /// Creates a new instance of the deserializer. 
        /// </summary>
        /// <param name="blogHandler"></param>
        public BlogSerializer(BlogHandler blogHandler)
        {
            if (blogHandler == null)
            {
                throw new System.ArgumentNullException("blogHandler");
            }

            _blogHandler = blogHandler;
        }

        /// <see cref="IEntitySerializer.Serialize"/>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            var blog = (Blog)value;

            context.WriteNameValue("Header", blog.Header);
            context.WriteNameValue("Body", blog.Body);
            context.WriteNameValue("Status", context.ToInvariantString(blog.Status));

            context.Serialize("Author", (IEntity)blog.Author);

            SerializeCommonMetadata(context, blog); 

            int entryCount = blog.NumEntries;
            // NumEntries both gates and sizes the fetch: with 0 no Entries collection is written
            // at all; with 12, the fetch passes 1 and 12 as its paging arguments.
            if (entryCount > 0)
            {
                int totalNumEntries = 0;

                // Both publish states are combined with approved, pending and rejected statuses,
                // so entries are fetched in any of these states.
                EntryCollection entries = _blogHandler.GetEntries(
                    blog,
                    EntryPublishState.Published | EntryPublishState.Unpublished,
                    EntityStatus.Approved | EntityStatus.Pending | EntityStatus.Rejected,
                    1,
                    entryCount,
                    out totalNumEntries);

                context.SerializeCollection("Entries", entries);
            }
        }

        /// <see cref="IGetEntities.GetAll"/>
        public IEnumerable<IEntity> GetAll()
        {
            var query = new BlogQuery() ;
            // The cached result for this query is removed first, so the enumeration reflects
            // current data rather than a stale cached list; a null result yields no blogs.
            QueryHandler.Instance.RemoveQueryResultCache(query);
            var blogs = QueryHandler.Instance.GetQueryResult<Blog, BlogCollection>(query);
            if (blogs != null)
            {
                foreach (var blog in blogs)
                {
                    yield return blog;
                }
            }
        }

        /// <see cref="IGetEntities.DependOn"/>
        public IEnumerable<System.Type> DependOn()
        {
            yield return typeof(Common.Attributes.Attribute);
            yield return typeof(Common.Security.User);
            yield return typeof(EPiServer.Community.Club.Club);
        }
    }
}
