/*
 * Exposes the episerver.entityTransfer configuration section, with its serializers and
 * deserializers collections of provider settings. Instance opens the current application domain's
 * configuration file through a mapped exe configuration on each access, then casts the named
 * section.
 */
using System;
using System.Configuration;

namespace EPiServer.EntityDataTransfer.Configuration
{
	public class EntityTransferSection : ConfigurationSection
	{

		[ConfigurationProperty("serializers", IsRequired = false, IsDefaultCollection = true)]
		public CustomElementCollection SerializersSettings
		{
			get { return ((CustomElementCollection) (base["serializers"])); }
		}

        [ConfigurationProperty("deserializers", IsRequired = false, IsDefaultCollection = true)]
        public CustomElementCollection DeserializersSettings
        {
            get { return ((CustomElementCollection)(base["deserializers"])); }
        }

		public static EntityTransferSection Instance
		{
			get
			{
				// If the file has no section by this name, GetSection returns null and so does
				// Instance.
				return (EntityTransferSection)GetConfigurationFromCurrentDomain().GetSection("episerver.entityTransfer");
			}
		}

		private static System.Configuration.Configuration GetConfigurationFromCurrentDomain()
		{
			// Instance calls this on every read, so each access opens and parses the file again
			// rather than reusing a cached configuration.
			var fileMap = new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = (string)AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
			return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
		}
	}
}
