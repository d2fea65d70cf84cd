/*
 * Gives static access to the extension's configuration, error handling level and storage managers,
 * on a class derived from EPiServer.Global. Six storage managers are cached in static fields, and
 * each is created the first time its property is read. The page data storage manager is instead
 * created on every read. The configuration section and the error handling level are read through
 * to ComposerSection and PageDataManager on each access. InitializeSettings sets up categories
 * only when an extension data page can be found.
 */
using System.Web;
using System.Web.Routing;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using EPiServer;
using EPiServer.Composer.Configuration;
using EPiServer.Configuration;
using EPiServer.Core;
using log4net;

namespace Galvinia.Extension.Common
{
    public sealed class GlobalSettings : EPiServer.Global
    {
        /// <summary>
        /// Cached storage managers; each stays null until its property getter first runs, then
        /// keeps that instance for the lifetime of the static class.
        /// </summary>
        static private ICategoryStorage _categoryStorageManager = null;
        static private IAccessPageTypeStorage _accessPageTypeStorageManager = null;
        static private IRuleContentAreaStorage _ruleContentAreaStorageManager = null;
        static private IAccessFunctionTypeStorage _accessFunctionTypeStorageManager = null;
        static private IDefaultAccessFunctionTypeStorage _defaultAccessFunctionTypeStorageManager = null;
        static private IDefaultAccessPageTypeStorage _defaultAccessPageTypeStorageManager = null;
        /// <summary>
        /// Shared by the creation debug messages in the getters and the info messages in
        /// InitializeSettings.
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(typeof(GlobalSettings));

        /// <summary>
        /// Returns the configuration section instance
        /// </summary>
        /// <returns>Configuration section instance</returns>
        public static ComposerSection ConfigurationSettings
        {
            get
            {
                // Nothing is cached here; every read returns ComposerSection.Instance.
                return ComposerSection.Instance;
            }
        }

        /// <summary>
        /// Returns a new page data storage manager
        /// </summary>
        /// <returns>Page data storage manager</returns>
        public static IExtensionStorage PageDataStorageManager
        {
            get
            {
                // Unlike the other storage properties, this getter is not cached, so two reads
                // return two separate PageDataStorage objects.
                return new PageDataStorage();
            }
        }

        /// <summary>
        /// Returns the category storage manager, using Singleton pattern
        /// </summary>
        /// <returns>Category storage manager</returns>
        public static ICategoryStorage CategoryStorageManager
        {
            get
            {
                if (_categoryStorageManager == null)
                {
                    // The level check skips the debug call entirely when debug logging is off; the
                    // same pattern repeats in each getter below.
                    if (logger.IsDebugEnabled)
                        logger.Debug("Creating CategoryStorageManager");

                    // Created on first read only; every later read returns this same object until
                    // the process ends.
                    _categoryStorageManager = new CategoryStorage();
                }

                return _categoryStorageManager;
            }
        }

        /// <summary>
        /// Returns the AccessPageType storage manager, using Singleton pattern
        /// </summary>
        /// <returns>AccessPageType storage manager</returns>
        public static IAccessPageTypeStorage AccessPageTypeStorageManager
        {
            get
            {
                if (_accessPageTypeStorageManager == null)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Creating AccessPageTypeStorageManager");

                    // Same lazy pattern as the category manager: built once, then reused.
                    _accessPageTypeStorageManager = new AccessPageTypeStorage();
                }

                return _accessPageTypeStorageManager;
            }
        }

        /// <summary>
        /// Returns the AccessFunctionType storage manager, using Singleton pattern
        /// </summary>
        /// <returns>AccessFunctionType storage manager</returns>
        public static IAccessFunctionTypeStorage AccessFunctionTypeStorageManager
        {
            get
            {
                if (_accessFunctionTypeStorageManager == null)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Creating AccessFunctionTypeStorageManager");

                    _accessFunctionTypeStorageManager = new AccessFunctionTypeStorage();
                }

                return _accessFunctionTypeStorageManager;
            }
        }

        /// <summary>
        /// Returns the RuleContentAreaType storage manager, using Singleton pattern
        /// </summary>
        /// <returns>RuleContentArea storage manager</returns>
        public static IRuleContentAreaStorage RuleContentAreaStorageManager
        {
            get
            {
                if (_ruleContentAreaStorageManager == null)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Creating RuleContentAreaStorageManager");

                    _ruleContentAreaStorageManager = new RuleContentAreaStorage();
                }

                return _ruleContentAreaStorageManager;
            }
        }

        /// <summary>
        /// Returns the DefaultAccessFunctionType storage manager, using Singleton pattern
        /// </summary>
        /// <returns>DefaultAccessFunctionType storage manager</returns>
        public static IDefaultAccessFunctionTypeStorage DefaultAccessFunctionTypeStorageManager
        {
            get
            {
                if (_defaultAccessFunctionTypeStorageManager == null)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Creating DefaultAccessFunctionTypeStorageManager");

                    _defaultAccessFunctionTypeStorageManager = new Galvinia.Extension.Core.DefaultAccessFunctionTypeStorage();
                }

                return _defaultAccessFunctionTypeStorageManager;
            }
        }

        /// <summary>
        /// Returns the DefaultAccessPageType storage manager, using Singleton pattern
        /// </summary>
        /// <returns>DefaultAccessPageType storage manager</returns>
        public static IDefaultAccessPageTypeStorage DefaultAccessPageTypeStorageManager
        {
            get
            {
                if (_defaultAccessPageTypeStorageManager == null)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Creating DefaultAccessPageTypeStorageManager");

                    _defaultAccessPageTypeStorageManager = new DefaultAccessPageTypeStorage();
                }

                return _defaultAccessPageTypeStorageManager;
            }
        }

        /// <summary>
        /// Returns the error handling level setting
        /// </summary>
        /// <returns>Error handling level setting</returns>
        public static Core.ExtensionGeneric.ErrorHandlingLevel ErrorHandlingLevelSetting
        {
            get
            {
                // Not cached: each read asks PageDataManager again, so a changed setting is seen
                // on the next read.
                return PageDataManager.GetErrorHandlingLevel();
            }
        }

        /// <summary>
        /// Initialize all settings
        /// </summary>
        internal static void InitializeSettings()
        {
            logger.Info("InitializeSettings");

            // The presence of the extension data page decides whether category setup runs at all.
            PageReference dataPageLink = ContainerManager.GetExtensionDataPage();
            // When the link is null or empty, CategoryManager.Initialize is skipped and only the
            // two info lines are logged.
            if (!PageReference.IsNullOrEmpty(dataPageLink))
            {
                CategoryManager.Initialize();
            }

            logger.Info("InitializeSettings done.");
        }
    }
}
