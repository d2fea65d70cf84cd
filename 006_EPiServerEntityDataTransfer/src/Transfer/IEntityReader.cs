namespace EPiServer.EntityDataTransfer.Transfer
{
    /// <summary>
    /// Represents an entity reader
    /// </summary>
    public interface IEntityReader
    {
        /// <summary>
        /// Reads the first child of a XML element
        /// </summary>
        /// <returns>Whether there was a child or not</returns>
        bool ReadToFirstChild();

        /// <summary>
        /// Return the next child element within the content of the current element 
        /// </summary>
        /// <param name="elementName">Element name</param>
        /// <returns></returns>
        bool ReadToChild(string elementName);

        /// <summary>
        /// Moves to the parent node of XML element
        /// </summary>
        /// <returns>Whether there was a parent or not</returns>
        bool MoveToParent();

        /// <summary>
        /// Reads the next sibling of an XML element
        /// </summary>
        /// <returns>Whether there was a sibling or not</returns>
        bool ReadToNextSibling();

        /// <summary>
        /// Reads the value of an XML attribute of the current XML element
        /// </summary>
        /// <param name="name">The name of the attribute to read</param>
        /// <returns>The value of the attribute</returns>
        string Value(string name);

        /// <summary>
        /// Returns whether the current XML element is a collection or not
        /// </summary>
        /// <returns>True if the current element is a collection</returns>
        bool IsStartCollection();

        bool IsCommand();

        /// <summary>
        /// Returns entity type on the current XML element or emty string
        /// </summary>
        /// <returns>True if the current element has entity type attribute</returns>
        string ReadEntityType();

        /// <summary>
        /// Returns uniqueId on the current XML element or empty guid
        /// </summary>
        /// <returns>True if the current element has uniqueId attribute</returns>
        string ReadUniqueId();

        /// <summary>
        /// Moves to the current reference id
        /// </summary>
        /// <param name="referenceId">The reference id to move to</param>
        void MoveToEntityReference(string referenceId);

        /// <summary>
        /// Reads the value of an entity reference
        /// </summary>
        /// <returns>Gets the reference id of an entity</returns>
        string ReadEntityReference();

        /// <summary>
        /// Restors the position in an XML document
        /// </summary>
        void RestoreReaderPosition();

        /// <summary>
        /// Persists the position in an XML document
        /// </summary>
        void StoreReaderPosition();
    }
}
