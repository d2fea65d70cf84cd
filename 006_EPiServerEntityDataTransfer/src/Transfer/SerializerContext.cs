using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using EPiServer.Common;
using EPiServer.EntityDataTransfer.Configuration;
using EPiServer.EntityDataTransfer.Serializer;

namespace EPiServer.EntityDataTransfer.Transfer
{
    /// <summary>
    /// Represents a serializer context
    /// </summary>
    public sealed class SerializerContext : ISerializerContext
    {
        /// <summary>
        /// Converters are keyed by exact runtime type; ToInvariantString also tries one base type,
        /// so any enum finds the Enum entry through its direct base.
        /// </summary>
        private static Dictionary<Type, Func<object, String>> _toInvariantString;
        private ISerializerConfiguration _serializerConfiguration;
        /// <summary>
        /// UniqueIDs already written by this context; the second and later occurrences of an entity
        /// are written as references only.
        /// </summary>
        private HashSet<Guid> _identityMap = new HashSet<Guid>();

        static SerializerContext()
        {
            //add supported types, dictionary will use the type (Hash) to get the converter
            _toInvariantString = new Dictionary<Type, Func<object, string>>();
            // Fixed "True"/"False" so the output does not depend on the current culture.
            _toInvariantString.Add(typeof(bool), (object b) => { return ((bool)b) ? "True" : "False"; });
            _toInvariantString.Add(typeof(byte), (object b) => { return ((byte)b).ToString(CultureInfo.InvariantCulture); });
            // The invariant culture formats date and time as month/day/year with a 24-hour clock,
            // for example "01/31/2024 13:05:00"; the Kind of the value is not written.
            _toInvariantString.Add(typeof(DateTime), (object dt) => { return ((DateTime)dt).ToString(CultureInfo.InvariantCulture); });
            _toInvariantString.Add(typeof(Single), (object d) => { return ((Single)d).ToString(CultureInfo.InvariantCulture); });
            _toInvariantString.Add(typeof(Double), (object d) => { return ((Double)d).ToString(CultureInfo.InvariantCulture); });
            _toInvariantString.Add(typeof(Guid), (object g) => { return ((Guid)g).ToString("D"); }); //get a string in the format: 00000000-0000-0000-0000-000000000000
            _toInvariantString.Add(typeof(Int32), (object i) => { return ((Int32)i).ToString(CultureInfo.InvariantCulture); });
            _toInvariantString.Add(typeof(String), (object s) => { return (String)s; });
            // "f" writes flags combinations as names joined by ", ", for example "Read, Write", in
            // place of a number.
            _toInvariantString.Add(typeof(Enum), (object e) => { return ((Enum)e).ToString("f"); }); //get the textual representation
            // A Type object is of a runtime class derived from Type (System.RuntimeType), the key here.
            _toInvariantString.Add(typeof(Type).GetType(), (object t) => { return ((Type)t).FullName; });
            _toInvariantString.Add(typeof(CultureInfo), (object ci) => { return ((CultureInfo)ci).Name; });
        }

        /// <summary>
        /// Initializes a new instance of the SerializerContext class
        /// </summary>
        /// <param name="serializerConfiguration">The supported types and there corresponding serializer</param>
        /// <param name="writeStream">The output stream to write to</param>
        public SerializerContext(ISerializerConfiguration serializerConfiguration, IEntityWriter writeStream)
        {
            _serializerConfiguration = serializerConfiguration;
            Stream = writeStream;
        }

        /// <summary>
        /// Gets the underlying stream for the context
        /// </summary>
        public IEntityWriter Stream
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes a name value pair to the stream
        /// </summary>
        /// <param name="name">The name of the element</param>
        /// <param name="value">The value</param>
        public void WriteNameValue(string name, string value)
        {
            Stream.OpenProperty(name);
            Stream.WriteValue(value);
            Stream.CloseProperty();
        }

        /// <summary>
        /// Converts the object to a string using the invariant culture
        /// </summary>
        /// <param name="value">The object to convert</param>
        /// <returns>A string representation of the object</returns>
        public string ToInvariantString(object value)
        {
            // Null becomes an empty string, so a null value and an empty string are written the
            // same way.
            if (value == null)
            {
                return String.Empty;
            }

            //is there a converter for this specific type?
            Func<object, String> serializer = null;
            Type objectType = value.GetType();
            if (_toInvariantString.TryGetValue(objectType, out serializer))
            {
                return serializer(value);
            }

            //try get the converter of the base-type
            if (_toInvariantString.TryGetValue(objectType.BaseType, out serializer))
            {
                return serializer(value);
            }

            throw new InvalidOperationException("Type " + objectType.FullName + " is not supported.");
        }

        /// <summary>
        /// Serializes an EPiServer.Common.IEntity by it's type
        /// </summary>
        /// <param name="value">The value to serialize</param>
        public void Serialize(string name, IEntity value)
        {
            EntitySerializerInfo serializerInfo = GetSerializer(value);
            // Null entities and types with no registered serializer are skipped silently, and then
            // no property element is written at all.
            if (serializerInfo == null) { return; }

            Stream.OpenProperty(name);
            SerializeEntity(value, serializerInfo);
            Stream.CloseProperty();
        }

        /// <summary>
        /// /Serializes an EPiServer.Common.IEntity by it's type
        /// </summary>
        /// <param name="value">The value to serialize</param>
        /// <param name="serializerInfo">The corresponding serializer info for it's type</param>
        private void SerializeEntity(IEntity value, EntitySerializerInfo serializerInfo)
        {
            // The UniqueID is added before the entity's own serializer runs, so a cycle back to
            // this entity while its properties are written becomes a reference and does not
            // recurse forever.
            if (_identityMap.Contains(value.UniqueID))
            {
                Stream.WriteEntityReference(serializerInfo.EntityName, ToInvariantString(value.UniqueID));
            }
            else
            {
                _identityMap.Add(value.UniqueID);
                Stream.OpenEntity(serializerInfo.EntityName, ToInvariantString(value.UniqueID));
                serializerInfo.Serializer.Serialize(this, value);
                Stream.CloseEntity();
            }
        }

        /// <summary>
        /// Gets the serializer by one of the supported types
        /// </summary>
        /// <param name="value">The value to serialize</param>
        private EntitySerializerInfo GetSerializer(IEntity value)
        {
            return (value == null ? null : _serializerConfiguration.GetSerializer(value.GetType()));
        }

        /// <summary>
        /// Serializes an EPiServer.Common.IEntity by it's type
        /// </summary>
        /// <param name="value">The value to serialize</param>
        public void Serialize(IEntity value)
        {
            EntitySerializerInfo serializerInfo = GetSerializer(value);
            if (serializerInfo == null) { return; }
            SerializeEntity(value, serializerInfo);
        }

        /// <summary>
        /// Does a Dispose of ISerializerContext
        /// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "_identityMap.Contains doesn't need the result")]
		public void Dispose()
        {
            if (Stream != null)
            {
                Stream.Close();
            }
        }

        /// <summary>
        /// Serializes a collection of EPiServer.Common.IEntity
        /// </summary>
        /// <param name="collection">Collection to serialize</param>
        public void SerializeCollection<T>(string name, IEnumerable<T> collection) where T : IEntity
        {
            if (collection == null)
            {
                return;
            }

            Stream.OpenProperty(name);
            SerializeCollectionInternal(collection);
            Stream.CloseProperty();
        }

        /// <summary>
        /// Exports a an enumerable collection.
        /// </summary>
        /// <typeparam name="T">Type of EPiServer</typeparam>
        /// <param name="collection">The collection to export</param>
        public void Export<T>(IEnumerable<T> collection) where T : IEntity
        {
            if (collection == null)
            {
                return;
            }
            SerializeCollectionInternal(collection);
        }

        /// <summary>
        /// This is a common function used by SerializeCollection and Export
        /// Serializes a collection of EPiServer.Common.IEntity
        /// </summary>
        /// <param name="collection">Entity</param>
        private void SerializeCollectionInternal<T>(IEnumerable<T> collection) where T : IEntity
        {
            // The collection element is opened only once the first item arrives, so an empty
            // collection writes nothing; the caller still writes the surrounding property.
            bool collectionOpened = false;
            foreach (var item in collection)
            {
                //the collection might be empty
                if (collectionOpened == false)
                {
                    Stream.OpenCollection();
                    collectionOpened = true;
                }
                Serialize(item);
            }

            if (collectionOpened == true)
            {
                Stream.CloseCollection();
            }
        }

        /// <summary>
        /// Serializes a data collection
        /// </summary>
        /// <param name="name">The name of the collection element</param>
        /// <param name="collection">Collection to serialize</param>
        /// <param name="serializeData">The action to serialize each item</param>
        public void SerializeDataCollection<T>(string name, IEnumerable collection, Action<T> serializeData)
        {
            if (serializeData == null)
            {
                throw new ArgumentNullException("serializeData");
            }

            // Here the property is always written, even for a null or empty collection, unlike
            // SerializeCollection, which writes nothing for null.
            Stream.OpenProperty(name);
            if (collection != null)
            {
                bool collectionOpened = false;
                // Each item is cast to T, so an item of another type throws InvalidCastException
                // part way through writing.
                foreach (T data in collection)
                {
                    //nothing to serialize?
                    if (collectionOpened == false)
                    {
                        collectionOpened = true;
                        Stream.OpenCollection();
                    }

                    Stream.OpenData();
                    serializeData(data);
                    Stream.CloseData();
                }

                if (collectionOpened == true)
                {
                    Stream.CloseCollection();
                }
            }
            Stream.CloseProperty();
        }

        /// <summary>
        /// Get the specified data.
        /// </summary>
        /// <returns>The requested data.</returns>
        /// <param name="entityTypeNameList">Entity type name list.</param>
        public IEnumerable<IEntity> GetExportData(IEnumerable<string> entityTypeNameList)
        {
            if (entityTypeNameList != null)
            {
                // Throws if any name matches no supported entity, or more than one.
                var typeList = NameToType(entityTypeNameList);
                var entityList = new List<Type>();

                var dependOnTypeList = new List<Type>();
                foreach (var entityType in typeList)
                {
                    dependOnTypeList.Clear();
                    // Fills the list in dependency order, dependencies first; Union keeps the
                    // first position of each type, so a type shared by several requests stays
                    // ahead of every type that depends on it.
                    GetDependOnByTypeName(entityType, ref dependOnTypeList);
                    entityList = entityList.Union(dependOnTypeList).ToList();
                }

                foreach (var entityType in entityList)
                {
                    // Check list of type names passed in
                    if (typeList.Contains(entityType))
                    {
                        // Get serializer
                        IEntitySerializer entityProvider = _serializerConfiguration.GetSerializer(entityType).Serializer;

                        // Get the data
                        foreach (IEntity item in ((IGetEntities)entityProvider).GetAll())
                        {
                            // The method is lazy: nothing is resolved or read until the result is
                            // enumerated, and then each time it is enumerated again.
                            yield return item;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NameToType - convert entity names to the entity types
        /// </summary>
        /// <param name="entityTypeNames"></param>
        /// <returns>List of IEntity</returns>
        private IList<Type> NameToType(IEnumerable<string> entityTypeNames)
        {
            var typeList = new List<Type>();
            foreach (string entityTypeName in entityTypeNames)
            {
                typeList.Add(_serializerConfiguration.SupportedEntities.Where(t => _serializerConfiguration.GetSerializer(t).EntityName == entityTypeName).Single<Type>());
            }
            return typeList;
        }

        /// <summary>
        /// Return a list of depending entities
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="dependOnTypeList">List of depending entity types</param>
        private void GetDependOnByTypeName(Type entityType, ref List<Type> dependOnTypeList)
        {
            // A type already listed is not visited again, which also stops repeat visits when
            // several types share a dependency. A type is added only after its dependencies, so a
            // cycle is not detected and recurses without end.
            if (!dependOnTypeList.Contains(entityType))
            {
                var entityProvider = _serializerConfiguration.GetSerializer(entityType).Serializer;
                var childEntityTypeList = ((IGetEntities)entityProvider).DependOn();
                if (childEntityTypeList.Count<Type>() > 0)
                {
                    foreach (Type childEntityType in childEntityTypeList)
                    {
                        GetDependOnByTypeName(childEntityType, ref dependOnTypeList);
                    }
                }

                dependOnTypeList.Add(entityType);
            }
        }
    }
}
