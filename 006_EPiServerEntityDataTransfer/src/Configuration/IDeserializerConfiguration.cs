using EPiServer.EntityDataTransfer.Deserializer;

namespace EPiServer.EntityDataTransfer.Configuration
{
    /// <summary>
    /// Represents the configuration which holds deserializers for entities
    /// </summary>
    public interface IDeserializerConfiguration
    {
        /// <summary>
        /// Adds a deserializer to the configuration
        /// </summary>
        /// <param name="entityName">The name of the entity</param>
        /// <param name="deserializer">The deserializer to use</param>
        void AddDeserializer(string entityName, IEntityDeserializer deserializer);

        /// <summary>
        /// Removes a deserializer from the configuration
        /// </summary>
        /// <param name="entityName">The name of the entity registred for the deserializer</param>
        void RemoveDeserializer(string entityName);

        /// <summary>
        /// Clears all deserializers from the configuration
        /// </summary>
        void ClearDeserializers();

        /// <summary>
        /// Gets a deserializer based on the passed entity
        /// </summary>
        /// <param name="entityName">The name of the entity registered for the deserializer</param>
        /// <returns>The deserializer</returns>
        IEntityDeserializer GetDeserializer(string entityName);
    }
}
