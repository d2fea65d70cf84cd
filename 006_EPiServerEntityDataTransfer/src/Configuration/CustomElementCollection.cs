using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace EPiServer.EntityDataTransfer.Configuration
{
	public class CustomElementCollection : ConfigurationElementCollection
	{
		// The names of this level's remove elements. Mono's BaseIsRemoved counts only elements
		// removed from an inherited level, so a remove of a built-in entry is kept here too.
		private HashSet<string> _removedNames = new HashSet<string>();

		protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
		{
			if (elementName == RemoveElementName)
			{
				_removedNames.Add(reader.GetAttribute("name"));
			}
			return base.OnDeserializeUnrecognizedElement(elementName, reader);
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new ProviderSettings();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// Elements are keyed by provider name, so adding a second element with the same name
			// clashes with the first.
			return ((ProviderSettings)element).Name;
		}

		public bool IsRemoved(string key)
		{
			return BaseIsRemoved(key) || _removedNames.Contains(key);
		}

		public bool Contains(string key)
		{
			// This looks up the element by its provider key.
			return BaseGet(key) != null;
		}

        public void Remove(string key)
        {
            BaseRemove(key);
        }

	    public void Add(ProviderSettings assembly)
		{
			BaseAdd(assembly);
		}
	}
}
