using System;
using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Represents a deserializer of an IEntity item
    /// </summary>
    public interface IEntityDeserializer
    {
        /// <summary>
        /// Deserializes the entity from an IDeserializerContext
        /// </summary>
        /// <param name="context">The context to deserialize from</param>
        /// <returns>An IEntity</returns>
        IEntity Deserialize(IDeserializerContext context, Guid originalId);
    }
}
