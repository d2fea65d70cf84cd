using EPiServer.EntityDataTransfer.Serializer;

namespace EPiServer.EntityDataTransfer.Configuration
{
    /// <summary>
    /// Data holder class holding entity name and <see cref="IEntitySerializer"/> reference.
    /// </summary>
    public class EntitySerializerInfo
    {
        /// <summary>
        /// Initializes a new instance of <see cref="EntitySerializerInfo"/>.
        /// </summary>
        /// <param name="entityName"></param>
        /// <param name="serializer"></param>
        public EntitySerializerInfo(string entityName, IEntitySerializer serializer)
        {
            // The name is stored as given; no null or empty check is made here.
            EntityName = entityName;
            // The serializer reference may be null, since nothing is checked at construction.
            Serializer = serializer;
        }

        /// <summary>
        /// Entity name, e.g. the Common framework class name for the particular <see cref="IEntitySerializer"/>
        /// </summary>
        public string EntityName { get; private set; }
        /// <summary>
        /// The entity serializer.
        /// </summary>
        public IEntitySerializer Serializer { get; private set; }
    }
}
