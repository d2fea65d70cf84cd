namespace Galvinia.Extension.Enterprise
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using EPiServer.Composer.Configuration;
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.Core.Transfer;
    using EPiServer.Data;
    using Handlers;
    using EPiServer.Framework;
    using EPiServer.Framework.Initialization;
    using EPiServer.Web;
    using log4net;
    using System.Text;
    using Galvinia.Extension.Controllers;
    using Galvinia.Extension.Core; 

    /// <summary>
    ///     Includes routine for exporting and importing extension related pages as dependency pages. These pages includes:
    ///     - Extension pages
    ///     - Container pages including shadow (mirroring) pages
    ///     - Content function pages including advanced content function and global content function pages
    /// </summary>
    [ModuleDependency(typeof(Handlers.InitializationModule))]
    public class MirroringInitializableModule : TransferHandlerBase, IInitializableModule
    {
        private enum CompleteImportType
        {
            UseApi = 0,
            UseStore = 1
        }

        /// <summary>
        ///     The _logger
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof (MirroringInitializableModule));

        /// <summary>
        ///     The _imported pages
        /// </summary>
        private readonly HashSet<Guid> _importedPages = new HashSet<Guid>();

        /// <summary>
        ///     The _exported pages
        /// </summary>
        private readonly HashSet<KeyValuePair<Guid, string>> _exportedPages = new HashSet<KeyValuePair<Guid, string>>();

        /// <summary>
        ///     The _page Xml serializer
        /// </summary>
        private readonly System.Xml.Serialization.XmlSerializer _pageXmlSerializer =
            new System.Xml.Serialization.XmlSerializer(typeof (TransferPageData));

        /// <summary>
        ///     The _extension pages
        /// </summary>
        private PageDataCollection _extensionPages;

        /// <summary>
        ///     The _global function categories mapping
        /// </summary>
        private Dictionary<Guid, string[]> _globalFunctionCategoriesMapping;

        /// <summary>
        /// Called when a new page is transferred.
        /// </summary>
        /// <param name="page">The page being transfered.</param>
        public override void PageTransfering(RawPage page)
        {
            PreparePropertyForExport(ref page);

            var pageDataGuidProperty = page.Property.SingleOrDefault(p => p.Name.Equals("PageGUID"));
            if (pageDataGuidProperty != null)
            {
                // The Guid constructor throws FormatException if the PageGUID value is not a valid
                // GUID string.
                var pageReferenceGuid = new Guid(pageDataGuidProperty.Value);
                var languageBranchProperty = page.Property.SingleOrDefault(p => p.Name.Equals("PageLanguageBranch"));

                if (languageBranchProperty != null)
                {
                    // Pages are keyed by GUID and language branch, so each language version
                    // resolves to its own shadow container in Write. Pages without both properties
                    // are never exported as dependencies.
                    this._exportedPages.Add(new KeyValuePair<Guid, string>(pageReferenceGuid, languageBranchProperty.Value));
                }
            }
        }

        /// <summary>
        /// Called when a new page language version is transferred.
        /// </summary>
        /// <param name="page">The page being transfered.</param>
        public override void PageLanguageTransfering(RawPage page)
        {
            PreparePropertyForExport(ref page);

            var pageDataGuidProperty = page.Property.SingleOrDefault(p => p.Name.Equals("PageGUID"));
            if (pageDataGuidProperty != null)
            { 
                var pageReferenceGuid = new Guid(pageDataGuidProperty.Value);
                var languageBranchProperty = page.Property.SingleOrDefault(p => p.Name.Equals("PageLanguageBranch"));
                if (languageBranchProperty != null)
                {
                    this._exportedPages.Add(new KeyValuePair<Guid, string>(pageReferenceGuid, languageBranchProperty.Value));
                }     
            }
        }

        /// <summary>
        /// Called when the DataExporter base implementation is about to start reading the incoming stream
        /// and import the page tree that is contained in the importdata into the database.
        /// </summary>
        /// <param name="reader">The incoming stream holding the data to be imported of this handler</param>
        public override void Read(Stream reader)
        {
            using (var xmlReader = new System.Xml.XmlTextReader(reader))
            {
                // A null resolver stops external entities and DTDs in the incoming package from
                // being resolved.
                xmlReader.XmlResolver = null;
                _extensionPages = new PageDataCollection();
                xmlReader.MoveToContent();
                // Two reads step past the DependenceResource and Pages start elements written by
                // Write, so the reader sits on the first TransferPageData. This only holds for the
                // exact layout Write produces, with no whitespace nodes in between.
                xmlReader.Read();
                xmlReader.Read();

                // Every page has to be imported before CompleteImport runs, because CompleteImport
                // looks pages up by GUID and relinks containers, extension pages and content
                // functions that may arrive in any order.
                ImportPages(xmlReader);
                CompleteImport();
            }
        }

        /// <summary>
        /// Called when the DataExporter base implementation is about to start writing to the outgoing stream.
        /// </summary>
        /// <param name="writer">The outgoing stream to where exported data should be written of this handler.</param>
        public override void Write(Stream writer)
        {
            using (var writerXml = new System.Xml.XmlTextWriter(writer, Encoding.UTF8))
            {
                writerXml.WriteStartElement("DependenceResource");
                writerXml.WriteStartElement("Pages");

                var processedPageReferences = new HashSet<PageReference>();
                foreach (var pair in _exportedPages)
                {
                    var sourceLinkMap = PermanentLinkMapStore.Find(pair.Key) as PermanentPageLinkMap;

                    if (sourceLinkMap != null)
                    {
                        // If this page is an extension page, write the dependence container pages.
                        if (PageDataManager.IsExtensionPage(sourceLinkMap.PageReference))
                        {
                            // The extension page itself is exported by the normal transfer; what
                            // is written here is its shadow container page for this language, plus
                            // the content function pages beneath it.
                            var targetRef = ContainerManager.GetShadowLink(sourceLinkMap.PageReference, pair.Value);

                            // processedPageReferences keeps a page from being serialized twice
                            // when several exported pages or languages share the same container or
                            // content function page.
                            if (!processedPageReferences.Contains(targetRef))
                            {
                                processedPageReferences.Add(targetRef);
                                var pageTransferData = ExportPageDependency(targetRef);
                                _pageXmlSerializer.Serialize(writerXml, pageTransferData);
                            }

                            // Write related content function pages
                            foreach (var contentFunctionPageRef in FindPageDependency(targetRef))
                            {
                                if (!processedPageReferences.Contains(contentFunctionPageRef))
                                {
                                    processedPageReferences.Add(contentFunctionPageRef);
                                    var pageTransferData = ExportPageDependency(contentFunctionPageRef);
                                    _pageXmlSerializer.Serialize(writerXml, pageTransferData);
                                }
                            }
                        }

                        // If this page is a global content function page, write it as a dependent page.
                        if ((CompleteImportType)ComposerSection.Instance.MirroringType == CompleteImportType.UseApi
                            && GlobalFunctionManager.IsGlobalFunction(sourceLinkMap.PageReference)
                            && !processedPageReferences.Contains(sourceLinkMap.PageReference))
                        {
                            processedPageReferences.Add(sourceLinkMap.PageReference);
                            var pageTransferData = ExportPageDependency(sourceLinkMap.PageReference);
                            _pageXmlSerializer.Serialize(writerXml, pageTransferData);
                        }
                    }
                }

                writerXml.WriteEndElement();
                writerXml.WriteEndElement();
            }
        }

        /// <summary>
        /// Registers this module as a transfer handler
        /// </summary>
        /// <param name="context">The website's initialization context</param>
        public void Initialize(InitializationEngine context)
        {
            ComposerSection.Initialize(context.HostType);

            // The handler is hooked up only for web application and TopShelf hosts. Uninitialize
            // checks the same condition, so every += is matched by a -=.
            if (context.HostType == HostType.WebApplication || context.HostType == HostType.TopShelf)
                RegisterTransferHandler.RegisterTransferHandlers += DataExporter_RegisterExportImportHandlers;
        }

        /// <summary>
        /// Preload hook
        /// </summary>
        /// <param name="parameters">The preload context</param>
        public void Preload(string[] parameters)
        {

        }

        /// <summary>
        /// Unregisters this module as a transfer handler
        /// </summary>
        /// <param name="context">The website's context</param>
        public void Uninitialize(InitializationEngine context)
        {
            if (context.HostType == HostType.WebApplication || context.HostType == HostType.TopShelf)
                RegisterTransferHandler.RegisterTransferHandlers -= this.DataExporter_RegisterExportImportHandlers;
        }

        /// <summary>
        /// Data exporter register Export / Import handlers
        /// </summary>
        /// <param name="sender">An object that represents the source calling this event.</param>
        /// <param name="e">Event arguments to event.</param>
        private void DataExporter_RegisterExportImportHandlers(object sender, RegisterTransferHandlerEventArgs e)
        {
            if (e.TransferType == TypeOfTransfer.MirroringExporting || e.TransferType == TypeOfTransfer.MirroringImporting)
                e.RegisteredHandlers.Add(new MirroringInitializableModule());
        }

        #region Page transfers
        /// <summary>
        /// Find all the page which is dependent to this page. Examples of dependent pages are extension container pages.
        /// </summary>
        /// <param name="pageRef">Page Reference of the subject page</param>
        /// <returns>Return all dependent pages page references</returns>
        protected virtual IEnumerable<PageReference> FindPageDependency(PageReference pageRef)
        {
            var resources = new HashSet<PageReference>();

            if (!PageReference.IsNullOrEmpty(pageRef))
            {
                var childrenPages = DataFactory.Instance.GetChildren(pageRef);
                // Only direct children are returned; content functions nested further down the
                // tree are not gathered here.
                return childrenPages.Select(contentFunction => contentFunction.PageLink).Distinct();
            }
            return resources;
        }

        /// <summary>
        /// Find all file extensions of the dependent pages
        /// </summary>
        /// <param name="pageRef">Page Reference of the subject page</param>
        /// <returns>Returns all file extensions found the dependent pages</returns>
        protected virtual IEnumerable<string> FindFileDependency(PageReference pageRef)
        {
            return new HashSet<string>();
        }

        /// <summary>
        /// Initializes the export of one extension page as a dependent page.
        /// </summary>
        /// <param name="pageReference">The page reference of the page to be exported as a dependent page.</param>
        protected virtual ITransferPageData ExportPageDependency(PageReference pageReference)
        {
            var pageTransfer = new PageTransfer(TransferContext);
            var page = DataFactory.Instance.GetPage(pageReference);
            // GetPage returns a read-only cached instance; a writable clone is needed so
            // PreparePropertyForExport can rewrite property values without changing the cache.
            page = page.CreateWritableClone();

            PreparePropertyForExport(ref page);
            // NoAccess skips access checks, so export does not depend on the rights of the current
            // user.
            return pageTransfer.Export(page, EPiServer.Security.AccessLevel.NoAccess);
        }

        /// <summary>
        /// Prepare extension pages properties for export
        /// </summary>
        /// <param name="page">Page data</param>
        protected virtual void PreparePropertyForExport(ref PageData page)
        {
            foreach (var property in page.Property)
            {
                switch (property.Name)
                {
                    case "ExtensionPageProperty":
                        _logger.Debug("Exporting Extension page property");
                        _logger.Debug("Before update: " + property.Value);
                        var pageProperty = Serializer.Deserialize<SpecializedExtensionPageData>(property.Value.ToString());
                        pageProperty.ExtensionPageData.ToExportableData();
                        property.Value = Serializer.Serialize(pageProperty);
                        _logger.Debug("After update: " + property.Value);
                        break;
                    case "ExtensionContentFunctionProperty":
                        _logger.Debug("Exporting Extension content function property");
                        var contentFunctionProperty = Serializer.Deserialize<FunctionPropertyStruct>(property.Value.ToString());

                        // Store the cached content function category details.
                        contentFunctionProperty.Categories = CategoryManager.ListCategoriesContainsGlobalFunction(contentFunctionProperty.FunctionData.FunctionID)
                            .Select(cateID => CategoryManager.GetExtensionCategoryByID(cateID).Name)
                            .ToArray();

                        contentFunctionProperty.FunctionData.ToExportableData();
                        property.Value = Serializer.Serialize(contentFunctionProperty);
                        _logger.Debug(property.Value);
                        break;
                    case "ContainerPageProperty":
                        _logger.Debug("Exporting Extension cotainer property");
                        var containerPageSettings = Serializer.Deserialize<ContainerPageSettings>(property.Value.ToString());
                        containerPageSettings.ToExportableData();
                        property.Value = Serializer.Serialize(containerPageSettings);
                        _logger.Debug(property.Value);
                        break;
                }
            }
        }


        /// <summary>
        /// Prepare extension pages properties for export
        /// </summary>
        /// <param name="rawPage">Raw page data</param>
        protected virtual void PreparePropertyForExport(ref RawPage rawPage)
        {
            foreach (var rawProperty in rawPage.Property)
            {
                switch (rawProperty.Name)
                {
                    case "ExtensionPageProperty":
                        _logger.Debug("Exporting Extension page property");
                        _logger.Debug("Before update: " + rawProperty.Value);
                        var pageProperty = Serializer.Deserialize<SpecializedExtensionPageData>(rawProperty.Value);
                        pageProperty.ExtensionPageData.ToExportableData();
                        rawProperty.Value = Serializer.Serialize(pageProperty);
                        _logger.Debug("After update: " + rawProperty.Value);
                        break;
                    // Unlike the PageData overload, this path does not store Categories, so
                    // content functions exported through PageTransfering reach the target with
                    // null categories and are skipped by the category mapping.
                    case "ExtensionContentFunctionProperty":
                        _logger.Debug("Exporting Extension content function property");
                        var contentFunctionProperty = Serializer.Deserialize<FunctionPropertyStruct>(rawProperty.Value);
                        contentFunctionProperty.FunctionData.ToExportableData();
                        rawProperty.Value = Serializer.Serialize(contentFunctionProperty);
                        _logger.Debug(rawProperty.Value);
                        break;
                    case "ContainerPageProperty":
                        _logger.Debug("Exporting Extension cotainer property");
                        var containerPageSettings = Serializer.Deserialize<ContainerPageSettings>(rawProperty.Value);
                        containerPageSettings.ToExportableData();
                        rawProperty.Value = Serializer.Serialize(containerPageSettings);
                        _logger.Debug(rawProperty.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Update data to local and import page dependency 
        /// </summary>
        /// <param name="page">The dependent page</param>
        protected virtual void ImportPageDependency(TransferPageData page)
        {
            if ((CompleteImportType)ComposerSection.Instance.MirroringType == CompleteImportType.UseApi)
            {

                // If this is a global content function, it will be imported by Mirroring Service
                // so we will not import it again.
                // Otherwise, global content function's content area containing container pages will not be set.
                var contentFunctionPageProperty = page.RawPageData.Property.SingleOrDefault(p => p.Name.Equals("ExtensionContentFunctionProperty"));

                if (contentFunctionPageProperty != null)
                {
                    var contentFunction = Serializer.Deserialize<FunctionPropertyStruct>(contentFunctionPageProperty.Value);

                    if (contentFunction != null && contentFunction.FunctionData != null && contentFunction.FunctionData.IsGlobal)
                    {
                        var pageGuidProperty = page.RawPageData.Property.SingleOrDefault(p => p.Name.Equals("PageGUID"));
                        // This assumes every page that carries a content function property also
                        // has a PageGUID; without one, pageGuidProperty is null and this line
                        // throws.
                        var contentFunctionPageGuid = new Guid(pageGuidProperty.Value);
                        // The global function is still recorded as imported so CompleteImport
                        // fixes its IDs and categories, even though the page itself is left to the
                        // mirroring service.
                        this._importedPages.Add(contentFunctionPageGuid);

                        // Keep the cached category details so CompleteImport can assign them.
                        if (contentFunction.Categories != null)
                        {
                            if (this._globalFunctionCategoriesMapping == null)
                            {
                                this._globalFunctionCategoriesMapping = new Dictionary<Guid, string[]>();
                            }

                            this._globalFunctionCategoriesMapping[contentFunctionPageGuid] = contentFunction.Categories;
                        }
                        return;
                    }
                }
            }

            // Import the page data
            PreparePropertyForImport(ref page);

            var pageTransfer = new PageTransfer(TransferContext);
            var pageReference = pageTransfer.Import(page, EPiServer.Security.AccessLevel.NoAccess);
            this._importedPages.Add(DataFactory.Instance.GetPage(pageReference).PageGuid);
        }

        /// <summary>
        /// Prepare extension page properties for import
        /// </summary>
        /// <param name="page">Page data</param>
        protected virtual void PreparePropertyForImport(ref TransferPageData page)
        {
            var guidMap = TransferContext.LinkGuidMap;

            foreach (var property in page.RawPageData.Property)
            {
                this._logger.Debug(string.Format("{0}: {1}", property.Name, property.Value));
                switch (property.Name)
                {
                    case "ExtensionPageProperty":
                        this._logger.Info("Importing Extension page property");
                        var pageProperty = Serializer.Deserialize<SpecializedExtensionPageData>(property.Value);
                        // A property that does not deserialize is left as it stands; continue goes
                        // on to the next property.
                        if (pageProperty == null) continue;
                        pageProperty.ExtensionPageData.ToImportableData(ref guidMap);
                        property.Value = Serializer.Serialize(pageProperty);
                        this._logger.Info("Extension page property updated");
                        this._logger.Debug(property.Value);
                        break;
                    case "ExtensionContentFunctionProperty":
                        this._logger.Debug("Importing Extension content function property");
                        var contentFunctionProperty = Serializer.Deserialize<FunctionPropertyStruct>(property.Value);

                        // Only global content functions have cached category details.
                        if (contentFunctionProperty.Categories != null)
                        {
                            // The mapping is created lazily and set back to null at the end of
                            // CompleteImport, so a null value means no global function brought
                            // categories in this import.
                            if (this._globalFunctionCategoriesMapping == null)
                            {
                                this._globalFunctionCategoriesMapping = new Dictionary<Guid, string[]>();
                            }

                            // The key is the target-side GUID from the link map, so CompleteImport
                            // can look the categories up by the imported page's PageGuid.
                            // A second entry for the same global function replaces the first, and
                            // the link map's indexer throws if its GUID is not in the map.
                            this._globalFunctionCategoriesMapping[guidMap[contentFunctionProperty.FunctionData.Guid]] = contentFunctionProperty.Categories;
                        }

                        contentFunctionProperty.FunctionData.ToImportableData(ref guidMap);
                        property.Value = Serializer.Serialize(contentFunctionProperty);
                        this._logger.Info("Extension content function property updated");
                        this._logger.Debug(property.Value);
                        break;
                    case "ContainerPageProperty":
                        this._logger.Debug("Importing Extension cotainer property");
                        var containerPageSettings = Serializer.Deserialize<ContainerPageSettings>(property.Value);
                        containerPageSettings.ToImportableData(ref guidMap);
                        property.Value = Serializer.Serialize(containerPageSettings);
                        this._logger.Info("Extension cotainer property updated");
                        this._logger.Debug(property.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Complete the importing of extension pages
        /// </summary>
        protected virtual void CompleteImport()
        {
            this._logger.Info(string.Format("SourceRoots count: {0}", this._importedPages.Count));
            this._logger.Info("Completing import...");

            var guidMap = TransferContext.LinkGuidMap;

            // Iterate through imported pages which are created (regardless they are new page or just override existing page) has the same GUID
            // as dependent page that are imported or ExpansionPage that are imported separately. 
            // Additional steps are performed for setting up reference between container and extension page
            foreach (var importedPageGuid in this._importedPages)
            {
                // Get the page referecene of of the imported page
                var pageReference = PermanentLinkUtility.FindPageReference(importedPageGuid);
                this._logger.Debug(string.Format("Page with GUID {0} found: {1}", importedPageGuid, pageReference));
                if (!PageReference.IsNullOrEmpty(pageReference))
                {
                    // Get the page data by its reference
                    var pageData = DataFactory.Instance.GetPage(pageReference);

                    // pageData is used below without a null check; only the clone step is guarded.
                    if (pageData != null && pageData.IsReadOnly)
                    {
                        // pages obtained from DataFactory is not editable. We need to make them into "writable clone" in order
                        // to modify it.
                        pageData = pageData.CreateWritableClone();
                    }
                    
                    try
                    {
                        if (PageDataManager.IsContainerPage(pageData))
                        {
                            /* If the imported page is container page, we need to make the following steps:
                             * 1) Move the page data from root to their intended parent page.
                             *    (we can't move pages to their parent page at PageTransferring time because
                             *    the parent page might be loaded before the GET_PAGE api gets the imported data. Thus,
                             *    a PageNotFoundException is thrown. Delay the moving to after the pages are imported. 
                             * 2) Obtain the extension page GUID and its destination (which currently is the new site's),
                             *    then update the GUID to its shadow page and update its ContentArea's ContentFunction's guid. 
                             */
                            this._logger.Info(string.Format("Moving container page", new object[0]));
                            // Moving is put off until now because, during the transfer, the
                            // intended parent may not exist yet, and moving then would throw
                            // PageNotFoundException.
                            ContainerManager.MoveShadowPage(pageData.PageLink);

                            // Obtain extension page's GUID
                            var containerPageProperty = ContainerManager.GetContainerPageProperty(pageData);
                            var extensionPageGuid = containerPageProperty.ContainerPageSettings.PageLink.Guid;

                            var extensionPageReference = PermanentLinkUtility.FindPageReference(extensionPageGuid);
                            extensionPageReference = PageDataManager.ResolvePageVersion(extensionPageReference);
                            if (!PageReference.IsNullOrEmpty(extensionPageReference))
                            {
                                var extensionPageSettings = PageDataManager.LoadSpecializedPageData(extensionPageReference);

                                // The GUIDs and content area references are rewritten only when
                                // the stored extension data does not already point at this
                                // extension GUID and this shadow container, so repeated imports do
                                // not remap GUIDs that are already target-side.
                                if (!extensionPageSettings.ExtensionPageData.Guid.Equals(extensionPageGuid) ||
                                    !extensionPageSettings.ExtensionPageData.ShadowGuid.Equals(pageData.PageGuid))
                                {
                                    extensionPageSettings.ExtensionPageData.Guid = extensionPageGuid;
                                    extensionPageSettings.ExtensionPageData.ShadowGuid = pageData.PageGuid;

                                    foreach (var contentAreaData in extensionPageSettings.ExtensionPageData.ContentAreas)
                                    {
                                        UpdateGuidRecursive(contentAreaData, guidMap);
                                    }
                                }

                                /* Since in case of importing type we are using mirroring service, container pages might be 
                                 * transfered after extension pages are transfered. Therefore, MirroringData need to be updated again
                                 * (the second phase of translation).
                                 */
                                if ((CompleteImportType)ComposerSection.Instance.MirroringType == CompleteImportType.UseApi)
                                {
                                    // In UseApi mode container pages can arrive after their
                                    // extension pages, so the numeric page and work IDs are only
                                    // known at this point and are written in a second pass.
                                    containerPageProperty.ContainerPageSettings.PageLink.PageID = extensionPageReference.ID;
                                    containerPageProperty.ContainerPageSettings.PageLink.WorkPageID = extensionPageReference.WorkID;

                                    containerPageProperty.SaveContainerPageSettings();
                                    // ForceNewVersion publishes a new version even when the
                                    // content looks the same, so the changed container settings
                                    // are stored.
                                    DataFactory.Instance.Save(pageData, EPiServer.DataAccess.SaveAction.Publish | EPiServer.DataAccess.SaveAction.ForceNewVersion, EPiServer.Security.AccessLevel.NoAccess);

                                    foreach (var contentAreaData in extensionPageSettings.ExtensionPageData.ContentAreas)
                                    {
                                        UpdateContentFunctionReference(contentAreaData, guidMap);
                                    }


                                    extensionPageSettings.ExtensionPageData.WorkPageID = extensionPageReference.WorkID;
                                    extensionPageSettings.ExtensionPageData.PageID = extensionPageReference.ID;
                                    // ShadowPageID points the extension page back at this imported
                                    // container, which makes the link between the two run both
                                    // ways.
                                    extensionPageSettings.ExtensionPageData.ShadowPageID = pageReference.ID;
                                    PageDataManager.SaveSpecializedPageData(extensionPageReference, extensionPageSettings, EPiServer.DataAccess.SaveAction.Publish | EPiServer.DataAccess.SaveAction.ForceNewVersion);
                                }
                            }
                        }
                        else if (GlobalFunctionManager.IsGlobalFunction(pageData))
                        {
                            //If the imported page is a global content function, we need to update the ContentArea's contents
                            // which are part of it. 
                            if ((CompleteImportType)ComposerSection.Instance.MirroringType == CompleteImportType.UseApi)
                            {
                                var contentFunctionProperty = ContentFunctionDataManager.GetExtensionFunctionProperty(pageData);
                                if (contentFunctionProperty != null)
                                {
                                    // The function's own ID and work ID are set to its local page
                                    // reference, since the exported values belonged to the source
                                    // site.
                                    contentFunctionProperty.ContentFunctionSettings.FunctionData.FunctionID = pageReference.ID;
                                    contentFunctionProperty.ContentFunctionSettings.FunctionData.WorkID = pageReference.WorkID;

                                    foreach (var contentArea in contentFunctionProperty.ContentFunctionSettings.FunctionData.ContentAreas)
                                    {
                                        UpdateContentFunctionReference(contentArea, guidMap);
                                    }
                                    contentFunctionProperty.SaveSettings();
                                    DataFactory.Instance.Save(pageData, EPiServer.DataAccess.SaveAction.Publish | EPiServer.DataAccess.SaveAction.ForceNewVersion, EPiServer.Security.AccessLevel.NoAccess);
                                }
                            }

                            // Delete published and translation table first.
                            CategoryManager.RemoveGlobalFunction(pageData.PageLink.ID);

                            // Assign the imported content function to its respective categories.
                            if (this._globalFunctionCategoriesMapping != null
                                && this._globalFunctionCategoriesMapping.ContainsKey(pageData.PageGuid)
                                && this._globalFunctionCategoriesMapping[pageData.PageGuid] != null)
                            {
                                foreach (var cateName in this._globalFunctionCategoriesMapping[pageData.PageGuid])
                                {
                                    // A category name with no matching category on the target site
                                    // is skipped without notice.
                                    var category = CategoryManager.ExtensionCategories.Categories.Where(cate => cate.Name.Equals(cateName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                                    if (category != null)
                                    {
                                        CategoryManager.AddGlobalFunctionToCategory(pageData.PageLink.ID, category.ID);
                                    }
                                }
                            }
                        }
                    }
                    catch (PageNotFoundException ex)
                    {
                        this._logger.Error(ex.Message);
                        this._logger.Error(string.Format("Could not find page of pageGUID {0}", importedPageGuid));
                    }
                }
            }

            // The mapping and the cached categories are cleared so that later reads come from the
            // store and reflect the assignments just made.
            _globalFunctionCategoriesMapping = null;

            // Remove cached content function categories XML.
            CategoryManager.ExtensionCategories = null;

            // Clear Extension GUID map caches
            Cache.ExtensionCacheManager.Instance.SpecializedDataCache.ClearLocal();
            // The local caches are cleared after all saves so that later lookups of specialized
            // data, global functions and page versions do not return values from before the
            // import.
            Galvinia.Extension.Global.CacheManager.GlobalFunctionCache.ClearLocal();
            Galvinia.Extension.Global.CacheManager.PageVersionCache.ClearLocal();
      
            Rebuild();
        }

        /// <summary>
        /// Update the ContentFunctionData's guid recursively if the export guid is imported.
        /// </summary>
        /// <param name="area">Content area to be iterated</param>
        /// <param name="guidMap">Dictionary that map of exported and imported guid.</param>
        private void UpdateGuidRecursive(ContentAreaData area, IDictionary<Guid, Guid> guidMap)
        {
            foreach (var contentFunction in area.ContentFunctions)
            {
                // GUIDs that are not in the map are kept as they are; these point to content that
                // was not part of this transfer.
                if (guidMap.ContainsKey(contentFunction.Guid))
                {
                    contentFunction.Guid = guidMap[contentFunction.Guid];
                }

                foreach (var contentArea in contentFunction.ContentAreas)
                {
                    UpdateGuidRecursive(contentArea, guidMap);
                }
            }
        }

        /// <summary>
        /// Update page and her children's content function references
        /// </summary>
        /// <param name="area">Content area to be iterated</param>
        /// <param name="guidMap">Dictionary that map of exported and imported guid.</param>
        private void UpdateContentFunctionReference(ContentAreaData area, IDictionary<Guid, Guid> guidMap)
        {
            foreach (var contentFunction in area.ContentFunctions)
            {
                if (guidMap.ContainsKey(contentFunction.Guid))
                {
                    var functionGuid = guidMap[contentFunction.Guid];
                    var functionPageReference = PermanentLinkUtility.FindPageReference(functionGuid);
                    functionPageReference = PageDataManager.ResolvePageVersion(functionPageReference);
                    if (!PageReference.IsNullOrEmpty(functionPageReference))
                    {
                        contentFunction.FunctionID = functionPageReference.ID;
                        // Global functions keep their WorkID; only the FunctionID is remapped for
                        // them.
                        if (!contentFunction.IsGlobal)
                        {
                            contentFunction.WorkID = functionPageReference.WorkID;
                        }
                    }
                }

                // Nested content areas are walked whether or not this function's GUID was mapped,
                // so deeper references are still updated.
                foreach (var contentArea in contentFunction.ContentAreas)
                {
                    UpdateContentFunctionReference(contentArea, guidMap);
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the specialized page cache to sync with MirroringData table's content.
        /// </summary>
        private void Rebuild()
        {
            _logger.Info("Complete Extension importing");
            _logger.Debug(string.Format("Number of Extension page imported: {0}", _extensionPages.Count));

            // For MirroringService, IDs are re-syncronized after the pages have been imported
            // Therefore, we need to synchronize the ID again to make sure containers
            // refer to the right extension page                
            if ((CompleteImportType)ComposerSection.Instance.MirroringType == CompleteImportType.UseStore)
            {
                var importDB = new ImportDB();
                var completeItems = importDB.CompleteImport();
                _logger.Debug(string.Format("Number of Extension page completed: {0}", completeItems));
            }

            // Remove the imported page from the cache
            foreach (var desc in _extensionPages)
            {
                DataFactoryCache.RemovePage(desc.PageLink);
            }
        }

        /// <summary>
        /// Iterates the XML document to find elements with specific name
        /// </summary>
        /// <param name="reader">XML document reader</param>
        /// <param name="nodeName">Element name to be iterated</param>
        /// <returns>returns XML element with specific name</returns>
        private static IEnumerable<System.Xml.XmlTextReader> ReadElements(System.Xml.XmlTextReader reader, string nodeName)
        {
            // ReadElements never advances the reader itself; the loop only moves on because
            // XmlSerializer.Deserialize consumes the current element and leaves the reader on the
            // next node. It stops at the first node that is not a TransferPageData element, such
            // as the closing Pages tag or whitespace between elements.
            while (reader.NodeType == System.Xml.XmlNodeType.Element && string.Equals(reader.Name, nodeName))
                yield return reader;
        }

        /// <summary>
        /// De-serializes the pages import data persisted in XML.
        /// </summary>
        /// <param name="xmlReader">The XML reader that contains the persisted XML data.</param>
        private void ImportPages(System.Xml.XmlTextReader xmlReader)
        {
            foreach (var subReaderXml in ReadElements(xmlReader, "TransferPageData"))
            {
                var page = _pageXmlSerializer.Deserialize(subReaderXml) as TransferPageData;

                if (page != null && page.RawPageData != null)
                    this.ImportPageDependency(page);
            }
        }
        #endregion
    }
}
