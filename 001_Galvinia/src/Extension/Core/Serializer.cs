using System;
using System.IO;
using System.Xml.Serialization;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Turns the extension's data objects into XML text and back, the form in which they are
    /// stored in page properties.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize<T>(T value)
        {
            using (var writer = new StringWriterUTF8())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Null or empty text gives the default value of T.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
