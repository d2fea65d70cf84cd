/*
 * Rebuilds entities from the reader's XML cursor and saves them, keeping an identity map from each
 * entity's original unique ID to the saved instance. Import walks the top-level collections and
 * sends each item either to a configured command or to DeserializeEntity. Entity deserializers
 * call back into Value, DeserializeCollection and Deserialize, which move the shared reader cursor
 * down into a named property and back up to where they started. A reference by ID is resolved
 * through the map, or by jumping the cursor to the defining element and returning. A stack of
 * targets lets a deserializer see, through CurrentTarget, the entity it was asked to fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Data;
using EPiServer.EntityDataTransfer.Configuration;
using EPiServer.EntityDataTransfer.Deserializer;

namespace EPiServer.EntityDataTransfer.Transfer
{
    public sealed class DeserializerContext : IDeserializerContext, IDisposable
    {
        /// <summary>
        /// Parsers for the invariant text form of each supported type. A type missing here makes
        /// the lookup in ParseInvariant throw. A bool is true only when the text equals
        /// bool.TrueString exactly. A type written by its full name is found in any loaded assembly.
        /// </summary>
        private static Dictionary<Type, Func<string, object>> _parseInvariant = new Dictionary<Type, Func<string, object>>()
            {
                { typeof(bool), s => s == bool.TrueString },
                { typeof(byte), s => byte.Parse(s, CultureInfo.InvariantCulture) },
                { typeof(DateTime), s => DateTime.Parse(s, CultureInfo.InvariantCulture) },
                { typeof(double), s => double.Parse(s, CultureInfo.InvariantCulture) },
                { typeof(float), s => float.Parse(s, CultureInfo.InvariantCulture) },
                { typeof(Guid), s => new Guid(s) },
                { typeof(int), s => int.Parse(s, CultureInfo.InvariantCulture) },
                { typeof(string), s => s },
                { typeof(Type), s => Type.GetType(s) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(s)).FirstOrDefault(t => t != null) },
                { typeof(CultureInfo), s => CultureInfo.GetCultureInfo(s) },   
            };
    
        private IDeserializerConfiguration _deserializerConfiguration;
        private EntityProviderHandler _entityProvider;
        /// <summary>
        /// A key mapped to null marks an entity whose deserialization has started but not finished.
        /// A non-null value is the saved entity for that original ID.
        /// </summary>
        private Dictionary<Guid, IEntity> _identityMap = new Dictionary<Guid, IEntity>();
        /// <summary>
        /// Holds one target for each DeserializeEntity call still in progress, so nested calls each
        /// see their own target.
        /// </summary>
        private Stack<IEntity> _targetEntities;

        /// <summary>
        /// Uses the shared entity provider handler.
        /// </summary>
        public DeserializerContext(IDeserializerConfiguration deserializerConfiguration, IEntityReader reader)
            : this (deserializerConfiguration, reader, EntityProviderHandler.Instance)
        {
        }

        public DeserializerContext(IDeserializerConfiguration deserializerConfiguration, IEntityReader reader, EntityProviderHandler entityProvider)
        {
            _deserializerConfiguration = deserializerConfiguration;
            Reader = reader;
            _entityProvider = entityProvider;
            _targetEntities = new Stack<IEntity>();
        }

        public IEntityReader Reader { get; private set; }

        /// <summary>
        /// An entity still carrying ID -1 whose ID is not yet published is added through the
        /// provider for its runtime type, and the returned instance replaces it. Any other entity
        /// is only recorded in the map. A null entity returns null and records nothing, so a
        /// reservation made for it stays null.
        /// </summary>
        public IEntity SaveEntity(IEntity entity, Guid originalId)
        {
            if (entity == null)
            {
                return null;
            }

            if (entity.ID == -1 && !EntityAlreadyPublished(originalId))
            {
                entity = _entityProvider.GetEntityProvider(entity.GetType()).AddEntityInstance(entity);
            }

            PublishEntity(entity, originalId);
            return entity;
        }

        private bool EntityAlreadyPublished(Guid originalId)
        {
            IEntity publishedEntity = null;

            // A reserved but unfinished ID counts as not published.
            return _identityMap.TryGetValue(originalId, out publishedEntity) && publishedEntity != null;
        }

        public void Import()
        {
            // Each pass handles one top-level Collection element, and the first sibling that is
            // not a collection ends the import. MoveToParent brings the cursor back from the items
            // to the collection, so the outer loop can step to the next sibling.
            do
            {
                if (!Reader.IsStartCollection())
                {
                    return;
                }

                if (Reader.ReadToFirstChild())
                {
                    do
                    {
                        if (Reader.IsCommand())
                        {
                            ExecuteCommand();
                        } 
                        else 
                        {
                            // Ignore target entity for imports
                            DeserializeEntity(null);
                        }
                    } while (Reader.ReadToNextSibling());

                    Reader.MoveToParent();
                }
            } while (Reader.ReadToNextSibling());
        }

        private void ExecuteCommand()
        {
            // The element's EntityType names a configured deserializer. If that deserializer is
            // not an IEntityCommand, the element is skipped without error.
            string deserializeType = Reader.ReadEntityType();

            var command = _deserializerConfiguration.GetDeserializer(deserializeType) as IEntityCommand;
            if (command != null)
            {
                command.ExecuteCommand(this);
            }
        }

        public T RequiredValue<T>(string name)
        {
            // Unlike Value, a missing property throws instead of giving a default. An empty
            // property still reaches the parser.
            string value = Reader.Value(name);
            if (value == null)
            {
                throw new ArgumentOutOfRangeException("No property named " + name + " available in the current context.");
            }
            return (T)ParseInvariant(typeof(T), value);
        }

        public T Value<T>(string name)
        {
            // A missing property gives default(T), such as 0 for int and null for string. A
            // present one is parsed, so text 42 gives 42, while text abc makes int.Parse throw.
            string value = Reader.Value(name);
            if (value == null)
            {
                return default(T);
            }
            return (T)ParseInvariant(typeof(T), value);
        }

        /// <summary>
        /// A null type returns the raw text. Enums parse by member name or number through
        /// Enum.Parse. Every other type must be a key of the parser table, so a type such as int?
        /// or long throws KeyNotFoundException.
        /// </summary>
        public object ParseInvariant(Type dataType, string value)
        {
            if (dataType == null)
            {
                return value;
            }

            if (dataType.BaseType == typeof(Enum))
            {
                return Enum.Parse(dataType, value);
            }

            return _parseInvariant[dataType](value);
        }

        public IEntity DeserializeEntity(IEntity targetEntity)
        {
            // A ReferenceId attribute marks a pointer to an entity defined elsewhere in the
            // document.
            string referenceId = Reader.ReadEntityReference();
            IEntity targetEntityInstance = null;

            if (referenceId != null)
            {
                // An already saved entity is returned at once. A reference to one that is only
                // reserved throws from LookupEntity.
                targetEntityInstance = LookupEntity(new Guid(referenceId));
                if (targetEntityInstance != null)
                {
                    return targetEntityInstance;
                }

                // The cursor is saved, moved to the element whose UniqueId matches, and restored
                // after the recursive call, so the caller's position is unchanged. For example, an
                // entity whose property references a user defined later in the file deserializes
                // and saves that user first.
                Reader.StoreReaderPosition();
                Reader.MoveToEntityReference(referenceId);
                targetEntityInstance = DeserializeEntity(targetEntity);
                Reader.RestoreReaderPosition();

                return targetEntityInstance;
            }


            Guid originalIdentity = new Guid(Reader.ReadUniqueId());
            string entityType = Reader.ReadEntityType();

            // An entity already deserialized through a reference is not deserialized again.
            if (EntityAlreadyPublished(originalIdentity))
            {
                return _identityMap[originalIdentity];
            }

            // An unknown entity type returns null before any reservation, so nothing is recorded
            // for its ID.
            IEntityDeserializer deserializer = _deserializerConfiguration.GetDeserializer(entityType);
            if (deserializer == null)
            {
                return null;
            }

            // The identity is reserved before deserializing so that a reference back to it fails
            // clearly instead of recursing. A second definition met while the first is still
            // being deserialized makes Add throw.
            ReserveEntity(originalIdentity);

            // The target is pushed before the deserializer runs and popped after it, so
            // CurrentTarget gives this call's target for the whole call, including while nested
            // entities are read.
            _targetEntities.Push(targetEntity);

            IEntity entity = deserializer.Deserialize(this, originalIdentity);
            
            _targetEntities.Pop();

            return SaveEntity(entity, originalIdentity);
        }

        /// <summary>
        /// Add throws ArgumentException when the ID is already in the map, whether it is reserved
        /// or saved.
        /// </summary>
        private void ReserveEntity(Guid originalId)
        {
            _identityMap.Add(originalId, null);
        }

        /// <summary>
        /// Returns null for an ID never seen, the saved entity for a finished one, and throws for
        /// one that is only reserved.
        /// </summary>
        private IEntity LookupEntity(Guid originalId)
        {
            IEntity entity = null;
            if (!_identityMap.TryGetValue(originalId, out entity))
            {
                return null;
            }

            if (entity == null)
            {
                throw new InvalidOperationException("Cannot resolve reference to entity " + originalId + " since it is being deserialized.");
            }

            return entity;
        }

        /// <summary>
        /// Overwrites any earlier entry, including a null reservation, which marks the ID as
        /// finished.
        /// </summary>
        public void PublishEntity(IEntity entity, Guid originalId)
        {
            _identityMap[originalId] = entity;
        }

        public void DeserializeCollection(string collectionName, Action<IEntity> actOnEntity)
        {
            // Items whose deserialization gives null are skipped without calling actOnEntity.
            DeserializeCollection(collectionName, delegate()
            {
                IEntity entity = DeserializeEntity(null);
                if (entity != null)
                {
                    actOnEntity(entity);
                }
            });
        }

        /// <summary>
        /// Expects a Property named collectionName, then a Collection element, then one element per
        /// item. Each callback runs with the cursor on its item and must leave it there, so
        /// ReadToNextSibling can advance. The MoveToParent calls match how far the cursor went
        /// down, so it always returns to the element it started on. A missing or empty property
        /// returns without moving the cursor.
        /// </summary>
        public void DeserializeCollection(string collectionName, Action actOnCollectionItem)
        {
            if (actOnCollectionItem == null)
            {
                throw new ArgumentNullException("actOnCollectionItem");
            }

            if (!Reader.ReadToChild(collectionName))
            {
                return;
            }

            if (Reader.ReadToFirstChild())
            {
                if (Reader.IsStartCollection() && Reader.ReadToFirstChild())
                {
                    do
                    {
                        actOnCollectionItem();
                    } while (Reader.ReadToNextSibling());

                    Reader.MoveToParent();
                }
                Reader.MoveToParent();
            }

            Reader.MoveToParent();
        }

        public IEntity Deserialize(string entityName)
        {
            return DeserializeInto(entityName, null);
        }

        /// <summary>
        /// The cursor goes from the current element to the named property and then to its first
        /// child element, and the two MoveToParent calls climb back. Without the property, the
        /// result is null and the cursor does not move.
        /// </summary>
        public IEntity DeserializeInto(string entityName, IEntity targetEntity)
        {
            if (Reader.ReadToChild(entityName))
            {
                Reader.ReadToFirstChild();
                IEntity entity = DeserializeEntity(targetEntity);
                Reader.MoveToParent();
                Reader.MoveToParent();
                return entity;
            }
            return null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Peek throws InvalidOperationException when no DeserializeEntity call is in progress.
        /// During Import the target is null.
        /// </summary>
        public IEntity CurrentTarget
        {
            get
            {
                return _targetEntities.Peek();
            }
        }
    }
}
