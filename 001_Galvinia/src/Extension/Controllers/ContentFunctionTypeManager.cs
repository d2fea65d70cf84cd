/*
 * Manages page types that act as content functions, recognizing them by a property of the
 * ExtensionFunctionProperty definition type and creating them with that marker, a
 * NeverUsedProperty placeholder and one property per content area. Creation runs in a fixed order:
 * the page type is saved first so it has an ID, then properties are added, its category is
 * computed and stored in shared common data, default placement rules and access are written, and
 * the page type cache is cleared. Category lookups go through a shared cache filled from the root
 * page's common data. Creation, property edits, renames and the lazy definition-type load all take
 * the same static lock.
 */
using System;

using Galvinia.Extension.Core;
using Galvinia.Extension.Common;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using System.Web.UI;
using EPiServer.Security;
using System.Collections.Generic;

namespace Galvinia.Extension.Controllers
{
    /// <summary>
    /// Has only static members, each of which reads or writes stored page types, definitions or
    /// shared data.
    /// </summary>
    public sealed class ContentFunctionTypeManager
    {
        #region Static fields

        private static readonly Logger logger = new Logger(typeof(ContentFunctionTypeManager));

        /// <summary>
        /// Property types that mark definitions as function markers and content areas; they are
        /// looked up by type full name plus a version string taken from the assembly full name.
        /// </summary>
        private static Type _extensionFncPropertyType = typeof(Galvinia.Extension.SpecializedProperties.ExtensionFunctionProperty);
        private static Type _contentAreaPropertyType = typeof(Galvinia.Extension.SpecializedProperties.ExtensionContentAreaProperty);

        /// <summary>
        /// Null until ContentAreaDefinitionType first loads it; after that it is kept for the life
        /// of the process.
        /// </summary>
        private static EPiServer.DataAbstraction.PageDefinitionType _contentAreaDefinitionType = null;

        /// <summary>
        /// Shared by the lazy load, Create, EditProperty and Update, so within one process these
        /// never run at the same time.
        /// </summary>
        private static object lockObj = new object();
        #endregion

        #region List

        /// <summary>
        /// Scans every page type and keeps those with a function marker property, then sorts them
        /// with ContentFunctionTypeComparer. An empty list comes back when none qualify, and each
        /// call reloads definitions per page type.
        /// </summary>
        public static IList<ContentFunctionType> List()
        {
            List<ContentFunctionType> list = new List<ContentFunctionType>();
            PageTypeCollection pageTypes = PageType.List();

            ContentFunctionType fType;
            foreach (PageType pageType in pageTypes)
            {
                if (IsExtensionFunctionType(pageType))
                {
                    fType = new ContentFunctionType(pageType);
                    list.Add(fType);
                }
            }

            list.Sort(new ContentFunctionTypeComparer());

            return list;
        }

        /// <summary>
        /// Returns the definitions an editor fills in, leaving out content-area properties, the
        /// function marker and also NeverUsedProperty, which IsExtensionFunctionProperty counts as
        /// a marker by its name.
        /// </summary>
        public static PageDefinitionCollection ListNormalProperty(PageType pageType)
        {
            PageDefinitionCollection collection = new PageDefinitionCollection();

            foreach (PageDefinition pageDef in pageType.Definitions)
            {
                if (IsExtensionFunctionProperty(pageDef) || IsExtensionContentAreaProperty(pageDef))
                    continue;
                collection.Add(pageDef);
            }

            return collection;
        }

        /// <summary>
        /// Reads the areas from the control instance by reflection rather than from stored
        /// definitions, so the result follows the control's current markup.
        /// </summary>
        public static ContentAreaCollection ListExtensionContenArea(Control contentFunction)
        {
            return ContentAreaManager.GetAvailableContentAreasViaReflection(contentFunction);
        }

        /// <summary>
        /// Double-checked lazy load: the outer null test skips the lock on later calls, and the
        /// inner test stops two threads that both passed the outer test from loading twice.
        /// </summary>
        public static PageDefinitionType ContentAreaDefinitionType
        {
            get
            {
                if (_contentAreaDefinitionType == null)
                {
                    lock (lockObj)
                    {
                        if (_contentAreaDefinitionType == null)
                        {
                            _contentAreaDefinitionType = PageDefinitionType.Load(_contentAreaPropertyType.FullName,
                                Reflector.GetVersionRegardlessAssemblyName(_contentAreaPropertyType.Assembly.FullName));
                        }
                    }
                }

                return _contentAreaDefinitionType;
            }
        }
        #endregion

        #region Create

        /// <summary>
        /// Returns the saved page type, or null when the platform throws EPiServerException; other
        /// exceptions propagate. The name gets the system prefix, so 'Banner' is stored as
        /// '[ExtensionSys] Banner'.
        /// </summary>
        public static PageType Create(string name, string description, string fileName, int sortOrder,
            ContentAreaCollection areas)
        {
            try
            {
                // ID 0 with a fresh GUID describes a page type that is not yet stored.
                int id = 0;
                Guid ptGuid = Guid.NewGuid();

                name = SystemFunctionName(name);

                lock (lockObj)
                {
                    PageType pt = new PageType(id, ptGuid, name, description, fileName, false, sortOrder);
                    // Saved before any property is added because AddProperty copies pageType.ID
                    // into each new definition.
                    pt.Save();

                    if (pt != null)
                    {
                        // The property added with this definition type is the marker that
                        // IsExtensionFunctionType and List later look for.
                        PageDefinitionType pageDefinitionType = PageDefinitionType.Load(_extensionFncPropertyType.FullName,
                            Reflector.GetVersionRegardlessAssemblyName(_extensionFncPropertyType.Assembly.FullName));

                        AddProperty(pt, "ExtensionContentFunctionProperty", "ExtensionContentFunctionProperty",
                            "Added by Extension (Do not remove)", DefaultValueType.None, "", pageDefinitionType,
                            false, false, false, true);

                        // Passes false because the page type is saved once below, after the areas
                        // are added.
                        AddNeverUsedProperty(pt, false);

                        // A null areas collection throws NullReferenceException here, which the
                        // EPiServerException handler does not catch.
                        foreach (UI.WebControls.ExtensionContentArea area in areas)
                        {
                            PageTypeManager.AddContentAreaProperty(pt, area.ID, area.Description);
                        }

                        pt.Save();
                        // The category is derived from the properties just saved. With only
                        // content areas it becomes Layout, and with no areas it falls back to
                        // Content, because the marker and NeverUsedProperty are not counted as
                        // normal properties.
                        UpdateFunctionInstanceCategory(pt);

                        // Rules and access are written only once the type has its final ID and its
                        // area properties.
                        SetDefaultRulesContentFunction(pt, areas);
                        SetDefaultAccessContentFunction(pt.ID);

                        // Clears the page type cache so later listings see the new type.
                        PageType.ClearCache();
                    }

                    return pt;
                }
            }
            catch (EPiServerException ex)
            {
                logger.Error("while creating a new page type", ex);
            }

            return null;
        }
        #endregion

        #region Add

        /// <summary>
        /// Adds the prefix unless the name already starts with it, and null or empty becomes
        /// '[ExtensionSys] No name'. The check is case-sensitive, so '[extensionsys] X' gets a
        /// second prefix.
        /// </summary>
        internal static string SystemFunctionName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Format("{0} {1}", "[ExtensionSys]", "No name");

            if (!name.StartsWith("[ExtensionSys]"))
                return string.Format("{0} {1}", "[ExtensionSys]", name);

            return name;
        }

        /// <summary>
        /// Adds a placeholder of the definition type with ID 0, whose default value is the string
        /// 'False'. NeverUsedPages searches for this property equal to true. Pass save=true only
        /// when the caller will not save the page type itself.
        /// </summary>
        internal static void AddNeverUsedProperty(PageType pageType, bool save)
        {
            AddProperty(pageType, "NeverUsedProperty", "NeverUsedProperty",
                "Added By Extension (Do not remove)",
                DefaultValueType.Value, bool.FalseString,
                PageDefinitionType.Load(0), false, false, false, false);

            if (save)
            {
                pageType.Save();
                PageType.ClearCache();
            }
        }

        /// <summary>
        /// Saves the definition at once and then appends it to the in-memory Definitions, so the
        /// page type object matches storage without a reload. The page type must already have its
        /// ID, and every property added here lands on the Extension tab.
        /// </summary>
        public static void AddProperty(PageType pageType, string name, string editCaption, string helpText,
            DefaultValueType defaultValueType, string defaultValue, PageDefinitionType propertyType,
            bool searchable, bool displayEditUI, bool required, bool languageSpecific)
        {
            PageDefinition pageDef = new PageDefinition();
            pageDef.PageTypeID = pageType.ID;
            pageDef.Name = name;
            pageDef.EditCaption = editCaption;
            pageDef.HelpText = helpText;
            pageDef.DefaultValueType = defaultValueType;
            pageDef.DefaultValue = defaultValue;
            pageDef.Type = propertyType;
            // ID 0 marks a definition that is not yet stored.
            pageDef.ID = 0;
            pageDef.Searchable = searchable;
            pageDef.DisplayEditUI = displayEditUI;
            pageDef.Required = required;
            pageDef.Tab = PageTypeManager.LoadExtensionTab();
            pageDef.LanguageSpecific = languageSpecific;
            pageDef.Save();

            pageType.Definitions.Add(pageDef);
        }
        #endregion

        #region Edit - Update

        /// <summary>
        /// An unknown ID logs a warning and returns without throwing. Every field is overwritten,
        /// and the tab is reset to the Extension tab even if the property had been moved.
        /// </summary>
        public static void EditProperty(int defID, string name, string editCaption, string helpText,
            DefaultValueType defaultValueType, string defaultValue, PageDefinitionType propertyType,
            bool searchable, bool displayEditUI, bool required, bool languageSpecific)
        {
            lock (lockObj)
            {
                PageDefinition pageDef = PageDefinition.Load(defID);

                if (pageDef == null)
                {
                    logger.Warn("Invalid page definition ID or page definition not existed.");
                    return;
                }

                pageDef.Name = name;
                pageDef.EditCaption = editCaption;
                pageDef.HelpText = helpText;
                pageDef.DefaultValueType = defaultValueType;
                pageDef.DefaultValue = defaultValue;
                pageDef.Type = propertyType;
                pageDef.Searchable = searchable;
                pageDef.DisplayEditUI = displayEditUI;
                pageDef.Required = required;
                pageDef.Tab = PageTypeManager.LoadExtensionTab();
                pageDef.LanguageSpecific = languageSpecific;
                pageDef.Save();
            }
        }

        /// <summary>
        /// Throws ExtensionException when the page type cannot be loaded; otherwise it saves and
        /// returns true, so false is never returned.
        /// </summary>
        public static bool Update(string name, string description, string fileName,
            bool isAvailableOnEdit, int pageTypeID)
        {
            bool result = false;
            lock (lockObj)
            {
                PageType pt = PageType.Load(pageTypeID);

                if (pt == null)
                {
                    throw new ExtensionException(string.Concat("Could not load page type id=", pageTypeID));
                }

                // Concatenating with an empty string turns null into an empty string, so the empty
                // check below also catches null.
                name = string.Empty + name;
                description = string.Empty + description;

                // An empty name gets a fixed name here, which is a different text from the 'No
                // name' fallback in SystemFunctionName.
                if (name == string.Empty)
                {
                    name = name = "[ExtensionSys] Content Function Page Type - No Name";
                }

                if (!name.StartsWith("[ExtensionSys]"))
                {
                    name = "[ExtensionSys] " + name;
                }

                pt.Name = name;
                pt.FileName = fileName;
                pt.Description = description;
                pt.IsAvailable = isAvailableOnEdit;
                pt.Save();
                result = true;
            }

            return result;
        }
        #endregion

        #region IsSomething

        /// <summary>
        /// Returns true for the NeverUsedProperty placeholder by name, or for any definition whose
        /// type ID matches ExtensionFunctionProperty. The definition type is reloaded on every
        /// call.
        /// </summary>
        public static bool IsExtensionFunctionProperty(PageDefinition pageDef)
        {
            if ("NeverUsedProperty" == pageDef.Name)
                return true;

            EPiServer.DataAbstraction.PageDefinitionType functionDefType = EPiServer.DataAbstraction.PageDefinitionType.Load(
                   _extensionFncPropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_extensionFncPropertyType.Assembly.FullName));

            if (pageDef.Type.ID == functionDefType.ID)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares definition type IDs against ExtensionContentAreaProperty, loaded again on each
        /// call.
        /// </summary>
        public static bool IsExtensionContentAreaProperty(PageDefinition pageDef)
        {
            EPiServer.DataAbstraction.PageDefinitionType functionDefType = EPiServer.DataAbstraction.PageDefinitionType.Load(
                    _contentAreaPropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_contentAreaPropertyType.Assembly.FullName));

            return pageDef.Type.ID == functionDefType.ID;
        }

        /// <summary>
        /// A personalization area is a content-area property named exactly 'PersonalizationArea',
        /// compared case-sensitively. It also counts as a content area in
        /// IsExtensionContentAreaProperty.
        /// </summary>
        public static bool IsPersonalizationProperty(PageDefinition pageDef)
        {
            EPiServer.DataAbstraction.PageDefinitionType functionDefType = EPiServer.DataAbstraction.PageDefinitionType.Load(
                 _contentAreaPropertyType.FullName, Reflector.GetVersionRegardlessAssemblyName(_contentAreaPropertyType.Assembly.FullName));

            return (pageDef.Type.ID == functionDefType.ID && pageDef.Name.Equals("PersonalizationArea"));
        }

        /// <summary>
        /// Compares the definition type's TypeName with the marker's full type name, not IDs, so
        /// the assembly version plays no part here, unlike IsExtensionFunctionProperty.
        /// </summary>
        public static bool IsExtensionFunctionType(PageType pageType)
        {
            PageDefinitionCollection pageDefinitions = PageDataManager.PageDefinitionList(pageType.ID);

            foreach (PageDefinition pageDef in pageDefinitions)
            {
                if (pageDef.Type.TypeName == _extensionFncPropertyType.FullName)
                { return true; }
            }

            return false;
        }

        public static bool IsExtensionFunctionType(int pageTypeId)
        {
            PageType pageType = PageType.Load(pageTypeId);
            return IsExtensionFunctionType(pageType);
        }
        #endregion

        #region Function Type Category

        /// <summary>
        /// Updates the stored entry with this page type's ID, or appends one if none exists, then
        /// saves the common data. It then clears both the page type cache and the category cache,
        /// so the next GetFunctionInstanceCategory reloads from common data. A null page type does
        /// nothing.
        /// </summary>
        public static void UpdateFunctionInstanceCategory(PageType functionType,
            ExtensionGeneric.ContentFunctionInstanceCategory type)
        {
            if (functionType == null)
                return;

            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.RootPage);

            bool found = false;
            foreach (FunctionInstanceCategory f in data.FunctionTypeCollection.FunctionTypes)
            {
                if (f.ID == functionType.ID)
                {
                    f.Type = type;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                FunctionInstanceCategory fic = new FunctionInstanceCategory();
                fic.ID = functionType.ID;
                fic.Type = type;
                data.FunctionTypeCollection.Add(fic);
            }

            PageDataManager.SaveSpecializedCommonData(PageReference.StartPage, data);

            PageType.ClearCache();

            // Clearing the whole cache, rather than updating one entry, makes the next lookup
            // refill every entry.
            Cache.ExtensionCacheManager.Instance.FunctionInstanceCategoryCache.Clear();
        }

        public static void UpdateFunctionInstanceCategory(PageType functionType)
        {
            ExtensionGeneric.ContentFunctionInstanceCategory type = GetFunctionTypeViaProperty(functionType);
            UpdateFunctionInstanceCategory(functionType, type);
        }

        /// <summary>
        /// Returns a cached category when present. Otherwise it loads the common data, inserts
        /// every stored entry into the cache and returns the one matching this function type. A
        /// type with no stored entry reloads the common data on each call.
        /// </summary>
        public static ExtensionGeneric.ContentFunctionInstanceCategory GetFunctionInstanceCategory(ContentFunctionType functionType)
        {
            ExtensionGeneric.ContentFunctionInstanceCategory category = ExtensionGeneric.ContentFunctionInstanceCategory.Content;
            if (Cache.ExtensionCacheManager.Instance.FunctionInstanceCategoryCache.TryGetValue(functionType.FunctionTypeID,
                out category))
            {
                return category;
            }

            SpecializedExtensionCommonData data = PageDataManager.LoadSpecializedCommonData(PageReference.RootPage);           

            foreach (FunctionInstanceCategory f in data.FunctionTypeCollection.FunctionTypes)
            {
                Cache.ExtensionCacheManager.Instance.FunctionInstanceCategoryCache.Insert(f.ID, f.Type);

                if (f.ID == functionType.FunctionTypeID)
                {
                    category = f.Type;
                }
            }

            return category;
        }

        /// <summary>
        /// Counts over the type's own definitions, where normal means an Extension-tab property
        /// that is neither a marker nor a content area. Any personalization area wins. Otherwise,
        /// two normal properties and one area give Combined, one area alone gives Layout, and
        /// markers alone give Content.
        /// </summary>
        public static ExtensionGeneric.ContentFunctionInstanceCategory GetFunctionTypeViaProperty(PageType pageType)
        {
            int stacCount = 0;
            int normalCount = 0;
            int personalizationCount = 0;

            PageDefinitionCollection collection = PageDataManager.PageDefinitionList(pageType.ID, false);

            foreach (PageDefinition pageDef in collection)
            {
                if (pageDef.Tab.ID == PageTypeManager.LoadExtensionTab().ID &&
                    !IsExtensionFunctionProperty(pageDef) && !IsExtensionContentAreaProperty(pageDef))
                {
                    normalCount++;
                }

                if (IsExtensionContentAreaProperty(pageDef))
                    stacCount++;

                if (IsPersonalizationProperty(pageDef))
                    personalizationCount++;
            }

            bool containNormalProperty = normalCount > 0;
            bool containStacProperty = stacCount > 0;
            bool containPersonalizationProperty = personalizationCount > 0;

            if (containPersonalizationProperty)
                return ExtensionGeneric.ContentFunctionInstanceCategory.Personalization;
            else if (containNormalProperty && !containStacProperty)
                return ExtensionGeneric.ContentFunctionInstanceCategory.Content;
            else if (!containNormalProperty && containStacProperty)
                return ExtensionGeneric.ContentFunctionInstanceCategory.Layout;
            else if (containNormalProperty && containStacProperty)
                return ExtensionGeneric.ContentFunctionInstanceCategory.Combined;
            else
                return ExtensionGeneric.ContentFunctionInstanceCategory.Content;
        }
        #endregion

        #region SetDefault, ReRegisterCA, Find

        public static void SetDefaultRulesContentFunction(PageType functionType, ContentAreaCollection functionAreas)
        {
            RuleContentAreaCollection rule = RuleContentAreaManager.XMLRuleContentAreaList();

            IList<ContentFunctionType> allFunctionType = List();

            // Each passed-in area paired with each listed function type gives one AddRule call
            // with the new type's ID first. Two areas and three function types make six calls.
            foreach (UI.WebControls.ExtensionContentArea area in functionAreas)
            {
                foreach (ContentFunctionType fType in allFunctionType)
                {
                    rule.AddRule(functionType.ID, area.ID, fType.FunctionTypeID);
                }
            }

            foreach (ContentFunctionType fType in allFunctionType)
            {
                List<ContentAreaData> areas = ContentAreaManager.GetAvailableContentAreasViaProperty(functionType);

                foreach (ContentAreaData area in areas)
                {
                    rule.AddRule(fType.FunctionTypeID, area.ID, functionType.ID);
                }
            }

            // Each area defined by properties on every page type gets a rule whose last argument
            // is the new function type's ID.
            PageTypeCollection pageTypeCollection = PageTypeManager.List();
            foreach (PageType pageType in pageTypeCollection)
            {
                List<ContentAreaData> areas = ContentAreaManager.GetAvailableContentAreasViaProperty(pageType);

                foreach (ContentAreaData area in areas)
                {
                    rule.AddRule(pageType.ID, area.ID, functionType.ID);
                }
            }

            RuleContentAreaManager.SaveRuleContentAreaCollection(rule);
        }

        /// <summary>
        /// Copies the default function-type access list to the new type, passing an empty list as
        /// the second argument.
        /// </summary>
        private static void SetDefaultAccessContentFunction(int functionTypeID)
        {
            AccessControlList defaultAccessList = Controllers.ManageAccessHandler.LoadDefaultAccessFunctionType();

            Controllers.ManageAccessHandler.SaveAccessFunctionType(defaultAccessList, new AccessControlList(), functionTypeID);
        }

        /// <summary>
        /// Aligns the stored area properties with the control file. Areas found in the control but
        /// not stored are added, changed descriptions are updated, and stored areas missing from
        /// the control have their definition deleted. The category is recomputed at the end.
        /// FileName must be a path Page.LoadControl accepts.
        /// </summary>
        public static void ReRegisterCA(PageType functionType)
        {
            List<ContentAreaData> areas = ContentAreaManager.GetAvailableContentAreasViaProperty(functionType);

            Page page = new Page();
            Control control = page.LoadControl(functionType.FileName);

            ContentAreaCollection controlsInDesignView = ContentAreaManager.GetAvailableContentAreasViaReflection(control);

            bool found;
            foreach (UI.WebControls.ExtensionContentArea ctrlArea in controlsInDesignView)
            {
                found = false;
                foreach (ContentAreaData area in areas)
                {
                    if (ctrlArea.ID == area.ID)
                    {
                        if (ctrlArea.Description != area.Description)
                        {
                            PageTypeManager.UpdateContentAreaProperty(functionType, ctrlArea.ID, ctrlArea.ID, ctrlArea.Description);
                        }

                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    PageTypeManager.AddContentAreaProperty(functionType, ctrlArea.ID, ctrlArea.Description);
                }
            }

            // notFound becomes true when the stored area still exists in the control, and only
            // areas left false are removed.
            bool notFound;
            foreach (ContentAreaData area in areas)
            {
                notFound = false;
                foreach (UI.WebControls.ExtensionContentArea ctrlArea in controlsInDesignView)
                {
                    if (ctrlArea.ID == area.ID)
                    {
                        notFound = true;
                        break;
                    }
                }

                if (!notFound)
                {
                    // Deletes the first definition, searching from the end, whose name equals the
                    // area ID, then saves the page type.
                    for (int i = functionType.Definitions.Count - 1; i >= 0; i--)
                    {
                        if (functionType.Definitions[i].Name == area.ID)
                        {
                            functionType.Definitions[i].Delete();
                            functionType.Save();

                            break;
                        }
                    }

                }
            }

            UpdateFunctionInstanceCategory(functionType);
        }
        #endregion

        #region Static finder

        /// <summary>
        /// Finds data pages under the extension data page whose page type is the given ID, then
        /// follows the soft links that reference them to their owner pages. An owner page is kept
        /// once, provided it is not deleted and is not itself a content function. Data pages that
        /// nothing references add nothing.
        /// </summary>
        public static PageDataCollection UsedInPages(int functionTypeId)
        {
            PropertyCriteria criteria = new PropertyCriteria();
            criteria.Condition = EPiServer.Filters.CompareCondition.Equal;
            criteria.Name = "PageTypeID";
            criteria.Type = EPiServer.Core.PropertyDataType.PageType;
            // The criterion value is the ID as text, so 42 becomes '42'.
            criteria.Value = functionTypeId.ToString();
            criteria.Required = true;

            PropertyCriteriaCollection criterias = new PropertyCriteriaCollection();
            criterias.Add(criteria);

            PageReference extensionPageRef = ContainerManager.GetExtensionDataPage();
            PageDataCollection pdcFailed = DataFactory.Instance.FindPagesWithCriteria(extensionPageRef, criterias);

            PageDataCollection succes = new PageDataCollection();
            foreach (PageData pd in pdcFailed)
            {
                SoftLinkCollection softLinkRefs = SoftLink.LoadReferencing(pd.PageLink);

                foreach (SoftLink link in softLinkRefs)
                {
                    PageData internalContentPage = DataFactory.Instance.GetPage(link.OwnerPageLink);
                    // Contains stops a page that references several matching data pages from being
                    // added more than once.
                    if (!internalContentPage.IsDeleted && !succes.Contains(internalContentPage) &&
                        !ContentFunctionDataManager.IsExtensionFunction(internalContentPage))
                    {
                        succes.Add(internalContentPage);
                    }
                }
            }

            return succes;
        }

        /// <summary>
        /// Returns pages under the extension data page whose NeverUsedProperty equals true. Its
        /// definition defaults to 'False', so only pages where it was set true match.
        /// </summary>
        public static PageDataCollection NeverUsedPages()
        {
            PropertyCriteriaCollection criterias = new PropertyCriteriaCollection();

            PropertyCriteria criteria = new PropertyCriteria();
            criteria.Condition = EPiServer.Filters.CompareCondition.Equal;
            criteria.Name = "NeverUsedProperty";
            criteria.Type = EPiServer.Core.PropertyDataType.Boolean;
            criteria.Value = true.ToString();
            criteria.Required = true;

            criterias.Add(criteria);

            PageReference extensionPageRef = ContainerManager.GetExtensionDataPage();
            return DataFactory.Instance.FindPagesWithCriteria(extensionPageRef, criterias);
        }
        #endregion

        #region MoveUp, MoveDown helper

        /// <summary>
        /// Matches by FunctionTypeID rather than by reference, so a separately loaded copy of the
        /// item is found. Returns -1 when the item is absent.
        /// </summary>
        internal static int Find(IList<ContentFunctionType> source, ContentFunctionType item)
        {
            for (int i = 0; i < source.Count; i++)
            {
                if (source[i].FunctionTypeID == item.FunctionTypeID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Moves the item one place toward the front by exchanging sort orders with its predecessor
        /// and saving both. A list of one or fewer, the first item and an item not in the list
        /// (Find gives -1) are left alone.
        /// </summary>
        public static void MoveUp(IList<ContentFunctionType> source, ContentFunctionType item)
        {
            if (source.Count <= 1)
                return;

            int index = Find(source, item);
            if (index <= 0)
                return;

            ContentFunctionType swap = source[index - 1];
            ContentFunctionType itemTmp = source[index];

            int order = swap.SortOrder;
            int orderItem = itemTmp.SortOrder;

            // Exchanging equal orders would change nothing, so the pair is swapped in memory and
            // every entry is renumbered from 50000 in steps of 100. With three entries they get
            // 50000, 50100 and 50200 in their new order, and each is saved.
            if (order == orderItem) //I have to keep the consistency
            {
                source[index - 1] = itemTmp;
                source[index] = swap;
                int counter = 50000;
                foreach (ContentFunctionType type in source)
                {
                    type.SortOrder = counter;
                    type.Save();
                    counter += 100;
                }
            }
            else
            {
                itemTmp.SortOrder = order;
                itemTmp.Save();
                swap.SortOrder = orderItem;
                swap.Save();
            }
        }

        /// <summary>
        /// Mirror of MoveUp toward the end of the list. The last item, or one that Find cannot
        /// locate, is left alone.
        /// </summary>
        public static void MoveDown(IList<ContentFunctionType> source, ContentFunctionType item)
        {
            if (source.Count <= 1)
                return;

            int index;
            if ((index = Find(source, item)) == -1 || index == source.Count - 1)
                return;

            ContentFunctionType swap = source[index + 1];
            ContentFunctionType itemTmp = source[index];

            int order = swap.SortOrder;
            int orderItem = itemTmp.SortOrder;

            // With equal orders, the pair is swapped in memory and the whole list is renumbered
            // 50000, 50100 and so on, exactly as in MoveUp.
            if (order == orderItem) //I have to keep the consistency
            {
                source[index + 1] = itemTmp;
                source[index] = swap;
                int counter = 50000;
                foreach (ContentFunctionType type in source)
                {
                    type.SortOrder = counter;
                    type.Save();
                    counter += 100;
                }
            }
            else
            {
                itemTmp.SortOrder = order;
                itemTmp.Save();
                swap.SortOrder = orderItem;
                swap.Save();
            }
        }
        #endregion

    }
}
