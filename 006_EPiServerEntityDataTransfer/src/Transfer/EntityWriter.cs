using System;
using System.IO;
using System.Xml;

namespace EPiServer.EntityDataTransfer.Transfer
{
    /// <summary>
    /// Writes entities to XML.
    /// </summary>
    public class EntityWriter : IEntityWriter
    {
        /// <summary>
        /// Set to null by Close. Any write after that dereferences null.
        /// </summary>
        private XmlWriter _writer;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityWriter" /> class for a file.
        /// </summary>
        public EntityWriter(FileStream fileStream)
            : this(XmlWriter.Create(fileStream))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityWriter" /> class for a file.
        /// </summary>
        public EntityWriter(String fileName)
            : this(XmlWriter.Create(fileName))
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityWriter" /> class for a XML writer.
        /// </summary>
        public EntityWriter(XmlWriter writer)
        {
            // The two convenience constructors pass the result of XmlWriter.Create straight to
            // this constructor.
            if (writer == null)
                throw new ArgumentNullException("writer");

            _writer = writer;
            // The document declaration and a root Collection element are written at once, so every
            // entity written later is nested inside that root.
            _writer.WriteStartDocument();
            // This root element is never closed explicitly. WriteEndDocument in Close ends it
            // together with any other elements still open.
            OpenCollection();
        }

        /// <summary>
        /// Writes a value.
        /// </summary>
        public void WriteValue(string value)
        {
            // XmlWriter escapes markup characters in the value, so any text can be written.
            _writer.WriteString(value);
        }

        /// <summary>
        /// Writes a reference to an entity.
        /// </summary>
        public void WriteEntityReference(string entityName, string uniqueId)
        {
            // A reference is an empty Entity element that carries ReferenceId instead of UniqueId,
            // so a reader can tell a link from a full definition.
            OpenEntityElement(entityName, "ReferenceId", uniqueId);
            CloseEntity();
        }

        /// <summary>
        /// Opens an entity.
        /// </summary>
        public void OpenEntity(string entityName, string uniqueId)
        {
            // The caller must balance this with CloseEntity. The matching end element is not
            // checked here.
            OpenEntityElement(entityName, "UniqueId", uniqueId);
        }

        /// <summary>
        /// Closes an entity.
        /// </summary>
        public void CloseEntity()
        {
            // Writes the end of whatever element is currently open. Unbalanced open and close
            // calls close the wrong element.
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Opens a property.
        /// </summary>
        public void OpenProperty(string name)
        {
            // The Name attribute is written inside the Property element, and any value or nested
            // entity follows as its content.
            _writer.WriteStartElement("Property");
            _writer.WriteStartAttribute("Name");
            _writer.WriteString(name);
            _writer.WriteEndAttribute();
        }

        /// <summary>
        /// Closes a property.
        /// </summary>
        public void CloseProperty()
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Opens a collection.
        /// </summary>
        public void OpenCollection()
        {
            _writer.WriteStartElement("Collection");
        }

        /// <summary>
        /// Closes a collection.
        /// </summary>
        public void CloseCollection()
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Opens an element to store binary data Base64 encoded.
        /// </summary>
        public void OpenData()
        {
            _writer.WriteStartElement("Data");
        }

        /// <summary>
        /// Closes an binary data element.
        /// </summary>
        public void CloseData()
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Closes the writer and releases all resources.
        /// </summary>
        public void Close()
        {
            // A second call to Close does nothing.
            if (_writer != null)
            {
                // Closes every element that is still open, including the root Collection, before
                // the underlying writer is closed.
                _writer.WriteEndDocument();
                _writer.Close();
                _writer = null;
            }
        }

        // Writes the opening XML element of an entity
        private void OpenEntityElement(string entityName, string idType, string uniqueId)
        {
            // The element carries two attributes: EntityType and then the id attribute named by
            // idType.
            _writer.WriteStartElement("Entity");
            _writer.WriteStartAttribute("EntityType");
            _writer.WriteString(entityName);
            // Starting a new attribute implicitly ends the EntityType attribute that is still
            // open.
            _writer.WriteStartAttribute(idType);
            _writer.WriteString(uniqueId);
            _writer.WriteEndAttribute();
        }
    }
}
