using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Represents a serializer of an IEntity item
    /// </summary>
    public interface IEntitySerializer
    {
        /// <summary>
        /// Serializes the entity to an ISerializationContext
        /// </summary>
        /// <param name="context">The context to serialize to</param>
        /// <param name="value">The value to serialize</param>
        void Serialize(ISerializerContext context, IEntity value);
    }
}
