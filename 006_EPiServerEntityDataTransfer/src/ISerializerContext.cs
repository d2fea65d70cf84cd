using System;
using System.Collections;
using System.Collections.Generic;
using EPiServer.Common;

namespace EPiServer.EntityDataTransfer
{
    /// <summary>
    /// The interface for the serializer context
    /// </summary>
	public interface ISerializerContext : IDisposable
	{
        /// <summary>
        /// Writes a name value pair
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
		void WriteNameValue(string name, string value);

        /// <summary>
        /// Converts a value to a string based on the invariant culture
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>A string containing the invariant culture</returns>
		string ToInvariantString(object value);

        /// <summary>
        /// Serializes an entity, based on its current type
        /// </summary>
        /// <param name="value">Entity</param>
		void Serialize(IEntity value);

        /// <summary>
        /// Serializes an entity, based on its current type
        /// </summary>
        /// <param name="name">A name to put onto the serialized object</param>
        /// <param name="value">Entity</param>
		void Serialize(string name, IEntity value);

        /// <summary>
        /// Serializes a collection of IEntity
        /// </summary>
        /// <typeparam name="T">An IEntity</typeparam>
        /// <param name="name">The name of the collection element</param>
        /// <param name="collection">The collection to serialize</param>
		void SerializeCollection<T>(string name, IEnumerable<T> collection) where T : IEntity;

        /// <summary>
        /// Exports a an enumerable collection.
        /// </summary>
        /// <typeparam name="T">Type of EPiServer</typeparam>
        /// <param name="collection">The collection to export</param>
        void Export<T>(IEnumerable<T> collection) where T : IEntity;

        /// <summary>
        /// Serializes a data collection
        /// </summary>
        /// <param name="name">The name of the collection element</param>
        /// <param name="collection">Collection to serialize</param>
        /// <param name="serializeData">The action to serialize each item</param>
		void SerializeDataCollection<T>(string name, IEnumerable collection, Action<T> serializeData);

        /// <summary>
        /// Get the specified data.
        /// </summary>
        /// <returns>The requested data.</returns>
        /// <param name="entityTypeNameList">Entity type name list.</param>
		IEnumerable<IEntity> GetExportData(IEnumerable<string> entityTypeNameList);
	}
}
