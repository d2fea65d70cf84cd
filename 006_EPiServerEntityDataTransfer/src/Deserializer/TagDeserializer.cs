using System;
using EPiServer.Common;
using EPiServer.Common.Tags;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Represents a deserializer for a tag
    /// </summary>
    public class TagDeserializer : IEntityDeserializer
    {
        private TagHandler _tagHandler;

        /// <summary>
        /// Initializes a new instance of TagDeserializer
        /// </summary>
        /// <param name="tagHandler">An instance of the EPiServer.Common.Tags.TagHandler</param>
        public TagDeserializer(TagHandler tagHandler)
        {
            if (tagHandler == null)
            {
                throw new ArgumentNullException("tagHandler");
            }

            _tagHandler = tagHandler;
        }

        /// <summary>
        /// Deserializes an Tag from an IDeserializerContext
        /// </summary>
        /// <param name="context">The context to deserialize from</param>
        /// <returns>An EPiServer.Common.IEntity</returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string name = context.RequiredValue<string>("Name");
            // An existing tag with the same name is reused; otherwise a new, unsaved Tag is
            // returned. The original id is not used for matching.
            Tag tag = _tagHandler.GetTag(name);
            
            return (tag != null ? tag : new Tag(name));
        }
    }
}
