// Stand-in for the CMS's data abstraction (EPiServer.DataAbstraction): page types and their
// property definitions, property types, tabs, categories, dynamic properties, page versions and
// language branches, all kept by the Store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Security;

namespace EPiServer.DataAbstraction
{
    public enum DefaultValueType { None, Value, Inherit }

    [Serializable]
    public class PageType
    {
        public PageType() { ID = -1; }

        public PageType(int id, Guid guid, string name, string description, string fileName, bool isAvailable, int sortOrder)
        {
            ID = id;
            GUID = guid;
            Name = name;
            Description = description;
            FileName = fileName;
            IsAvailable = isAvailable;
            SortOrder = sortOrder;
        }

        public int ID { get; set; }
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public bool IsAvailable { get; set; } = true;
        public int SortOrder { get; set; }
        public string DefaultPageName { get; set; }
        public int[] AllowedPageTypes { get; set; } = new int[0];

        [XmlIgnore]
        public string LocalizedName { get { return LanguageManager.Instance.TranslateFallback("/pagetypes/pagetype[@name='" + Name + "']/name", Name); } }

        [XmlIgnore]
        public string LocalizedDescription { get { return LanguageManager.Instance.TranslateFallback("/pagetypes/pagetype[@name='" + Name + "']/description", Description); } }

        /// <summary>The template's path, as written to export packages.</summary>
        [XmlIgnore]
        public string ExportableFileName { get { return FileName; } }
        public bool DefaultVisibleInMenu { get; set; } = true;

        [XmlIgnore]
        public PageDefinitionCollection Definitions { get { return PageDefinition.List(ID); } }

        [XmlIgnore]
        public bool IsNew { get { return ID <= 0; } }

        /// <summary>The values new pages of the type start with; set to null to have none.</summary>
        [XmlIgnore]
        public PageTypeDefault Defaults
        {
            get { return DefaultValues ?? (DefaultValues = new PageTypeDefault()); }
            set { DefaultValues = value; }
        }

        public PageTypeDefault DefaultValues { get; set; }

        [XmlIgnore]
        public bool HasDefaultValues { get { return DefaultValues != null; } }

        private AccessControlList _acl;

        /// <summary>Who may create pages of the type (until one is saved: everyone); Save stores it.</summary>
        [XmlIgnore]
        public AccessControlList ACL
        {
            get
            {
                if (_acl == null)
                {
                    _acl = new AccessControlList();
                    if (AccessEntries == null)
                    {
                        _acl.Add(new AccessControlEntry("Everyone", AccessLevel.Create, SecurityEntityType.Role));
                    }
                    else
                    {
                        Array.ForEach(AccessEntries, r => _acl.Add(new AccessControlEntry(r.Name, r.Access, r.EntityType)));
                    }
                }
                return _acl;
            }
        }

        /// <summary>The stored entries; an array, so that a type stored with none reads back as null (a list would read back empty).</summary>
        public AceRecord[] AccessEntries { get; set; }

        /// <summary>The types that pages of this type may have as children and that the user may create.</summary>
        public IList<PageType> FilterAllowedChildTypes(IEnumerable<PageType> pageTypes, System.Security.Principal.IPrincipal user)
        {
            return pageTypes.Where(t => t.IsAvailable && (AllowedPageTypes.Length == 0 || AllowedPageTypes.Contains(t.ID))
                && t.ACL.QueryDistinctAccess(user, AccessLevel.Create)).ToList();
        }

        public static PageType Load(int id)
        {
            lock (Store.Instance) { return Store.Instance.Data.PageTypes.FirstOrDefault(t => t.ID == id); }
        }

        public static PageType Load(string name)
        {
            lock (Store.Instance) { return Store.Instance.Data.PageTypes.FirstOrDefault(t => t.Name == name); }
        }

        public static PageType Load(Guid guid)
        {
            lock (Store.Instance) { return Store.Instance.Data.PageTypes.FirstOrDefault(t => t.GUID == guid); }
        }

        public static PageTypeCollection List()
        {
            lock (Store.Instance) { return new PageTypeCollection(Store.Instance.Data.PageTypes.OrderBy(t => t.SortOrder).ThenBy(t => t.ID)); }
        }

        public void Save()
        {
            lock (Store.Instance)
            {
                var data = Store.Instance.Data;
                if (ID <= 0)
                {
                    while (data.PageTypes.Any(t => t.ID == data.LastPageTypeId + 1)) data.LastPageTypeId++;
                    ID = ++data.LastPageTypeId;
                }
                if (GUID == Guid.Empty)
                {
                    GUID = Guid.NewGuid();
                }
                if (_acl != null)
                {
                    AccessEntries = _acl.Values.Select(e => new AceRecord { Name = e.Name, Access = e.Access, EntityType = e.EntityType }).ToArray();
                }
                data.PageTypes.RemoveAll(t => t.ID == ID);
                data.PageTypes.Add(this);
                Store.Instance.Save();
            }
        }

        /// <summary>Deletes the page type with its definitions; refused while pages of the type exist.</summary>
        public void Delete()
        {
            lock (Store.Instance)
            {
                var pages = Store.Instance.Pages.Values.Where(n => n.Versions.Any(v => v.PageTypeID == ID)).Select(n => new PageReference(n.ID)).ToArray();
                if (pages.Length > 0)
                {
                    throw new DataAbstractionException("The page type " + Name + " is in use and cannot be deleted.", pages);
                }
                Store.Instance.Data.PageTypes.RemoveAll(t => t.ID == ID);
                Store.Instance.Data.Definitions.RemoveAll(d => d.PageTypeID == ID);
                Store.Instance.Save();
            }
        }

        /// <summary>
        /// Empty in this stub, where every lookup reads the Store directly; in the library, this
        /// clears the cached page types.
        /// </summary>
        public static void ClearCache() { }

        public override string ToString() { return Name; }
    }

    /// <summary>The values a new page of a page type starts with.</summary>
    public class PageTypeDefault
    {
        public string DefaultPageName { get; set; }
        [XmlIgnore]
        public TimeSpan StartPublishOffset { get; set; }
        [XmlIgnore]
        public TimeSpan StopPublishOffset { get; set; }
        public long StartPublishOffsetTicks { get { return StartPublishOffset.Ticks; } set { StartPublishOffset = new TimeSpan(value); } }
        public long StopPublishOffsetTicks { get { return StopPublishOffset.Ticks; } set { StopPublishOffset = new TimeSpan(value); } }
        public bool VisibleInMenu { get; set; } = true;
        public int PeerOrder { get; set; } = -1;
        public Filters.FilterSortOrder ChildOrderRule { get; set; }
        [XmlIgnore]
        public PageReference ArchivePageLink { get; set; } = PageReference.EmptyReference;
        public string ArchivePage { get { return ArchivePageLink.ToString(); } set { PageReference link; ArchivePageLink = PageReference.TryParse(value, out link) ? link : PageReference.EmptyReference; } }
        public string DefaultFrame { get; set; }
    }

    /// <summary>A refused change; Parameters tells why (for a page type in use: the pages using it).</summary>
    public class DataAbstractionException : EPiServerException
    {
        public DataAbstractionException(string message, object parameters) : base(message) { Parameters = parameters; }

        public object Parameters { get; private set; }
    }

    public class TabDefinitionCollection : List<TabDefinition>
    {
        public TabDefinitionCollection() { }
        public TabDefinitionCollection(IEnumerable<TabDefinition> tabs) : base(tabs) { }
    }

    public class PageTypeCollection : List<PageType>
    {
        public PageTypeCollection() { }
        public PageTypeCollection(IEnumerable<PageType> types) : base(types) { }
    }

    /// <summary>A property that pages of a page type have (or, with PageTypeID 0, a dynamic property).</summary>
    [Serializable]
    public class PageDefinition
    {
        public PageDefinition() { ID = -1; TypeID = -1; DisplayEditUI = true; Searchable = true; }

        public int ID { get; set; }
        public int PageTypeID { get; set; }
        public string Name { get; set; }
        public string EditCaption { get; set; }
        public string HelpText { get; set; }
        public bool Required { get; set; }
        public bool Searchable { get; set; }
        public bool LanguageSpecific { get; set; }
        public bool DisplayEditUI { get; set; }
        public DefaultValueType DefaultValueType { get; set; }
        public string DefaultValue { get; set; }
        public int FieldOrder { get; set; }
        public EditorToolOption LongStringSettings { get; set; }
        public int TypeID { get; set; }
        public int TabID { get; set; }

        [XmlIgnore]
        public PageDefinitionType Type
        {
            get { return TypeID < 0 ? null : PageDefinitionType.Load(TypeID); }
            set { TypeID = value == null ? -1 : value.ID; }
        }

        [XmlIgnore]
        public TabDefinition Tab
        {
            get { return TabDefinition.Load(TabID); }
            set { TabID = value == null ? 0 : value.ID; }
        }

        /// <summary>A property of this definition's type, with its name and default value.</summary>
        public PropertyData CreateProperty()
        {
            var property = (PropertyData)Activator.CreateInstance(Type.DefinitionType);
            property.Name = Name;
            property.PageDefinitionID = ID;
            property.IsRequired = Required;
            property.IsLanguageSpecific = LanguageSpecific;
            property.DisplayEditUI = DisplayEditUI;
            property.OwnerTab = TabID;
            property.EditCaption = EditCaption;
            if (DefaultValueType == DefaultValueType.Value && DefaultValue != null)
            {
                property.ParseToSelf(DefaultValue);
            }
            property.IsModified = false;
            return property;
        }

        public static PageDefinition Load(int id)
        {
            lock (Store.Instance) { return Store.Instance.Data.Definitions.FirstOrDefault(d => d.ID == id); }
        }

        public static PageDefinitionCollection List(int pageTypeID)
        {
            lock (Store.Instance) { return new PageDefinitionCollection(Store.Instance.Data.Definitions.Where(d => d.PageTypeID == pageTypeID).OrderBy(d => d.FieldOrder).ThenBy(d => d.ID)); }
        }

        public static PageDefinitionCollection ListDynamic() { return List(0); }

        public void Save()
        {
            lock (Store.Instance)
            {
                var data = Store.Instance.Data;
                if (ID <= 0)
                {
                    while (data.Definitions.Any(d => d.ID == data.LastDefinitionId + 1)) data.LastDefinitionId++;
                    ID = ++data.LastDefinitionId;
                    if (FieldOrder == 0)
                    {
                        FieldOrder = data.Definitions.Where(d => d.PageTypeID == PageTypeID).Select(d => d.FieldOrder).DefaultIfEmpty(0).Max() + 10;
                    }
                }
                data.Definitions.RemoveAll(d => d.ID == ID);
                data.Definitions.Add(this);
                Store.Instance.Save();
            }
        }

        public void Delete()
        {
            lock (Store.Instance)
            {
                Store.Instance.Data.Definitions.RemoveAll(d => d.ID == ID);
                foreach (var version in Store.Instance.Pages.Values.SelectMany(n => n.Versions).Where(v => v.PageTypeID == PageTypeID))
                {
                    version.Property.Remove(Name);
                }
                Store.Instance.Save();
            }
        }

        /// <summary>Swaps the field order with the definition before (MoveUp) or after (MoveDown) it.</summary>
        public void MoveUp() { Swap(-1); }
        public void MoveDown() { Swap(1); }

        private void Swap(int direction)
        {
            var list = List(PageTypeID);
            int index = list.FindIndex(d => d.ID == ID);
            int other = index + direction;
            if (index < 0 || other < 0 || other >= list.Count)
            {
                return;
            }
            int order = list[index].FieldOrder;
            list[index].FieldOrder = list[other].FieldOrder;
            list[other].FieldOrder = order == list[index].FieldOrder ? order + direction : order;
            list[index].Save();
            list[other].Save();
        }

        /// <summary>
        /// Empty in this stub, where definitions are read from the Store on every call; in the
        /// library, this clears the cached definitions.
        /// </summary>
        public void ClearCache() { }
    }

    public class PageDefinitionCollection : List<PageDefinition>
    {
        public PageDefinitionCollection() { }
        public PageDefinitionCollection(IEnumerable<PageDefinition> definitions) : base(definitions) { }
    }

    /// <summary>A type of property: one of the built-in data types, or a property class found in a plug-in assembly.</summary>
    [Serializable]
    public class PageDefinitionType
    {
        public PageDefinitionType() { ID = -1; }

        public PageDefinitionType(int id, PropertyDataType dataType, string name, string typeName, string assemblyName)
        {
            ID = id;
            DataType = dataType;
            Name = name;
            TypeName = typeName;
            AssemblyName = assemblyName;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public PropertyDataType DataType { get; set; }
        public string TypeName { get; set; }
        public string AssemblyName { get; set; }

        [XmlIgnore]
        public string LocalizedName { get { return LanguageManager.Instance.TranslateFallback("/propertytypes/propertytype[@name='" + Name + "']/name", Name); } }

        [XmlIgnore]
        public Type DefinitionType
        {
            get
            {
                if (string.IsNullOrEmpty(TypeName))
                {
                    return BuiltIn(DataType);
                }
                return System.Type.GetType(TypeName + ", " + AssemblyName)
                    ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(TypeName)).FirstOrDefault(t => t != null);
            }
        }

        private static Type BuiltIn(PropertyDataType dataType)
        {
            switch (dataType)
            {
                case PropertyDataType.Boolean: return typeof(PropertyBoolean);
                case PropertyDataType.Number: return typeof(PropertyNumber);
                case PropertyDataType.FloatNumber: return typeof(PropertyFloatNumber);
                case PropertyDataType.LinkCollection: return typeof(SpecializedProperties.PropertyLinkCollection);
                case PropertyDataType.PageType: return typeof(PropertyPageType);
                case PropertyDataType.PageReference: return typeof(PropertyPageReference);
                case PropertyDataType.Date: return typeof(PropertyDate);
                case PropertyDataType.String: return typeof(PropertyString);
                default: return typeof(PropertyLongString);
            }
        }

        public static PageDefinitionType Load(int id)
        {
            lock (Store.Instance)
            {
                EnsureBuiltIns();
                return Store.Instance.Data.DefinitionTypes.FirstOrDefault(t => t.ID == id);
            }
        }

        public static PageDefinitionType Load(PropertyDataType dataType)
        {
            return Load(dataType, null, null);
        }

        public static PageDefinitionType Load(string typeName, string assemblyName)
        {
            lock (Store.Instance)
            {
                EnsureBuiltIns();
                return Store.Instance.Data.DefinitionTypes.FirstOrDefault(t => t.TypeName == typeName && (assemblyName == null || t.AssemblyName == assemblyName));
            }
        }

        public static PageDefinitionType Load(PropertyDataType dataType, string typeName, string assemblyName)
        {
            lock (Store.Instance)
            {
                EnsureBuiltIns();
                return Store.Instance.Data.DefinitionTypes.FirstOrDefault(t => string.IsNullOrEmpty(typeName) ? t.DataType == dataType && string.IsNullOrEmpty(t.TypeName) : t.TypeName == typeName);
            }
        }

        public static PageDefinitionTypeCollection List()
        {
            lock (Store.Instance)
            {
                EnsureBuiltIns();
                return new PageDefinitionTypeCollection(Store.Instance.Data.DefinitionTypes.OrderBy(t => t.ID));
            }
        }

        public void Save()
        {
            lock (Store.Instance)
            {
                EnsureBuiltIns();
                var data = Store.Instance.Data;
                if (ID <= 0)
                {
                    ID = ++data.LastDefinitionTypeId;
                }
                data.DefinitionTypes.RemoveAll(t => t.ID == ID);
                data.DefinitionTypes.Add(this);
                Store.Instance.Save();
            }
        }

        /// <summary>
        /// Empty in this stub, where property types are read from the Store on every call; in the
        /// library, this clears the cached property types.
        /// </summary>
        public static void ClearCache() { }

        /// <summary>The built-in property types, each stored once, with their data type's number as ID; other types get IDs from 100.</summary>
        private static void EnsureBuiltIns()
        {
            var data = Store.Instance.Data;
            if (data.DefinitionTypes.Count > 0)
            {
                return;
            }
            foreach (PropertyDataType dataType in new[] { PropertyDataType.Boolean, PropertyDataType.Number, PropertyDataType.FloatNumber, PropertyDataType.PageType, PropertyDataType.PageReference, PropertyDataType.Date, PropertyDataType.String, PropertyDataType.LongString, PropertyDataType.Category, PropertyDataType.LinkCollection })
            {
                data.DefinitionTypes.Add(new PageDefinitionType((int)dataType, dataType, dataType.ToString(), null, null));
            }
            data.LastDefinitionTypeId = Math.Max(data.LastDefinitionTypeId, 99);
        }
    }

    public class PageDefinitionTypeCollection : List<PageDefinitionType>
    {
        public PageDefinitionTypeCollection() { }
        public PageDefinitionTypeCollection(IEnumerable<PageDefinitionType> types) : base(types) { }
    }

    /// <summary>A tab of the edit screen that properties are grouped on.</summary>
    [Serializable]
    public class TabDefinition
    {
        public TabDefinition() { ID = -1; }

        public TabDefinition(int id, string name, AccessLevel requiredAccess, int sortIndex, bool displayInEditMode)
        {
            ID = id;
            Name = name;
            RequiredAccess = requiredAccess;
            SortIndex = sortIndex;
            DisplayInEditMode = displayInEditMode;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public AccessLevel RequiredAccess { get; set; }
        public int SortIndex { get; set; }
        public bool DisplayInEditMode { get; set; }

        [XmlIgnore]
        public string LocalizedName { get { return LanguageManager.Instance.TranslateFallback("/tabs/tab[@name='" + Name + "']/caption", Name); } }

        public static TabDefinition Load(int id)
        {
            lock (Store.Instance) { return Store.Instance.Data.Tabs.FirstOrDefault(t => t.ID == id); }
        }

        public static TabDefinition Load(string name)
        {
            lock (Store.Instance) { return Store.Instance.Data.Tabs.FirstOrDefault(t => t.Name == name); }
        }

        public static TabDefinitionCollection List()
        {
            lock (Store.Instance) { return new TabDefinitionCollection(Store.Instance.Data.Tabs.OrderBy(t => t.SortIndex)); }
        }

        public void Save()
        {
            lock (Store.Instance)
            {
                var data = Store.Instance.Data;
                if (ID <= 0)
                {
                    ID = ++data.LastTabId;
                }
                data.Tabs.RemoveAll(t => t.ID == ID);
                data.Tabs.Add(this);
                Store.Instance.Save();
            }
        }
    }

    /// <summary>A category in the tree under the root category.</summary>
    public class Category
    {
        public Category() { ID = -1; Available = true; Selectable = true; }
        public Category(string name) : this() { Name = name; }
        public Category(string name, string description) : this(name) { Description = description; }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Available { get; set; }
        public bool Selectable { get; set; }
        public int SortOrder { get; set; }
        public Category Parent { get; set; }

        private int? _indent;

        /// <summary>The depth below the root category (its children: 0), unless set.</summary>
        public int Indent
        {
            get { return _indent ?? (Parent == null || Parent.Parent == null ? 0 : Parent.Indent + 1); }
            set { _indent = value; }
        }
        public string LocalizedDescription { get { return Description; } }

        /// <summary>The child categories; changes to this list are stored with Save.</summary>
        public CategoryCollection Categories
        {
            get { return _children ?? (_children = new CategoryCollection(this, ID < 0 ? new List<Category>() : LoadChildren(ID))); }
        }

        private CategoryCollection _children;

        /// <summary>Every category below this one, at any depth.</summary>
        public CategoryCollection GetList()
        {
            var list = new CategoryCollection();
            list.AddRange(Flatten(this));
            return list;
        }

        public static Category GetRoot()
        {
            var root = new Category("Root", "The root category") { ID = 0 };
            return root;
        }

        public static Category Find(int id)
        {
            return Flatten(GetRoot()).FirstOrDefault(c => c.ID == id);
        }

        public static Category Find(string name)
        {
            return Flatten(GetRoot()).FirstOrDefault(c => c.Name == name);
        }

        private static IEnumerable<Category> Flatten(Category parent)
        {
            foreach (var child in parent.Categories)
            {
                yield return child;
                foreach (var descendant in Flatten(child))
                {
                    yield return descendant;
                }
            }
        }

        private static List<Category> LoadChildren(int parentId)
        {
            lock (Store.Instance)
            {
                return Store.Instance.Data.Categories.Where(r => r.ParentID == parentId).OrderBy(r => r.SortOrder).ThenBy(r => r.ID)
                    .Select(r => new Category(r.Name, r.Description) { ID = r.ID, Available = r.Available, Selectable = r.Selectable, SortOrder = r.SortOrder }).ToList();
            }
        }

        /// <summary>Stores the category and the children added to it.</summary>
        public void Save()
        {
            lock (Store.Instance)
            {
                var data = Store.Instance.Data;
                if (ID != 0)
                {
                    if (ID < 0)
                    {
                        ID = ++data.LastCategoryId;
                    }
                    data.Categories.RemoveAll(r => r.ID == ID);
                    data.Categories.Add(new CategoryRecord { ID = ID, ParentID = Parent == null ? 0 : Parent.ID, Name = Name, Description = Description, Available = Available, Selectable = Selectable, SortOrder = SortOrder });
                }
                if (_children != null)
                {
                    foreach (var child in _children)
                    {
                        child.Parent = this;
                        child.Save();
                    }
                    foreach (var removed in data.Categories.Where(r => r.ParentID == ID && !_children.Any(c => c.ID == r.ID)).Select(r => r.ID).ToList())
                    {
                        DeleteRecord(removed);
                    }
                }
                Store.Instance.Save();
            }
        }

        public void Delete()
        {
            lock (Store.Instance)
            {
                DeleteRecord(ID);
                Store.Instance.Save();
            }
        }

        private static void DeleteRecord(int id)
        {
            var data = Store.Instance.Data;
            foreach (var child in data.Categories.Where(r => r.ParentID == id).Select(r => r.ID).ToList())
            {
                DeleteRecord(child);
            }
            data.Categories.RemoveAll(r => r.ID == id);
        }
    }

    public class CategoryCollection : List<Category>
    {
        private readonly Category _owner;
        public CategoryCollection() { }
        internal CategoryCollection(Category owner, IEnumerable<Category> children) : base(children) { _owner = owner; foreach (var child in this) { child.Parent = owner; } }
    }

    public enum DynamicPropertyStatus { Unused, Defined, Inherited }

    /// <summary>A value given to a page that its descendants inherit unless they set their own.</summary>
    public class DynamicProperty
    {
        public PageReference PageLink { get; set; }
        public PropertyData PropertyValue { get; set; }

        /// <summary>The page the value comes from, when it is not the page itself.</summary>
        public PageReference InheritedPageLink { get; set; }

        public DynamicPropertyStatus Status
        {
            get
            {
                if (PageReference.IsNullOrEmpty(InheritedPageLink))
                {
                    return DynamicPropertyStatus.Unused;
                }
                return InheritedPageLink.ID == PageLink.ID ? DynamicPropertyStatus.Defined : DynamicPropertyStatus.Inherited;
            }
        }

        /// <summary>Every dynamic property definition with the value that applies to the page.</summary>
        public static DynamicPropertyCollection ListForPage(PageReference pageLink)
        {
            var result = new DynamicPropertyCollection();
            foreach (PageDefinition definition in PageDefinition.ListDynamic())
            {
                result.Add(Load(pageLink, definition));
            }
            return result;
        }

        public static DynamicProperty Load(PageReference pageLink, string name)
        {
            PageDefinition definition = PageDefinition.ListDynamic().FirstOrDefault(d => d.Name == name);
            return definition == null ? null : Load(pageLink, definition);
        }

        private static DynamicProperty Load(PageReference pageLink, PageDefinition definition)
        {
            PropertyData value = definition.CreateProperty();
            PageReference from = null;
            lock (Store.Instance)
            {
                for (PageNode node = Store.Instance.Node(pageLink.ID); node != null; node = node.ParentID == node.ID ? null : Store.Instance.Node(node.ParentID))
                {
                    var record = Store.Instance.Data.DynamicProperties.FirstOrDefault(r => r.PageID == node.ID && r.Name == definition.Name);
                    if (record != null)
                    {
                        value.ParseToSelf(record.Value);
                        from = new PageReference(node.ID);
                        break;
                    }
                }
            }
            return new DynamicProperty { PageLink = pageLink, PropertyValue = value, InheritedPageLink = from };
        }

        /// <summary>Gives the page its own value (or removes it when the value is null).</summary>
        public void Save()
        {
            lock (Store.Instance)
            {
                var data = Store.Instance.Data;
                data.DynamicProperties.RemoveAll(r => r.PageID == PageLink.ID && r.Name == PropertyValue.Name);
                if (!PropertyValue.IsNull)
                {
                    data.DynamicProperties.Add(new DynamicPropertyRecord { PageID = PageLink.ID, Name = PropertyValue.Name, Value = PropertyValue.Value.ToString() });
                }
                Store.Instance.Save();
            }
        }
    }

    public class DynamicPropertyCollection : List<DynamicProperty> { }

    /// <summary>One stored version of a page in one language.</summary>
    public class PageVersion
    {
        public PageReference ID { get; set; }
        public VersionStatus Status { get; set; }
        public string Name { get; set; }
        public string LanguageBranch { get; set; }
        public bool IsMasterLanguageBranch { get; set; }
        public DateTime Saved { get; set; }
        public string SavedBy { get; set; }

        public static PageVersionCollection List(PageReference pageLink)
        {
            lock (Store.Instance)
            {
                var node = Store.Instance.Node(pageLink.ID);
                var versions = new PageVersionCollection();
                if (node != null)
                {
                    versions.AddRange(node.Versions.OrderBy(v => v.PageLink.WorkID).Select(From));
                }
                return versions;
            }
        }

        public static PageVersionCollection List(PageReference pageLink, string languageBranch)
        {
            var versions = new PageVersionCollection();
            versions.AddRange(List(pageLink).Where(v => string.Equals(v.LanguageBranch, languageBranch, StringComparison.OrdinalIgnoreCase)));
            return versions;
        }

        public static PageVersionCollection ListPublishedVersions(PageReference pageLink)
        {
            var versions = new PageVersionCollection();
            versions.AddRange(List(pageLink).Where(v => v.Status == VersionStatus.Published));
            return versions;
        }

        public static PageVersion LoadPublishedVersion(PageReference pageLink)
        {
            return LoadPublishedVersion(pageLink, null);
        }

        /// <summary>The published version in the language (the master language when none is named), or null.</summary>
        public static PageVersion LoadPublishedVersion(PageReference pageLink, string languageBranch)
        {
            lock (Store.Instance)
            {
                var node = Store.Instance.Node(pageLink.ID);
                string language = string.IsNullOrEmpty(languageBranch) ? Store.Instance.MasterLanguage : languageBranch;
                PageData published = node == null ? null : node.Versions.FirstOrDefault(v => v.Status == VersionStatus.Published && v.LanguageBranch == language);
                return published == null ? null : From(published);
            }
        }

        private static PageVersion From(PageData version)
        {
            return new PageVersion
            {
                ID = version.PageLink,
                Status = version.Status,
                Name = version.PageName,
                LanguageBranch = version.LanguageBranch,
                IsMasterLanguageBranch = version.IsMasterLanguageBranch,
                Saved = version.Saved,
                SavedBy = version.ChangedBy
            };
        }
    }

    public class PageVersionCollection : List<PageVersion> { }

    public class LanguageBranch
    {
        public string LanguageID { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public CultureInfo Culture { get { return CultureInfo.GetCultureInfo(LanguageID); } }

        /// <summary>Who may edit content in the language: the stand-in restricts no language.</summary>
        public AccessControlList ACL { get; } = new AccessControlList { new AccessControlEntry("Everyone", AccessLevel.FullAccess) };

        /// <summary>The flag icon of the language; the stand-in has none.</summary>
        public string SystemIconPath { get { return null; } }

        /// <summary>
        /// This stub always returns a single branch, the Store's master language named "English"
        /// whatever its ID, unlike the library, which lists every enabled language branch the site
        /// defines.
        /// </summary>
        public static IList<LanguageBranch> ListEnabled()
        {
            return new List<LanguageBranch> { new LanguageBranch { LanguageID = Store.Instance.MasterLanguage, Name = "English", Enabled = true } };
        }

        public static LanguageBranch Load(string languageId)
        {
            return ListEnabled().FirstOrDefault(l => l.LanguageID == languageId);
        }
    }
}
