/*
 * Limits the wizard's site list to web applications ready for this upgrade: after base setup, it
 * reads the product version beside the running assembly and filters the second page's sites by
 * their bin assemblies.
 */
using EPiServer.Install.CMS.UI.Wizards;
using EPiServer.Install.Common;
using System;
using System.Reflection;
using System.IO;
using EPiServer.Install.WebServer;
using EPiServer.Install.UI.Controls;
using EPiServer.Install;

namespace EPiServer.Composer.Wizard
{
    public class ComposerUpgradeWizard : InstallModuleWizard
    {
        /// <summary>
        /// With the end value, bounds both extension assemblies to the 4.0 line.
        /// </summary>
        private const string UpgradeStartVersion = "4.0.0.0";
        private const string UpgradeEndVersion = "4.0.65535.65535";
        public ComposerUpgradeWizard(string scriptPath) : base(scriptPath) {}

        protected override void PreShow()
        {
            base.PreShow();
            // Passed as both bounds, so the site's EPiServer.dll must match exactly; Pages[1] must
            // be a SelectSiteControl or the cast throws.
            var epiServerVersion = new Version(EPiServer.Install.Common.ProductVersion.Version(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
            ((SelectSiteControl)Pages[1]).ShouldListApplication = (WebApplication app) => (app.IsSiteWithAssembly("EPiServer.dll") && WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\EPiServer.dll"), epiServerVersion, epiServerVersion) && WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\Galvinia.Extension.dll"), new Version(UpgradeStartVersion), new Version(UpgradeEndVersion)) && WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\Galvinia.Extension.UI.dll"), new Version(UpgradeStartVersion), new Version(UpgradeEndVersion)));
        }
    }
}
