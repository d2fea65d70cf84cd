/*
 * Finds GUI plug-ins marked with extension attributes. LoadExtensionPlugins locates the plug-in
 * types carrying a given attribute and orders them by the attribute's SortIndex.
 * LoadExtensionPluginByArea narrows that list to one ExtensionPlugInArea.
 * ListSupportedExtensionPlugin returns the plug-in's own descriptor only when the current page's
 * type has an ExtensionPageProperty property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.PlugIn;
using EPiServer.UI;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.SpecializedProperties;


namespace Galvinia.Extension.PlugIns
{
    /// <summary>
    /// Manages the extension PlugIns
    /// </summary>
    public class PlugInManager
    {
        #region Methods 

        /// <summary>
        /// Gets a list of Extension plug-in on the PageType
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <returns>EPiServer.PlugIn.PlugInDescriptor[].</returns>
        public static PlugInDescriptor[] ListSupportedExtensionPlugin(SystemUserControlBase plugin)
        {
            var type = typeof(ExtensionPageProperty);
            PlugInDescriptor[] items = null;
            var pageDefinitions = PageDataManager.PageDefinitionList(plugin.CurrentPage.PageTypeID);
            foreach (var definition in pageDefinitions)
            {
                // Compares the definition's type name with ExtensionPageProperty's full type name.
                if (definition.Type.TypeName == type.FullName)
                {
                    // Returns at the first matching property. A page type without one yields null,
                    // not an empty array.
                    items = new PlugInDescriptor[1];
                    items[0] = PlugInDescriptor.Load(plugin.GetType());
                    return items;
                }
            }
            return items;
        }

        /// <summary>
        /// Loads the extension PlugIns.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>PlugInDescriptor[].</returns>
        public static PlugInDescriptor[] LoadExtensionPlugins(Type type)
        {
            // One cache entry per attribute type, keyed by its full name.
            string cacheKey = string.Format("Galvinia::Extension::PlugInManager::LoadExtensionPlugins::{0}", type.FullName);
            PlugInDescriptor[] items = EPiServer.CacheManager.Get(cacheKey) as PlugInDescriptor[];
            if (items == null)
            {
                items = new PlugInDescriptor[0];
                PlugInDescriptor[] all = PlugInLocator.FindPlugInTypes(type);
                // A found set is sorted and returned without being stored; the cache entry is
                // written only when no plug-ins are found.
                if (all.Length > 0)
                {
                    var iOrderedEnumerable = all.OrderBy(item => item.GetAttribute(type).SortIndex);
                    return iOrderedEnumerable.ToArray();                    
                }
                EPiServer.CacheManager.Add(cacheKey, items);                
            }
            return items;
        }

        /// <summary>
        /// Loads the extension plugin by area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>PlugInDescriptor[].</returns>
        public static PlugInDescriptor[] LoadExtensionPluginByArea(ExtensionPlugInArea area)
        {
            var type = typeof(ExtensionGuiPlugInAttribute);
            var plugins = LoadExtensionPlugins(type);
            // The cast relies on each descriptor having been found by this same attribute type.
            IEnumerable<PlugInDescriptor> filteredPlugins = plugins.Where(item => ((ExtensionGuiPlugInAttribute)item.GetAttribute(type)).Area == area);
            return filteredPlugins.ToArray();            
        }

        #endregion
    }
}
