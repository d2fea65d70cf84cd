/*
 * A provider that keeps the rule content area collection inside the start page's specialized
 * common data, reading and writing it through PageDataManager.
 */
using System.Collections.Specialized;

using Galvinia.Providers;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using EPiServer.Core;

namespace Galvinia.Extension.Core
{
    class RuleContentAreaStorage : ProviderBase, IRuleContentAreaStorage
    {
        static readonly Logger logger = new Logger(typeof(RuleContentAreaStorage));

        string name = "RuleContentAreaStorage";
		public RuleContentAreaStorage()
		{
		}

		/// <summary>
		/// Takes the configured provider name in place of the default; the config values are not
		/// used.
		/// </summary>
		public override void Initialize(string name, NameValueCollection configValue)
		{
            this.name = name;
		}

        public override string ProviderName
        { 
            get {return name;} 
        }

        #region IRuleContentAreaStorage Members

        RuleContentAreaCollection IRuleContentAreaStorage.Load()
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (data != null)
                return data.RuleContentAreaCollection;

            // When the start page has no common data, the error is logged and an empty collection
            // is returned instead of null.
            logger.Error("Error when loading RuleContentArea");
            return new RuleContentAreaCollection();
        }

        public void Save(RuleContentAreaCollection ruleContentAreaCollection)
        {
            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (data != null)
            {
                data.RuleContentAreaCollection = ruleContentAreaCollection;
                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, data);
                return;
            }

            // Without common data on the start page, the collection is not stored anywhere and
            // only the error is logged.
            logger.Error("Error when saving RuleContentArea");
        }

        #endregion
    }
}
