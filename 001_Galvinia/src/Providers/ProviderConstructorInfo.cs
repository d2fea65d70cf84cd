/*
 * Pairs a provider's configuration entry with a reflected constructor. Both are set once in the
 * constructor and exposed through read-only properties.
 */
using System.Reflection;
using Galvinia.Providers.Configuration;

namespace Galvinia.Providers
{
    public class ProviderConstructorInfo
    {
        private Provider _provider;
        private ConstructorInfo _info;

        public ProviderConstructorInfo(Provider provider, ConstructorInfo info)
        {
            _provider = provider;
            _info = info;
        }

        public Provider Provider
        {
            get { return _provider; }
        }

        public ConstructorInfo ConstructorInfo
        {
            get { return _info; }
        }
    }
}
