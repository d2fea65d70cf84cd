/*
 * Provider that stores the site-wide DefaultAccessFunctionType in the specialized common data of
 * the start page. Load and Save both read that common data first, and Save writes it back with the
 * new value. When the common data cannot be loaded, both log an error instead of throwing.
 */
using Galvinia.Extension.Common;
using EPiServer.Core;
using Galvinia.Extension.Controllers;
using System.Collections.Specialized;
using Galvinia.Providers;

namespace Galvinia.Extension.Core
{
    public class DefaultAccessFunctionTypeStorage : ProviderBase, IDefaultAccessFunctionTypeStorage
    {
        private static readonly Logger logger = new Logger(typeof(DefaultAccessFunctionTypeStorage));

        private string name = "DefaultAccessFunctionTypeStorage";

        public DefaultAccessFunctionTypeStorage() { }

        /// <summary>
        /// Only the configured provider name is kept; the configuration values are ignored.
        /// </summary>
        public override void Initialize(string name, NameValueCollection configValue)
        {
            this.name = name;
        }

        public override string ProviderName
        {
            get { return name; }
        }

        #region IDefaultAccessFunctionTypeStorage Members

        public DefaultAccessFunctionType Load()
        {
            SpecializedExtensionCommonData pageCommonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (pageCommonData != null)
            {
                return pageCommonData.DefaultAccessFunctionType;
            }
            else
            {
                logger.Error("Error when loading DefaultAccessFunctionType");
                // When the common data is missing, callers get a new default instance instead of
                // null.
                return new DefaultAccessFunctionType();
            }
        }

        public void Save(DefaultAccessFunctionType defaultAccessFunctionType)
        {
            SpecializedExtensionCommonData pageCommonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (pageCommonData != null)
            {
                pageCommonData.DefaultAccessFunctionType = defaultAccessFunctionType;
                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, pageCommonData);
            }
            else
            {
                // Nothing is saved in this case, and no exception reaches the caller.
                logger.Error("Error when saving DefaultAccessFunctionType");
            }
        }
        #endregion
    }
}
