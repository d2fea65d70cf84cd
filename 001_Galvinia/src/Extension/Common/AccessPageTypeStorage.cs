/*
 * Persists the access settings for the extension page types inside the specialized common data
 * attached to the start page, and exposes them through a named provider. Load and Save each read
 * that common data fresh. Save replaces only the AccessPageTypeCollection and writes the whole
 * object back, so the other fields keep their loaded values. If the common data cannot be loaded,
 * both methods log an error: Load returns an empty collection and Save writes nothing.
 */
using System.Collections.Specialized;
using EPiServer.Data;
using Galvinia.Extension.Core;
using Galvinia.Providers;
using Galvinia.Extension.Controllers;
using EPiServer.Core;

namespace Galvinia.Extension.Common
{
    class AccessPageTypeStorage :
        ProviderBase, IAccessPageTypeStorage
    {
        private static readonly Logger logger = new Logger(typeof(AccessPageTypeStorage));
        private string name = "AccessPageTypeStorage";

        public AccessPageTypeStorage()
        {
        }


        /// <summary>
        /// Only the provider name is taken from initialization; the configuration values are not
        /// read.
        /// </summary>
        public override void Initialize(string name, NameValueCollection configValue)
        {
            this.name = name;
        }

        public override string ProviderName
        {
            get { return this.name; }
        }

        public AccessPageTypeCollection Load()
        {
            SpecializedExtensionCommonData sExtCommon = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (sExtCommon != null)
            {
                return sExtCommon.AccessPageTypeCollection;
            }
            else
            {
                logger.Error("Error when loading Access rights for the Extension page types");
                return new AccessPageTypeCollection();
            }
        }

        public void Save(AccessPageTypeCollection aptCollection)
        {
            SpecializedExtensionCommonData sExtCommon = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (sExtCommon != null)
            {
                sExtCommon.AccessPageTypeCollection = aptCollection;
                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage,
                        sExtCommon);
            }
            else
            {
                logger.Error("Error when saving Access rights for the Extension page types");
            }

        }

    }
}
