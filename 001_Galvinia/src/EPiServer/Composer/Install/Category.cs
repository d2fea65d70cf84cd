/*
 * Holds one category name, which XmlSerializer writes as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace EPiServer.Composer.Install
{
    [Serializable]
    public class Category
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances when
        /// deserializing.
        /// </summary>
        public Category()
        {
        }

        public Category(string name)
        {
            Name = name;
        }

        [XmlAttribute]
        public string Name { get; set; }
    }
}
