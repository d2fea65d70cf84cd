/*
 * An abstract provider base that requires a name and an Initialize method taking a name and
 * configuration values.
 */
namespace Galvinia.Providers
{
    using System;
    using System.Collections.Specialized;

    public abstract class ProviderBase : MarshalByRefObject
    {
        public abstract string ProviderName { get; }
        public abstract void Initialize(string name, NameValueCollection configValue);
    }
}
