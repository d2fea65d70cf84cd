using System.Configuration;

namespace EPiServer.EntityDataTransfer.Configuration
{
	public class CustomElementCollection : ConfigurationElementCollection
	{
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
			return BaseIsRemoved(key);
		}

		public bool Contains(string key)
		{
			// This checks an element name, not a provider key.
			return IsElementName(key);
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
