/*
 * Keeps one process-wide OverlookSetting backed by the Dynamic Data Store, creating that type's
 * store if it is absent. The lazy singleton loads the setting once, and Save writes the in-memory
 * object back.
 */
using EPiServer.Data.Dynamic;
using System.Linq;

namespace EPiServer.DemoSite
{
	public class SettingFactory
	{
		private static SettingFactory _instance;
		private static readonly object _syncRoot = new object();

		private OverlookSetting _setting;
		public OverlookSetting Setting
		{
			get { return _setting; }
		}

		public static SettingFactory Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_syncRoot)
					{
						// Rechecked under the lock so two threads that both saw null don't each
						// construct one.
						if (_instance == null)
						{
							_instance = new SettingFactory();
						}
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
			return DynamicDataStoreFactory.Instance.GetStore(typeof(OverlookSetting)) ??
				DynamicDataStoreFactory.Instance.CreateStore(typeof(OverlookSetting));
		}
		private void Initialize()
		{
			var store = GetStore();
			// Only the first stored record is used; an empty store yields a default that persists
			// only after Save.
			_setting = store.LoadAll<OverlookSetting>().FirstOrDefault() ?? new OverlookSetting();
			store.Dispose();
		}

		public void Save()
		{
			var store = GetStore();
			store.Save(_setting);
			store.Dispose();
		}
	}
}
