/*
 * Holds the registry that maps entity types to serializers and entity names to deserializers, for
 * both directions of the transfer. The parameterless constructor registers fifteen built-in pairs,
 * and each serializer's entity name is the same string as its deserializer's key. The section
 * constructor then merges configuration on top: it either clears the defaults or removes the named
 * ones, and then adds the configured providers. After construction, the add and remove methods
 * build a changed copy under a shared static lock and swap the reference, and the clear methods
 * swap in an empty dictionary. Lookups take no lock and read a dictionary that is not edited
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using EPiServer.Common.Security;
using EPiServer.Common.Tags;
using EPiServer.Common.Attributes;
using EPiServer.Community.Poll;
using EPiServer.Community.Club;
using EPiServer.Common.Categories;
using EPiServer.Common;
using System.Linq;
using System.Configuration;
using EPiServer.Community.Blog;
using EPiServer.EntityDataTransfer.Deserializer;
using EPiServer.EntityDataTransfer.Serializer;

namespace EPiServer.EntityDataTransfer.Configuration
{
    /// <summary>
	/// Configuration of serializer and deserializers
	/// </summary>
    public class EntityTransferConfiguration : ISerializerConfiguration, IDeserializerConfiguration
    {

        /// <summary>
        /// Static, so one lock serializes copy-and-swap updates across every instance, not just the
        /// default one.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Built during type initialization from the configuration section; the Instance setter can
        /// replace it later.
        /// </summary>
        private static EntityTransferConfiguration _instance = new EntityTransferConfiguration(EntityTransferSection.Instance);

        /// <summary>
        /// Keyed by exact entity type; each value carries the entity name together with the
        /// serializer.
        /// </summary>
        private IDictionary<Type, EntitySerializerInfo> _serializers = new Dictionary<Type, EntitySerializerInfo>();
        /// <summary>
        /// Keyed by entity name; the defaults use the same strings as the serializer entity names,
        /// so each built-in serializer has a deserializer under its name.
        /// </summary>
        private IDictionary<string, IEntityDeserializer> _deserializers = new Dictionary<string, IEntityDeserializer>();

        /// <summary>
		/// Initializes a new instance of the <see cref="EntityTransferConfiguration" /> class.
		/// </summary>
        public EntityTransferConfiguration()
        {
            // Register default serializers
            AddSerializerInternal(_serializers, typeof(EPiServer.Common.Attributes.Attribute), new EntitySerializerInfo("Attribute", new Serializer.AttributeSerializer()));
            // Handler singletons are fetched once, when the configuration object is built, and
            // passed to the serializers that take them.
            AddSerializerInternal(_serializers, typeof(Community.Club.Club), new EntitySerializerInfo("Club", new Serializer.ClubSerializer(ClubHandler.Instance)));
            AddSerializerInternal(_serializers, typeof(User), new EntitySerializerInfo("User", new Serializer.UserSerializer()));
            AddSerializerInternal(_serializers, typeof(Group), new EntitySerializerInfo("Group", new Serializer.GroupSerializer()));
            AddSerializerInternal(_serializers, typeof(EPiServer.Common.UserAuthor), new EntitySerializerInfo("UserAuthor", new Serializer.UserAuthorSerializer()));
            AddSerializerInternal(_serializers, typeof(EPiServer.Common.GuestAuthor), new EntitySerializerInfo("GuestAuthor", new Serializer.GuestAuthorSerializer()));
            AddSerializerInternal(_serializers, typeof(EPiServer.Common.AnonymousAuthor), new EntitySerializerInfo("AnonymousAuthor", new Serializer.AnonymousAuthorSerializer()));
            AddSerializerInternal(_serializers, typeof(PredefinedTag), new EntitySerializerInfo("PredefinedTag", new Serializer.PredefinedTagSerializer()));
            AddSerializerInternal(_serializers, typeof(EPiServer.Common.Tags.Tag), new EntitySerializerInfo("Tag", new Serializer.TagSerializer()));
            AddSerializerInternal(_serializers, typeof(Category), new EntitySerializerInfo("Category", new Serializer.CategorySerializer(CategoryHandler.Instance)));
            AddSerializerInternal(_serializers, typeof(Community.Poll.Poll), new EntitySerializerInfo("Poll", new Serializer.PollSerializer()));
            AddSerializerInternal(_serializers, typeof(Choice), new EntitySerializerInfo("Choice", new Serializer.ChoiceSerializer()));
            AddSerializerInternal(_serializers, typeof(Community.Blog.Blog), new EntitySerializerInfo("Blog", new Serializer.BlogSerializer(BlogHandler.Instance)));
            AddSerializerInternal(_serializers, typeof(Entry), new EntitySerializerInfo("Entry", new Serializer.BlogEntrySerializer(BlogHandler.Instance)));
            AddSerializerInternal(_serializers, typeof(EntryComment), new EntitySerializerInfo("EntryComment", new Serializer.BlogEntryCommentSerializer()));

            // Register default deserializers
            AddDeserializerInternal(_deserializers, "Attribute", new AttributeDeserializer(AttributeHandler.Instance));
            AddDeserializerInternal(_deserializers, "Club", new ClubDeserializer(ClubHandler.Instance));
            AddDeserializerInternal(_deserializers, "User", new UserDeserializer(SecurityHandler.Instance));
            AddDeserializerInternal(_deserializers, "Group", new GroupDeserializer(SecurityHandler.Instance));
            AddDeserializerInternal(_deserializers, "UserAuthor", new UserAuthorDeserializer(SecurityHandler.Instance));
            AddDeserializerInternal(_deserializers, "GuestAuthor", new GuestAuthorDeserializer());
            AddDeserializerInternal(_deserializers, "AnonymousAuthor", new AnonymousAuthorDeserializer(SecurityHandler.Instance));
            AddDeserializerInternal(_deserializers, "PredefinedTag", new PredefinedTagDeserializer(TagHandler.Instance));
            AddDeserializerInternal(_deserializers, "Tag", new TagDeserializer(TagHandler.Instance));
            AddDeserializerInternal(_deserializers, "Category", new CategoryDeserializer(CategoryHandler.Instance));
            AddDeserializerInternal(_deserializers, "Poll", new PollDeserializer());
            AddDeserializerInternal(_deserializers, "Choice", new ChoiceDeserializer());
            AddDeserializerInternal(_deserializers, "Blog", new BlogDeserializer(BlogHandler.Instance));
            AddDeserializerInternal(_deserializers, "Entry", new BlogEntryDeserializer(BlogHandler.Instance));
            AddDeserializerInternal(_deserializers, "EntryComment", new BlogEntryCommentDeserializer());
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="EntityTransferConfiguration" /> class.
		/// </summary>
        public EntityTransferConfiguration(EntityTransferSection configSection)
            : this()
        {
            // A null section leaves only the fifteen built-in registrations.
            if (configSection == null)
                return;

            // Merge with custom configuration
            ConfigureSerializers(configSection.SerializersSettings);
            // Serializers are merged before deserializers, but the two sides are handled
            // independently, and nothing here keeps their names in step.
            ConfigureDeserializers(configSection.DeserializersSettings);
        }

        /// <summary>
		/// Gets the default instance
		/// </summary>
        public static EntityTransferConfiguration Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                // Replacing the instance does not change objects that callers already obtained
                // from the getter.
                _instance = value;
            }
        }

        #region ISerializerConfiguration

        /// <summary>
		/// Gets the serializer for an entity type
		/// </summary>
        public EntitySerializerInfo GetSerializer(Type entityType)
        {
            EntitySerializerInfo serializer = null;

            // Search for a serializer for an entity as in exact implementation or in its base classes
            for (Type type = entityType; type != null; type = type.BaseType)
            {
                // Walks from the exact type up through BaseType, and the most derived registered
                // type wins. For a class derived from Club with no registration of its own, the
                // first pass misses and the second finds Club. Interfaces are never checked. The
                // result stays null when nothing matches up to object, or when entityType is null.
                if (_serializers.TryGetValue(type, out serializer))
                    break;
            }

            return serializer;
        }

        /// <summary>
		/// Gets all entities that are supported for serialization
		/// </summary>
        public IEnumerable<Type> SupportedEntities
        {
            // Lists only the exact registered types, not the subclasses that GetSerializer also
            // resolves through a base class.
            get { return _serializers.Keys.AsEnumerable(); }
        }

        /// <summary>
		/// Registers a serializer for an entity
		/// </summary>
        public void AddSerializer(Type entityType, EntitySerializerInfo serializerInfo)
        {
            // Only entityType is validated, before the lock is taken; serializerInfo is stored as
            // given.
            if (entityType == null)
                throw new ArgumentNullException("entityType");
            else if (!typeof(IEntity).IsAssignableFrom(entityType))
                throw new ArgumentException("The entityType must implement IEntity");

            lock (_lock)
            {
                // Copy-on-write: the copy is changed and then published with one reference
                // assignment, so a reader using the old dictionary never sees it change. Adding a
                // type that is already registered overwrites its entry.
                var newSerializers = new Dictionary<Type, EntitySerializerInfo>(_serializers);
                AddSerializerInternal(newSerializers, entityType, serializerInfo);
                _serializers = newSerializers;
            }
        }

        /// <summary>
		/// Removes a serializer for an entity
		/// </summary>
        public void RemoveSerializer(Type entityType)
        {
            lock (_lock)
            {
                var newSerializers = new Dictionary<Type, EntitySerializerInfo>(_serializers);
                // Removing an unregistered type leaves the copy unchanged; a null type makes
                // Dictionary.Remove throw ArgumentNullException.
                newSerializers.Remove(entityType);
                _serializers = newSerializers;
            }
        }

        /// <summary>
		/// Clears the serializers
		/// </summary>
        public void ClearSerializers()
        {
            // Swaps in an empty dictionary rather than clearing the current one, so readers
            // holding the old reference keep the full set.
            lock (_lock)
                _serializers = new Dictionary<Type, EntitySerializerInfo>();
        }

        // Internal helper method to add a serializer
        private static void AddSerializerInternal(IDictionary<Type, EntitySerializerInfo> serializers, Type entityType, EntitySerializerInfo serializerInfo)
        {
            // Indexer assignment overwrites an existing entry, so later registrations replace
            // earlier ones instead of throwing.
            serializers[entityType] = serializerInfo;
        }

        // Configures serializers using settings from configuration
        private void ConfigureSerializers(CustomElementCollection customElementCollection)
        {
            // Edits _serializers in place, which is only reached from the constructor. A clear
            // element drops every built-in serializer; otherwise only the entries named for
            // removal go. The configured entries are added in both cases.
            if (customElementCollection.EmitClear)
                _serializers.Clear();
            else
                RemoveSelectedSerializers(customElementCollection);

            AddSelectedSerializers(customElementCollection);
        }

        // Removes serializer based on configuration
        private void RemoveSelectedSerializers(CustomElementCollection customElementCollection)
        {
            bool removed;
            // Removing an entry during foreach invalidates the enumerator. So each pass removes at
            // most one entry and breaks, and the loop restarts until a full pass removes nothing;
            // three matching entries take four passes.
            do
            {
                removed = false;
                foreach (var serializerEntry in _serializers)
                {
                    // Matches on the serializer's entity name, not its type, so a configured name
                    // such as "Poll" removes the entry for the Poll type.
                    if (customElementCollection.IsRemoved(serializerEntry.Value.EntityName))
                    {
                        _serializers.Remove(serializerEntry.Key);
                        removed = true;
                        break;
                    }
                }
            } while (removed);
        }

        // Adds serializer based on configuration
        private void AddSelectedSerializers(CustomElementCollection customElementCollection)
        {
            string entityType;
            Type type;
            IEntitySerializer serializer;

            foreach (ProviderSettings providerSettings in customElementCollection)
            {
                // Validate and register serializer
                entityType = providerSettings.Parameters["entityType"];
                // Every serializer add element needs an entityType parameter; deserializer entries
                // need only a name and a type.
                if (entityType == null)
                    throw new ConfigurationErrorsException("The <add name=\"" + providerSettings.Name + "\" type=\"" + providerSettings.Type + "\" ../> must also specify an entityType attribute.");

                // Type.GetType returns null for a name it cannot resolve, and
                // IsAssignableFrom(null) is false. So a misspelled type gets the same
                // configuration error as a type that is not an entity.
                type = Type.GetType(entityType);
                if (!typeof(IEntity).IsAssignableFrom(type))
                    throw new ConfigurationErrorsException("The <add name=\"" + providerSettings.Name + "\" entityType=\"" + entityType + "\" ../> must specify an entityType that implements IEntity.");

                // The serializer type needs a public parameterless constructor. If the provider
                // type cannot be resolved, null is passed to Activator.CreateInstance, which
                // throws instead of raising a configuration error. The element's name becomes the
                // entity name.
                serializer = (IEntitySerializer)Activator.CreateInstance(Type.GetType(providerSettings.Type));
                AddSerializerInternal(_serializers, type, new EntitySerializerInfo(providerSettings.Name, serializer));
            }
        }

        #endregion

        #region IDeserializerConfiguration

        /// <summary>
		/// Gets a deserializer which corresponds to a specified entity name.
		/// </summary>
        public IEntityDeserializer GetDeserializer(string entityName)
        {
            IEntityDeserializer deserializer = null;
            // Looks up the exact name only, with no base-type walk, and returns null for an
            // unknown name; a null name makes TryGetValue throw.
            _deserializers.TryGetValue(entityName, out deserializer);
            return deserializer;
        }

        /// <summary>
		/// Registers a deserializer for an entity
		/// </summary>
        public void AddDeserializer(string entityName, IEntityDeserializer deserializer)
        {
            lock (_lock)
            {
                // Same copy-and-swap as AddSerializer, but the arguments are not validated; an
                // existing name is overwritten.
                var newDeserializers = new Dictionary<string, IEntityDeserializer>(_deserializers);
                AddDeserializerInternal(newDeserializers, entityName, deserializer);
                _deserializers = newDeserializers;
            }
        }

        /// <summary>
		/// Removes a deserializer for an entity
		/// </summary>
        public void RemoveDeserializer(string entityName)
        {
            lock (_lock)
            {
                var newDeserializers = new Dictionary<string, IEntityDeserializer>(_deserializers);
                newDeserializers.Remove(entityName);
                _deserializers = newDeserializers;
            }
        }

        /// <summary>
		/// Clears the deserializers
		/// </summary>
        public void ClearDeserializers()
        {
            _deserializers = new Dictionary<string, IEntityDeserializer>();
        }

        // Internal helper method to add a deserializer
        private static void AddDeserializerInternal(IDictionary<string, IEntityDeserializer> deserializers, string entityName, IEntityDeserializer deserializer)
        {
            deserializers[entityName] = deserializer;
        }

        // Configures deserializers
        private void ConfigureDeserializers(CustomElementCollection customElementCollection)
        {
            // Same in-place merge as ConfigureSerializers, and likewise reached only from the
            // constructor.
            if (customElementCollection.EmitClear)
                _deserializers.Clear();
            else
                RemoveSelectedDeserializers(customElementCollection);

            AddSelectedDeserializers(customElementCollection);
        }

        // Removes deserializer based on configuration
        private void RemoveSelectedDeserializers(CustomElementCollection customElementCollection)
        {
            bool removed;
            do
            {
                removed = false;
                foreach (var deserializerEntry in _deserializers)
                {
                    // Here the dictionary key is the entity name itself, so it is checked directly
                    // against the configuration.
                    if (customElementCollection.IsRemoved(deserializerEntry.Key))
                    {
                        _deserializers.Remove(deserializerEntry.Key);
                        removed = true;
                        break;
                    }
                }
            } while (removed);
        }

        // Adds deserializer based on configuration
        private void AddSelectedDeserializers(CustomElementCollection customElementCollection)
        {
            IEntityDeserializer deserializer;

            // Each entry's name becomes the lookup key, and its type is built with a parameterless
            // constructor. No entity type is checked, so any name can be registered.
            foreach (ProviderSettings providerSettings in customElementCollection)
            {
                // Register deserializer
                deserializer = (IEntityDeserializer)Activator.CreateInstance(Type.GetType(providerSettings.Type));
                AddDeserializerInternal(_deserializers, providerSettings.Name, deserializer);
            }
        }
		
        #endregion
    }
}
