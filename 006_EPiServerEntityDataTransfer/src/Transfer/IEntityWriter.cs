namespace EPiServer.EntityDataTransfer.Transfer
{
    /// <summary>
    /// The interface for a stream
    /// </summary>
    public interface IEntityWriter
    {
        /// <summary>
        /// Closes the entity writer
        /// </summary>
        void Close();

        /// <summary>
        /// Closes a collection
        /// </summary>
        void CloseCollection();

        /// <summary>
        /// Closes an entity
        /// </summary>
        void CloseEntity();

        /// <summary>
        /// Opens a collection
        /// </summary>
        void OpenCollection();

        /// <summary>
        /// Opens an entity
        /// </summary>
        /// <param name="entityName">Name of the element</param>
        /// <param name="uniqueId">Unique identification represented as string</param>
        void OpenEntity(string entityName, string uniqueId);

        /// <summary>
        /// Writes a value
        /// </summary>
        /// <param name="value">The value represetned as a string</param>
        void WriteValue(string value);

        /// <summary>
        /// Writes an entity reference
        /// </summary>
        /// <param name="entityName">The name of the element</param>
        /// <param name="uniqueId">The unique identification represented as a string</param>
        void WriteEntityReference(string entityName, string uniqueId);

        /// <summary>
        /// Opens a data element
        /// </summary>
        void OpenData();


        /// <summary>
        /// Closes a data element
        /// </summary>
        void CloseData();


        /// <summary>
        /// Opens a property element
        /// </summary>
        /// <param name="name">Name</param>
        void OpenProperty(string name);

        /// <summary>
        /// Closes a property element
        /// </summary>
        void CloseProperty();
    }
}
