namespace Galvinia.Providers.Configuration
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Reflection;
    using System.Web;
    using System.Web.Caching;
    using System.Xml;


    /// <summary>
    /// Loads all the providers from the configuration manager
    /// configuration section.
    /// </summary>
    public class ProviderManager
    {

        string sectionName = string.Empty;

        /// <summary>
        /// Stores the providers by the data type.
        /// </summary>
        Hashtable providers = new Hashtable();
        string defaultProvider;

        /// <summary>
        /// Returns the constructor info based on type.
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="numberOfParameters"></param>
        /// <returns></returns>
        public ProviderConstructorInfo GetConstructorInfo(string providerName,
                                                          int numberOfParameters)
        {
            Cache cache = HttpRuntime.Cache;
            Type type = null;
            string key = null;

            Provider providerToLoad = (Provider)Providers[providerName];
            // The cache key joins the section name, with "/" turned into "::", and the provider
            // name, so "galvinia/data" and provider "Sql" give "GalviNiaProvider::galvinia::data::Sql".
            // The constructor signature is not part of the key, so the first call's
            // numberOfParameters decides which constructor is cached for that provider.
            key = string.Format("GalviNiaProvider::{0}::{1}", sectionName.Replace("/", "::"),
                                                     providerName);

            if (cache[key] == null)
            {
                try
                {
                    type = Type.GetType(providerToLoad.Type);

                    Type[] constructorParams = Type.EmptyTypes;
                    Type stringType = typeof(string);
                    // Every constructor parameter is matched as a string. For example, 2 looks for
                    // a constructor taking (string, string), and 0 or less looks for the
                    // parameterless one.
                    if (numberOfParameters > 0)
                    {
                        constructorParams = new Type[numberOfParameters];
                        for (int i = 0; i < numberOfParameters; i++)
                        {
                            constructorParams[i] = stringType;
                        }
                    }

                    // GetConstructor returns null when no constructor matches. Because that null
                    // is what goes into the cache, the entry stays empty and the lookup is
                    // repeated on every call.
                    cache.Insert(key, type.GetConstructor(BindingFlags.Instance |
                                                          BindingFlags.Public |
                                                          BindingFlags.NonPublic,
                                                          null, constructorParams, null));
                }
                catch (Exception ex)
                {
                    // Type.GetType returns null for a type name it cannot resolve. The null
                    // reference that follows, like an unknown provider name, ends up wrapped here
                    // with the cause kept as the inner exception.
                    throw new Exception("Unable to load provider", ex);
                }
            }


            // The constructor info comes from the shared HttpRuntime cache, which may drop entries
            // at any time, so this read can yield null even right after the insert.
            return new ProviderConstructorInfo(providerToLoad,
                                               (ConstructorInfo)cache[key]);
        }

        /// <summary>
        /// Default provider.
        /// </summary>
        public string DefaultProvider { get { return defaultProvider; } }

        /// <summary>
        /// Hashmap of providers.
        /// </summary>
        public Hashtable Providers { get { return providers; } }

        /// <summary>
        /// Name of the section.
        /// </summary>
        public string SectionName { get { return sectionName; } set { sectionName = value; } }


        /// <summary>
        /// This needs a section whose handler produced a ProviderManager. The "as" cast gives null
        /// for a missing or differently typed section, and the next line would then fail.
        /// </summary>
        public static ProviderManager GetSection(string sectionName)
        {
            ProviderManager pm = ConfigurationManager.GetSection(sectionName) as ProviderManager;
            pm.SectionName = sectionName;
            return pm;
        }

        /// <summary>
        /// Loads all the providers from the configuration
        /// custom configuration handler.
        /// </summary>
        public void LoadValuesFromConfigurationXml(XmlNode node)
        {
            XmlAttributeCollection attributes = node.Attributes;

            // The defaultProvider attribute is required, because indexing a missing attribute
            // returns null and reading Value from it throws.
            defaultProvider = attributes["defaultProvider"].Value;

            // Only "providers" children are read. Any other child element is ignored.
            foreach (XmlNode child in node.ChildNodes)
            { // Go through each child node.

                switch (child.Name)
                {
                    case "providers":
                        GetProviders(child);
                        break;
                }
            }
        }

        /// <summary>
        /// Loads all of the providers from the providers node.
        /// </summary>
        private void GetProviders(XmlNode node)
        {
            // The child nodes are handled in document order. That way "clear" and "remove" only
            // affect entries added earlier, and a later "add" can reuse a removed name.
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "add":
                        // Hashtable.Add throws if the same name is added twice without an earlier
                        // "remove" or "clear".
                        providers.Add(child.Attributes["name"].Value, new Provider(child.Attributes));
                        break;
                    case "remove":
                        providers.Remove(child.Attributes["name"].Value);
                        break;
                    case "clear":
                        providers.Clear();
                        break;
                }
            }
        }

    }
}
