using System;
using System.Collections.Generic;

namespace EPiServer.EntityDataTransfer.Configuration
{
    /// <summary>
    /// Represents the configuration which holds information about serializers for entities
    /// </summary>
    public interface ISerializerConfiguration
    {
        /// <summary>
        /// Adds a serializer to the configuration
        /// </summary>
        /// <param name="entityType">The type of the entity</param>
        /// <param name="serializerInfo">Information about the serializer</param>
        void AddSerializer(Type entityType, EntitySerializerInfo serializerInfo);

        /// <summary>
        /// Removes a serializer from the configuration
        /// </summary>
        /// <param name="entityType">The type of the entity registered for the serializer</param>
        void RemoveSerializer(Type entityType);

        /// <summary>
        /// Clears all serializers from the configuration
        /// </summary>
        void ClearSerializers();

        /// <summary>
        /// Gets a serializer based on the passed entity
        /// </summary>
        /// <param name="entityType">The type of the entity registered for the serializer</param>
        /// <returns>Information about the serializer</returns>
        EntitySerializerInfo GetSerializer(Type entityType);

        /// <summary>
        /// Get a list of the entities that are supported by the serializer configuration by entity name
        /// </summary>
        IEnumerable<Type> SupportedEntities { get; }
    }
}
