/*
 * Seeds one-time data when the web application starts: the extension's admin groups, a default
 * access-rights list and imported personalization block data. Each step runs only while its flag
 * in SettingFactory.Instance.Setting is false, and the flag is set once the step returns. The
 * settings are saved once, at the end, and only if a flag changed. Any exception is logged and
 * swallowed, so later steps are skipped and Save is not reached in that run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.Enterprise;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Security;

namespace Galvinia.Extension.Handlers
{
    /// <summary>
    /// Runs after the EPiServer web initialization module, so its services are ready when this
    /// module starts.
    /// </summary>
    [ModuleDependency(typeof(global::EPiServer.Web.InitializationModule))]
    public sealed class DataInitialization : IInitializableModule
    {
        private static Logger _logger = new Logger(typeof(DataInitialization));

        #region IInitializableModule Members

        public void Initialize(InitializationEngine context)
        {
            // Returns for a null context or any host other than a web application, because the
            // import step needs an HTTP context.
            if (context == null || context.HostType != HostType.WebApplication)
            {
                return;
            }
            try
            {
                bool changed = false;

                if (!SettingFactory.Instance.Setting.IsComposerAdminsConfigured)
                {
                    SetupComposerGroup();
                    // The flag is set even when SetupComposerGroup returned early because groups
                    // were already stored, so the check is not repeated on later starts.
                    SettingFactory.Instance.Setting.IsComposerAdminsConfigured = true;
                    changed = true;
                }

                if (!SettingFactory.Instance.Setting.IsDefaultAccessRightConfigured)
                {
                    SetupDefaultAccessRights();
                    SettingFactory.Instance.Setting.IsDefaultAccessRightConfigured = true;
                    changed = true;
                }

                if (!SettingFactory.Instance.Setting.IsPersonalizationDataImported)
                {
                    // HttpContext.Current can be null here; the import then only logs an error,
                    // yet the flag below is still set, so the import is not tried again.
                    ImportPersonalizationData(context, HttpContext.Current);
                    SettingFactory.Instance.Setting.IsPersonalizationDataImported = true;
                    changed = true;
                }

                // Saving only on a change avoids writing the settings on every start once all
                // three flags are true.
                if (changed)
                {
                    SettingFactory.Instance.Save();                    
                }
            }
            catch (Exception ex)
            {
                // Swallowing the exception lets the application keep starting; flags not yet saved
                // leave their steps to run again on the next start.
                _logger.Error("Error when initialize DataInitialization module", ex);
            }
        }

        /// <summary>
        /// Leaves an existing default access list untouched if it has any entry; otherwise stores
        /// five role entries.
        /// </summary>
        private void SetupDefaultAccessRights()
        {
            var acl = ManageAccessHandler.LoadDefaultAccessFunctionType();
            if (acl.Count > 0)
            {
                return;
            }

            // Four roles get Read, Create, Edit and Delete combined into one int flag value, and
            // Everyone gets Read only.
            var accessGroups = new[]
                                   {
                                       new AccessGroup 
                                           { 
                                               GroupName = "Administrators", 
                                               AccessValue = (int)(AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Delete), 
                                               Type = SecurityEntityType.Role 
                                           },
                                       new AccessGroup 
                                           {
                                               GroupName = "WebAdmins",
                                               AccessValue = (int)(AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Delete),
                                               Type = SecurityEntityType.Role
                                           },
                                       new AccessGroup
                                           {
                                               GroupName = "WebEditors",
                                               AccessValue = (int)(AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Delete),
                                               Type = SecurityEntityType.Role
                                           },
                                       new AccessGroup
                                           {
                                               GroupName = "Creator",
                                               AccessValue = (int)(AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Delete),
                                               Type = SecurityEntityType.Role
                                           },
                                       new AccessGroup
                                           {
                                               GroupName = "Everyone",
                                               AccessValue = (int)AccessLevel.Read,
                                               Type = SecurityEntityType.Role
                                           }
                                   };
            
            var defaultAccessFunctionType = new DefaultAccessFunctionType(accessGroups);
            ManageAccessHandler.SaveDefaultAccessFunctionType(defaultAccessFunctionType);
        }

        public void Uninitialize(InitializationEngine context)
        {
            
        }

        public void Preload(string[] parameters)
        {
        }

        private static void ImportPersonalizationData(InitializationEngine context, HttpContext httpContext)
        {

            if (httpContext == null)
            {
                _logger.Error("HttpContext cannot be null");
                return;
            }

            // The import file is resolved against the application root; a missing file is logged
            // rather than thrown.
            var file = httpContext.Server.MapPath("~/Galvinia/Plugin/Extension/Setup/PersonalizationBlockData.xml");
            if (System.IO.File.Exists(file))
            {
                Import.ImportXml(file);
            }
            else
            {
                _logger.Error(string.Format("Import file not found : {0}", file));
            }
        }

        private static void SetupComposerGroup()
        {
            // Any admin groups already stored stop this step, so earlier choices are never
            // overwritten.
            if (DefaultAccessManager.LoadDefaultExtensionAdminGroups().Count() > 0)
            {
                return;
            }

            DefaultAccessManager.SaveDefaultExtensionAdminGroups(GetDefaultComposerAdminGroups().ToArray());
        }

        /// <summary>
        /// Returns, in listed order, the default names that match an existing group, compared
        /// ignoring case under the current culture. If only "administrators" exists, the result is
        /// ["Administrators"], the default spelling rather than the stored one. If neither exists,
        /// an empty list is returned and saved.
        /// </summary>
        private static List<string> GetDefaultComposerAdminGroups()
        {
            var defaultComposerAdminGroups = new[] { "Administrators", "CmsAdmins" };
            var epGroups = UserManager.GetAllGroups();
            var groupsToAdd = defaultComposerAdminGroups
                .Where(composerGroup => epGroups.ToList().Exists(epiGroup => string.Compare(epiGroup, composerGroup, StringComparison.CurrentCultureIgnoreCase) == 0))
                .ToList();
            return groupsToAdd;
        }

        #endregion
    }
}
