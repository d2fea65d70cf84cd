/*
 * A provider that stores the access function type collection inside the specialized common data
 * attached to the start page. Load and Save both fetch that whole data object through
 * PageDataManager.
 */
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Providers;
using EPiServer.Core;

namespace Galvinia.Extension.Common
{
    internal class AccessFunctionTypeStorage : ProviderBase, IAccessFunctionTypeStorage
    {
        private static readonly Logger logger = new Logger(typeof (AccessFunctionTypeStorage));
        private string name = "AccessFunctionTypeStorage";

        /// <summary>
        /// Only records the provider name; the configuration values are ignored.
        /// </summary>
        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection configValue)
        {
            this.name = name;
        }
        #region IAccessFunctionTypeStorage Members

        /// <summary>
        /// If the common data cannot be loaded, the failure is logged and an empty collection is
        /// returned instead of null.
        /// </summary>
        public AccessFunctionTypeCollection Load()
        {
                var sepecializedCommonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
                if (sepecializedCommonData != null)
                {
                    return sepecializedCommonData.AccessFunctionTypeCollection;
                }
                logger.Error("Error when loading SpecializedExtensionCommonData");
                return new AccessFunctionTypeCollection();

        }

        /// <summary>
        /// Load-modify-save: the collection is placed into the freshly loaded data object, and the
        /// whole object is written back. If loading fails, the failure is logged and nothing is
        /// saved.
        /// </summary>
        public void Save(AccessFunctionTypeCollection aftCollection)
        {
            var sepecializedCommonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (sepecializedCommonData != null)
            {
                sepecializedCommonData.AccessFunctionTypeCollection = aftCollection;
                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, sepecializedCommonData);
            }
            else
            {
                logger.Error("Error when Save the AccessFunctionTypeCollection");
            }

        }

        public override string ProviderName
        {
            get { return this.name; }
        }

        #endregion
    }
}
