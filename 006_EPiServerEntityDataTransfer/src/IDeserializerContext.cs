using System;
using EPiServer.Common;

namespace EPiServer.EntityDataTransfer
{
    /// <summary>
    /// The interface for the deserializer context
    /// </summary>
    public interface IDeserializerContext
    {
        /// <summary>
        /// Deserializes an entity
        /// </summary>
        /// <param name="entityName">The name of the element to deserialize</param>
        /// <returns>The deserialized entity</returns>
        IEntity Deserialize(string entityName);

        /// <summary>
        /// Deserializes into an entity
        /// </summary>
        /// <param name="entityName">Name of the element</param>
        /// <param name="targetEntity">The entity to deserialize into</param>
        /// <returns>The same entity as the target one which is passed in</returns>
        IEntity DeserializeInto(string entityName, IEntity targetEntity);

        /// <summary>
        /// Gets the current target that can referenced by "." epxression, 
        /// ex.
        /// 
        /// If the current item has a target of "Categories", can be 
        /// deserialized into with the ".".
        /// </summary>
        IEntity CurrentTarget { get; }

        /// <summary>
        /// Deserializes a collection
        /// </summary>
        /// <param name="collectionName">Name of the collection</param>
        /// <param name="actOnEntity">
        /// The action to intendf for each deserialized item in the collection, the parameter is the item just added which has be deserialized from the collection.
        /// </param>
        void DeserializeCollection(string collectionName, Action<IEntity> actOnEntity);

        /// <summary>
        /// Deserializes a collection but "do't touch" the value got por the current collection item
        /// </summary>
        /// <param name="collectionName">Name of the collection</param>
        /// <param name="actOnCollectionItem">action to intendf for each deserialized item in the collection</param>
        void DeserializeCollection(string collectionName, Action actOnCollectionItem);

        /// <summary>
        /// Saves an entity to the database
        /// </summary>
        /// <param name="entity">The entity to save</param>
        IEntity SaveEntity(IEntity entity, Guid originalId);

        /// <summary>
        /// Publish an entity in the underlying database
        /// </summary>
        /// <param name="entity">The entity to publish</param>
        void PublishEntity(IEntity entity, Guid originalId);

        /// <summary>
        /// Import data according to specified serializer configuration to the underlying stream
        /// </summary>
        void Import();

        /// <summary>
        /// Get a value from the invasive type, without replacing hard-links from Id to object, object does not exists
        /// </summary>
        /// <typeparam name="T">The type of the value to get</typeparam>
        /// <param name="name">Name of the value</param>
        /// <returns>Specified value</returns>
        T RequiredValue<T>(string name);

        /// <summary>
        /// Get a value from the invasive type
        /// </summary>
        /// <typeparam name="T">The type of the value to get</typeparam>
        /// <param name="name">Name of the value</param>
        /// <returns>Specified value</returns>
        T Value<T>(string name);

        /// <summary>
        /// Parses a string value with the chance to return an object of the (allready) deseriallized item
        /// </summary>
        /// <param name="dataType">The datatype the value represents</param>
        /// <param name="value">The value to parse</param>
        /// <returns>The parsed value</returns>
        object ParseInvariant(Type dataType, String value);
    }
}
