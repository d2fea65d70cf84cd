/*
 * Static pass-through that loads and saves the rule content area collection through the storage
 * manager held by GlobalSettings, adding no logic of its own.
 */
using EPiServer;
using EPiServer.Data;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DataAbstraction;

using Galvinia.Extension.Common;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.Controllers
{
    public sealed class RuleContentAreaManager
    {
        private static Logger logger = new Logger(typeof(RuleContentAreaManager));

        public static RuleContentAreaCollection XMLRuleContentAreaList()
        {
            return GlobalSettings.RuleContentAreaStorageManager.Load();
        }

        /// <summary>
        /// Persistence is fully delegated, so any validation or failure handling happens in that
        /// storage manager.
        /// </summary>
        public static void SaveRuleContentAreaCollection(RuleContentAreaCollection ruleCACollection)
        {
            GlobalSettings.RuleContentAreaStorageManager.Save(ruleCACollection);
        }
    }
}
