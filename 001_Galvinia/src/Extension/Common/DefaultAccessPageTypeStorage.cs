/*
 * A provider that keeps the default access page type inside the start page's specialized common
 * data. It reads and writes that whole data object through PageDataManager.
 */
using System.Collections.Specialized;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Providers;
using EPiServer.Core;

namespace Galvinia.Extension.Common
{
    internal class DefaultAccessPageTypeStorage : ProviderBase, IDefaultAccessPageTypeStorage
    {
        private static readonly Logger logger = new Logger(typeof(DefaultAccessPageTypeStorage));
        private string name = "DefaultAccessPageTypeStorage";
        #region IDefaultAccessPageTypeStorage Members

        /// <summary>
        /// Stores the given name as ProviderName. The configuration values are not read.
        /// </summary>
        public override void Initialize(string name, NameValueCollection configValue)
        {
            this.name = name;
        }

        /// <summary>
        /// When the common data is missing, the failure is logged and a new DefaultAccessPageType
        /// is returned, so callers never receive null from this path.
        /// </summary>
        public DefaultAccessPageType Load()
        {

            var sepecializedCommonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (sepecializedCommonData != null)
            {
                logger.Info("Load the DefaultAccessPageType");
                return sepecializedCommonData.DefaultAccessPageType;
            }
            logger.Error("Error when loading DefaultAccessPageType");
            return new DefaultAccessPageType();

        }

        /// <summary>
        /// Replaces the value in the loaded data object and saves the whole object back to the
        /// start page. If the data cannot be loaded, the failure is only logged and nothing is
        /// written.
        /// </summary>
        public void Save(DefaultAccessPageType accessPageTypeStorage)
        {

            var sepecializedCommonData = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
            if (sepecializedCommonData != null)
            {
                sepecializedCommonData.DefaultAccessPageType = accessPageTypeStorage;
                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, sepecializedCommonData);
            }
            else
            {
                logger.Error("Error when saving DefaultAccessPageType");
            }

        }

        public override string ProviderName
        {
            get { return this.name; }
        }

        #endregion
    }
}
