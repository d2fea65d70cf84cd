/*
 * EPiServer initialization module. Its ModuleDependency attribute makes the engine initialize the
 * imported handlers' DataInitialization module before this one.
 */
using Galvinia.Extension.Handlers;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;

namespace EPiServer.DemoSite.InitializationModules
{
    [ModuleDependency(typeof(Galvinia.Extension.Handlers.DataInitialization))]
    public class DataInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            // A null context is accepted and skipped.
            if (context != null)
            {
                var type = context.HostType;
            }
        }

        public void Preload(string[] parameters)
        {

        }

        public void Uninitialize(InitializationEngine context)
        {
            
        }
    }
}
