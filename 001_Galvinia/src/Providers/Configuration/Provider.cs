/*
 * Reads one provider entry from configuration XML. The name and type attributes are kept apart,
 * and every other attribute goes into Attributes under its own name.
 */
using System.Collections.Specialized;
using System.Xml;

namespace Galvinia.Providers.Configuration
{
    public class Provider
    {
        private string name;
        private string providerType;
        private NameValueCollection providerAttributes = new NameValueCollection();

        public Provider(XmlAttributeCollection attributes)
        {
            // The XmlAttributeCollection indexer returns null for a missing attribute, so an entry
            // without name or type throws a NullReferenceException here.
            name = attributes["name"].Value;
            providerType = attributes["type"].Value;
            
            foreach (XmlAttribute attribute in attributes)
            {
                // Excludes the two attributes already stored, so Attributes holds only the extra
                // settings.
                if (attribute.Name != "name" && attribute.Name != "type")
                {
                    providerAttributes.Add(attribute.Name, attribute.Value);
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Type
        {
            get
            {
                return providerType;
            }
        }

        public NameValueCollection Attributes
        {
            get
            {
                return providerAttributes;
            }
        }
    }
}
