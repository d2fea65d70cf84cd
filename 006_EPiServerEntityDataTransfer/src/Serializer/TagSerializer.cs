using EPiServer.Common;
using EPiServer.Common.Tags;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Represents a serializer for a tag
    /// </summary>
    public class TagSerializer : IEntitySerializer
    {
        /// <summary>
        /// Serializes a tag
        /// </summary>
        /// <param name="context">The context to serialize to</param>
        /// <param name="value">The value to serialize</param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            Tag tag = (Tag)value;
            // Only the name is written, and the name alone is what TagDeserializer uses to find or
            // create the tag.
            context.WriteNameValue("Name", tag.Name);
        }
    }
}
