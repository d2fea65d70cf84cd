/*
 * Answers whether the current user or a named user is an extension administrator, and reads and
 * writes the default admin groups kept in the start page's specialized common data. The groups
 * object is loaded on first use into a static field and reused after that. Save changes that
 * shared instance before writing it back, so later checks see the new groups without reloading.
 */
using System.Collections.Generic;
using EPiServer.Security;
using Galvinia.Extension.Core;
using EPiServer.Core;
using Galvinia.Extension.Common;
namespace Galvinia.Extension.Controllers
{
    public static class DefaultAccessManager
    {
        private static readonly Logger logger = new Logger(typeof(DefaultAccessManager));
        private static DefaultExtensionAdminGroups _defaultExtensionAdminGroups = null;

        private static DefaultExtensionAdminGroups DefaultExtensionAdminGroups
        {
            get
            {
                // The data is loaded only on first access. After that, the cached instance is
                // returned even if the stored data is changed elsewhere.
                if (_defaultExtensionAdminGroups == null)
                {
                    SpecializedExtensionCommonData sExtCommon = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);
                    _defaultExtensionAdminGroups = sExtCommon.DefaultExtensionAdminGroups;
                }

                return _defaultExtensionAdminGroups;
            }
        }

        #region UI Methods

        public static bool IsExtensionAdmin()
        {
            return DefaultExtensionAdminGroups.IsExtensionAdmin();
        }

        public static bool IsExtensionAdmin(string username)
        {
            return DefaultExtensionAdminGroups.IsExtensionAdmin(username);
        }

        public static string[] LoadDefaultExtensionAdminGroups()
        {
            string[] adminGroups = NormalizeAdminGroup(DefaultExtensionAdminGroups.AdminGroups);

            if (adminGroups == null)
            {
                logger.Error("while load DefaultExtenisonAdminGroups: ");
                adminGroups = NormalizeAdminGroup(new string[0]);
            }

            return adminGroups;
        }

        public static void SaveDefaultExtensionAdminGroups(string[] adminGroups)
        {
            // The cached instance is updated first. In-memory admin checks therefore change even
            // when the write below is skipped because the common data failed to load.
            DefaultExtensionAdminGroups.AdminGroups = NormalizeAdminGroup(adminGroups);

            SpecializedExtensionCommonData sExtCommon = PageDataManager.LoadSpecializedCommonData(PageReference.StartPage);

            if (sExtCommon != null)
            {
                sExtCommon.DefaultExtensionAdminGroups = DefaultExtensionAdminGroups;
                PageDataManager.SaveSpecializedCommonData(PageReference.StartPage,
                        sExtCommon);
            }
            else
            {
                logger.Error("while saving DefaultExtenisonAdminGroups");
            }

           
        }

        /// <summary>
        /// Returns a new array with the same groups in the same order, so the caller and the groups
        /// object do not share one array.
        /// </summary>
        static string[] NormalizeAdminGroup(string[] adminGroups)
        {
            string webadmins = WindowsAdministratorsRole.RoleName;

            List<string> newGroups = new List<string>(adminGroups);
            return newGroups.ToArray();
        }
        #endregion

    }
}
