/*
 * Keeps one process-wide ComposerSetting from EPiServer's dynamic data store. The lazily built
 * singleton loads it once in its constructor, and Save writes that same in-memory object back, so
 * callers change Setting and then call Save.
 */
using EPiServer.Data.Dynamic;
using System.Linq;
using System.Threading;

namespace Galvinia.Extension.Core
{
    public class SettingFactory
    {
        private static readonly object _syncRoot = new object();
        private static SettingFactory _instance;

        private ComposerSetting _setting;

        public ComposerSetting Setting { get { return _setting; } }

        public static SettingFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    Monitor.Enter(_syncRoot);

                    try
                    {
                        // Checked again under the lock so that two threads that both passed the
                        // outer check cannot build two instances.
                        if (_instance == null)
                        {
                            _instance = new SettingFactory();
                        }
                    }
                    finally
                    {
                        Monitor.Exit(_syncRoot);
                    }
                }

                return _instance;
            }
        }

        private SettingFactory()
        {
            Initialize();
        }

        private static DynamicDataStore GetStore()
        {
            return DynamicDataStoreFactory.Instance.GetStore(typeof(ComposerSetting)) ??
                    DynamicDataStoreFactory.Instance.CreateStore(typeof(ComposerSetting));
        }

        private void Initialize()
        {
            using (var store = GetStore())
            {
                // Only the first stored record is read; an empty store gives defaults that stay
                // unsaved until Save.
                _setting = store.LoadAll<ComposerSetting>().FirstOrDefault() ?? new ComposerSetting();
            }
        }

        public void Save()
        {
            using (var store = GetStore())
            {
                store.Save(_setting);
            }
        }
    }
}
