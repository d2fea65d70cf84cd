/*
 * Keeps a cursor over a loaded XML document and answers the navigation and attribute queries of
 * the deserializer context. Each move method changes the cursor only when it returns true, so
 * callers keep their depth by pairing each successful downward move with MoveToParent. Entity
 * elements carry EntityType, UniqueId or ReferenceId attributes, and their fields sit in Property
 * child elements identified by a Name attribute. A separate stack of saved positions lets the
 * cursor jump to a referenced element and come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace EPiServer.EntityDataTransfer.Transfer
{
    public class EntityReader : IEntityReader
    {
        private XDocument _reader;
        private XElement _currentElement;
        private Stack<XElement> _elementStack = new Stack<XElement>();

        public EntityReader(string fileName)
        {
            // DTDs are ignored and no resolver is set, so no external resources are fetched while
            // loading. Whitespace is dropped, which keeps text nodes out from between elements.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.IgnoreWhitespace = true;
            using (XmlReader xmlReader = XmlReader.Create(fileName, settings))
            {
                _reader = XDocument.Load(xmlReader);
            }
            _currentElement = _reader.Root;

            // The cursor starts on the root's first child element rather than on the root itself.
            // With an empty root, it stays on the root.
            ReadToFirstChild();
        }

        public EntityReader(XDocument reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            _reader = reader;
            _currentElement = _reader.Root;

            ReadToFirstChild();
        }

        /// <summary>
        /// Returns null when the cursor element lacks the attribute.
        /// </summary>
        private string GetAttributeValue(string name)
        {
            XAttribute attr = _currentElement.Attribute(name);
            if(attr != null) 
            {
                return attr.Value;
            } 
            else 
            {
                return null;
            }
        }

        public string ReadEntityType()
        {
            return GetAttributeValue("EntityType");
        }

        public string ReadUniqueId()
        {
            return GetAttributeValue("UniqueId");
        }

        public string ReadEntityReference()
        {
            return GetAttributeValue("ReferenceId");
        }

        public bool IsStartCollection()
        {
            // A null cursor, as left by MoveToParent above the root, counts as not a collection.
            if (_currentElement == null || _currentElement.Name != "Collection")
            {
                return false;
            }
            return true;
        }

        public bool IsCommand()
        {
            return _currentElement != null && _currentElement.Name == "Command";
        }

        public bool ReadToNextSibling()
        {
            // Only the node right after the cursor is checked. If that node is text or a comment
            // rather than an element, the walk ends there even when later elements exist.
            XElement nextNode = _currentElement.NextNode as XElement;
            if (nextNode != null)
            {
                _currentElement = nextNode;
                return true;
            }
            return false;
        }

        public bool ReadToFirstChild()
        {
            XElement firstNode = _currentElement.Elements().FirstOrDefault();
            if (firstNode != null)
            {
                _currentElement = firstNode;
                return true;
            }
            return false;
        }

        public bool ReadToChild(string elementName)
        {
            // SingleOrDefault throws if two Property children share the name. A property with no
            // content returns false, so an empty property looks the same as a missing one.
            XElement propertyNode = FindPropertyNode(elementName).SingleOrDefault();
            if (propertyNode != null && propertyNode.FirstNode != null)
            {
                _currentElement = propertyNode;
                return true;
            }
            return false;
        }

        public bool MoveToParent()
        {
            // At the root the parent is null, so the cursor becomes null and this still returns
            // true. The next call returns false.
            if (_currentElement != null)
            {
                _currentElement = _currentElement.Parent;
                return true;
            }
            return false;
        }

        public string Value(string name)
        {
            // XElement.Value joins all descendant text, so an empty property gives the empty
            // string, not null.
            XElement customNode = FindPropertyNode(name).SingleOrDefault();
            if (customNode != null)
            {
                return customNode.Value;
            }
            else
            {
                return null;
            }
        }

        private IEnumerable<XElement> FindPropertyNode(string propertyName)
        {
            // Each Property child must carry a Name attribute. One without it makes the comparison
            // throw NullReferenceException.
            return _currentElement.Elements("Property").Where(e => e.Attribute("Name").Value == propertyName);
        }

        public void StoreReaderPosition()
        {
            // Each store must be matched by one restore. Nested references push and pop in order.
            _elementStack.Push(_currentElement);
        }

        public void MoveToEntityReference(string referenceId)
        {
            // Searches the whole document, not just below the cursor. If no element has that
            // UniqueId, the cursor becomes null.
            _currentElement = GetElementWithId(_reader.Root, referenceId);
        }

        private XElement GetElementWithId(XElement element, string referenceId)
        {
            // The search is depth-first in document order and checks an element before its
            // children, so the first match wins.
            XAttribute idAttribute = element.Attribute("UniqueId");
            if (idAttribute != null && idAttribute.Value == referenceId)
            {
                return element;
            }

            if (element.HasElements)
            {
                XElement findElement;
                foreach (XElement child in element.Elements())
                {
                    findElement = GetElementWithId(child, referenceId);
                    if (findElement != null)
                    {
                        return findElement;
                    }
                }
            }
            return null;
        }

        public void RestoreReaderPosition()
        {
            _currentElement = _elementStack.Pop();
        }
    }
}
