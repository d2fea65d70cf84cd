/*
 * Hooks the extension into EPiServer startup and shutdown for web application hosts. On startup it
 * configures logging, subscribes to DataFactory page events, Enterprise export, import and
 * mirroring events, and a cache-removal event, and repairs the link to the global function edit
 * page; shutdown removes the same handlers. The page handlers keep a cache of content function
 * work versions in step with loads, saves, publishes and deletes. On save they also keep each
 * extension page's serialized structure current, including copying structure and functions when a
 * page is copied. CreatingPage, CreatedPage and SavedPage pass copy and creation progress to each
 * other through keys in Context.Current, so they rely on the order in which DataFactory raises
 * them. Before a mirror run, the shadow pages that belong to mirrored extension pages are added to
 * each content package as extra tree diffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvinia.Extension.Core;
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Core;
using Galvinia.Extension.Controllers;
using System.IO;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using System.Web;
using EPiServer.DataAccess;
using EPiServer.BaseLibrary;
using EPiServer.Security;
using System.Web.Configuration;
using System.Configuration;
using log4net.Config;
using EPiServer.Core.Transfer;
using Galvinia.Extension.Enterprise;
using Galvinia.Extension.Common;
using System.Globalization;
using EPiServer.Composer.Configuration;

namespace Galvinia.Extension.Handlers
{
    /// <summary>
    /// InitializationModule is to initialize extension when system startup and event register. 
    /// </summary>
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    internal class InitializationModule : IInitializableModule
    {
        /// <summary>
        /// The copycontext constant
        /// </summary>
        private const string CopyContext = "ExtensionCopyContext";
        /// <summary>
        /// The name of global function edit page type.
        /// </summary>
        private const string GLOBAL_FUNCTION_EDIT_PAGE_TYPE = "[ExtensionSys] Global Function Edit page";
        /// <summary>
        /// Page type name matched when searching beneath the extension data page for container
        /// pages, whose ContainerPageProperty holds serialized ContainerPageSettings.
        /// </summary>
        private const string CONTAINER_PAGE_TYPE = "[ExtensionSys] Extension Container";

        #region Fields

        /// <summary>
        /// Created in InitExtension right after log4net is configured; the handlers that write to
        /// it are subscribed only after that assignment in the same method.
        /// </summary>
        private static Logger _logger;
        /// <summary>
        /// Static guard shared by every instance: InitExtension sets it before subscribing and
        /// UninitializeExtension clears it before unsubscribing, so repeated Initialize or
        /// Uninitialize calls do not add or remove handlers twice.
        /// </summary>
        private static bool _isInitialized;

        #endregion Fields

        private InitializationModule()
        {
        }

        #region Public Methods

        /// <summary>
        /// Does its work only when the host is a web application; for any other host nothing is
        /// configured or subscribed. The order is composer settings first, then extension setup,
        /// then the edit page check, which reads GlobalSettings prepared during extension setup.
        /// </summary>
        public void Initialize(InitializationEngine context)
        {
            if (context.HostType == HostType.WebApplication)
            {
                // Initialize compeser settings
                ComposerSection.Initialize(context.HostType);
                
                // Guarded by the static flag, so only the first call configures logging and
                // subscribes handlers.
                InitExtension();

                //Check global function page
                CheckGlobalFunctionEditPage();
            }

        }

        /// <summary>
        /// Create and update global function edit page if it has been hided.
        /// </summary>
        private void CheckGlobalFunctionEditPage()
        {
            // Runs only when a data page link is configured and no edit page link is; if the edit
            // page link is already set, the method changes nothing.
            if (!PageReference.IsNullOrEmpty(GlobalSettings.ConfigurationSettings.ExtensionDataPageLink))
            {
                if (PageReference.IsNullOrEmpty(GlobalSettings.ConfigurationSettings.EditGlobalFunctionPageLink))
                {
                    // Matches pages whose type name equals the global function edit page type; the
                    // search below is rooted at the extension data page.
                    PropertyCriteriaCollection criteriaCollection = new PropertyCriteriaCollection()
                                                                       {
                                                                           new PropertyCriteria()
                                                                               {
                                                                                   Condition
                                                                                       =
                                                                                       EPiServer.Filters.CompareCondition.
                                                                                       Equal,
                                                                                   Name = "PageTypeName",
                                                                                   Value =
                                                                                       GLOBAL_FUNCTION_EDIT_PAGE_TYPE,
                                                                                   Required = true,
                                                                                   Type =
                                                                                       PropertyDataType.
                                                                                       String
                                                                               }
                                                                       };

                    PageDataCollection pages = DataFactory.Instance.FindPagesWithCriteria(
                        GlobalSettings.ConfigurationSettings.ExtensionDataPageLink, criteriaCollection);
                   
                    // When several such pages exist, only the first one returned is used; when
                    // none exist, nothing is changed, including web.config.
                    if (pages.Count > 0)
                    {
                        // A writable clone is needed because its ExtensionPageProperty is
                        // rewritten and saved below. That property holds serialized
                        // SpecializedExtensionPageData recording which page guid and shadow page
                        // the structure belongs to.
                        PageData pageData = DataFactory.Instance.GetPage(pages[0].PageLink).CreateWritableClone();
                        string extenionPageProperty = pageData["ExtensionPageProperty"] as string;
                        SpecializedExtensionPageData spPageData =
                                Serializer.Deserialize<SpecializedExtensionPageData>(extenionPageProperty);

                        // A mismatch means the stored structure still names another page guid; the
                        // method then looks for the container page whose settings link to that old
                        // guid and rebinds the data to this page and that container. If no
                        // container matches, the page is left as it is, but web.config is still
                        // updated.
                        if (pageData.PageGuid != spPageData.ExtensionPageData.Guid)
                        {
                            PropertyCriteriaCollection rootCriteria =
                                        new PropertyCriteriaCollection()
                                            {
                                                new PropertyCriteria()
                                                {
                                                    // This criterion compares the page type name as
                                                    // PropertyDataType.PageType, whereas the edit page
                                                    // search above uses String.
                                                    Name = "PageTypeName", 
                                                    Type = PropertyDataType.PageType, 
                                                    Value = CONTAINER_PAGE_TYPE, 
                                                    Required = true, 
                                                    Condition = EPiServer.Filters.CompareCondition.Equal
                                                }
                                            };
                            PageDataCollection rootPages = DataFactory.Instance.FindPagesWithCriteria(
                                GlobalSettings.ConfigurationSettings.ExtensionDataPageLink, rootCriteria);

                            // Only the first container whose ContainerPageSettings link guid
                            // equals the stored guid is used, because the loop breaks after
                            // saving. Containers whose settings deserialize to null are skipped.
                            foreach (PageData rootPage in rootPages)
                            {
                                ContainerPageSettings cps =
                                    Serializer.Deserialize<ContainerPageSettings>(
                                        rootPage.Property["ContainerPageProperty"].Value.ToString());

                                if (cps != null && cps.PageLink.Guid == spPageData.ExtensionPageData.Guid)
                                {
                                    // Worked example: the stored guid G1 names the old page, this
                                    // page has guid G2, and the matching container has ID 57 and
                                    // guid G3; the stored data becomes Guid G2, ShadowPageID 57
                                    // and ShadowGuid G3.
                                    spPageData.ExtensionPageData.Guid = pageData.PageGuid;
                                    spPageData.ExtensionPageData.ShadowPageID = rootPage.PageLink.ID;
                                    spPageData.ExtensionPageData.ShadowGuid = rootPage.PageGuid;

                                    pageData.Property["ExtensionPageProperty"].Value = spPageData.Serialize();
                                    // Saved as a published version with AccessLevel.NoAccess, so
                                    // no access rights of the current user are required while this
                                    // runs at startup.
                                    DataFactory.Instance.Save(pageData, SaveAction.Publish, AccessLevel.NoAccess);

                                    break;
                                }
                            }
                        }

                        // Update webconfig after global function page is corrected.
                        System.Configuration.Configuration configuration = WebConfigurationManager.OpenWebConfiguration("~");
                        // Opens the site root web.config and stores the found page's ID in the
                        // composer section. This happens whether or not the guid needed rebinding.
                        ComposerSection section = (ComposerSection)configuration.GetSection("episerverModules/composer");

                        section.GlobalFunctionEditingPageId = pages[0].PageLink.ID;

                        configuration.Save();
                        
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of Initialize: only web application hosts subscribed handlers, so only they
        /// unsubscribe.
        /// </summary>
        public void Uninitialize(InitializationEngine context)
        {
            if (context.HostType == HostType.WebApplication)
            {
                UninitializeExtension();
            }
        }

        /// <summary>
        /// Required by IInitializableModule; it does nothing here.
        /// </summary>
        public void Preload(string[] parameters)
        {
        }

        #endregion Public Methods

        #region Parivate Methods

        /// <summary>
        /// Initialize extension
        /// </summary>
        private void InitExtension()
        {
            // The flag is set before any work, so a second call returns at once. If a later step
            // throws, the flag stays set and the remaining steps are not retried.
            if (!_isInitialized)
            {
                _isInitialized = true;

                // Configure log4net 
                string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\galvinia.extension.config");
                // The file path under the application's bin folder is lowercased with the
                // invariant culture, and XmlConfigurator.Configure then loads the log4net
                // configuration from that file.
                FileInfo file = new FileInfo(FilePath.ToLower(CultureInfo.InvariantCulture));

                XmlConfigurator.Configure(file);
                _logger = new Logger(typeof(InitializationModule));
                // HttpContext.Current is null when initialization runs outside a request; in that
                // case no application-level value is stored.
                if (HttpContext.Current != null)
                {
                    HttpContext.Current.Application["Galvinia_ComponentArtWebUI_AppKey"] = "YOUR-COMPONENTART-APP-KEY";
                }

                #region find page event

                // Lets the handler strip the data container from the root's children when the edit
                // tree loads them.
                DataFactory.Instance.FinishedLoadingChildren += Instance_FinishedLoadingChildren;

                #endregion find page event

                #region Handle PageSave Event

                // CreatingPage, CreatedPage and SavedPage work together through Context.Current
                // keys to track copies and new pages; LoadingPage and LoadedPage read and fill the
                // work version cache.
                DataFactory.Instance.CreatingPage += Instance_CreatingPage;
                DataFactory.Instance.CreatedPage += Instance_CreatedPage;

                DataFactory.Instance.LoadingPage += Instance_LoadingPage;
                DataFactory.Instance.LoadedPage += Instance_LoadedPage;

                DataFactory.Instance.SavedPage += Instance_SavedPage;
                
                DataFactory.Instance.DeletedPage += Instance_DeletedPage;

                DataFactory.Instance.DeletingPage += Instance_DeletingPage;

                DataFactory.Instance.PublishedPage += Instance_PublishedPage;


                #endregion Handle PageSave Event

                #region Support Enterprise
                // The same two property transform handlers serve plain export and import and
                // mirroring, so they are registered on both DataExporter/DataImporter and the
                // mirroring exporter/importer.
                EPiServer.Enterprise.DataExporter.Exporting += DataExporter_Exporting;
                EPiServer.Enterprise.DataExporter.ExportPropertyEvent += DataExporter_ExportPropertyEvent;

                EPiServer.Enterprise.DataImporter.Imported += DataImporter_Imported;
                EPiServer.Enterprise.DataImporter.ImportPropertyEvent += DataImporter_ImportPropertyEvent;

                EPiServer.Enterprise.Mirroring.MirroringManager.ExecutingMirror += MirroringManager_ExecutingMirror;
                EPiServer.Enterprise.Mirroring.MirroringDataExporter.ExportPropertyEvent += DataExporter_ExportPropertyEvent;
                EPiServer.Enterprise.Mirroring.MirroringDataImporter.ImportPropertyEvent += DataImporter_ImportPropertyEvent;

                #endregion

                // Settings are initialized after the event subscriptions;
                // CheckGlobalFunctionEditPage, which runs after this method in Initialize, reads
                // them.
                GlobalSettings.InitializeSettings();

                #region Remove from cache
                // Subscribes to the framework's remove-from-cache event so that removals raised
                // elsewhere are also applied to the extension's own cache.
                var raisedEvent = EPiServer.Events.Clients.Event.Get(EPiServer.CacheManager.RemoveFromCacheEventId);
                raisedEvent.Raised += RemoveFromCacheEvent_Raised;
                #endregion

                CategoryManager.UpgradeCategorySection();
            }
        }

        /// <summary>
        /// Events whose RaiserId is the local cache manager's are ignored. For any other raiser,
        /// the event parameter is cast to a string cache key and passed to
        /// Global.CacheManager.CacheEventHandle; a parameter of another type throws
        /// InvalidCastException.
        /// </summary>
        private void RemoveFromCacheEvent_Raised(object sender, EPiServer.Events.EventNotificationEventArgs e)
        {
            if(e.RaiserId != EPiServer.CacheManager.LocalCacheManagerRaiserId)
                Global.CacheManager.CacheEventHandle((string)e.Param);
        }

        /// <summary>
        /// Uninitialize extension
        /// </summary>
        private void UninitializeExtension()
        {
            // Clears the flag first, then removes the same handlers InitExtension added. Logging
            // configuration, GlobalSettings and the category section upgrade are not undone.
            if (_isInitialized)
            {
                _isInitialized = false;

                #region find page event

                DataFactory.Instance.FinishedLoadingChildren -= Instance_FinishedLoadingChildren;
                #endregion find page event

                #region Handle PageSave Event

                DataFactory.Instance.CreatingPage -= Instance_CreatingPage;
                DataFactory.Instance.CreatedPage -= Instance_CreatedPage;
                DataFactory.Instance.LoadingPage -= Instance_LoadingPage;
                DataFactory.Instance.LoadedPage -= Instance_LoadedPage;

                DataFactory.Instance.SavedPage -= Instance_SavedPage;
                
                DataFactory.Instance.DeletedPage -= Instance_DeletedPage;
                DataFactory.Instance.DeletingPage -= Instance_DeletingPage;

                DataFactory.Instance.PublishedPage -= Instance_PublishedPage;

                #endregion Handle PageSave Event

                #region Support Enterprise
                EPiServer.Enterprise.DataExporter.Exporting -= DataExporter_Exporting;
                EPiServer.Enterprise.DataExporter.ExportPropertyEvent -= DataExporter_ExportPropertyEvent;


                EPiServer.Enterprise.DataImporter.Imported -= DataImporter_Imported;
                EPiServer.Enterprise.DataImporter.ImportPropertyEvent -= DataImporter_ImportPropertyEvent;

                EPiServer.Enterprise.Mirroring.MirroringManager.ExecutingMirror -= MirroringManager_ExecutingMirror;

                EPiServer.Enterprise.Mirroring.MirroringDataExporter.ExportPropertyEvent -= DataExporter_ExportPropertyEvent;
                EPiServer.Enterprise.Mirroring.MirroringDataImporter.ImportPropertyEvent -= DataImporter_ImportPropertyEvent;
                #endregion

                #region Remove from cache
                var raisedEvent = EPiServer.Events.Clients.Event.Get(EPiServer.CacheManager.RemoveFromCacheEventId);
                raisedEvent.Raised -= RemoveFromCacheEvent_Raised;
                #endregion
            }
        }

        #region Supported EPiServer Enterprise

        /// <summary>
        /// Wraps the exporter in Export so that PrepareExport can add the extension's data to the
        /// export. If the sender is not a DataExporter, only the two log lines are written.
        /// </summary>
        private void DataExporter_Exporting(object sender, EventArgs e)
        {
            _logger.Info("Start preparing Extension data for exporting...");

            EPiServer.Enterprise.DataExporter exporter = sender as EPiServer.Enterprise.DataExporter;
            if (exporter != null)
            {
                Export export = new Export(exporter);
                export.PrepareExport();
            }

            _logger.Info("Extension data is ready for exporting.");
        }

        /// <summary>
        /// After an import completes, an Import built from the importer with true runs the
        /// extension's post-import updates. If the sender is of another type, only the log lines
        /// are written.
        /// </summary>
        private void DataImporter_Imported(object sender, EventArgs e)
        {
            _logger.Info("Start Extension data update after importing...");

            EPiServer.Enterprise.DataImporter importer = sender as EPiServer.Enterprise.DataImporter;
            if (importer != null)
            {
                Import import = new Import(importer, true);
                import.CompleteImport();
            }

            _logger.Info("Import: Done");
        }

        /// <summary>
        /// Called for each property during both plain and mirroring export. The property source is
        /// copied to a local variable and handed to Export.PreparePropertyForExport by reference.
        /// </summary>
        private void DataExporter_ExportPropertyEvent(object sender, TransformPropertyEventArgs e)
        {
            RawProperty prop = e.PropertySource;
            Export.PreparePropertyForExport(ref prop);
        }

        /// <summary>
        /// Import counterpart. The sender is cast with as, so a sender that is not a DataImporter
        /// reaches PreparePropertyForImport as null.
        /// </summary>
        private void DataImporter_ImportPropertyEvent(object sender, TransformPropertyEventArgs e)
        {
            RawProperty prop = e.PropertySource;
            Import.PreparePropertyForImport(sender as EPiServer.Enterprise.DataImporter, ref prop);
        }

        /// <summary>
        /// Before a mirror run, adds the shadow pages of extension pages to the content packages
        /// being mirrored. If the sender is not MirroringInfo, nothing happens.
        /// </summary>
        private void MirroringManager_ExecutingMirror(object sender, EventArgs e)
        {
            EPiServer.Enterprise.Mirroring.MirroringInfo info = sender as EPiServer.Enterprise.Mirroring.MirroringInfo;
            if (info == null) return;

            // Shared across every destination and package in this run, so each shadow page is
            // exported at most once per run, even when several destinations include its owner
            // page.
            System.Collections.Generic.List<PageReference> exportedPages = new System.Collections.Generic.List<PageReference>();

            foreach (EPiServer.Enterprise.Mirroring.DestinationInfo destination in info.GetDestinations())
            {
                // Item lists are loaded through ClassFactory by ID: the destination's list holds
                // content packages, and each package's list holds TreeDiffInfo entries.
                IItemList<object, IItem> subList = EPiServer.BaseLibrary.ClassFactory.CreateItemList<object, IItem>(destination.Id, true);

                foreach (KeyValuePair<object, IItem> subPair in subList)
                {
                    EPiServer.Enterprise.Mirroring.ContentPackage contentPackage = (EPiServer.Enterprise.Mirroring.ContentPackage)subPair.Value;

                    IItemList<object, IItem> items = EPiServer.BaseLibrary.ClassFactory.CreateItemList<object, IItem>(contentPackage.Id, true);

                    // Typed snapshot of the package's diffs. AddNode reads it to find the last
                    // index and to skip duplicates, and appends each diff it adds to both this
                    // list and the package list.
                    System.Collections.Generic.IList<EPiServer.Enterprise.Diff.TreeDiffInfo> itemList = ToItemList<EPiServer.Enterprise.Diff.TreeDiffInfo>(items);

                    foreach (KeyValuePair<object, IItem> pair in items)
                    {
                        EPiServer.Enterprise.Diff.TreeDiffInfo diffInfo = (EPiServer.Enterprise.Diff.TreeDiffInfo)pair.Value;

                        // Deleted nodes have no NewNode, so the original node is checked instead.
                        EPiServer.Enterprise.Diff.TreeNode nodeToCheck = diffInfo.NewNode ?? diffInfo.OriginalNode;

                        if (!PageReference.IsNullOrEmpty(nodeToCheck.PageReference) && PageDataManager.IsExtensionPage(nodeToCheck.PageReference))
                        {
                            // With MirrorLanguages.All, the shadow page is exported for every
                            // language of the node. Otherwise the configured language is used,
                            // plus the master language when a language is set and differs from it
                            // ignoring case. Example: LanguageID "sv" with master "en" exports the
                            // shadow links for both sv and en, while LanguageID "en" exports only
                            // en.
                            if (info.MirrorLanguages == EPiServer.Enterprise.Mirroring.MirrorLanguages.All)
                            {
                                foreach (EPiServer.Enterprise.Diff.TreeNodeLanguage nodeLang in nodeToCheck.Languages)
                                {
                                    ExportShadowPage(info, destination, items, exportedPages, itemList, nodeToCheck, nodeLang.Language);
                                }
                            }
                            else
                            {
                                ExportShadowPage(info, destination, items, exportedPages, itemList, nodeToCheck, info.LanguageID);

                                if (!string.IsNullOrEmpty(info.LanguageID))
                                {
                                    if (!info.LanguageID.Equals(nodeToCheck.MasterVersionLanguage, StringComparison.OrdinalIgnoreCase))
                                    {
                                        ExportShadowPage(info, destination, items, exportedPages, itemList, nodeToCheck, nodeToCheck.MasterVersionLanguage);
                                    }
                                }
                            }

                            // After an extension page's shadow pages are added, the pending
                            // dynamic property list is emptied and the mirroring info is saved.
                            // This repeats for every extension page diff, not once per run.
                            info.UpdatedPagesWithDynamicProperties.Clear();
                            info.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the shadow page for the owner page and language. An empty link, or one already
        /// in exportedPages, is skipped, so a shadow page tree is merged into the packages at most
        /// once.
        /// </summary>
        private static void ExportShadowPage(EPiServer.Enterprise.Mirroring.MirroringInfo mirrorInfo, EPiServer.Enterprise.Mirroring.DestinationInfo destination, IItemList<object, IItem> subList, System.Collections.Generic.List<PageReference> exportedPages, System.Collections.Generic.IList<EPiServer.Enterprise.Diff.TreeDiffInfo> itemList, EPiServer.Enterprise.Diff.TreeNode nodeToCheck, string language)
        {
            PageReference shadowLink = ContainerManager.GetShadowLink((PageReference)nodeToCheck.PageReference, language);

            if (!PageReference.IsNullOrEmpty(shadowLink) && !exportedPages.Contains(shadowLink))
            {
                ExportContentFunctions(mirrorInfo, destination, subList, shadowLink, itemList);
                exportedPages.Add(shadowLink);
            }
        }

        /// <summary>
        /// Each item value is cast to T through object, so a value of another type throws
        /// InvalidCastException. ToList builds a new list, so adding to the result does not change
        /// the source.
        /// </summary>
        private static IList<T> ToItemList<T>(IEnumerable<KeyValuePair<object, IItem>> list)
        {
            return list.Select(pair => (T)(object)pair.Value).ToList();
        }

        /// <summary>
        /// Builds the list of page guids whose dynamic properties changed, extended with every page
        /// PageListDB.ListAll returns for each of them. Each input guid is resolved through the
        /// permanent link map, and one that cannot be resolved throws EPiServerException. Listed
        /// pages without a link map are skipped, and listed guids already present are not added
        /// again; the input guids themselves are added without that check.
        /// </summary>
        private static System.Collections.Generic.IList<Guid> ExpandPagesWithDynamicProperties(System.Collections.Generic.IEnumerable<Guid> pagesWithDynamicProperties)
        {
            var list = new System.Collections.Generic.List<Guid>();
            foreach (Guid guid in pagesWithDynamicProperties)
            {
                list.Add(guid);
                var linkMap =
                    EPiServer.Web.PermanentLinkMapStore.Find(guid) as
                    EPiServer.Web.PermanentPageLinkMap;
                if (linkMap == null)
                {
                    throw new EPiServerException("Could not resolve PageReference for page with id " + guid);
                }
                foreach (PageReference reference in
                    new EPiServer.DataAccess.PageListDB().ListAll(linkMap.PageReference))
                {
                    linkMap = EPiServer.Web.PermanentLinkMapStore.Find(reference);
                    if (linkMap != null && !list.Contains((linkMap).Guid))
                    {
                        list.Add((linkMap).Guid);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Settings for a full tree merge: recurse into children, include the root node itself, and
        /// report deletions and moves.
        /// </summary>
        private static EPiServer.Enterprise.Diff.TreeMerge CreateTreeMerge()
        {
            EPiServer.Enterprise.Diff.TreeMerge treeMerge = new EPiServer.Enterprise.Diff.TreeMerge();
            treeMerge.Recurse = true;
            treeMerge.IncludeRoot = true;
            treeMerge.IgnoreDelete = false;
            treeMerge.IgnoreMove = false;
            return treeMerge;
        }

        /// <summary>
        /// Selects pages saved after the last mirror update, or after the mirror's creation time
        /// when it has never run, which shows as LastUpdate equal to DateTime.MinValue. The date is
        /// turned into text with ToString, so it uses the current culture's format.
        /// </summary>
        private static EPiServer.PropertyCriteria CreateCriteria(EPiServer.Enterprise.Mirroring.MirroringInfo mirrorInfo)
        {
            EPiServer.PropertyCriteria criteria = new EPiServer.PropertyCriteria();
            criteria.Name = "PageSaved";
            criteria.Value = ((mirrorInfo.LastUpdate == DateTime.MinValue)
                        ? mirrorInfo.Created.ToString()
                        : mirrorInfo.LastUpdate.ToString());
            criteria.Type = PropertyDataType.Date;
            criteria.Required = true;
            criteria.Condition = EPiServer.Filters.CompareCondition.GreaterThan;
            return criteria;
        }

        /// <summary>
        /// Produces tree diffs for the shadow page tree under pageRef and appends the new ones to
        /// the package. MirrorType.All and PageAsRoot use a full merge; any other type uses an
        /// incremental update built from the pages saved since the last run.
        /// </summary>
        private static void ExportContentFunctions(EPiServer.Enterprise.Mirroring.MirroringInfo info, EPiServer.Enterprise.Mirroring.DestinationInfo destination, IItemList<object, IItem> items, PageReference pageRef, System.Collections.Generic.IList<EPiServer.Enterprise.Diff.TreeDiffInfo> itemList)
        {
            EPiServer.Enterprise.Diff.TreeMerge treeMerge = CreateTreeMerge();

            EPiServer.Enterprise.Diff.TreeNode newNode = EPiServer.Enterprise.Diff.TreeFactory.CreateNewNode(pageRef);
            System.Collections.Generic.List<EPiServer.Enterprise.Diff.TreeDiffInfo> diffs = new System.Collections.Generic.List<EPiServer.Enterprise.Diff.TreeDiffInfo>();

            // Page source in the master language; it drives the full merge and filters the
            // incremental result set.
            EPiServer.Enterprise.Util.FilteredPageSource filteredPageSource = new EPiServer.Enterprise.Util.FilteredPageSource(string.Empty, string.Empty, EPiServer.Core.LanguageSelector.MasterLanguage());

            if (info.Type == EPiServer.Enterprise.Mirroring.MirrorType.All ||
                info.Type == EPiServer.Enterprise.Mirroring.MirrorType.PageAsRoot)
            {
                diffs.AddRange(Merge(info, destination, pageRef, filteredPageSource, treeMerge, newNode));
            }
            else
            {
                EPiServer.PropertyCriteriaCollection criterias = new EPiServer.PropertyCriteriaCollection();
                criterias.Add(CreateCriteria(info));

                // Searches under the shadow page for pages saved after the cut-off, then passes
                // the result through the page source's filter.
                EPiServer.Core.PageDataCollection pdc = EPiServer.DataFactory.Instance.FindPagesWithCriteria(pageRef, criterias);

                filteredPageSource.Filter(pdc);

                // The state is a clone of the freshly created node, so the incremental update
                // starts from that node rather than from earlier mirror state. When no pages
                // match, no diffs are produced.
                EPiServer.Enterprise.Diff.TreeNode state = (EPiServer.Enterprise.Diff.TreeNode)newNode.Clone();

                if (pdc.Count != 0)
                {
                    diffs.AddRange(treeMerge.IncrementalUpdate(state, newNode, EPiServer.Enterprise.Diff.TreeFactory.CreateNodes(pdc)));
                }
            }

            AddNode(items, diffs, itemList);
        }


        /// <summary>
        /// Builds a full tree from pageRef with the given source and merges it against the supplied
        /// state, passing the pages whose dynamic properties changed. For destinations whose type
        /// is not PageMirroring (compared ignoring case), that list is first expanded to include
        /// the pages listed under each changed page.
        /// </summary>
        private static EPiServer.Enterprise.Diff.TreeDiffInfo[] Merge(EPiServer.Enterprise.Mirroring.MirroringInfo mirrorInfo, EPiServer.Enterprise.Mirroring.DestinationInfo destination, PageReference pageRef, EPiServer.Core.IPageSource source,
            EPiServer.Enterprise.Diff.TreeMerge treeMerge, EPiServer.Enterprise.Diff.TreeNode treeState)
        {
            //merge tree
            EPiServer.Enterprise.Diff.TreeNode newNode = EPiServer.Enterprise.Diff.TreeFactory.CreateNode(pageRef, source, false);

            System.Collections.Generic.List<Guid> dynamicProperties = mirrorInfo.UpdatedPagesWithDynamicProperties;
            if (string.Compare(destination.Type, "PageMirroring", StringComparison.OrdinalIgnoreCase) != 0)
            {
                dynamicProperties = ExpandPagesWithDynamicProperties(dynamicProperties).ToList();
            }

            return treeMerge.Merge(newNode, treeState, dynamicProperties);
        }

        private static void AddNode(IItemList<object, IItem> subList, System.Collections.Generic.IEnumerable<EPiServer.Enterprise.Diff.TreeDiffInfo> newNode, System.Collections.Generic.IList<EPiServer.Enterprise.Diff.TreeDiffInfo> itemList)
        {
            // Numbering continues from the last item's Index, or from 0 for an empty list.
            // Example: the last index is 7 and three new diffs arrive, one with a NewNode equal to
            // an existing item's; the other two get indexes 8 and 9.
            int index = ((itemList.Count() > 0) ? itemList.Last().Index : 0);

            foreach (EPiServer.Enterprise.Diff.TreeDiffInfo node in newNode)
            {
                // A diff is skipped only when both it and an existing item have a NewNode and the
                // two are equal; diffs without a NewNode are always added.
                if (!itemList.Any(n => n.NewNode != null && node.NewNode != null && n.NewNode.Equals(node.NewNode)))
                {
                    // Each added diff gets a fresh Id and goes into both the package's item list
                    // and the snapshot, so later calls for the same package treat it as existing.
                    node.Id = Guid.NewGuid();
                    
                    node.Index = ++index;
                    subList.Add(node);
                    itemList.Add(node);
                }
            }
        }
        #endregion ----------------EPiServer.Enterprise----------------

        #region Page Event
        /// <summary>
        /// Catches the event to hide the container page
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EPiServer.ChildrenEventArgs"/> instance containing the event data.</param>
        void Instance_FinishedLoadingChildren(object sender, ChildrenEventArgs e)
        {
            // Applies only when the lowercased request URL contains edit/edittree.aspx and the
            // children being loaded are those of the root page.
            if (HttpContext.Current != null &&
                HttpContext.Current.Request != null &&
                HttpContext.Current.Request.Url.ToString().ToLower().IndexOf("edit/edittree.aspx") > 0 &&
                e.PageLink == PageReference.RootPage)
            {
                if (GlobalSettings.ConfigurationSettings.HideDataContainer)
                {
                    // Walks backwards so that a removal cannot shift entries not yet visited. It
                    // returns after the first match, so at most one child is removed.
                    for (int i = e.Children.Count - 1; i >= 0; i--)
                    {
                        if (e.Children[i].PageLink.Equals(GlobalSettings.ConfigurationSettings.ExtensionDataPageLink))
                        {
                            e.Children.RemoveAt(i);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the PublishedPage event of the Instance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EPiServer.PageEventArgs"/> instance containing the event data.</param>
        void Instance_PublishedPage(object sender, PageEventArgs e)
        {
            UpdatePublishStatus(e.Page);
        }

        /// <summary>
        /// Called when a page is published, or saved in a published state. For an extension page,
        /// the cached published version is dropped and, outside an import, each inner content
        /// function with a function page link is published too. For a content function, the
        /// published version is dropped; during an import, every cached entry for its link is
        /// dropped as well.
        /// </summary>
        private static void UpdatePublishStatus(PageData page)
        {
            if (PageDataManager.IsExtensionPage(page))
            {
                // remove current published version from cache, move the published version to cache
                _logger.Info(string.Format("OnPublished: Remove current published version from cache {0}, languageBranch {1}",
                    page.PageLink, page.LanguageBranch));
                Cache.ExtensionCacheManager.Instance.PageVersionCache.RemovePublishVersion(page.PageLink, page.LanguageBranch);

                // if it is Enterprise import, skip the followings
                if (!Import.IsImportContext)
                {
                    var contentFunctions = Global.GetAllInnerContentFunctions(page.PageLink, false);
                    foreach (var cf in contentFunctions)
                    {
                        if (!PageReference.IsNullOrEmpty(cf.FunctionPageLink))
                        {
                            cf.Publish();
                        }
                    }
                }
            }
            else if (ContentFunctionDataManager.IsExtensionFunction(page))
            {
                if (Import.IsImportContext)
                {
                    _logger.Info(string.Format("OnSavedPage: Remove content function from cache {0}",
                        page.PageLink));
                    Cache.ExtensionCacheManager.Instance.PageVersionCache.Remove(page.PageLink);
                }

                _logger.Info(string.Format("OnPublished: Remove current published version from cache {0}, languageBranch {1}",
                        page.PageLink, page.LanguageBranch));
                Cache.ExtensionCacheManager.Instance.PageVersionCache.RemovePublishVersion(page.PageLink, page.LanguageBranch);
            }
        }

        /// <summary>
        /// Read side of the work version cache. Outside an import, a load of a specific work
        /// version (WorkID greater than 0) that is present in the cache is answered with the cached
        /// page through e.Page, with CancelAction set. Loads with WorkID 0 never come from this
        /// cache.
        /// </summary>
        private void Instance_LoadingPage(object sender, PageEventArgs e)
        {
            if (!Import.IsImportContext)
            {
                // get working version from cache
                if (!PageReference.IsNullOrEmpty(e.PageLink) && e.PageLink.WorkID > 0)
                {
                    PageData cachedPage = Cache.ExtensionCacheManager.Instance.PageVersionCache.GetPage(e.PageLink);
                    if (cachedPage != null)
                    {
                        _logger.Info(string.Format("OnLoadingPage: Load content function from cache {0}",
                            e.PageLink));

                        e.Page = cachedPage;
                        e.CancelAction = true;
                    }
                }
            }
        }

        /// <summary>
        /// Write side: after a content function's work version is loaded outside an import, it is
        /// inserted into the cache unless an entry already exists. Together with LoadingPage, later
        /// loads of that work version come from the cache until a save, publish or delete removes
        /// it.
        /// </summary>
        private void Instance_LoadedPage(object sender, PageEventArgs e)
        {
            if (!Import.IsImportContext && e.Page != null && e.PageLink.WorkID > 0)
            {
                // cache working version
                if (ContentFunctionDataManager.IsExtensionFunction(e.Page))
                {
                    PageData cachedPageData = Cache.ExtensionCacheManager.Instance.PageVersionCache.GetPage(e.PageLink);
                    if (cachedPageData == null)
                    {
                        _logger.Info(string.Format("OnLoadedPage: Insert content function to cache {0}",
                            e.PageLink));
                        Cache.ExtensionCacheManager.Instance.PageVersionCache.InsertPage(e.Page);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the page being deleted is the wastebasket itself. For each extension page
        /// below it, the shadow page is moved to the wastebasket and every page under that shadow
        /// page is removed from the version cache. A shadow page that no longer exists raises
        /// PageNotFoundException, which is logged, and the remaining pages are still handled.
        /// </summary>
        private void Instance_DeletingPage(object sender, PageEventArgs e)
        {
            if (DataFactory.Instance.IsWastebasket(e.PageLink))
            {
                // The descendants are filtered and materialized with ToList before any shadow page
                // is moved, so the moves do not change which owner pages are visited.
                DataFactory.Instance.GetDescendents(e.PageLink).Where(pageLink => PageDataManager.IsExtensionPage(pageLink)).ToList().ForEach(pageLink =>
                {
                    // get shadow page
                    PageReference shadowLink = ContainerManager.GetShadowLink(pageLink);

                    if (!PageReference.IsNullOrEmpty(shadowLink))
                    {
                        // update page move event: movepage
                        try
                        {
                            DataFactory.Instance.Move(shadowLink, PageReference.WasteBasket);

                            DataFactory.Instance.GetDescendents(shadowLink).ToList().ForEach(cf =>
                            {
                                _logger.Info(string.Format("OnDeletedPage: Remove content function from cache {0}",
                                    cf));
                                Cache.ExtensionCacheManager.Instance.PageVersionCache.Remove(cf);
                            });
                        }
                        catch (EPiServer.Core.PageNotFoundException)
                        {
                            _logger.Error(string.Format("The shadowPage {0} is already deleted.",
                                        shadowLink));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Outside an import, deleting a content function removes its cache entries by page link.
        /// </summary>
        private void Instance_DeletedPage(object sender, PageEventArgs e)
        {
            if (!Import.IsImportContext && ContentFunctionDataManager.IsExtensionFunction(e.PageLink))
            {
                _logger.Info(string.Format("OnDeletedPage: Remove content function from cache {0}",
                    e.PageLink));
                Cache.ExtensionCacheManager.Instance.PageVersionCache.Remove(e.PageLink);
            }
        }

        private void Instance_SavedPage(object sender, PageEventArgs e)
        {
            // Without page data there is nothing to update.
            if (e.Page == null)
            {
                return;
            }

            // A save that leaves the page published gets the same cache and content function
            // handling as a publish.
            if (e.Page.CheckPublishedStatus(PagePublishedStatus.Published))
            {
                UpdatePublishStatus(e.Page);
            }

            if (!Import.IsImportContext)
            {
                // Any save of a content function removes every cached version of it by page ID, so
                // LoadingPage cannot return an outdated work version afterwards.
                if (ContentFunctionDataManager.IsExtensionFunction(e.PageLink))
                {
                    _logger.Info(string.Format("OnSavedPage: Remove content function(all version) from cache {0}",
                            e.PageLink));
                    Cache.ExtensionCacheManager.Instance.PageVersionCache.RemoveAllPageVersions(e.PageLink.ID);
                }

                // CreatedPage sets this key while InitializeSpecializedPageData runs; saves raised
                // inside that call skip the structure update below.
                if (Context.Current["CreatedPageContext"] != null)
                {
                    return;
                }

                if (PageDataManager.IsExtensionPage(e.Page))
                {
                    // Re-entry guard keyed by page link: the first SavedPage for a link sets the
                    // marker, then updates and saves the structure. A later SavedPage for the same
                    // link while the marker is set clears it and does nothing else.
                    string key = string.Format("ExtensionPageUpdate:{0}", e.PageLink);
                    if (Context.Current[key] == null)
                    {
                        Context.Current[key] = new object();

                        _logger.Info(string.Format("Update page struct {0}, include: " +
                                                "Trim(), Indexing()...", e.PageLink));

                        var extPageData = PageDataManager.LoadSpecializedPageData(e.PageLink);
                        if (extPageData == null)
                        {
                            extPageData = new SpecializedExtensionPageData(e.Page);
                        }

                        // The base action saves without validation; Publish is added only on the
                        // non-copy path, when the triggering save was a publish.
                        SaveAction action = (SaveAction.Save | SaveAction.SkipValidation);

                        // CopyContext is true while a copy is in progress and false once
                        // CreatedPage has seen the copied owner page. A false value is consumed
                        // here by resetting it to null, so the saves that follow take the normal
                        // path.
                        if (Context.Current[CopyContext] != null)
                        {
                            if (!(bool)Context.Current[CopyContext])
                            {
                                Context.Current[CopyContext] = null;
                            }

                            PageReference copyPageRef = new PageReference(
                              extPageData.ExtensionPageData.PageID, extPageData.ExtensionPageData.WorkPageID,
                              extPageData.ExtensionPageData.RemoteSite);

                            // On a fresh copy, the stored ExtensionPageData still names the source
                            // page, so a different page ID or work ID triggers copying the
                            // structure and content functions from that source. When they match,
                            // the loaded data is saved back as it is.
                            if (copyPageRef.ID != e.PageLink.ID || copyPageRef.WorkID != e.PageLink.WorkID)
                            {
                                _logger.Info(string.Format("Copy content functions from page {0} " +
                                            "to page {1}", copyPageRef, e.PageLink));
                                // if the owner page is copied, the structure parameters should be update
                                extPageData.ExtensionPageData = new ExtensionPageData(e.Page);
                                PageDataManager.CopyPageStructAndFunctions(copyPageRef, e.PageLink, extPageData.ExtensionPageData);
                            }
                        }
                        else
                        {
                            // Normal save path: the structure is bound to the saved version's link
                            // and trimmed. When content indexing is enabled, the index text is
                            // stored on the page data; otherwise ExtensionPageContent keeps its
                            // loaded value.
                            extPageData.ExtensionPageData.PageLink = e.PageLink;
                            extPageData.ExtensionPageData.Trim();

                            string content = string.Empty;
                            // Indexing content of extension page.
                            if (GlobalSettings.ConfigurationSettings.IndexContent)
                            {
                                content = extPageData.ExtensionPageData.GetIndexText();
                                extPageData.ExtensionPageContent = content;
                            }

                            SavePageEventArgs sa = e as SavePageEventArgs;
                            if (sa.MaskedAction == SaveAction.Publish)
                            {
                                action |= SaveAction.Publish;
                            }
                        }

                        // Writes the specialized data back to the page with the chosen action.
                        PageDataManager.SaveSpecializedPageData(e.Page, extPageData, action);
                    }
                    else
                    {
                        Context.Current[key] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the start of a copy outside an import: any page created through a copy sets
        /// CopyContext to true, which CreatedPage and SavedPage then read.
        /// </summary>
        private void Instance_CreatingPage(object sender, PageEventArgs e)
        {
            if (!Import.IsImportContext && e is CopyPageEventArgs)
            {
                Context.Current[CopyContext] = true;

                _logger.Debug("Copy: Begins...");
            }
        }

        /// <summary>
        /// Returns early when creation was cancelled or produced no page. Outside an import there
        /// are two cases. During a copy, a copied page that is neither a container page nor a
        /// content function marks the copy as finished by setting CopyContext to false. Otherwise,
        /// a newly saved extension page gets its specialized data initialized.
        /// </summary>
        private void Instance_CreatedPage(object sender, PageEventArgs e)
        {
            if (e.CancelAction || e.PageLink == PageReference.EmptyReference)
            {
                return;
            }

            if (!Import.IsImportContext)
            {
                if (Context.Current[CopyContext] != null)
                {
                    if (e is CopyPageEventArgs && !PageDataManager.IsContainerPage(e.PageLink) &&
                        !ContentFunctionDataManager.IsExtensionFunction(e.PageLink))
                    {
                        Context.Current[CopyContext] = false;
                        _logger.Debug(string.Format("Copy: Finished."));
                    }
                }
                else if(e is SavePageEventArgs && PageDataManager.IsExtensionPage(e.PageLink))
                {
                    // CreatedPageContext stays set for the duration of
                    // InitializeSpecializedPageData, so SavedPage skips its structure update for
                    // saves made inside it; the finally block clears it even when initialization
                    // throws.
                    Context.Current["CreatedPageContext"] = e.PageLink.ToString();
                    try
                    {
                        // Uses the same Save plus SkipValidation action as SavedPage, with Publish
                        // added when the creating save was a publish.
                        SaveAction action = (SaveAction.Save | SaveAction.SkipValidation);
                        SavePageEventArgs sa = e as SavePageEventArgs;
                        if (sa.MaskedAction == SaveAction.Publish)
                        {
                            action |= SaveAction.Publish;
                        }
                        PageDataManager.InitializeSpecializedPageData(e.Page, action);
                    }
                    finally
                    {
                        Context.Current["CreatedPageContext"] = null;
                    }
                }
            }
        }

        #endregion

        #endregion Parivate Methods
    }
}
