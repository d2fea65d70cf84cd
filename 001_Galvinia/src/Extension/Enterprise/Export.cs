/*
 * Adds extension data to a content export. PrepareExport walks each source root the exporter
 * already has. For every extension page it finds, and only for a non-mirroring exporter, it adds
 * that page's shadow pages, one per language branch, as further fully recursive source roots so
 * they go into the package. PreparePropertyForExport is called for each raw property and rewrites
 * three named property types. For each, it deserializes the value, converts the content to
 * exportable form and serializes it back in place.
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

namespace Galvinia.Extension.Enterprise
{
    public sealed class Export
    {
        private DataExporter _exporter;

        public Export(DataExporter exporter)
        {
            _exporter = exporter;
        }

        public void PrepareExport()
        {
            logger.Info("Begin export");
            
            // The roots are copied to an array first because the loop below adds roots to the same
            // collection. Roots added during the loop are not walked here.
            ExportSource[] sourceRoots = new ExportSource[_exporter.SourceRoots.Count];
            _exporter.SourceRoots.CopyTo(sourceRoots, 0);
            foreach(var sourceRoot in sourceRoots)
            {
                logger.Info(string.Format("Begin export {0}, recursive level {1}"
                            , sourceRoot.PageLink
                            , sourceRoot.RecursiveLevel));
                PrepareExport(sourceRoot.PageLink, sourceRoot.RecursiveLevel);
            }
            
        }
        
        /// <summary>
        /// Visits the given page and then, when the level asks for it, its whole subtree.
        /// </summary>
        private void PrepareExport(PageReference sourcePageRef, int recursiveLevel)
        {
            if (PageDataManager.IsExtensionPage(sourcePageRef))
            {
                PrepareExport(sourcePageRef);
            }
            
            // Only a fully recursive root (int.MaxValue) goes down into its children, and those
            // children reuse the same level, so the whole subtree is visited. Any other level
            // checks only the root page itself.
            if (recursiveLevel == int.MaxValue)
            {
                PageDataCollection pages = DataFactory.Instance.GetChildren(sourcePageRef, LanguageSelector.AutoDetect(true));
                foreach (PageData page in pages)
                {
                    PrepareExport(page.PageLink, recursiveLevel);
                }
            }
        }

        /// <summary>
        /// Queues the shadow page of every language branch of one extension page.
        /// </summary>
        private void PrepareExport(PageReference pageRef)
        {
            // Mirroring exports get no added shadow roots.
            if (_exporter as EPiServer.Enterprise.Mirroring.MirroringDataExporter == null)  //non-mirroring export
            {
                PageReference shadowPageRef;
                foreach (PageData pageData in DataFactory.Instance.GetLanguageBranches(pageRef))
                {
                    shadowPageRef = ContainerManager.GetShadowLink(pageData.PageLink, pageData.LanguageBranch);
                    // int.MaxValue makes the exporter take the shadow page's whole subtree.
                    ExportSource source = new ExportSource(shadowPageRef, int.MaxValue);
                    // A root with the same PageLink and level is not added twice, for example when
                    // the same extension page is reached from two overlapping source roots.
                    if (!_exporter.SourceRoots.Any(s => s.PageLink.Equals(source.PageLink) && s.RecursiveLevel.Equals(source.RecursiveLevel)))
                    {
                        _exporter.SourceRoots.Add(source);
                    }
                }
            }
        }
       
        /// <summary>
        /// The property is passed by ref so the caller keeps the rewritten Value. Property names
        /// other than the three below pass through unchanged.
        /// </summary>
        internal static void PreparePropertyForExport(ref RawProperty property)
        {
            switch (property.Name)
            {
                case "ExtensionPageProperty":
                    logger.Debug("Exporting Extension page property");
                    logger.Debug("Before update: " + property.Value);
                    var extensionPageData = Serializer.Deserialize<SpecializedExtensionPageData>(property.Value);
                    extensionPageData.ExtensionPageData.ToExportableData();
                    property.Value = Serializer.Serialize<SpecializedExtensionPageData>(extensionPageData);
                    logger.Debug("After update: " + property.Value);
                    break;
                case "ExtensionContentFunctionProperty":
                    logger.Debug("Exporting Extension content function property");
                    var functionPropertyStruct = Serializer.Deserialize<FunctionPropertyStruct>(property.Value);
                    // The function's categories are stored as names rather than IDs. On import
                    // they are matched against local categories by name, ignoring case.
                    functionPropertyStruct.Categories = CategoryManager.ListCategoriesContainsGlobalFunction(functionPropertyStruct.FunctionData.FunctionID).Select(cateID => CategoryManager.GetExtensionCategoryByID(cateID).Name).ToArray();
                    functionPropertyStruct.FunctionData.ToExportableData();
                    property.Value = Serializer.Serialize<FunctionPropertyStruct>(functionPropertyStruct);
                    logger.Debug(property.Value);
                    break;
                case "ContainerPageProperty":
                    logger.Debug("Exporting Extension cotainer property");
                    var containerPageSettings = Serializer.Deserialize<ContainerPageSettings>(property.Value);
                    containerPageSettings.ToExportableData();
                    property.Value = Serializer.Serialize<ContainerPageSettings>(containerPageSettings);
                    logger.Debug(property.Value);
                    break;
                    
            }
        }

        private static Logger logger = new Logger(typeof(Export));
    }
}
