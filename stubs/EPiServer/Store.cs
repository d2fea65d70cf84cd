// Stand-in for the CMS's database: everything the CMS stand-in stores (pages with their versions,
// page types, property definitions, tabs, categories, dynamic properties and the dynamic data
// store) lives in memory and is written to one XML file in the site's App_Data after each change,
// so that it survives the application restarts that the site itself causes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer
{
    /// <summary>
    /// Store.Instance builds the store on first use under one lock, reading the file or, when there
    /// is none, creating the root and wastebasket pages and writing them out at once. The page tree
    /// lives in Pages as PageNode entries keyed by page id, each holding the access list shared by
    /// all its versions. PageRecords is filled only while a save or load runs: Save flattens each
    /// node into records whose properties hold a type name and a string value, writes a temporary
    /// file, moves it over the old one and clears the list again. Load rebuilds nodes with ToNode,
    /// skipping properties whose type cannot be resolved.
    /// </summary>
    internal sealed class PageNode
    {
        public int ID;
        public int ParentID;
        public AccessControlList ACL = new AccessControlList();
        public List<PageData> Versions = new List<PageData>();
    }

    internal sealed class Store
    {
        private static Store _instance;
        private static readonly object _sync = new object();

        internal readonly Dictionary<int, PageNode> Pages = new Dictionary<int, PageNode>();
        internal StoreData Data = new StoreData();
        internal readonly string MasterLanguage = "en";

        public static Store Instance
        {
            get
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new Store();
                        _instance.Load();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>The folder of the store file: the application's DataDirectory (App_Data in a web site).</summary>
        public static string Folder
        {
            get { return AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"); }
        }

        private static string FilePath { get { return Path.Combine(Folder, "cms-store.xml"); } }

        private void Load()
        {
            var store = this;
            if (File.Exists(FilePath))
            {
                using (var reader = File.OpenRead(FilePath))
                {
                    store.Data = (StoreData)new XmlSerializer(typeof(StoreData)).Deserialize(reader);
                }
                foreach (var record in store.Data.PageRecords)
                {
                    store.Pages[record.ID] = record.ToNode();
                }
                foreach (PropertyData p in store.Pages.Values.SelectMany(n => n.Versions).SelectMany(v => v.Property)) p.OwnerTab = store.Data.Definitions.Where(d => d.ID == p.PageDefinitionID).Select(d => d.TabID).FirstOrDefault();
                store.Data.PageRecords = null;
            }
            else
            {
                store.CreateRoots();
                store.Save();
            }
        }

        /// <summary>An empty site: the root page and the wastebasket under it.</summary>
        private void CreateRoots()
        {
            var root = new PageType { Name = "SysRoot", Description = "The root of the page tree", FileName = "/default.aspx", SortOrder = 10000 };
            var recycleBin = new PageType { Name = "SysRecycleBin", Description = "Deleted pages", FileName = "/default.aspx", SortOrder = 10010 };
            root.Save();
            recycleBin.Save();
            SaveRoot(root, "Root", 0);
            SaveRoot(recycleBin, "Recycle Bin", 1);
        }

        private void SaveRoot(PageType pageType, string name, int parentId)
        {
            var page = new PageData { PageName = name, PageTypeID = pageType.ID, PageTypeName = pageType.Name, LanguageBranch = MasterLanguage, MasterLanguageBranch = MasterLanguage };
            page.ParentLink = new PageReference(parentId);
            PageData saved = SaveVersion(page, SaveAction.Publish);
            Node(saved.PageLink.ID).ACL.Add(new AccessControlEntry("Everyone", AccessLevel.Read, SecurityEntityType.Role));
            Node(saved.PageLink.ID).ACL.Add(new AccessControlEntry("Administrators", AccessLevel.FullAccess, SecurityEntityType.Role));
        }

        public void Save()
        {
            lock (_sync)
            {
                Directory.CreateDirectory(Folder);
                Data.PageRecords = Pages.Values.Select(PageRecord.FromNode).ToList();
                string temporary = FilePath + ".tmp";
                using (var writer = File.Create(temporary))
                {
                    new XmlSerializer(typeof(StoreData)).Serialize(writer, Data);
                }
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
                File.Move(temporary, FilePath);
                Data.PageRecords = null;
            }
        }

        public PageNode Node(int id)
        {
            PageNode node;
            return Pages.TryGetValue(id, out node) ? node : null;
        }

        public IEnumerable<PageNode> ChildNodes(int parentId)
        {
            return Pages.Values.Where(n => n.ParentID == parentId && n.ID != parentId)
                .OrderBy(n => n.Versions.Select(v => (int?)v["PagePeerOrder"] ?? 100).FirstOrDefault()).ThenBy(n => n.ID).ToList();
        }

        public IEnumerable<PageNode> Descendants(int id)
        {
            foreach (var child in ChildNodes(id))
            {
                yield return child;
                foreach (var descendant in Descendants(child.ID))
                {
                    yield return descendant;
                }
            }
        }

        public void Remove(int id)
        {
            foreach (var descendant in Descendants(id).ToList())
            {
                Pages.Remove(descendant.ID);
            }
            Pages.Remove(id);
        }

        /// <summary>
        /// The version that a reference stands for: its WorkID when it has one, else in the
        /// language (the preferred one, then the master language, when none is named) the
        /// published version, or the newest when none is published and newestAsFallback is set.
        /// </summary>
        public PageData FindVersion(PageReference link, string language, bool newestAsFallback = true)
        {
            PageNode node = Node(link.ID);
            if (node == null)
            {
                return null;
            }
            if (link.WorkID != 0)
            {
                return node.Versions.FirstOrDefault(v => v.PageLink.WorkID == link.WorkID);
            }
            IEnumerable<string> languages = string.IsNullOrEmpty(language)
                ? new[] { Globalization.ContentLanguage.PreferredCulture.Name, MasterLanguage }
                : new[] { language };
            foreach (string candidate in languages)
            {
                var versions = node.Versions.Where(v => string.Equals(v.LanguageBranch, candidate, StringComparison.OrdinalIgnoreCase)).ToList();
                PageData found = versions.FirstOrDefault(v => v.Status == VersionStatus.Published)
                    ?? (newestAsFallback ? versions.OrderByDescending(v => v.PageLink.WorkID).FirstOrDefault() : null);
                if (found != null)
                {
                    return found;
                }
            }
            return string.IsNullOrEmpty(language) && newestAsFallback ? node.Versions.OrderByDescending(v => v.PageLink.WorkID).FirstOrDefault() : null;
        }

        /// <summary>A read-only copy of a stored version, with the page's access list and every property its page type now defines.</summary>
        public PageData ReadOnlyCopy(PageData stored)
        {
            PageData copy = CopyAnew(stored);
            PageType pageType = PageType.Load(copy.PageTypeID);
            if (pageType != null)
            {
                AddTypeProperties(copy, pageType);
            }
            // The dynamic properties, with the value the page has or inherits.
            foreach (PageDefinition definition in PageDefinition.ListDynamic().Where(d => d.Type != null))
            {
                PropertyData value = DynamicProperty.Load(copy.PageLink, definition.Name).PropertyValue;
                value.IsDynamicProperty = true;
                copy.Property.Remove(definition.Name);
                copy.Property.Add(value);
            }
            // The page's own list (access belongs to the page, not to a version), so a page read earlier answers with its current access.
            copy.ACL = Node(stored.PageLink.ID).ACL;
            copy.ACL.PageLink = new PageReference(stored.PageLink.ID);
            foreach (var property in copy.Property)
            {
                property.OwnerLink = copy.PageLink;
            }
            copy.MakeReadOnly();
            return copy;
        }

        /// <summary>
        /// A writable copy that shares no state with the page, as one read back from the store's file: each
        /// property is made anew with the fields that the CMS's own property types declare (a plug-in's type
        /// rebuilds what it parses from the value, such as cached settings, on its own).
        /// </summary>
        public PageData CopyAnew(PageData page)
        {
            PageData copy = page.CreateWritableClone();
            foreach (PropertyData property in copy.Property.ToList())
            {
                var anew = (PropertyData)Activator.CreateInstance(property.GetType(), true);
                for (Type type = property.GetType(); type != typeof(object); type = type.BaseType)
                {
                    if (type.Assembly == typeof(PropertyData).Assembly)
                    {
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            field.SetValue(anew, field.GetValue(property));
                        }
                    }
                }
                // Add puts it in place of the copy at the end; taken in turn, the properties keep their order.
                copy.Property.Add(anew);
            }
            return copy;
        }

        /// <summary>Adds the properties that the page type defines and the page lacks, with their default values.</summary>
        public void AddTypeProperties(PageData page, PageType pageType)
        {
            foreach (PageDefinition definition in pageType.Definitions)
            {
                if (page.Property[definition.Name] == null && definition.Type != null)
                {
                    PropertyData property = definition.CreateProperty();
                    page.Property.Add(property);
                }
            }
        }

        /// <summary>Stores a version of a page; see DataFactory.Save.</summary>
        public PageData SaveVersion(PageData page, SaveAction action)
        {
            bool publish = (action & (SaveAction)0x7F) == SaveAction.Publish;
            PageNode node = PageReference.IsNullOrEmpty(page.PageLink) ? null : Node(page.PageLink.ID);
            DateTime now = DateTime.Now;
            if (node == null)
            {
                // Ids that the seed store gave out of turn are skipped.
                while (Pages.ContainsKey(Data.LastPageId + 1)) Data.LastPageId++;
                node = new PageNode { ID = ++Data.LastPageId, ParentID = page.ParentLink == null ? 0 : page.ParentLink.ID, ACL = page.ACL.Copy() };
                if (node.ACL.Count == 0 && Node(node.ParentID) != null)
                {
                    node.ACL = Node(node.ParentID).ACL.Copy();
                }
                Pages[node.ID] = node;
                page.Created = now;
                page.CreatedBy = PrincipalInfo.Current.Name;
            }
            page.ChangedBy = PrincipalInfo.Current.Name;
            if (page.PageGuid == Guid.Empty)
            {
                page.PageGuid = node.Versions.Select(v => v.PageGuid).FirstOrDefault(g => g != Guid.Empty);
                if (page.PageGuid == Guid.Empty)
                {
                    page.PageGuid = Guid.NewGuid();
                }
            }
            if (string.IsNullOrEmpty(page.LanguageBranch))
            {
                page.LanguageBranch = MasterLanguage;
            }
            page.MasterLanguageBranch = MasterLanguage;
            PageData current = page.PageLink.WorkID == 0 ? null : node.Versions.FirstOrDefault(v => v.PageLink.WorkID == page.PageLink.WorkID);
            bool newVersion = current == null
                || ((action & SaveAction.ForceNewVersion) != 0)
                || (current.Status == VersionStatus.Published && !publish && (action & SaveAction.ForceCurrentVersion) == 0);
            int workId = newVersion ? ++Data.LastWorkId : current.PageLink.WorkID;
            page.PageLink = new PageReference(node.ID, workId);
            page.ParentLink = new PageReference(node.ParentID);
            page.Saved = now;
            page.Changed = now;
            page.Status = publish ? VersionStatus.Published
                : (action & (SaveAction)0x7F) == SaveAction.CheckIn ? VersionStatus.CheckedIn
                : current != null && !newVersion && current.Status == VersionStatus.Published ? VersionStatus.Published : VersionStatus.CheckedOut;
            if (publish)
            {
                foreach (var other in node.Versions.Where(v => v.Status == VersionStatus.Published && v.LanguageBranch == page.LanguageBranch))
                {
                    other.Status = VersionStatus.PreviouslyPublished;
                }
                if (page.StartPublish == DateTime.MinValue)
                {
                    page.StartPublish = now;
                }
            }
            if (!newVersion)
            {
                node.Versions.Remove(current);
            }
            node.Versions.Add(page);
            return page;
        }
    }

    /// <summary>The form in which the store is written to its file.</summary>
    public class StoreData
    {
        public int LastPageId;
        public int LastWorkId;
        public int LastPageTypeId;
        public int LastDefinitionId;
        public int LastDefinitionTypeId;
        public int LastTabId;
        public int LastCategoryId;
        public int PageStartId;
        public List<string> StoreNames = new List<string>();
        public List<PageRecord> PageRecords;
        public List<PageType> PageTypes = new List<PageType>();
        public List<PageDefinition> Definitions = new List<PageDefinition>();
        public List<PageDefinitionType> DefinitionTypes = new List<PageDefinitionType>();
        public List<TabDefinition> Tabs = new List<TabDefinition>();
        public List<CategoryRecord> Categories = new List<CategoryRecord>();
        public List<DynamicPropertyRecord> DynamicProperties = new List<DynamicPropertyRecord>();
        public List<DynamicDataRecord> DynamicData = new List<DynamicDataRecord>();
        public List<Web.Hosting.FileSummaryRecord> FileSummaries = new List<Web.Hosting.FileSummaryRecord>();
    }

    public class PageRecord
    {
        public int ID;
        public int ParentID;
        public List<AceRecord> Acl = new List<AceRecord>();
        public List<VersionRecord> Versions = new List<VersionRecord>();

        internal static PageRecord FromNode(PageNode node)
        {
            return new PageRecord
            {
                ID = node.ID,
                ParentID = node.ParentID,
                Acl = node.ACL.Values.Select(e => new AceRecord { Name = e.Name, Access = e.Access, EntityType = e.EntityType }).ToList(),
                Versions = node.Versions.Select(v => new VersionRecord
                {
                    Properties = v.Property.Where(p => !p.IsNull).Select(p => new PropertyRecord { Name = p.Name, Type = p.GetType().FullName + ", " + p.GetType().Assembly.GetName().Name, Value = p.ToString(), Definition = p.PageDefinitionID }).ToList()
                }).ToList()
            };
        }

        internal PageNode ToNode()
        {
            var node = new PageNode { ID = ID, ParentID = ParentID };
            foreach (var ace in Acl)
            {
                node.ACL.Add(new AccessControlEntry(ace.Name, ace.Access, ace.EntityType));
            }
            foreach (var version in Versions)
            {
                var page = new PageData();
                foreach (var record in version.Properties)
                {
                    PropertyData property = page.Property[record.Name];
                    if (property == null)
                    {
                        Type type = Type.GetType(record.Type);
                        if (type == null)
                        {
                            continue;
                        }
                        property = (PropertyData)Activator.CreateInstance(type);
                        property.Name = record.Name;
                        property.PageDefinitionID = record.Definition;
                        page.Property.Add(property);
                    }
                    if (record.Value != null)
                    {
                        property.ParseToSelf(record.Value);
                    }
                    property.IsModified = false;
                }
                node.Versions.Add(page);
            }
            return node;
        }
    }

    public class AceRecord
    {
        public string Name;
        public AccessLevel Access;
        public SecurityEntityType EntityType;
    }

    public class VersionRecord
    {
        public List<PropertyRecord> Properties = new List<PropertyRecord>();
    }

    public class PropertyRecord
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Type;
        [XmlAttribute] public int Definition;
        public string Value;
    }

    public class CategoryRecord
    {
        public int ID;
        public int ParentID;
        public string Name;
        public string Description;
        public bool Available;
        public bool Selectable;
        public int SortOrder;
    }

    public class DynamicPropertyRecord
    {
        public int PageID;
        public string Name;
        public string Value;
    }

    public class DynamicDataRecord
    {
        public string StoreName;
        public Guid Id;
        public string Type;
        public string Xml;
    }
}
