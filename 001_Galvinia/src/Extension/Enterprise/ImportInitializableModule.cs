/*
 * Startup module that subscribes to two static DataImporter events, in web applications only, and
 * unsubscribes on shutdown. The Imported handler records every old-to-new GUID pair of a finished
 * import with GuidTranslationUtil, so that later imports can reconnect references to pages brought
 * in earlier. The property handler rewrites function picker and extension dynamic content
 * properties as each raw property is imported. It replaces exported GUIDs with the ones in the
 * current import's LinkGuidMap or, failing that, with translations recorded earlier. The
 * ModuleDependency attribute makes the handlers' initialization module run first.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.Enterprise;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Web;
using log4net;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Handlers;
using System.Web;
using EPiServer.DataAbstraction;
using EPiServer.Composer.Configuration;
using EPiServer.BaseLibrary;

namespace Galvinia.Extension.Enterprise
{
    [ModuleDependency(typeof(Galvinia.Extension.Handlers.InitializationModule))]
    internal class ImportInitializableModule : IInitializableModule
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ImportInitializableModule));

        public void Initialize(InitializationEngine context)
        {
            // Configuration is initialized for every host type; only the event hooks are limited
            // to web applications.
            ComposerSection.Initialize(context.HostType);

            if (context.HostType == HostType.WebApplication)
            {
                // The events are static, so each handler stays attached until the matching removal
                // in Uninitialize.
                DataImporter.Imported += new EventHandler(DataImporter_Imported);
                DataImporter.ImportPropertyEvent += new EventHandler<TransformPropertyEventArgs>(DataImporter_ImportPropertyEvent);
            }
        }

        public void Preload(string[] parameters)
        {
            //do nothing
        }

        public void Uninitialize(InitializationEngine context)
        {
            if (context.HostType == HostType.WebApplication)
            {
                DataImporter.Imported -= new EventHandler(DataImporter_Imported);
                DataImporter.ImportPropertyEvent -= new EventHandler<TransformPropertyEventArgs>(DataImporter_ImportPropertyEvent);
            }
        }

        private void DataImporter_Imported(object sender, EventArgs e)
        {            
            DataImporter importer = sender as DataImporter;
            if (importer == null)
            {
                return;
            }
          
            // Each key is an exported GUID and its value is the new GUID in this site, stored for
            // lookups during later imports.
            foreach (var key in importer.LinkGuidMap.Keys)
            {                
                GuidTranslationUtil.AddReference(key, importer.LinkGuidMap[key]);
            }
        }
        
        /// <summary>
        /// Replace FunctionPickerProperty guids with new import guids
        /// </summary>
        private void DataImporter_ImportPropertyEvent(object sender, TransformPropertyEventArgs e)
        {
            DataImporter importer = sender as DataImporter;           
            if (e.PropertySource.TypeName == typeof(Galvinia.Extension.SpecializedProperties.FunctionPickerProperty).FullName && !string.IsNullOrEmpty(e.PropertySource.Value))
            {
                FunctionPickerData data;
                if(FunctionPickerData.TryDeserialize(e.PropertySource.Value,out data))
                {
                    // In an extension copy context the GUIDs are left as they are, but the data is
                    // still serialized back.
                    bool isExtensionCopy = Context.Current["ExtensionCopyContext"] != null && (bool)Context.Current["ExtensionCopyContext"];

                    // An empty GUID means the link has no target, so nothing is mapped.
                    if (data.PageLink.Guid != Guid.Empty && !isExtensionCopy)
                    {
                        MapGuid(importer, data.PageLink);                        
                    }
                    if (data.FunctionLink.Guid != Guid.Empty && !isExtensionCopy)
                    {
                        MapGuid(importer, data.FunctionLink);
                    }
                    e.PropertySource.Value = data.Serialize();
                }
                else
                {
                    if (log.IsWarnEnabled)
                        log.Warn("Bad xml in the exportpackage: " + e.PropertySource.Value);
                }                
            }

            // Extension dynamic content property
            if (e.PropertySource.TypeName == typeof(Galvinia.Extension.SpecializedProperties.ExtensionDynamicContentProperty).FullName
                && !string.IsNullOrEmpty(e.PropertySource.Value))
            {
                // The raw value is turned into the typed property so that its DynaContentInfo can
                // be read and changed.
                Galvinia.Extension.SpecializedProperties.ExtensionDynamicContentProperty property = (Galvinia.Extension.SpecializedProperties.ExtensionDynamicContentProperty)EPiServer.Core.PropertyData.CreatePropertyDataObject(e.PropertySource);
                Guid translatedContainerPageLinkGuid;
                // The dictionary indexer throws for an unknown GUID; any exception falls back to
                // translations recorded by earlier imports.
                try
                {
                    translatedContainerPageLinkGuid = importer.LinkGuidMap[property.DynaContentInfo.GlobalFunctionLink.Guid];
                }
                catch (Exception)
                {
                    translatedContainerPageLinkGuid = GuidTranslationUtil.Translate(property.DynaContentInfo.GlobalFunctionLink.Guid);
                }

                // Guid.Empty means no translation was found and the link stays as exported.
                // Otherwise the link is rebuilt from the translated GUID and the page reference
                // found for it.
                if (translatedContainerPageLinkGuid != Guid.Empty)
                {
                    PageReference pageRef = PermanentLinkUtility.FindPageReference(translatedContainerPageLinkGuid);
                    property.DynaContentInfo.GlobalFunctionLink = new ContainerPageLink(pageRef, translatedContainerPageLinkGuid);
                }

                // The page type is looked up on this site by name. If no page type has that name,
                // the ID and name stay as exported.
                PageType pageType = PageType.Load(property.DynaContentInfo.PageTypeName);
                if (pageType != null)
                {
                    property.DynaContentInfo.PageTypeID = pageType.ID;
                    property.DynaContentInfo.PageTypeName = pageType.Name;
                }
                property.SaveDynaContentInfo();
                
                // Property updated, but we need to fix the propertydata object as well
                e.PropertySource.Value = property.ToRawProperty().Value;
            }
        }

        /// <summary>
        /// Finds a new GUID for an exported link. It tries the current import's map first, then
        /// translations from earlier imports, and otherwise uses a fresh random GUID and writes a
        /// warning. The result is written back to LinkGuidMap, so later references to the same
        /// exported GUID get the same value. For example, with an unknown GUID G, the first call
        /// stores G to N and a second call finds N in the map.
        /// </summary>
        private static void MapGuid(DataImporter importer, FunctionPickerLink link)
        {
            Guid translatedShadowPageGuid = Guid.Empty;
            try
            {
                // ContainsKey keeps the indexer from throwing. An entry that maps to Guid.Empty
                // still falls through to the lookup in earlier imports.
                if (importer.LinkGuidMap.ContainsKey(link.Guid))
                {
                    translatedShadowPageGuid = importer.LinkGuidMap[link.Guid];
                    if (log.IsDebugEnabled)
                        log.Debug(string.Format("Found mapping from guid '{0}' to '{1}' in importpackage", link.Guid, translatedShadowPageGuid));
                }

                if (translatedShadowPageGuid == Guid.Empty)
                {
                    // Look for previously imported data, compare GUID for page indentity
                    translatedShadowPageGuid = GuidTranslationUtil.Translate(link.Guid);
                    if (translatedShadowPageGuid.Equals(Guid.Empty))
                    {
                        // The link text is HTML-encoded before it is written to the import log.
                        importer.Log.Warning("Referenced data could not be reconnected. Make sure the referenced pages are imported first. Data: " + HttpUtility.HtmlEncode(link.Link.ToString()) + " Guid: " + link.Guid, new object[0]);
                        if (log.IsWarnEnabled)
                            log.Warn(string.Format("No mapping for guid '{0}' was found.", link.Guid));
                        translatedShadowPageGuid = Guid.NewGuid();
                    }
                    else
                    {
                        if (log.IsDebugEnabled)
                            log.Debug(string.Format("Found mapping from guid '{0}' to '{1}' in previously imported data", link.Guid, translatedShadowPageGuid));
                    }
                    importer.LinkGuidMap[link.Guid] = translatedShadowPageGuid;
                }
                // The link passed in is changed in place; the caller serializes it afterwards.
                link.Guid = translatedShadowPageGuid;
            }
            catch (KeyNotFoundException ke)
            {
                log.Error("Error while mapping guids in the import", ke);
            }
        }
    }
}
