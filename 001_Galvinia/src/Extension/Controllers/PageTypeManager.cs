/*
 * Manages EPiServer page types for the extension: it marks a standard page type as an extension
 * type by adding special property definitions, reverses that, and filters and orders page type
 * lists. The property definition types, the container page type and the "Extension" tab are loaded
 * on first use and created when missing. All of these lazy loads and every "add definition if
 * absent" step share one static lock object, with a check before and after taking the lock.
 * Converting a page type also writes default access and content-area rule entries through
 * ManageAccessHandler and RuleContentAreaManager, and converting back removes those entries. Most
 * checks that decide whether a type is an extension, function, container or standard type compare
 * a definition's Type.ID with one of the lazily loaded definition types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using PageType = EPiServer.DataAbstraction.PageType;
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Editor;
using EPiServer.Security;
using System.Security.Principal;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.SpecializedProperties;

namespace Galvinia.Extension.Controllers
{
    public sealed class PageTypeManager
    {
        private static readonly Logger logger = new Logger(typeof(PageTypeManager));
        /// <summary>
        /// Single lock shared by every lazy getter and every add-if-missing method; a thread
        /// already holding it can take it again, because C# lock is reentrant, so nested calls such
        /// as CreateExtensionContainerPageType reading ContainerPageDefinitionType do not deadlock.
        /// </summary>
        private static readonly object _lockObject = new object();
        /// <summary>
        /// CLR types whose full name and assembly version are used to look up the matching
        /// PageDefinitionType records in the getters below.
        /// </summary>
        private static Type _pagePropertyType = typeof(ExtensionPageProperty);
        private static Type _functionPropertyType = typeof(ExtensionFunctionProperty);
        private static Type _contentAreaPropertyType = typeof(ExtensionContentAreaProperty);
        private static Type _containerPagePropertyType = typeof(ContainerPageProperty);
        private static Type _dynamicContentPropertyType = typeof(ExtensionDynamicContentProperty);

        /// <summary>
        /// Cached results of PageDefinitionType.Load. They stay null until the matching property is
        /// first read, and they are never reset in this class.
        /// </summary>
        private static PageDefinitionType _pageDefinitionType = null;
        private static PageDefinitionType _functionDefinitionType = null;
        private static PageDefinitionType _contentAreaDefinitionType = null;
        private static PageDefinitionType _containerPageDefinitionType = null;
        private static PageDefinitionType _dynamicContentDefinitionType = null;

        /// <summary>
        /// Cached container page type, filled by ContainerPageType, which loads it by name or
        /// creates it on first access.
        /// </summary>
        private static PageType _containerPageType = null;

        #region Page Definitation & Function & Container PIT Access
        /// <summary>
        /// Extension ExtensionPageProperty Definition Type
        /// </summary>
        public static PageDefinitionType ExtensionPageDefinitionType
        {
            get
            {
                // Check without the lock so that reads after the first load never wait; the second
                // check inside the lock stops two threads that both saw null from loading twice.
                if (null == _pageDefinitionType)
                {
                    lock (_lockObject)
                    {
                        if (null == _pageDefinitionType)
                        {
                            // The lookup key is the property type's full name plus the version
                            // taken from its assembly name by
                            // Reflector.GetVersionRegardlessAssemblyName, so the match does not
                            // depend on the full assembly identity string.
                            _pageDefinitionType = PageDefinitionType.Load(_pagePropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_pagePropertyType.Assembly.FullName));
                        }
                    }
                }

                // May still be null if Load found no matching record, in which case the next read
                // repeats the lookup.
                return _pageDefinitionType;
            }
        }

        /// <summary>
        /// Extension ExtensionFunctionProperty Definition Type
        /// </summary>
        public static PageDefinitionType ExtensionFunctionDefinitionType
        {
            get
            {
                if (null == _functionDefinitionType)
                {
                    lock (_lockObject)
                    {
                        if (null == _functionDefinitionType)
                        {
                            // Same double-checked pattern as ExtensionPageDefinitionType; function
                            // page types are recognised by a definition of this type.
                            _functionDefinitionType = PageDefinitionType.Load(_functionPropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_functionPropertyType.Assembly.FullName));
                        }
                    }
                }

                return _functionDefinitionType;
            }
        }

        /// <summary>
        /// Gets the content area property type.
        /// </summary>
        /// <value>The content area property type.</value>
        public static PageDefinitionType ContentAreaPropertyType
        {
            get
            {
                if (null == _contentAreaDefinitionType)
                {
                    lock (_lockObject)
                    {
                        if (null == _contentAreaDefinitionType)
                        {
                            // Definitions of this type are the per-content-area properties added
                            // by AddContentAreaProperty and removed by ConvertToStandardPageType
                            // and ReRegisterCA.
                            _contentAreaDefinitionType = PageDefinitionType.Load(_contentAreaPropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_contentAreaPropertyType.Assembly.FullName));
                        }
                    }
                }

                return _contentAreaDefinitionType;
            }
        }

        /// <summary>
        /// Gets the container page definition type.
        /// </summary>
        public static PageDefinitionType ContainerPageDefinitionType
        {
            get
            {
                if (null == _containerPageDefinitionType)
                {
                    lock (_lockObject)
                    {
                        if (null == _containerPageDefinitionType)
                        {
                            // Used as the type of the single hidden property that
                            // CreateExtensionContainerPageType adds to the container page type.
                            _containerPageDefinitionType = PageDefinitionType.Load(_containerPagePropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_containerPagePropertyType.Assembly.FullName));
                        }
                    }
                }

                return _containerPageDefinitionType;
            }
        }

        /// <summary>
        /// Extension ExtensionPageProperty ExtensionDynamic Definition Type 
        /// </summary>
        public static PageDefinitionType ExtensionDynamicContentDefinitionType
        {
            get
            {
                if (null == _dynamicContentDefinitionType)
                {
                    lock (_lockObject)
                    {
                        if (null == _dynamicContentDefinitionType)
                        {
                            // The result is compared against definition types in
                            // IsExtensionDynamicContentProperty, whose per-definition answers are
                            // cached separately.
                            _dynamicContentDefinitionType = PageDefinitionType.Load(_dynamicContentPropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_dynamicContentPropertyType.Assembly.FullName));
                        }
                    }
                }

                return _dynamicContentDefinitionType;
            }
        }

        /// <summary>
        /// Extension container page type
        /// </summary>
        public static PageType ContainerPageType
        {
            get
            {
                if (null == _containerPageType)
                {
                    lock (_lockObject)
                    {
                        if (null == _containerPageType)
                        {
                            // The container page type is found by its exact name, so renaming it
                            // in the CMS makes this load miss and a new container type gets
                            // created.
                            _containerPageType = PageType.Load("[ExtensionSys] Extension Container");

                            if (null == _containerPageType)
                            {
                                // Runs while _lockObject is held, so at most one container type is
                                // created per process even under concurrent first access.
                                _containerPageType = CreateExtensionContainerPageType();
                            }
                        }
                    }
                }

                return _containerPageType;
            }


        }

        /// <summary>
        /// Creates and stores the container page type, then attaches its one hidden
        /// ContainerPageProperty definition. The page type is saved before the definition because
        /// the definition needs the ID the store assigns. Returns the reloaded instance, or null if
        /// the reload by GUID fails, in which case no definition is added.
        /// </summary>
        private static PageType CreateExtensionContainerPageType()
        {
            // A fresh GUID gives a key that the type can be reloaded by after saving, since the ID
            // passed to the constructor is -1 until the store assigns one.
            Guid guid = Guid.NewGuid();

            PageType pType = new PageType(-1, guid, "[ExtensionSys] Extension Container", "[ExtensionSys] Extension Container", "~/Galvinia/Plugin/Extension/UI/Edit/ExtensionData.aspx", true, 1000);

            //Page container has pure data
            pType.IsAvailable = true;
            pType.Save();

            // Page types are cleared from the cache so the Load by GUID below reads the newly
            // saved record and its real ID.
            PageType.ClearCache();
            pType = PageType.Load(guid);

            //add private property
            if (null != pType)
            {
                // The definition is hidden from edit mode, not searchable and not language
                // specific; its help text asks editors to keep it.
                PageDefinition pageDef = new PageDefinition();
                pageDef.PageTypeID = pType.ID;
                pageDef.Name = "ContainerPageProperty";
                pageDef.EditCaption = pageDef.Name;
                pageDef.HelpText = "Added by Extension (Do not remove)";
                pageDef.DefaultValueType = DefaultValueType.None;
                pageDef.DefaultValue = string.Empty;
                // Reading ContainerPageDefinitionType here takes _lockObject again on the same
                // thread, which the reentrant lock allows.
                pageDef.Type = ContainerPageDefinitionType;
                pageDef.ID = 0;
                pageDef.Searchable = false;
                pageDef.DisplayEditUI = false;
                pageDef.LanguageSpecific = false;
                pageDef.LongStringSettings = EditorToolOption.Default;
                pageDef.Save();
                // Added to the in-memory definition list too, so the returned page type already
                // shows the new property without another load.
                pType.Definitions.Add(pageDef);

                pType.Save();
            }

            return pType;
        }

        #endregion

        #region Tab page definition
        /// <summary>
        /// Load Extension Tab
        /// </summary>
        /// <returns>extension tab for ContentArea & ExtensionProperty</returns>
        public static TabDefinition LoadExtensionTab()
        {
            // Loaded by name first without locking; only a miss takes the lock, loads again and
            // creates the tab, so concurrent callers end up with one "Extension" tab.
            TabDefinition tab = TabDefinition.Load("Extension");

            if (null == tab)
            {
                lock (_lockObject)
                {
                    tab = TabDefinition.Load("Extension");

                    if (null == tab)
                    {
                        // The tab requires Edit access; AddExtensionPageProperty and
                        // AddContentAreaProperty place their new definitions on it.
                        tab = new TabDefinition(-1, "Extension", EPiServer.Security.AccessLevel.Edit, 1000, true);
                        tab.Save();
                    }
                }
            }

            return tab;
        }
        #endregion

        #region Common Method
        /// <summary>
        /// Adds the extension page property.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        private static void AddExtensionPageProperty(PageType pageType)
        {
            // A page type counts as an extension type once it has a definition whose type is
            // ExtensionPageDefinitionType; this method adds the definition that gives it that
            // status, looked up here by its fixed name.
            PageDefinition property = pageType.Definitions.Find(
                    delegate(PageDefinition def)
                    {
                        return def.Name == "ExtensionPageProperty";
                    }
                );

            if (null == property)
            {
                lock (_lockObject)
                {
                    // Searched again under the lock, because another thread may have added the
                    // definition between the first search and taking the lock.
                    property = pageType.Definitions.Find(
                    delegate(PageDefinition def)
                    {
                        return def.Name == "ExtensionPageProperty";
                    }
                );

                    if (null == property)
                    {
                        // Unlike content-area definitions, this one is shown in edit mode,
                        // searchable and language specific.
                        PageDefinition pageDef = new PageDefinition();
                        pageDef.PageTypeID = pageType.ID;
                        pageDef.Name = "ExtensionPageProperty";
                        pageDef.EditCaption = "ExtensionPageProperty";
                        pageDef.HelpText = "Specialized For Extension Added By Extension (Do not remove)";
                        pageDef.DefaultValueType = DefaultValueType.None;
                        pageDef.DefaultValue = string.Empty;
                        pageDef.Type = ExtensionPageDefinitionType;
                        pageDef.ID = 0;
                        pageDef.Searchable = true;
                        pageDef.Tab = LoadExtensionTab();
                        pageDef.DisplayEditUI = true;
                        pageDef.LanguageSpecific = true;
                        pageDef.LongStringSettings = EditorToolOption.Default;
                        pageDef.Save();
                        pageDef.ClearCache();
                        // Adding to pageType.Definitions keeps the caller's instance in step with
                        // the store, so a later IsExtensionPageType on the same object sees the
                        // new definition.
                        pageType.Definitions.Add(pageDef);
                    }
                }
            }

            // Runs on every call, including when the definition already existed.
            PageDefinitionType.ClearCache();
        }

        /// <summary>
        /// update content area property
        /// </summary>
        /// <param name="pageType"></param>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        /// <param name="description"></param>
        internal static void UpdateContentAreaProperty(PageType pageType, string oldName, string newName, string description)
        {
            // Every definition of the page type whose name equals oldName is renamed and given the
            // new help text, so duplicates by name are all updated. ReRegisterCA passes the same
            // value for oldName and newName, which only refreshes the help text.
            foreach (PageDefinition definition in PageDataManager.PageDefinitionList(pageType.ID))
            {
                if (definition.Name == oldName)
                {
                    definition.Name = newName;
                    definition.HelpText = description;
                    definition.Save();
                    definition.ClearCache();
                    // Caches are cleared after each saved definition so later loads read the
                    // changed values.
                    PageDefinitionType.ClearCache();
                }
            }
        }

        /// <summary>
        /// adds the content area property to the specified page type.
        /// </summary>
        /// <param name="pageType">PageType to add content area property to</param>
        /// <param name="name">name of ContentArea property</param>
        /// <param name="description">description of content property</param>
        internal static void AddContentAreaProperty(PageType pageType, string name, string description)
        {
            // The content-area ID is used as the definition name, which is how ReRegisterCA and
            // ConvertToStandardPageType later find these definitions again. Nothing is done if any
            // definition of the page type already has that name, whatever its type.
            PageDefinition def = pageType.Definitions.Find(
                delegate(PageDefinition d)
                {
                    return d.Name == name;
                }
                );

            if (null == def)
            {
                lock (_lockObject)
                {
                    // Second search under the lock, the same guard as in AddExtensionPageProperty.
                    def = pageType.Definitions.Find(
                    delegate(PageDefinition d)
                    {
                        return d.Name == name;
                    }
                    );

                    if (null == def)
                    {
                        // Content-area definitions are hidden from edit mode but searchable, not
                        // language specific, and sit on the Extension tab.
                        PageDefinition pageDef = new PageDefinition();
                        pageDef.PageTypeID = pageType.ID;
                        pageDef.Name = name;
                        pageDef.EditCaption = name;
                        pageDef.HelpText = description;
                        pageDef.DefaultValueType = DefaultValueType.None;
                        pageDef.DefaultValue = string.Empty;
                        pageDef.Type = ContentAreaPropertyType;
                        pageDef.ID = 0;
                        pageDef.Searchable = true;
                        pageDef.Tab = LoadExtensionTab();
                        pageDef.DisplayEditUI = false;
                        pageDef.LanguageSpecific = false;
                        pageDef.LongStringSettings = EditorToolOption.Default;
                        pageDef.Save();
                        pageDef.ClearCache();
                        pageType.Definitions.Add(pageDef);
                        PageDefinitionType.ClearCache();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the globalization UI flag on the settings singleton, which
        /// ConvertToExtensionPageType does before each conversion.
        /// </summary>
        private static void EnableGlobalizationFunction()
        {
            Settings.Instance.UIShowGlobalizationUserInterface = true;
        }
        #endregion

        #region Extension PageType Management
        /// <summary>
        /// Converts an extension page type back to a standard page type.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        public static void ConvertToStandardPageType(PageType pageType)
        {
            //Remove from white list and save
            AccessPageTypeCollection accessPageTypes = ManageAccessHandler.List();
            // SingleOrDefault returns null when the page type has no access entry and throws if
            // the list holds more than one entry with this ID.
            AccessPageType accessPageType = accessPageTypes.AccessPageTypes.SingleOrDefault(a => a.ID == pageType.ID);

            if (null != accessPageType)
            {
                accessPageTypes.Remove(accessPageType);
                // The access list is saved only when an entry was actually removed.
                ManageAccessHandler.SaveAccessPageTypeCollection(accessPageTypes);
            }

            //Remove from white list and save
            RuleContentAreaCollection ruleContentAreaList = RuleContentAreaManager.XMLRuleContentAreaList();
            // The rule list is handled the same way as the access list: the entry is removed and
            // saved only if one exists for this page type ID.
            RuleType ruleContentAreaTmp = ruleContentAreaList.SingleOrDefault(r => r.ID == pageType.ID);

            if (null != ruleContentAreaTmp)
            {
                ruleContentAreaList.Remove(ruleContentAreaTmp);
                RuleContentAreaManager.SaveRuleContentAreaCollection(ruleContentAreaList);
            }

            // Extension page property and content-area definitions are deleted, while container,
            // function and dynamic content definitions are left in place.
            foreach (PageDefinition def in pageType.Definitions)
            {
                if (def.Type.ID == ExtensionPageDefinitionType.ID ||
                    def.Type.ID == ContentAreaPropertyType.ID)
                {
                    def.Delete();
                }
            }

            // Only names that carry the prefix are rewritten and saved; the page type is saved
            // only on this path, since the deletions above act on the definitions directly.
            if (pageType.Name.StartsWith("[ExtensionSys]"))
            {
                pageType.Name = pageType.Name.TrimPrefix();
                pageType.Save();
            }
        }

        /// <summary>
        /// ConvertToExtensionPageType
        /// </summary>
        /// <param name="pageTypeID">The page type ID.</param>
        public static void ConvertToExtensionPageType(int pageTypeID)
        {
            // Convenience overloads all end in ConvertToExtensionPageType(PageType, bool); the
            // default leaves SortOrder unchanged.
            ConvertToExtensionPageType(pageTypeID, false);
        }

        /// <summary>
        /// Converts standard page types to ratigy specific page types.
        /// </summary>
        /// <param name="pageTypeId">Id of pageType to convert</param>
        /// <param name="updateSortOrder">whether need update SortOrder or not</param>
        public static void ConvertToExtensionPageType(int pageTypeId, bool updateSortOrder)
        {
            // Loads by ID and passes the result on.
            PageType pageType = PageType.Load(pageTypeId);
            ConvertToExtensionPageType(pageType, updateSortOrder);
        }

        /// <summary>
        /// Converts standard page types to ratigy specific page types.
        /// </summary>
        /// <param name="pageType">pageType to convert</param>
        public static void ConvertToExtensionPageType(PageType pageType)
        {
            ConvertToExtensionPageType(pageType, false);
        }

        /// <summary>
        /// Converts standard page types to ratigy specific page types.
        /// </summary>
        /// <param name="pageType">pageType to convert</param>
        /// <param name="updateSortOrder">whether need update SortOrder or not</param>
        public static void ConvertToExtensionPageType(PageType pageType, bool updateSortOrder)
        {
            // Returns early if the type already has an extension page property definition, so
            // converting twice changes nothing and access and rules are not reset again.
            if (IsExtensionPageType(pageType))
                return;

            EnableGlobalizationFunction();

            // One content-area property is added per content area that ContentAreaManager reports
            // for this page type, named by the area ID.
            List<ContentAreaData> contentAreas = ContentAreaManager.GetAvailableContentAreas(pageType);

            foreach (ContentAreaData availableContentArea in contentAreas)
            {
                AddContentAreaProperty(pageType, availableContentArea.ID, availableContentArea.Description);
            }

            // Added after the content areas; once this definition exists the type is treated as an
            // extension page type by every IsExtensionPageType check.
            AddExtensionPageProperty(pageType);

            if (updateSortOrder)
            {
                // List() already includes this page type, because the extension page property was
                // just added.
                PageTypeCollection pageTypes = List();

                if (null != pageTypes && pageTypes.Count > 0)
                {
                    // Places the type after the last entry of the sorted extension list, for
                    // example a last SortOrder of 300 gives 310. If this type itself sorts last,
                    // the value is based on its own current order.
                    pageType.SortOrder = pageTypes.Last().SortOrder + 10;
                }
            }

            pageType.IsAvailable = true;
            // The save comes before the default access and rules so that SetDefaultRulePageType,
            // which reloads the type by ID, sees the new content-area properties.
            pageType.Save();

            SetDefaultAccessPageType(pageType.ID);
            SetDefaultRulePageType(pageType.ID);
        }

        /// <summary>
        /// update name and description
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="pageTypeID"></param>
        /// <returns></returns>
        public static bool UpdateNameAndDescription(string name, string description, int pageTypeID)
        {
            // Any name is stored in prefixed form through GetExtensionPageTypeName, so an
            // extension type keeps the "[ExtensionSys]" marker after renaming.
            PageType pageType = PageType.Load(pageTypeID);

            // A page type that fails to load is reported with an ExtensionException rather than a
            // false return.
            if (null == pageType) throw new ExtensionException(string.Format("Could not load page type id={0}", pageTypeID));

            try
            {
                pageType.Name = GetExtensionPageTypeName(name);
                // Concatenating with string.Empty turns a null description into an empty string;
                // other values stay the same.
                description = string.Empty + description;
                pageType.Description = description;
                pageType.Save();

                return true;
            }
            catch (EPiServerException ex)
            {
                // Only an EPiServerException is caught and logged, and it leads to the false
                // result; any other exception reaches the caller.
                logger.Error("while updating name and description extension page type", ex);
            }

            return false;
        }

        /// <summary>
        /// Gets the extension name of the page type.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static string GetExtensionPageTypeName(string name)
        {
            // Examples: null or "" becomes "[ExtensionSys] Extension Page Type - No Name", "News"
            // becomes "[ExtensionSys] News", and "[ExtensionSys] News" comes back unchanged.
            if (string.IsNullOrEmpty(name)) name = "[ExtensionSys] Extension Page Type - No Name";
            if (!name.StartsWith("[ExtensionSys]")) name = "[ExtensionSys] " + name;
            return name;
        }

        /// <summary>
        /// Checks if is extension container page type.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        public static bool IsExtensionContainerPageType(PageType pageType)
        {
            // Reading ContainerPageType creates the container type on first use, so this check can
            // write to the store.
            return pageType.ID == ContainerPageType.ID;
        }

        /// <summary>
        /// Determines whether [is Extension container page type] [the specified page type ID].
        /// </summary>
        /// <param name="pageTypeID">The page type ID.</param>
        /// <returns>
        /// 	<c>true</c> if [is Extension container page type] [the specified page type ID]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExtensionContainerPageType(int pageTypeID)
        {
            return pageTypeID == ContainerPageType.ID;
        }

        /// <summary>
        /// Checks if is extension page type.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        public static bool IsExtensionPageType(PageType pageType)
        {
            // True when at least one definition has the extension page property type; the lambda
            // reads the lazily loaded definition type for each definition.
            IEnumerable<PageDefinition> result = pageType.Definitions.Where(def => def.Type.ID == ExtensionPageDefinitionType.ID);
            return result.Count() > 0;
        }

        /// <summary>
        /// Determines whether [is extension page type] [the specified page type id].
        /// </summary>
        /// <param name="pageTypeId">The page type id.</param>
        public static bool IsExtensionPageType(int pageTypeId)
        {
            // Loads the page type by ID on every call; the list methods below use this overload
            // once for each page type.
            return IsExtensionPageType(PageType.Load(pageTypeId));
        }

        /// <summary>
        /// Checks if is extension function page type.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        public static bool IsExtensionFunctionPageType(PageType pageType)
        {
            // Function page types are recognised in the same way, by a definition of the function
            // property type.
            IEnumerable<PageDefinition> result = pageType.Definitions.Where(def => def.Type.ID == ExtensionFunctionDefinitionType.ID);
            return result.Count() > 0;
        }

        /// <summary>
        /// Determines whether [is Extension function page type] [the specified page type id].
        /// </summary>
        /// <param name="pageTypeId">The page type id.</param>
        /// <returns>
        /// 	<c>true</c> if [is Extension function page type] [the specified page type id]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExtensionFunctionPageType(int pageTypeId)
        {
            return IsExtensionFunctionPageType(PageType.Load(pageTypeId));
        }

        public static bool IsStandardPageType(PageType pageType)
        {
            // The non-short-circuit | runs all three checks every time, including the container
            // check that may create the container type. A type is standard only if it matches none
            // of them.
            return !(IsExtensionPageType(pageType) | IsExtensionContainerPageType(pageType) | IsExtensionFunctionPageType(pageType));
        }

        internal static bool IsStandardPageType(int pageTypeId)
        {
            // Loads the type by ID, then applies the same three-way test.
            PageType pageType = PageType.Load(pageTypeId);
            return IsStandardPageType(pageType);
        }

        internal static bool IsExtensionPageProperty(PageDefinition pageDef)
        {
            // Compares only the definition's type, not its name.
            return pageDef.Type.ID == ExtensionPageDefinitionType.ID;
        }

        /// <summary>
        /// Determines whether [is Extension dynamic content property] [the specified page definition].
        /// </summary>
        /// <param name="pageDef">The page definition.</param>
        /// <returns>
        /// 	<c>true</c> if [is Extension dynamic content property] [the specified page definition]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExtensionDynamicContentProperty(PageDefinition pageDef)
        {
            // Delegates to the ID overload, so results are cached per definition ID.
            return IsExtensionDynamicContentProperty(pageDef.ID);
        }

        /// <summary>
        /// Determines whether [is Extension dynamic content property] [the specified page definition id].
        /// </summary>
        /// <param name="pageDefinitionId">The page definition id.</param>
        /// <returns>
        /// 	<c>true</c> if [is Extension dynamic content property] [the specified page definition id]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExtensionDynamicContentProperty(int pageDefinitionId)
        {
            // The cache key is built per definition ID by the extension's dynamic-property cache
            // helper, and the boolean answer is stored in EPiServer's cache under it.
            string key = ExtensionCacheManager.Instance.DynamicPropertyCache.GetExtensionDynamicPropertyCacheKey(pageDefinitionId);

            object cachedResult = EPiServer.CacheManager.Get(key);

            bool result = false;

            if (cachedResult != null)
            {
                // A cached false is a boxed bool and therefore not null, so negative answers are
                // served from the cache as well.
                result = (bool)cachedResult;
            }
            else
            {
                PageDefinition pageDef = PageDefinition.Load(pageDefinitionId);

                // When the definition cannot be loaded the method returns false without caching
                // it, so the next call tries the load again.
                if (null != pageDef)
                {
                    result = pageDef.Type.ID == ExtensionDynamicContentDefinitionType.ID;
                    EPiServer.CacheManager.Add(key, result);
                }
            }

            return result;
        }

        /// <summary>
        /// list Extension dynamic definition
        /// </summary>
        /// <returns></returns>
        public static List<PageDefinition> ListExtensionDynamicDefinition()
        {
            // Only the dynamic property definitions are listed, and each is filtered through the
            // cached check above.
            PageDefinitionCollection pageDefinitionCollection = PageDefinition.ListDynamic();

            return pageDefinitionCollection.FindAll(pd => IsExtensionDynamicContentProperty(pd));
        }

        /// <summary>
        /// Lists extension specific page types.
        /// </summary>
        public static PageTypeCollection List()
        {
            // Filters all page types down to extension types, using the PageType overload so no
            // reload happens, and sorts them with PageTypeComparer. ConvertToExtensionPageType
            // uses the last element of this sorted list for its sort order.
            PageTypeCollection newCollection = new PageTypeCollection();
            PageTypeCollection collection = PageType.List();

            foreach (var pType in collection)
            {
                if (IsExtensionPageType(pType))
                {
                    newCollection.Add(pType);
                }
            }

            newCollection.Sort(new PageTypeComparer());

            return newCollection;
        }
        #endregion

        #region Read Allowed PageType
        /// <summary>
        /// A type is offered as a child only if it is available, is an extension type, is allowed
        /// by the parent, and the user has create permission. An empty AllowedPageTypes array on
        /// the parent means every type is allowed.
        /// </summary>
        public static IList<PageType> AllowedChildTypes(PageType parentPageType, IEnumerable<PageType> allPageTypes, IPrincipal user)
        {
            List<PageType> allowedChildTypes = allPageTypes
                .Where(pt => pt.IsAvailable)
                .Where(pt => IsExtensionPageType(pt.ID))
                .Where(pt => parentPageType.AllowedPageTypes.Length == 0 || parentPageType.AllowedPageTypes.Contains(pt.ID))
                .Where(pt => UserManager.HasCreatePermission(user.Identity.Name, pt)).ToList();

            return allowedChildTypes;
        }

        /// <summary>
        /// Filters only with !IsExtensionPageType, so container and function page types also pass
        /// here, unlike AllStandardPageTypes which uses IsStandardPageType. No user permission
        /// check is applied.
        /// </summary>
        public static IList<PageType> AllowedStandardChildTypes(PageType parentPageType, IEnumerable<PageType> allPageTypes)
        {
            List<PageType> allowedChildTypes = allPageTypes
                .Where(pt => pt.IsAvailable)
                .Where(pt => !IsExtensionPageType(pt.ID))
                .Where(pt => parentPageType.AllowedPageTypes.Length == 0 || parentPageType.AllowedPageTypes.Contains(pt.ID)).ToList();

            return allowedChildTypes;
        }

        /// <summary>
        /// allow pageTypes
        /// </summary>
        /// <returns></returns>
        public static IList<PageType> AllPageTypes()
        {
            // Same result set as List(), but each type is checked by ID, which loads it again, and
            // the result is returned as an IList.
            IEnumerable<PageType> pageTypes = PageType.List();
            var allowedChildTypes = pageTypes
                .Where(pt => IsExtensionPageType(pt.ID))
                .ToList();
            allowedChildTypes.Sort(new PageTypeComparer());
            return allowedChildTypes;
        }

        public static IList<PageType> AllStandardPageTypes()
        {
            // Excludes extension, container and function types, and sorts with PageTypeComparer.
            IEnumerable<PageType> pageTypes = PageType.List();
            var allowedChildTypes = pageTypes
                .Where(pt => IsStandardPageType(pt.ID))
                .ToList();
            allowedChildTypes.Sort(new PageTypeComparer());
            return allowedChildTypes;
        }

        /// <summary>
        /// The true flag on Obsolete makes any call to this method a compile error.
        /// </summary>
        [Obsolete("Use the method IList<PageType> AllowedChildTypes instead", true)]
        public static System.Data.DataSet ListExtensionPageTypesForCreate(PageReference pageLink)
        {
            PageTypeDB pageTypeDb = new PageTypeDB();

            System.Data.DataSet pageTypes = pageTypeDb.ListForNewPage(pageLink);
            System.Data.DataTable dt = pageTypes.Tables[0];
            System.Data.DataRowCollection rc = dt.Rows;

            //move through the rows from bottom to top
            for (int i = rc.Count - 1; i > -1; i--)
            {
                int pageTypeID = Convert.ToInt32(rc[i]["pkID"]);
                if (IsExtensionPageType(pageTypeID))
                {
                    // Rows that are kept show the name as returned by TrimPrefix; rows for other
                    // types are removed.
                    rc[i]["name"] = rc[i]["name"].ToString().TrimPrefix();
                }
                else
                {
                    rc.RemoveAt(i);
                }
            }
            return pageTypes;
        }

        [Obsolete("Use the method IList<PageType> AllowedChildTypes instead", true)]
        public static System.Data.DataSet ListStandardPageTypesForCreate(PageReference pageLink)
        {
            PageTypeDB pageTypeDb = new PageTypeDB();

            System.Data.DataSet pageTypes = pageTypeDb.ListForNewPage(pageLink);
            System.Data.DataTable dt = pageTypes.Tables[0];
            System.Data.DataRowCollection rc = dt.Rows;

            //move through the rows from bottom to top
            for (int i = rc.Count - 1; i > -1; i--)
            {
                int pageTypeID = Convert.ToInt32(rc[i]["pkID"]);
                // Rows are kept only for standard types, as decided by IsStandardPageType, and
                // their names are left unchanged.
                if (!IsStandardPageType(pageTypeID))
                {
                    rc.RemoveAt(i);
                }
            }
            return pageTypes;
        }
        #endregion

        #region Read old Allowed PageType
        /// <summary>
        /// Gets the Extension create page types.
        /// </summary>
        [Obsolete("Use the method IList<PageType> AllowedChildTypes instead")]
        public static PageTypeCollection AllowedExentensionPageTypes(PageReference pageLink)
        {
            PageTypeCollection newCollection = new PageTypeCollection();

            // Returns an empty collection when the parent page cannot be found.
            PageData parent = DataFactory.Instance.GetPage(pageLink);
            if (null == parent)
            {
                return newCollection;
            }
            PageType parentPageType = PageType.Load(parent.PageTypeID);
            // If the parent has a non-empty allowed list, only the extension types in it are
            // returned, in that list's order and without sorting. Otherwise all extension types
            // are returned, sorted.
            if (parentPageType.AllowedPageTypes.Length > 0)
            {
                foreach (int i in parentPageType.AllowedPageTypes)
                {
                    if (IsExtensionPageType(i))
                    {
                        newCollection.Add(PageType.Load(i));
                    }
                }
            }
            else
            {
                newCollection = ExtensionPageTypes();
            }

            return newCollection;
        }

        /// <summary>
        /// Gets the Standard create page types.
        /// </summary>
        [Obsolete("Use the method IList<PageType> AllowedChildTypes instead")]
        public static PageTypeCollection AllowedStandardPageTypes(PageReference pageLink)
        {
            PageTypeCollection newCollection = new PageTypeCollection();

            PageData parent = DataFactory.Instance.GetPage(pageLink);
            // Follows the same branching as AllowedExentensionPageTypes, but keeps the allowed
            // types that are not extension types, which includes container and function types.
            PageType parentPageType = PageType.Load(parent.PageTypeID);

            if (parentPageType.AllowedPageTypes.Length > 0)
            {
                foreach (int i in parentPageType.AllowedPageTypes)
                {
                    if (!IsExtensionPageType(i))
                    {
                        newCollection.Add(PageType.Load(i));
                    }
                }
            }
            else
            {
                newCollection = StandardPageTypes();
            }

            return newCollection;
        }



        /// <summary>
        /// Lists Extension specific page types.
        /// </summary>
        [Obsolete("Use the method IList<PageType> AllPageTypes instead")]
        public static PageTypeCollection ExtensionPageTypes()
        {
            // Older form of List() that checks each type by ID instead of by instance.
            PageTypeCollection newCollection = new PageTypeCollection();
            PageTypeCollection collection = PageType.List();

            foreach (var pType in collection)
            {
                if (IsExtensionPageType(pType.ID))
                {
                    newCollection.Add(pType);
                }
            }

            newCollection.Sort(new PageTypeComparer());
            return newCollection;
        }

        /// <summary>
        /// Lists all Standard PageTypes
        /// </summary>
        [Obsolete("Use the method IList<PageType> AllStandardPageTypes instead")]
        public static PageTypeCollection StandardPageTypes()
        {
            // Same filter as AllStandardPageTypes, but returned as a PageTypeCollection.
            PageTypeCollection newCollection = new PageTypeCollection();
            PageTypeCollection collection = PageType.List();

            foreach (var pType in collection)
            {
                if (IsStandardPageType(pType))
                {
                    newCollection.Add(pType);
                }
            }

            newCollection.Sort(new PageTypeComparer());

            return newCollection;
        }
        #endregion

        #region Sort
        /// <summary>
        /// Moves up.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="item">The item.</param>
        public static void MoveUp(PageTypeCollection source, PageType item)
        {
            // Collections with zero or one element have nothing to swap; the first element cannot
            // move up.
            if (source.Count <= 1) return;

            int i = source.IndexOf(item);
            if (i == 0) return;

            PageType pageT1 = source[i - 1];
            PageType pageT2 = source[i];
            int sortOrder1 = pageT1.SortOrder;
            int sortOrder2 = pageT2.SortOrder;

            // If the two neighbours share a SortOrder, swapping the values would change nothing.
            // Instead the two are swapped in the collection and every element is renumbered 100,
            // 200, 300 and so on in the new order, saving each one. Example: [A 10, B 10, C 10]
            // with MoveUp(B) becomes B 100, A 200, C 300.
            if (sortOrder1 == sortOrder2)
            {
                source[i - 1] = pageT2;
                source[i] = pageT1;
                int sortOrder = 100;
                foreach (PageType pageType in source)
                {
                    pageType.SortOrder = sortOrder;
                    pageType.Save();
                    sortOrder += 100;
                }
            }
            else
            {
                // Otherwise only the two SortOrder values are swapped and both types are saved,
                // while the collection order stays as it was. Example: B 20 and C 30 with
                // MoveUp(C) gives C 20 and B 30.
                pageT2.SortOrder = sortOrder1;
                pageT2.Save();
                pageT1.SortOrder = sortOrder2;
                pageT1.Save();
            }
        }

        /// <summary>
        /// Moves down.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="item">The item.</param>
        public static void MoveDown(PageTypeCollection source, PageType item)
        {
            if (source.Count <= 1) return;

            int i = source.IndexOf(item);
            // The last element cannot move down.
            if (i == source.Count - 1) return;

            PageType pageT1 = source[i + 1];
            PageType pageT2 = source[i];
            int sortOrder1 = pageT1.SortOrder;
            int sortOrder2 = pageT2.SortOrder;

            // Mirror of MoveUp with the next element as the neighbour: equal orders cause a full
            // renumbering in steps of 100, different orders are swapped between the two types.
            if (sortOrder1 == sortOrder2)
            {
                source[i + 1] = pageT2;
                source[i] = pageT1;
                int sortOrder = 100;
                foreach (PageType pageType in source)
                {
                    pageType.SortOrder = sortOrder;
                    pageType.Save();
                    sortOrder += 100;
                }
            }
            else
            {
                pageT2.SortOrder = sortOrder1;
                pageT2.Save();
                pageT1.SortOrder = sortOrder2;
                pageT1.Save();
            }
        }


        #endregion

        #region ReRegister Content Area
        /// <summary>
        /// re Register Content Area
        /// </summary>
        /// <param name="pageType"></param>
        public static void ReRegisterCA(PageType pageType)
        {
            // Brings the page type's content-area properties in line with the areas
            // ContentAreaManager reports for it. Areas from the code but not from the properties
            // are added, matching IDs with a different description get their help text updated,
            // and property areas missing from the code are deleted. Example: code {A, B},
            // properties {B with old text, C}: A is added, B is updated and C is deleted.
            List<ContentAreaData> cadatasFromProperty = ContentAreaManager.GetAvailableContentAreasViaProperty(pageType);
            List<ContentAreaData> cadatasFromCode = ContentAreaManager.GetAvailableContentAreas(pageType);

            bool exist;

            foreach (ContentAreaData cadataCode in cadatasFromCode)
            {
                exist = false;
                foreach (ContentAreaData cadataProperty in cadatasFromProperty)
                {
                    if (cadataCode.ID == cadataProperty.ID)
                    {
                        if (cadataCode.Description != cadataProperty.Description)
                        {
                            // Old and new names are both the area ID, so only the description
                            // changes.
                            UpdateContentAreaProperty(pageType, cadataCode.ID, cadataCode.ID, cadataCode.Description);
                        }

                        exist = true;
                        break;
                    }
                }

                if (!exist)
                {
                    AddContentAreaProperty(pageType, cadataCode.ID, cadataCode.Description);
                }
            }

            bool trash;
            foreach (ContentAreaData ca_Property in cadatasFromProperty)
            {
                // Despite its name, a true value here means the area still exists in the code and
                // is kept.
                trash = false;

                foreach (ContentAreaData ca_Code in cadatasFromCode)
                {
                    if (ca_Code.ID == ca_Property.ID)
                    {
                        trash = true;
                        break;
                    }
                }

                if (!trash)
                {
                    // Searches from the end of the list and deletes only the first match found,
                    // then saves the page type.
                    for (int j = pageType.Definitions.Count - 1; j >= 0; j--)
                    {
                        if (pageType.Definitions[j].Name == ca_Property.ID)
                        {
                            pageType.Definitions[j].Delete();
                            pageType.Save();
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region ManageAccessHandler
        /// <summary>
        /// Set default Access page type
        /// </summary>
        /// <param name="pageTypeID"></param>
        private static void SetDefaultAccessPageType(int pageTypeID)
        {
            // Stores access for the page type by passing the loaded default access list together
            // with a new, empty list to SaveAccessPageType.
            AccessControlList defaultAccess = ManageAccessHandler.LoadDefaultAccessPageType();
            AccessControlList accessToRoles = new AccessControlList();
            ManageAccessHandler.SaveAccessPageType(defaultAccess, accessToRoles, pageTypeID);
        }
        #endregion

        #region RuleContentAreaManager
        /// <summary>
        /// Set default rules for the page type
        /// </summary>
        /// <param name="pageTypeID"></param>
        private static void SetDefaultRulePageType(int pageTypeID)
        {
            // The whole rule collection is loaded, changed in memory and saved once at the end.
            RuleContentAreaCollection ruleContentAreaList = RuleContentAreaManager.XMLRuleContentAreaList();

            PageType pageType = PageType.Load(pageTypeID);
            // Nothing is written when the page type cannot be loaded.
            if (null == pageType) return;

            List<ContentAreaData> availableContentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(pageType);
            IList<ContentFunctionType> functionTypes = ContentFunctionTypeManager.List();

            foreach (ContentAreaData availableContentArea in availableContentAreas)
            {
                // Existing rules for each area of this page type are removed first, so running the
                // method again replaces rather than duplicates them. Afterwards every listed
                // function type is allowed in every area; with 2 areas and 3 function types that
                // is 6 rules.
                ruleContentAreaList.RemoveRuleContentArea(pageType.ID, availableContentArea.ID);

                foreach (ContentFunctionType functionType in functionTypes)
                {
                    ruleContentAreaList.AddRule(pageTypeID, availableContentArea.ID, functionType.FunctionTypeID);
                }

            }

            RuleContentAreaManager.SaveRuleContentAreaCollection(ruleContentAreaList);
        }
        #endregion

    }
}
