/*
 * Finishes an import of extension data and imports function and page type definitions from XML.
 * While pages are imported, PreparePropertyForImport rewrites three extension property types so
 * that their GUID references point at the newly created pages. It also records each global
 * function's exported category names in a static map keyed by the new page GUID. After all pages
 * are in, CompleteImport goes through every mapped page. It moves template, container and
 * global-function pages into their containers, deletes global functions whose names already exist,
 * reapplies categories, clears caches and calls Rebuild, which runs a database step and evicts the
 * extension pages from the page cache. The ImportXml overloads all lead to ImportXmlData, which
 * imports each definition, reports through a callback and counts failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Enterprise;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Cache;
using EPiServer.Web;
using System.IO;
using EPiServer.BaseLibrary;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Composer.Install;
using EPiServer.UI;
using Galvinia.Extension.UI;

namespace Galvinia.Extension.Enterprise
{
    public sealed class Import
    {
        /// <summary>
        /// Prefix prepended to every key passed to TranslateText.
        /// </summary>
        const string TranslateTextPrefix = "/Galvinia/Plugin/Extension/UI/Admin/Install/Messages/";

        private DataImporter  _importer;   
        /// <summary>
        /// This map is static, so every Import instance shares it. PreparePropertyForImport fills
        /// it, and CompleteImport reads it and sets it back to null, but only when at least one
        /// global function was moved.
        /// </summary>
        private static Dictionary<Guid, string[]> _globalFunctionCategoriesMapping;
        /// <summary>
        /// Extension pages collected by CompleteImport so that Rebuild can remove them from the
        /// page cache.
        /// </summary>
        private PageDataCollection _extensionPages; 
               
        public Import(DataImporter importer, bool isImporting)
        {
            _importer = importer;   
            _extensionPages = new PageDataCollection();
        }

        public void CompleteImport()
        {
            logger.Info(string.Format("SourceRoots count: {0}", _importer.SourceRoots.Count));
            logger.Info("Completing import...");
            var isNeedClearFunctionCache = false;
            var isNeedClearDataCache = false;
            //all pages must be imported at this point 
            var existedGlobalFunctions = new List<string>();
            // Each value in LinkGuidMap is the GUID of an imported page. A GUID that resolves to
            // no page reference is skipped.
            foreach (var item in _importer.LinkGuidMap)
            {
                logger.Debug(string.Format("key:value {0}:{1}", item.Key, item.Value));
                var pageRef = PermanentLinkUtility.FindPageReference(item.Value);
                logger.Debug(string.Format("Page with GUID {0} found: {1}", item.Value, pageRef));
                if (!PageReference.IsNullOrEmpty(pageRef))
                {
                    var pageData = DataFactory.Instance.GetPage(pageRef);
                    
                    try
                    {
                        // A page is handled by the first test it passes, in this order: extension
                        // page, container page, global function, extension function. For example,
                        // an extension page is never treated as a global function.
                        if (PageDataManager.IsExtensionPage(pageData))
                        {
                            if (TemplateManager.IsTemplatePage(pageData))
                            {
                                // just move template pages - do not import data
                                // templates are managed by Composer                       
                                logger.Info(string.Format("Moving template page {0}", pageRef));
                                var shadowRef = ContainerManager.GetTemplateContainer(PageReference.StartPage);
                                DataFactory.Instance.Move(pageData.PageLink, shadowRef);
                                PageDataManager.UpdateShadowGuid(pageData, shadowRef);
                            }
                            else
                            {
                                logger.Info("Extension page");
                                // Ordinary extension pages stay where they are; they are only
                                // collected here for Rebuild.
                                _extensionPages.Add(pageData);
                            }
                            // Set for template pages and ordinary extension pages alike.
                            isNeedClearDataCache = true;
                        }
                        else if (PageDataManager.IsContainerPage(pageData))
                        {
                            logger.Info(string.Format("Moving container page {0}", pageRef));
                            ContainerManager.MoveShadowPage(pageData.PageLink);
                        }
                        else if (GlobalFunctionManager.IsGlobalFunction(pageData))
                        {
                            var simpleFunctionData = ContentFunctionData.Load(new ContentFunctionReference(pageData.PageLink.ID));
                            // If a global function with the same name already exists, the imported
                            // copy is deleted and its name is kept for the warning at the end. The
                            // continue skips the move and the category handling.
                            if (simpleFunctionData != null && GlobalFunctionManager.IsExist(simpleFunctionData.GlobalFunction.Name))
                            {
                                existedGlobalFunctions.Add(simpleFunctionData.GlobalFunction.Name);
                                DataFactory.Instance.Delete(pageData.PageLink, true);
                                continue;
                            }
                            logger.Info(string.Format("Moving global function {0}", pageRef));
                            var shadowRef = ContainerManager.GetGlobalFunctionContainer(PageReference.StartPage);
                            DataFactory.Instance.Move(pageData.PageLink, shadowRef);
                            PageDataManager.UpdateShadowGuid(pageData, shadowRef);

                            isNeedClearFunctionCache = true;

                            // Categories are reapplied only when PreparePropertyForImport recorded
                            // a non-null list for this page's GUID. The function is first removed
                            // from its categories and then added to each named one.
                            if (_globalFunctionCategoriesMapping != null && _globalFunctionCategoriesMapping.ContainsKey(pageData.PageGuid) &&
                                _globalFunctionCategoriesMapping[pageData.PageGuid] != null)
                            {
                                CategoryManager.RemoveGlobalFunction(pageData.PageLink.ID);
                                
                                foreach (string cateName in _globalFunctionCategoriesMapping[pageData.PageGuid])
                                {
                                    // Names are matched ignoring case and the first match wins; a
                                    // name with no matching category is skipped.
                                    var category = CategoryManager.ExtensionCategories.Categories.Where(cate => cate.Name.Equals(cateName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                                    if (category != null)
                                    {
                                        CategoryManager.AddGlobalFunctionToCategory(pageData.PageLink.ID, category.ID);
                                    }
                                }
                            }
                        }
                        else if (ContentFunctionDataManager.IsExtensionFunction(pageData))
                        {
                            //If function get in a bad container
                            if (!PageDataManager.IsContainerPage(pageData.ParentLink) 
                                || pageData.ParentLink == GlobalSettings.ConfigurationSettings.ExtensionDataPageLink
                                || pageData.ParentLink == GlobalSettings.ConfigurationSettings.EditGlobalFunctionPageLink
                                || pageData.ParentLink == ContainerManager.GetTemplateContainer()
                                || pageData.ParentLink == ContainerManager.GetContentDataContainer())
                            {
                                ContainerManager.MoveGlobalFunctionPage(pageData.PageLink);
                            }
                        }
                    }
                    catch (PageNotFoundException pageNotFound)
                    {
                        logger.Error(pageNotFound.Message);
                        logger.Error(string.Format("Could not find page {0}", pageRef.ToString()));
                    }
                }
            }

            // The function cache, the category data and the static category map are cleared only
            // when a global function was actually moved. Otherwise the map keeps its entries into
            // the next import.
            if (isNeedClearFunctionCache)
            {
                Global.CacheManager.GlobalFunctionCache.ClearLocal();
                _globalFunctionCategoriesMapping = null;
                CategoryManager.ExtensionCategories = null;
                ExtensionCacheManager.Instance.SpecializedDataCache.ClearLocal();
            }

            if (isNeedClearDataCache)
            {
                // The page version cache is cleared when any extension page, template or not, was
                // seen.
                Global.CacheManager.PageVersionCache.ClearLocal();
            }

            // Rebuild runs on every import, even when no extension pages were collected.
            Rebuild();

            // Extension categories are initialized only when the package carries a category named
            // "[Extension Category]" and an extension data page exists.
            var isImportCategories = _importer.Categories.Cast<EPiServer.DataAbstraction.Category>().Any(category => category.Name.Equals("[Extension Category]"));
            if (isImportCategories)
            {
                logger.Info("Initialize extension categories");
                var dataPageLink = ContainerManager.GetExtensionDataPage();
                if (!PageReference.IsNullOrEmpty(dataPageLink))
                {
                    CategoryManager.Initialize();
                }
                logger.Info("Initialize extension categories done.");
            }

            if(existedGlobalFunctions.Count > 0)
            {
                // All skipped names go into one warning, joined by commas, for example
                // "Header,Footer".
                _importer.Log.Warning(string.Format("{0}: {1}", Globalization.TranslateText("Extension/UI/Edit/ExtensionEdit/GlobalFunctionPropertyEditor/GlobalFuncNameExisted"), string.Join(",", existedGlobalFunctions.ToArray())), new object[0]);
            }

        }

        /// <summary>
        /// Runs the database completion step and then removes each collected extension page from
        /// the page cache. The count from the procedure is only logged.
        /// </summary>
        public void Rebuild()
        {
            logger.Info("Complete Extension importing");
            logger.Debug("Number of Extension page imported: " + _extensionPages.Count.ToString());
            ImportDB importDB = new ImportDB();
            int result = importDB.CompleteImport();
            logger.Debug("Number of Extension page completed: " + result);            
                          
            // remove pages from cache                   
            foreach (PageData page in _extensionPages)
            {
                DataFactoryCache.RemovePage(page.PageLink);
            }
        }

        
        
        /// <summary>
        /// Called for each raw property during import. Values are rewritten in place through the
        /// ref parameter, and the importer's GUID map is handed to each ToImportableData call.
        /// Properties with other names are left untouched.
        /// </summary>
        internal static void PreparePropertyForImport(DataImporter importer, ref RawProperty property)
        {
            IDictionary<Guid, Guid> guidMap = importer.LinkGuidMap;
            logger.Debug(property.Name + ": " + property.Value);
            switch(property.Name)
            {
                case "ExtensionPageProperty":
                    logger.Info("Importing Extension page property");
                    var extensionPageData = Serializer.Deserialize<SpecializedExtensionPageData>(property.Value);
                    // A value that deserializes to null is left as it was.
                    if(extensionPageData != null)
                    {
                        extensionPageData.ExtensionPageData.ToImportableData(ref guidMap);
                        property.Value = Serializer.Serialize<SpecializedExtensionPageData>(extensionPageData);
                        logger.Info("Extension page property updated");
                        logger.Debug(property.Value);
                    }
                    break;
                case "ExtensionContentFunctionProperty":
                    logger.Debug("Importing Extension content function property");
                    var functionPropertyStruct = Serializer.Deserialize<FunctionPropertyStruct>(property.Value);
                    // Categories are keyed by the new GUID so CompleteImport can find them by
                    // PageGuid; a missing map entry throws, and a second entry for the
                    // same GUID replaces the first.
                    if (functionPropertyStruct.Categories != null)
                    {
                        if (_globalFunctionCategoriesMapping == null)
                        {
                            _globalFunctionCategoriesMapping = new Dictionary<Guid, string[]>();
                        }
                        _globalFunctionCategoriesMapping[guidMap[functionPropertyStruct.FunctionData.Guid]] = functionPropertyStruct.Categories;
                    }
                    // The categories are recorded above before this call updates FunctionData.
                    functionPropertyStruct.FunctionData.ToImportableData(ref guidMap);                    
                    property.Value = Serializer.Serialize<FunctionPropertyStruct>(functionPropertyStruct);
                    logger.Info("Extension content function property updated");
                    logger.Debug(property.Value);
                    break;
                case "ContainerPageProperty":
                    logger.Debug("Importing Extension cotainer property");
                    var containerPageSettings = Serializer.Deserialize<ContainerPageSettings>(property.Value);
                    containerPageSettings.ToImportableData(ref guidMap);
                    property.Value = Serializer.Serialize<ContainerPageSettings>(containerPageSettings);
                    logger.Info("Extension cotainer property updated");
                    logger.Debug(property.Value);
                    break;
            }
        }

        #region extension function import
        /// <summary>
        /// True while a transfer context is stored under "CurrentITransferContext" in the current
        /// context.
        /// </summary>
        internal static bool IsImportContext
        {
            get { return Context.Current["CurrentITransferContext"] != null; }
        }

        /// <summary>
        /// Import function types and page types from an xml file.
        /// Messages go to the debug log.
        /// </summary>
        /// <param name="pathToXmlFile">Path to the xml file</param>
        public static void ImportXml(string pathToXmlFile)
        {

            // Every overload ends in ImportXmlData; a null output method means messages go to the
            // debug log.
            ImportXml(pathToXmlFile, null);
        }

        /// <summary>
        /// Import function types and page types from an xml file.
        /// outputMethod defaults to the debug log.
        /// </summary>
        /// <param name="pathToXmlFile">Path to the xml file</param>
        /// <param name="outputMethod">Receives the import messages</param>
        public static void ImportXml(string pathToXmlFile, ProcessImportLogMessage outputMethod)
        {          
            // The reader is disposed once the data has been read, even if the import throws.
            using (StreamReader stream = new StreamReader(pathToXmlFile))
            {
                ImportXml(stream, outputMethod);
            }
        }

        /// <summary>
        /// Import function types and page types from an xml stream.
        /// Messages go to the debug log.
        /// </summary>
        /// <param name="xmlFileStream">Reader over the xml data</param>
        public static void ImportXml(StreamReader xmlFileStream)
        {

            ImportXml(xmlFileStream, null);
        }

        /// <summary>
        /// Import function types and page types from an xml stream.
        /// outputMethod defaults to the debug log.
        /// </summary>
        /// <param name="xmlFileStream">Reader over the xml data</param>
        /// <param name="outputMethod">Receives the import messages</param>
        public static void ImportXml(StreamReader xmlFileStream, ProcessImportLogMessage outputMethod)
        {
            // The whole input is read into memory before parsing.
            string xmlData = xmlFileStream.ReadToEnd();
            ImportXmlData(xmlData, outputMethod);            
        }
        
        /// <summary>
        /// Import function types and page types from xml data.
        /// Messages go to the debug log.
        /// </summary>
        /// <param name="xmlData">The xml data</param>
        public static void ImportXmlData(string xmlData)
        {
            ImportXmlData(xmlData, null);
        }

        
        /// <summary>
        /// Import function types and page types from xml data.
        /// outputMethod defaults to the debug log.
        /// </summary>
        /// <param name="xmlData">The xml data</param>
        /// <param name="outputMethod">Receives the import messages</param>
        public static void ImportXmlData(string xmlData, ProcessImportLogMessage outputMethod)
        {
            // A caller that gives no callback gets LogMessage, which writes to the debug log.
            if (outputMethod == null) outputMethod = LogMessage;

            DataPackage dataPackage = DataPackage.Read(xmlData);

            // Each header is a translated label followed by a count, for example "<label>: 4".
            outputMethod(string.Format("{0}: {1}", TranslateText("FunnctionTypeNo"), dataPackage.FunctionTypeDefinitions.Count));
            int errorDef = 0;
            foreach (FunctionTypeDefinition functionTypeDef in dataPackage.FunctionTypeDefinitions)
            {
                bool imported = false;
                // An exception from Import is logged and counts as a failure. The finally block
                // passes on the definition's own log text whether or not Import threw, and always
                // before the OK or Failed line.
                try
                {
                    imported = functionTypeDef.Import();                    
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                }

                finally
                {
                    outputMethod(functionTypeDef.Log);
                }

                if (imported)
                {
                    outputMethod(TranslateText("OK"));
                }
                else
                {
                    outputMethod(TranslateText("Failed"));
                    errorDef++;
                }
            }

            //need set allow all rules for pb
            SetAllRulesForPersonalizationBlock();

            outputMethod(string.Format("{0}: {1}", TranslateText("FunnctionTypeErrorNo"), errorDef));

            outputMethod(string.Format("{0}: {1}", TranslateText("PageTypeNo"),  dataPackage.PageTypeDefinitions.Count));
            // Reset so that page type failures are counted apart from function type failures.
            errorDef = 0;
            foreach (PageTypeDefinition pageTypeDef in dataPackage.PageTypeDefinitions)
            {
                bool imported = false;
                try
                {                    
                    imported = pageTypeDef.Import();                    
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                }

                finally
                {
                    outputMethod(pageTypeDef.Log);
                }

                if (imported)
                {
                    outputMethod(TranslateText("OK"));
                }
                else
                {
                    outputMethod(TranslateText("Failed"));
                    errorDef++;
                }
            }
            outputMethod(string.Format("{0}: {1}", TranslateText("PageTypeErrorNo"), errorDef));
        }

        /// <summary>
        /// Finds the first content function type whose page type has a property defined with the
        /// personalization container type. If there is one, default content function rules are set
        /// for its available content areas; if there is none, nothing happens.
        /// </summary>
        private static void SetAllRulesForPersonalizationBlock()
        {
            var allFunctionType = ContentFunctionTypeManager.List();
            int pbFuncTypeId = 0;
            foreach (var cfType in allFunctionType)
            {
                //if cfType as personalization block
                var isPB = cfType.PageType.Definitions.Where(pageDef => pageDef.Type.DefinitionType.FullName.Equals("Galvinia.Extension.UI.Edit.Controls.Personalization.PersonalizationContainerProperty"))
                    .Select(pageDef => cfType.FunctionTypeID).FirstOrDefault();
                if (isPB != 0)
                {
                    pbFuncTypeId = isPB;
                    break;
                }
            }
            if (pbFuncTypeId != 0)
            {
                
                // The same ID is used to load both the page type and the content function type.
                PageType pageType = PageType.Load(pbFuncTypeId);
                ContentFunctionType contentFunctionType = Core.ContentFunctionType.Load(pbFuncTypeId);
                var availableContentAreas = contentFunctionType.GetAvailableContentAreas();

                ContentFunctionTypeManager.SetDefaultRulesContentFunction(pageType, availableContentAreas);
            }
            
        }

        private static void LogMessage(string messageLog)
        {
            logger.Debug(messageLog);
        }

        /// <summary>
        /// For example, "OK" is looked up as the prefix followed by "OK".
        /// </summary>
        private static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        #endregion

        /// <summary>
        /// Callback that receives each progress or log line from ImportXmlData.
        /// </summary>
        public delegate void ProcessImportLogMessage(string logMessage);

        private static Logger logger = new Logger(typeof(Import));
    }
}
