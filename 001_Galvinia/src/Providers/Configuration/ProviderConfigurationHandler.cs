/*
 * Configuration section handler: builds a ProviderManager, lets it read the section's XML node and
 * returns it as the section object.
 */
using System.Configuration;
using System.Xml;

namespace Galvinia.Providers.Configuration
{
	public class ProviderConfigurationHandler : IConfigurationSectionHandler
	{
		public virtual object Create(object parent, object context, XmlNode node)
		{
			ProviderManager config = new ProviderManager();
			config.LoadValuesFromConfigurationXml(node);
			return config;
		}    
	}
}
