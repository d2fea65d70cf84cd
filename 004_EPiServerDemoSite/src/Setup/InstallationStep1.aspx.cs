/*
 * Runs the first stage of site installation by importing a fixed series of files from the site's
 * Setup folder, then setting the configured start page and redirecting to step two. The imports
 * cover composer categories and blocks, tabs, page types, dynamic property definitions, global
 * functions, community data and page content. Completion flags in SettingFactory's stored settings
 * control access: a finished installation sends every load to the site root, and a finished step
 * one sends the button handler there. Success is judged by whether the global function container
 * has a positive ID after the imports. Only then is the step-one flag saved and the ID passed on
 * in the query string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data.SqlClient;

using log4net;

using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.Configuration;
using EPiServer.SpecializedProperties;
using EPiServer.Enterprise;

using Galvinia.Extension.Controllers;
using Galvinia.Extension.Enterprise;

using EPiServer;
using EPiServer.Community.Club;
using EPiServer.Community.ImageGallery;
using EPiServer.Community.Calendar;
using EPiServer.Community.Blog;
using EPiServer.Community.NewsFeed;

using EPiServer.EntityDataTransfer;
using EPiServer.EntityDataTransfer.Configuration;
using EPiServer.EntityDataTransfer.Transfer;

using EPiServer.DemoSite.Utilities;
namespace EPiServer.DemoSite.Setup
{
    public class InstallationStep1 : SimplePage
    {
        /// <summary>
        /// One logger for the page type; every step below writes its progress here, so the log is
        /// the main record of how far installation got.
        /// </summary>
        ILog _logger = LogManager.GetLogger(typeof(InstallationStep1));

        #region const
        /// <summary>
        /// Each file name is resolved under the Setup folder of the site's physical root by the
        /// import method that uses it; a missing file makes that method return false without
        /// importing.
        /// </summary>
        private const string ComposerBlockCategriesFileName = "Overlook.ComposerBlockCategories.episerverdata";
        private const string ComposerBlocksFileName = "Overlook.ComposerBlocks.xml";
        private const string ExtensionSysImagePageTypeForAlteringVisibleInEditModeFileName = "Overlook.ExtensionSysImagePageTypeForAlteringVisibleInEditMode.episerverdata";

        private const string ComposerGlobalBlocksFileName = "Overlook.ComposerGlobalFunctions.episerverdata";
        private const string TabsFileName = "Overlook.Tabs.episerverdata";
        private const string PageTypesFileName = "Overlook.PageTypes.episerverdata";
        private const string DynamicPropertyDefinitionsFileName = "Overlook.DynamicPropertiesDefinitions.episerverdata";
        private const string PageDataFileName = "Overlook.episerverdata";
        private const string CommunityDataFileName = "Overlook.CommunityData.xml";
        #endregion

        protected HtmlForm aspnetForm;
        protected Label lblMessage;
        protected Button btnFinish;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Checked on every request, including the button postback, so once installation is
            // flagged complete this page can no longer run any step.
            if (SettingFactory.Instance.Setting.IsInstallationProcessCompleted)
            {
                _logger.Info("This Overlook site has already installed. Redirect to StartPage");
                GoToUrl("/");
            }
        }

        protected void DoSetup(object sender, EventArgs e)
        {
            // Guards against running the imports a second time, for example on a repeated postback
            // after step one has been saved.
            if (SettingFactory.Instance.Setting.IsInstallationProcessStep1Completed)
            {
                _logger.Info("This Overlook site has already passed Step1");
                GoToUrl("/");
                return;
            }

            // Declared outside the try so the finally block and the redirect decision after it can
            // read them; the ID stays 0 if any import throws.
            PageReference newGlobalFunctionContainer = null;
            var oldGlobalFunctionContainerID = 0;
            var isStep1Success = false;

            try
            {
                // The boolean results of these calls are not inspected: a missing file only makes
                // that call return false. An exception from any import skips all later steps and
                // propagates after the finally block, leaving nothing saved.
                ImportComposerBlockCategories();
                ImportComposerBlocks();
                ModifyComposerPageTypeAfterImport();

                ImportTabs();
                ImportPageTypes();
                ImportDynamicPropertyDefinitions();
                ImportComposerGlobalFunctions();
                ImportCommunityData();

                // Import data
                ImportPageData();
                newGlobalFunctionContainer = ContainerManager.GetGlobalFunctionContainer(); // do after import all data
                // This ID is handed to step two in the query string; a value of 0 or less is
                // treated as failure below.
                oldGlobalFunctionContainerID = newGlobalFunctionContainer.ID;

                // Runs after all imports, so the imports above that target PageReference.StartPage
                // use the start page configured before this call changes it.
                SetPageStartIdToImportedPage();
                if (oldGlobalFunctionContainerID > 0)
                {
                    // Chained assignment sets the stored step-one flag and the local success flag
                    // together; the flag is only persisted by the Save in the finally block.
                    isStep1Success = SettingFactory.Instance.Setting.IsInstallationProcessStep1Completed = true;
                    _logger.Info("Installation Step1 completed");
                }
            }
            finally
            {
                // Persists only on success; if an import threw, nothing is saved and the exception
                // continues upward, so the step can be run again.
                if (isStep1Success)
                {
                    // Save setting
                    SettingFactory.Instance.Save();
                    _logger.Debug("Save IsInstallationProcessStep1Completed = true to DDS");
                }

            }

            // For example, a container ID of 42 gives
            // /Setup/InstallationStep2.aspx?oldGlobalFunctionContainerID=42.
            if (isStep1Success && oldGlobalFunctionContainerID > 0)
            {
                var url = string.Format("/Setup/InstallationStep2.aspx?oldGlobalFunctionContainerID={0}", oldGlobalFunctionContainerID);
                _logger.Debug("Redirect to Step2 of installation process: " + url);
                GoToUrl(url);
            }
            else
            {
                _logger.Error("Installation Step1 failed");
                // Shown only when the imports finished without an exception but the container ID
                // was not positive.
                lblMessage.Text = Translate("/setup/reinstall");
            }
        }

        /// <summary>
        /// Imported beneath the root page, like the page type adjustment, tabs, page types and
        /// property definitions; the result is false only when the file is missing.
        /// </summary>
        private bool ImportComposerBlockCategories()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", ComposerBlockCategriesFileName));
            var result = ImportEPiServerDataFile(file, PageReference.RootPage);
            _logger.InfoFormat("Import ComposerBlockCategories from file {0} to Page {1}", file, PageReference.RootPage.ID);
            return result;
        }

        private bool ImportComposerBlocks()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", ComposerBlocksFileName));
            if (File.Exists(file))
            {
                // This .xml file goes through Import.ImportXml instead of ImportEPiServerDataFile,
                // so it has its own existence check and error log.
                Import.ImportXml(file);
                _logger.InfoFormat("Import ComposerBlocks from file {0}", file);
                return true;
            }
            else
            {
                _logger.Error(string.Format("Import ComposerBlocks, file not found : {0}", file));
                return false;
            }
        }
        private bool ModifyComposerPageTypeAfterImport()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", ExtensionSysImagePageTypeForAlteringVisibleInEditModeFileName));
            var result = ImportEPiServerDataFile(file, PageReference.RootPage);
            _logger.InfoFormat("Import file to modify ComposerPageType after import, from file {0} to Page {1}", file, PageReference.RootPage.ID);
            return result;
        }

        private bool ImportTabs()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", TabsFileName));
            var result = ImportEPiServerDataFile(file, PageReference.RootPage);
            _logger.InfoFormat("Import Tabs from file {0} to Page {1}", file, PageReference.RootPage.ID);
            return result;
        }

        private bool ImportPageTypes()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", PageTypesFileName));
            var result = ImportEPiServerDataFile(file, PageReference.RootPage);
            _logger.InfoFormat("Import PageTypes from file {0} to Page {1}", file, PageReference.RootPage.ID);
            return result;
        }

        private bool ImportDynamicPropertyDefinitions()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", DynamicPropertyDefinitionsFileName));
            var result = ImportEPiServerDataFile(file, PageReference.RootPage);
            _logger.InfoFormat("Import DynamicPropertyDefinitions from file {0} to Page {1}", file, PageReference.RootPage.ID);
            return result;
        }

        private bool ImportComposerGlobalFunctions()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", ComposerGlobalBlocksFileName));
            // Imported beneath the current start page rather than the root, as is the page data
            // below.
            var result = ImportEPiServerDataFile(file, PageReference.StartPage);
            _logger.InfoFormat("Import ComposerGlobalFunctions (along with linked Image) from file {0} to StartPage {1}", file, PageReference.StartPage.ID);
            return result;
        }

        private bool ImportPageData()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", PageDataFileName));
            var result = ImportEPiServerDataFile(file, PageReference.StartPage);
            _logger.InfoFormat("Import ImportPageData (along with Image, ...) from file {0} to StartPage {1}", file, PageReference.StartPage.ID);
            return result;
        }

        private bool ImportCommunityData()
        {
            var file = Path.Combine(HttpContext.Current.Server.MapPath("~"),
                          string.Format("Setup\\{0}", CommunityDataFileName));
            if (File.Exists(file))
            {
                var configurations = EntityTransferConfiguration.Instance;
                // The context reads the community entity file with the transfer configuration and
                // is disposed as soon as the import returns.
                using (var context = new DeserializerContext(configurations, new EntityReader(file)))
                {
                    context.Import();
                }
                _logger.InfoFormat("Import CommunityData from file {0}", file);
                return true;
            }
            else
            {
                _logger.Error(string.Format("Import CommunityData, file not found : {0}", file));
                return false;
            }
        }

        private void SetPageStartIdToImportedPage()
        {
            // Looks only at direct children of the root page and takes the first whose page type
            // name matches, ignoring case; if none matches, the start page setting is left
            // unchanged.
            var webPage = DataFactory.Instance.GetChildren(PageReference.RootPage)
                .Where(p => string.Equals(p.PageTypeName, "[ExtensionSys] Start page", StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();
            if (webPage != null && !PageReference.IsNullOrEmpty(webPage.PageLink))
            {
                _logger.InfoFormat("Found Overlook's WelcomePage {0}", webPage.PageLink.ID);
                // The new start page ID is saved at once, before the step-one flag is saved in
                // DoSetup.
                Settings.Instance.PageStartId = webPage.PageLink.ID; //start page
                Settings.Instance.Save();
                _logger.InfoFormat("Change StartPageID in episerver.config file to {0}", webPage.PageLink.ID);
            }
        }

        private bool ImportEPiServerDataFile(string dataFileName, PageReference destinationRoot)
        {
            // Missing files are skipped without a log entry here; callers still log their info
            // line with the path.
            if (!File.Exists(dataFileName)) return false;

            var importer = new DataImporter();
            // FileMode.Open requires the file to exist, which was just checked; the stream is
            // closed after Import returns.
            importer.Stream = new FileStream(dataFileName, FileMode.Open);
            importer.DestinationRoot = destinationRoot;
            importer.Import();
            importer.Stream.Close();
            _logger.DebugFormat("{0} --- {1} --- {2}", "ImportEPiServerDataFile", dataFileName, destinationRoot.ID);
            return true;
        }



        private void GoToUrl(string url)
        {
            // Passing true ends the response, so ASP.NET stops the request with a
            // ThreadAbortException and no code after the call runs.
            Response.Redirect(url, true);
        }

    }
}
