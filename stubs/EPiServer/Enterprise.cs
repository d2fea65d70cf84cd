// Stand-in for the CMS's import, export and mirroring entry points (EPiServer.Enterprise.*,
// EPiServer.Core.Transfer, EPiServer.BaseLibrary, EPiServer.Events): a page package is an XML list
// of page types and of pages with their properties in raw (text) form. Plain: only what the project's handlers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using EPiServer.BaseLibrary;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DataAccess;

namespace EPiServer.Core.Transfer
{
    public class ExportSource
    {
        public ExportSource(PageReference pageLink, int recursiveLevel)
        {
            PageLink = pageLink;
            RecursiveLevel = recursiveLevel;
        }

        public PageReference PageLink { get; private set; }
        public int RecursiveLevel { get; private set; }
    }

    /// <summary>A property in the text form in which packages carry it.</summary>
    [Serializable]
    public class RawProperty
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public PropertyDataType Type { get; set; }
        [XmlAttribute] public string TypeName { get; set; }
        [XmlAttribute] public string AssemblyName { get; set; }
        [XmlAttribute] public bool IsNull { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class RawPage
    {
        public RawProperty[] Property { get; set; }
    }

    public interface ITransferPageData
    {
        RawPage RawPageData { get; set; }
        RawPage[] RawLanguageData { get; set; }
    }

    [Serializable]
    public class TransferPageData : ITransferPageData
    {
        public RawPage RawPageData { get; set; }
        public RawPage[] RawLanguageData { get; set; }

        /// <summary>The page (master language first, then its other language branches) in package form.</summary>
        public static TransferPageData FromPage(PageReference pageLink)
        {
            var branches = DataFactory.Instance.GetLanguageBranches(pageLink).OrderBy(p => p.IsMasterLanguageBranch ? 0 : 1).Select(ToRawPage).ToArray();
            return new TransferPageData { RawPageData = branches.First(), RawLanguageData = branches.Skip(1).ToArray() };
        }

        internal static RawPage ToRawPage(PageData page)
        {
            return new RawPage { Property = page.Property.Select(p => p.ToRawProperty()).ToArray() };
        }
    }

    /// <summary>A hook into export and import that may add data of its own to the package.</summary>
    public abstract class TransferHandlerBase
    {
        public ITransferContext TransferContext { get; set; }
        public Enterprise.DataExporter DataExporter { get; set; }
        public Enterprise.DataImporter DataImporter { get; set; }
        public virtual void PageTransfering(RawPage page) { }
        public virtual void PageLanguageTransfering(RawPage page) { }
        public virtual void Write(Stream writer) { }
        public virtual void Read(Stream reader) { }
    }

    public class RegisterTransferHandlerEventArgs : EventArgs
    {
        public RegisterTransferHandlerEventArgs(TypeOfTransfer transferType)
        {
            TransferType = transferType;
            RegisteredHandlers = new List<TransferHandlerBase>();
        }

        public TypeOfTransfer TransferType { get; private set; }
        public List<TransferHandlerBase> RegisteredHandlers { get; private set; }
    }

    public enum TypeOfTransfer { Exporting, Importing, MirroringExporting, MirroringImporting }

    /// <summary>What a transfer shares with its handlers: the map from the package's page GUIDs to this site's.</summary>
    public interface ITransferContext
    {
        IDictionary<Guid, Guid> LinkGuidMap { get; }
    }

    /// <summary>Turns one page into package form and back.</summary>
    public class PageTransfer
    {
        private readonly ITransferContext _context;

        public PageTransfer(ITransferContext context)
        {
            _context = context;
        }

        public ITransferPageData Export(PageData page, Security.AccessLevel access)
        {
            return new TransferPageData { RawPageData = TransferPageData.ToRawPage(page), RawLanguageData = new RawPage[0] };
        }

        /// <summary>Saves the page: over the page of the same GUID when there is one here, else as a new page under
    /// its parent (under the root when its parent is not here: the caller moves it), of the page type here of the package's name.</summary>
        public PageReference Import(TransferPageData page, Security.AccessLevel access)
        {
            var values = page.RawPageData.Property.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            Guid guid = new Guid(values["PageGUID"].Value);
            Guid mapped;
            if (_context != null && _context.LinkGuidMap.TryGetValue(guid, out mapped))
            {
                guid = mapped;
            }
            PageReference existing = Web.PermanentLinkUtility.FindPageReference(guid);
            PageReference parent = PageReference.Parse(values["PageParentLink"].Value);
            PageData target = PageReference.IsNullOrEmpty(existing)
                ? DataFactory.Instance.GetDefaultPageData(Store.Instance.Pages.ContainsKey(parent.ID) ? parent : PageReference.RootPage, DataAbstraction.PageType.Load(values["PageTypeName"].Value).ID)
                : DataFactory.Instance.GetPage(existing).CreateWritableClone();
            foreach (RawProperty property in page.RawPageData.Property.Where(p => !p.IsNull && target.Property[p.Name] != null && p.Name != "PageLink" && p.Name != "PageParentLink" && p.Name != "PageWorkStatus" && p.Name != "PageTypeID"))
            {
                target.Property[property.Name].ParseToSelf(property.Value);
            }
            return DataFactory.Instance.Save(target, DataAccess.SaveAction.Publish, access);
        }
    }

    public class TransformPropertyEventArgs : EventArgs
    {
        public TransformPropertyEventArgs(RawProperty propertySource)
        {
            PropertySource = propertySource;
        }

        public RawProperty PropertySource { get; set; }
    }

    public static class RegisterTransferHandler
    {
        public static event EventHandler<RegisterTransferHandlerEventArgs> RegisterTransferHandlers;

        internal static List<TransferHandlerBase> Collect(TypeOfTransfer transferType, ITransferContext context)
        {
            var args = new RegisterTransferHandlerEventArgs(transferType);
            if (RegisterTransferHandlers != null)
            {
                RegisterTransferHandlers(null, args);
            }
            args.RegisteredHandlers.ForEach(h => h.TransferContext = context);
            return args.RegisteredHandlers;
        }
    }
}

namespace EPiServer.Enterprise
{
    public class TransferLog
    {
        private readonly List<string> _warnings = new List<string>();
        public IList<string> Warnings { get { return _warnings; } }
        public void Warning(string format, params object[] args) { _warnings.Add(args.Length == 0 ? format : string.Format(format, args)); }
    }

    /// <summary>A page to export, with how many levels below it go along (int.MaxValue: all).</summary>

    /// <summary>The package file: tabs, categories (each with the categories below it), page types with their properties, dynamic
    /// property definitions, the exported pages, each with its parent, and the data of the registered handlers.</summary>
    [Serializable]
    public class TransferPackage
    {
        public List<DataAbstraction.TabDefinition> Tabs = new List<DataAbstraction.TabDefinition>();
        public List<DataAbstraction.Category> Categories = new List<DataAbstraction.Category>();
        public List<PackagePageType> PageTypes = new List<PackagePageType>();
        public List<PackageDefinition> DynamicProperties = new List<PackageDefinition>();
        public List<PackagePage> Pages = new List<PackagePage>();
        public List<string> HandlerData = new List<string>();
    }

    [Serializable]
    public class PackagePage
    {
        [XmlAttribute] public Guid ParentGuid;
        public TransferPageData Page;
    }

    /// <summary>A page type of a package with its property definitions, each with its type of property.</summary>
    [Serializable]
    public class PackagePageType
    {
        public DataAbstraction.PageType PageType;
        public List<PackageDefinition> Definitions = new List<PackageDefinition>();

        internal static PackagePageType Of(DataAbstraction.PageType pageType)
        {
            var item = new PackagePageType { PageType = pageType };
            item.Definitions.AddRange(pageType.Definitions.Select(d => new PackageDefinition { Definition = d, Type = d.Type, Tab = d.Tab }));
            return item;
        }

        /// <summary>Saves the page type over the one of the same name here (or as a new one), and its definitions over those of the same name.
        /// Without a page type, the definitions are those of dynamic properties (page type 0).</summary>
        internal void Import()
        {
            if (PageType != null)
            {
                var existing = DataAbstraction.PageType.Load(PageType.Name);
                PageType.ID = existing == null ? -1 : existing.ID;
                PageType.Save();
            }
            int pageTypeID = PageType == null ? 0 : PageType.ID;
            foreach (var item in Definitions)
            {
                var type = DataAbstraction.PageDefinitionType.Load(item.Type.DataType, item.Type.TypeName, item.Type.AssemblyName);
                if (type == null)
                {
                    item.Type.ID = -1;
                    item.Type.Save();
                    type = item.Type;
                }
                var old = DataAbstraction.PageDefinition.List(pageTypeID).FirstOrDefault(d => d.Name == item.Definition.Name);
                item.Definition.ID = old == null ? -1 : old.ID;
                item.Definition.PageTypeID = pageTypeID;
                item.Definition.TypeID = type.ID;
                // A definition goes on the tab of the same name here (made when missing); without one it keeps its tab here.
                var tab = item.Tab == null ? null : DataAbstraction.TabDefinition.Load(item.Tab.Name);
                if (item.Tab != null && tab == null)
                {
                    item.Tab.ID = -1;
                    item.Tab.Save();
                    tab = item.Tab;
                }
                item.Definition.TabID = tab != null ? tab.ID : old == null ? 0 : old.TabID;
                item.Definition.Save();
            }
        }
    }

    [Serializable]
    public class PackageDefinition
    {
        public DataAbstraction.PageDefinition Definition;
        public DataAbstraction.PageDefinitionType Type;
        /// <summary>The tab the property is edited on, if any.</summary>
        public DataAbstraction.TabDefinition Tab;
    }

    /// <summary>Exports the pages below SourceRoots (with the roots) to a package.</summary>
    public class DataExporter
    {
        public static event EventHandler Exporting;
        public static event EventHandler<TransformPropertyEventArgs> ExportPropertyEvent;

        public DataExporter()
        {
            SourceRoots = new List<ExportSource>();
        }

        public List<ExportSource> SourceRoots { get; private set; }
        public Stream Stream { get; set; }

        /// <summary>The file extension of export packages.</summary>
        public const string PackageExtension = ".episerverdata";

        public void Export() { Export(Stream); }

        /// <summary>Writes out what is buffered; the caller closes Stream.</summary>
        public void Close()
        {
            if (Stream != null)
            {
                Stream.Flush();
            }
        }

        public virtual void Export(Stream stream)
        {
            if (Exporting != null)
            {
                Exporting(this, EventArgs.Empty);
            }
            var package = new TransferPackage();
            var handlers = RegisterTransferHandler.Collect(this is Mirroring.MirroringDataExporter ? TypeOfTransfer.MirroringExporting : TypeOfTransfer.Exporting, null);
            for (int r = 0; r < SourceRoots.Count; r++)
            {
                var root = SourceRoots[r];
                foreach (var link in new[] { root.PageLink }.Concat(root.RecursiveLevel == int.MaxValue ? DataFactory.Instance.GetDescendents(root.PageLink) : new PageReference[0]))
                {
                    TransferPageData page = TransferPageData.FromPage(link);
                    foreach (RawPage raw in new[] { page.RawPageData }.Concat(page.RawLanguageData))
                    {
                        foreach (RawProperty property in raw.Property)
                        {
                            RaiseExportProperty(property);
                        }
                        handlers.ForEach(h => h.PageTransfering(raw));
                    }
                    PageData exported = DataFactory.Instance.GetPage(link);
                    package.Pages.Add(new PackagePage { ParentGuid = DataFactory.Instance.GetPage(exported.ParentLink).PageGuid, Page = page });
                    if (!package.PageTypes.Any(t => t.PageType.ID == exported.PageTypeID))
                    {
                        package.PageTypes.Add(PackagePageType.Of(DataAbstraction.PageType.Load(exported.PageTypeID)));
                    }
                }
            }
            foreach (var handler in handlers)
            {
                handler.DataExporter = this;
                using (var data = new MemoryStream())
                {
                    handler.Write(data);
                    package.HandlerData.Add(Convert.ToBase64String(data.ToArray()));
                }
            }
            new XmlSerializer(typeof(TransferPackage)).Serialize(stream, package);
        }

        protected virtual void RaiseExportProperty(RawProperty property)
        {
            if (ExportPropertyEvent != null)
            {
                ExportPropertyEvent(this, new TransformPropertyEventArgs(property));
            }
        }
    }

    /// <summary>Imports a package's pages below a destination page, giving them new ids and (when
    /// asked to) new GUIDs, and maps each GUID of the package to the GUID it got here.</summary>
    public class DataImporter : ITransferContext
    {
        public static event EventHandler Imported;
        public static event EventHandler<TransformPropertyEventArgs> ImportPropertyEvent;

        public DataImporter()
        {
            LinkGuidMap = new Dictionary<Guid, Guid>();
            SourceRoots = new List<PageReference>();
            Categories = new List<DataAbstraction.Category>();
            Log = new TransferLog();
        }

        public IDictionary<Guid, Guid> LinkGuidMap { get; private set; }
        public List<PageReference> SourceRoots { get; private set; }
        public IList Categories { get; private set; }
        public TransferLog Log { get; private set; }
        public PageReference DestinationRoot { get; set; }
        public bool KeepIdentity { get; set; }
        public Stream Stream { get; set; }

        public void Import() { Import(Stream); }

        public virtual void Import(Stream stream)
        {
            var package = (TransferPackage)new XmlSerializer(typeof(TransferPackage)).Deserialize(stream);
            foreach (var tab in package.Tabs)
            {
                var existing = DataAbstraction.TabDefinition.Load(tab.Name);
                tab.ID = existing == null ? -1 : existing.ID;
                tab.Save();
            }
            ImportCategories(package.Categories, DataAbstraction.Category.GetRoot());
            package.PageTypes.ForEach(t => t.Import());
            new PackagePageType { Definitions = package.DynamicProperties }.Import();
            // Each page of the package is in the map before any is made: a handler that meets a link to
            // a page not yet made gives it its new guid there, and the page is made with that guid.
            foreach (var packagePage in package.Pages)
            {
                Guid source = new Guid(packagePage.Page.RawPageData.Property.First(p => p.Name == "PageGUID").Value);
                if (!LinkGuidMap.ContainsKey(source))
                {
                    LinkGuidMap[source] = KeepIdentity ? source : Guid.Empty;
                }
            }
            // While the import runs it is the current transfer context: the add-on then keeps a page's
            // imported blocks instead of setting the new page up as one an editor made.
            BaseLibrary.Context.Current["CurrentITransferContext"] = this;
            try
            {
                ImportPages(package);
            }
            finally
            {
                BaseLibrary.Context.Current["CurrentITransferContext"] = null;
            }
        }

        private void ImportPages(TransferPackage package)
        {
            foreach (var packagePage in package.Pages)
            {
                ImportPage(packagePage);
            }
            // The registered handlers read their data once the package's pages are here.
            var handlers = RegisterTransferHandler.Collect(this is Mirroring.MirroringDataImporter ? TypeOfTransfer.MirroringImporting : TypeOfTransfer.Importing, this);
            for (int i = 0; i < handlers.Count && i < package.HandlerData.Count; i++)
            {
                handlers[i].DataImporter = this;
                handlers[i].Read(new MemoryStream(Convert.FromBase64String(package.HandlerData[i])));
            }
            // Each handler of Imported runs in turn; one that fails (the add-on's handlers reach for the
            // CMS's own SQL Server database, which is not to be had) leaves its error in the log.
            foreach (EventHandler handler in Imported == null ? new Delegate[0] : Imported.GetInvocationList())
            {
                try
                {
                    handler(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    Log.Warning(handler.Method.DeclaringType + ": " + e.Message);
                }
            }
        }

        /// <summary>Makes each category (and those below it) under the parent unless one of its name is there, and lists it in Categories.</summary>
        private void ImportCategories(List<DataAbstraction.Category> categories, DataAbstraction.Category parent)
        {
            foreach (var category in categories)
            {
                var here = parent.Categories.FirstOrDefault(c => c.Name == category.Name);
                if (here == null)
                {
                    here = new DataAbstraction.Category(category.Name, category.Description) { Parent = parent, Available = category.Available, Selectable = category.Selectable, SortOrder = category.SortOrder };
                    here.Save();
                }
                Categories.Add(here);
                ImportCategories(category.Categories, here);
            }
        }

        private void ImportPage(PackagePage packagePage)
        {
            Guid mappedParent;
            PageReference parent = LinkGuidMap.TryGetValue(packagePage.ParentGuid, out mappedParent) && mappedParent != Guid.Empty ? Web.PermanentLinkUtility.FindPageReference(mappedParent) : DestinationRoot;
            PageReference created = null;
            foreach (RawPage raw in new[] { packagePage.Page.RawPageData }.Concat(packagePage.Page.RawLanguageData ?? new RawPage[0]))
            {
                foreach (RawProperty property in raw.Property)
                {
                    RaiseImportProperty(property);
                }
                var values = raw.Property.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
                var pageType = DataAbstraction.PageType.Load(values["PageTypeName"].Value);
                if (pageType == null)
                {
                    Log.Warning("The page type " + values["PageTypeName"].Value + " is missing; the page " + values["PageName"].Value + " was not imported.");
                    return;
                }
                Guid sourceGuid = new Guid(values["PageGUID"].Value);
                PageReference kept = KeepIdentity ? Web.PermanentLinkUtility.FindPageReference(sourceGuid) : null;
                PageData page = created == null && !PageReference.IsNullOrEmpty(kept)
                    ? DataFactory.Instance.GetPage(kept).CreateWritableClone()
                    : created == null
                    ? DataFactory.Instance.GetDefaultPageData(parent, pageType.ID, new LanguageSelector(values["PageLanguageBranch"].Value))
                    : DataFactory.Instance.CreateLanguageBranch(created, new LanguageSelector(values["PageLanguageBranch"].Value));
                foreach (RawProperty property in raw.Property.Where(p => !p.IsNull && page.Property[p.Name] != null && !IsIdentity(p.Name)))
                {
                    page.Property[property.Name].ParseToSelf(KeepIdentity ? property.Value : MapLinks(property.Value));
                }
                Guid mapped;
                page.PageGuid = KeepIdentity || created != null ? sourceGuid : LinkGuidMap.TryGetValue(sourceGuid, out mapped) ? mapped : Guid.Empty;
                created = DataFactory.Instance.Save(page, SaveAction.Publish);
                // A value of a dynamic property (one the page's type does not define) is the page's own value of it.
                foreach (RawProperty property in raw.Property.Where(p => !p.IsNull && page.Property[p.Name] == null))
                {
                    var dynamic = DataAbstraction.DynamicProperty.Load(created, property.Name);
                    if (dynamic != null)
                    {
                        dynamic.PropertyValue.ParseToSelf(KeepIdentity ? property.Value : MapLinks(property.Value));
                        dynamic.Save();
                    }
                }
                LinkGuidMap[sourceGuid] = DataFactory.Instance.GetPage(created).PageGuid;
                if (SourceRoots.Count == 0 || parent == DestinationRoot)
                {
                    SourceRoots.Add(new PageReference(created.ID));
                }
            }
        }

        /// <summary>
        /// The value with its permanent links ("/link/GUID", escaped or not) to pages of the package led
        /// to the guids those pages get here (given now to a page not made yet).
        /// </summary>
        private string MapLinks(string value)
        {
            return value == null ? null : Regex.Replace(value, "((?:/|%2F)link(?:/|%2F))([0-9a-f]{8}-?(?:[0-9a-f]{4}-?){3}[0-9a-f]{12})", m =>
            {
                Guid source = new Guid(m.Groups[2].Value), mapped;
                if (!LinkGuidMap.TryGetValue(source, out mapped))
                {
                    return m.Value;
                }
                if (mapped == Guid.Empty)
                {
                    LinkGuidMap[source] = mapped = Guid.NewGuid();
                }
                return m.Groups[1].Value + mapped.ToString("N");
            }, RegexOptions.IgnoreCase);
        }

        protected virtual void RaiseImportProperty(RawProperty property)
        {
            if (ImportPropertyEvent != null)
            {
                ImportPropertyEvent(this, new TransformPropertyEventArgs(property));
            }
        }

        private static bool IsIdentity(string name)
        {
            return new[] { "PageLink", "PageParentLink", "PageGUID", "PageTypeID", "PageWorkStatus", "PageLanguageBranch", "PageMasterLanguageBranch" }.Contains(name, StringComparer.OrdinalIgnoreCase);
        }
    }
}

namespace EPiServer.Enterprise.Util
{
    /// <summary>A page source that hands out only the pages that passed its filter.</summary>
    public class FilteredPageSource : IPageSource
    {
        private readonly ILanguageSelector _selector;

        public FilteredPageSource(string userName, string password, ILanguageSelector selector)
        {
            _selector = selector;
        }

        public PageData CurrentPage { get { return null; } }
        public PageDataCollection GetChildren(PageReference pageLink) { return DataFactory.Instance.GetChildren(pageLink, _selector); }
        public PageData GetPage(PageReference pageLink) { return DataFactory.Instance.GetPage(pageLink, _selector); }

        /// <summary>Removes from the collection the pages that are not published.</summary>
        public void Filter(PageDataCollection pages)
        {
            pages.RemoveAll(p => !p.CheckPublishedStatus(PagePublishedStatus.Published));
        }
    }
}

namespace EPiServer.Enterprise.Mirroring
{
    public enum MirrorType { All, PageAsRoot, Incremental }
    public enum MirrorLanguages { All, Specific }

    /// <summary>Runs mirroring jobs: the target of a job is a second site, which imports the package with a MirroringDataImporter.</summary>
    public static class MirroringManager
    {
        public static event EventHandler ExecutingMirror;

        /// <summary>Writes the mirroring package of the tree under root: each destination gets a content package
        /// listing the tree's pages, ExecutingMirror lets the add-on list more, and every listed page is exported.</summary>
        public static void Mirror(MirroringInfo info, PageReference root, Stream stream)
        {
            var packages = new List<ContentPackage>();
            foreach (var destination in info.GetDestinations())
            {
                var package = new ContentPackage { Id = Guid.NewGuid() };
                ClassFactory.CreateItemList<object, IItem>(destination.Id, true).Add(package);
                var items = ClassFactory.CreateItemList<object, IItem>(package.Id, true);
                var tree = Diff.TreeFactory.CreateNode(root, new Util.FilteredPageSource(null, null, LanguageSelector.MasterLanguage()), false);
                int index = 0;
                foreach (var diff in new Diff.TreeMerge { Recurse = true, IncludeRoot = true }.Merge(tree, null, info.UpdatedPagesWithDynamicProperties))
                {
                    diff.Id = Guid.NewGuid();
                    diff.Index = ++index;
                    items.Add(diff);
                }
                packages.Add(package);
            }
            Execute(info);
            var exporter = new MirroringDataExporter();
            foreach (var diff in packages.SelectMany(p => ClassFactory.CreateItemList<object, IItem>(p.Id, false)).Select(i => (Diff.TreeDiffInfo)i.Value).Where(d => d.NewNode != null))
            {
                if (!exporter.SourceRoots.Any(r => r.PageLink.ID == diff.NewNode.PageReference.ID))
                {
                    exporter.SourceRoots.Add(new ExportSource(diff.NewNode.PageReference, 0));
                }
            }
            exporter.Export(stream);
            info.Save();
        }

        public static void Execute(MirroringInfo info)
        {
            if (ExecutingMirror != null)
            {
                ExecutingMirror(info, EventArgs.Empty);
            }
        }
    }

    public class MirroringInfo
    {
        public MirroringInfo()
        {
            UpdatedPagesWithDynamicProperties = new List<Guid>();
            Destinations = new List<DestinationInfo>();
            Created = DateTime.Now;
        }

        public MirrorType Type { get; set; }
        public MirrorLanguages MirrorLanguages { get; set; }
        public string LanguageID { get; set; }
        public DateTime LastUpdate { get; set; }
        public DateTime Created { get; set; }
        public List<Guid> UpdatedPagesWithDynamicProperties { get; set; }
        public List<DestinationInfo> Destinations { get; private set; }
        public IEnumerable<DestinationInfo> GetDestinations() { return Destinations; }
        public void Save() { LastUpdate = DateTime.Now; }
    }

    public class DestinationInfo
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
    }

    public class ContentPackage : IItem
    {
        public Guid Id { get; set; }
    }

    public class MirroringDataExporter : DataExporter
    {
        public static new event EventHandler<TransformPropertyEventArgs> ExportPropertyEvent;

        protected override void RaiseExportProperty(RawProperty property)
        {
            if (ExportPropertyEvent != null)
            {
                ExportPropertyEvent(this, new TransformPropertyEventArgs(property));
            }
        }
    }

    /// <summary>Imports a mirroring package on the target: the pages keep their GUIDs, and a page already here is updated.</summary>
    public class MirroringDataImporter : DataImporter
    {
        public static new event EventHandler<TransformPropertyEventArgs> ImportPropertyEvent;

        public MirroringDataImporter()
        {
            KeepIdentity = true;
        }

        protected override void RaiseImportProperty(RawProperty property)
        {
            if (ImportPropertyEvent != null)
            {
                ImportPropertyEvent(this, new TransformPropertyEventArgs(property));
            }
        }
    }
}

namespace EPiServer.Enterprise.Diff
{
    public class TreeNodeLanguage
    {
        public string Language { get; set; }
    }

    /// <summary>A page in the tree that mirroring compares: its reference and languages.</summary>
    public class TreeNode : ICloneable
    {
        public TreeNode()
        {
            Languages = new List<TreeNodeLanguage>();
            Children = new List<TreeNode>();
        }

        public PageReference PageReference { get; set; }
        public string MasterVersionLanguage { get; set; }
        public List<TreeNodeLanguage> Languages { get; private set; }
        public List<TreeNode> Children { get; private set; }

        public object Clone()
        {
            var clone = (TreeNode)MemberwiseClone();
            clone.Languages = new List<TreeNodeLanguage>(Languages);
            clone.Children = Children.Select(c => (TreeNode)c.Clone()).ToList();
            return clone;
        }

        public override bool Equals(object obj)
        {
            var other = obj as TreeNode;
            return other != null && Equals(other.PageReference, PageReference);
        }

        public override int GetHashCode() { return PageReference == null ? 0 : PageReference.GetHashCode(); }
    }

    public class TreeDiffInfo : IItem
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public TreeNode NewNode { get; set; }
        public TreeNode OriginalNode { get; set; }
    }

    public static class TreeFactory
    {
        public static TreeNode CreateNewNode(PageReference pageLink)
        {
            return new TreeNode { PageReference = pageLink };
        }

        /// <summary>The page and, recursively unless told otherwise, the pages below it.</summary>
        public static TreeNode CreateNode(PageReference pageLink, IPageSource source, bool onlyRoot)
        {
            PageData page = source.GetPage(pageLink);
            var node = new TreeNode { PageReference = pageLink, MasterVersionLanguage = page.MasterLanguageBranch };
            node.Languages.AddRange(DataFactory.Instance.GetLanguageBranches(pageLink).Select(p => new TreeNodeLanguage { Language = p.LanguageBranch }));
            if (!onlyRoot)
            {
                node.Children.AddRange(source.GetChildren(pageLink).Select(child => CreateNode(child.PageLink, source, false)));
            }
            return node;
        }

        public static IList<TreeNode> CreateNodes(PageDataCollection pages)
        {
            return pages.Select(p => new TreeNode { PageReference = p.PageLink, MasterVersionLanguage = p.MasterLanguageBranch }).ToList();
        }
    }

    /// <summary>Finds the pages of a new tree that differ from an earlier state of it.</summary>
    public class TreeMerge
    {
        public bool Recurse { get; set; }
        public bool IncludeRoot { get; set; }
        public bool IgnoreDelete { get; set; }
        public bool IgnoreMove { get; set; }

        public TreeDiffInfo[] Merge(TreeNode newNode, TreeNode state, IList<Guid> pagesWithDynamicProperties)
        {
            var diffs = new List<TreeDiffInfo>();
            Collect(newNode, state, diffs, IncludeRoot);
            return diffs.ToArray();
        }

        public TreeDiffInfo[] IncrementalUpdate(TreeNode state, TreeNode newNode, IList<TreeNode> changed)
        {
            return changed.Select(node => new TreeDiffInfo { NewNode = node, OriginalNode = Find(state, node) }).ToArray();
        }

        private void Collect(TreeNode node, TreeNode state, List<TreeDiffInfo> diffs, bool include)
        {
            if (include)
            {
                diffs.Add(new TreeDiffInfo { NewNode = node, OriginalNode = Find(state, node) });
            }
            if (Recurse)
            {
                node.Children.ForEach(child => Collect(child, state, diffs, true));
            }
        }

        private static TreeNode Find(TreeNode state, TreeNode node)
        {
            if (state == null)
            {
                return null;
            }
            return state.Equals(node) ? state : state.Children.Select(c => Find(c, node)).FirstOrDefault(n => n != null);
        }
    }
}

namespace EPiServer.BaseLibrary
{
    public interface IItem { }

    public interface IItemList<TKey, TItem> : IEnumerable<KeyValuePair<TKey, TItem>>
    {
        void Add(TItem item);
    }

    /// <summary>Lists of items kept under an id, as the mirroring jobs keep their packages.</summary>
    public static class ClassFactory
    {
        private static readonly Dictionary<object, object> _lists = new Dictionary<object, object>();

        public static IItemList<TKey, TItem> CreateItemList<TKey, TItem>(object id, bool create)
        {
            lock (_lists)
            {
                object list;
                if (!_lists.TryGetValue(id, out list) && create)
                {
                    _lists[id] = list = new ItemList<TKey, TItem>();
                }
                return (IItemList<TKey, TItem>)list ?? new ItemList<TKey, TItem>();
            }
        }

        private class ItemList<TKey, TItem> : IItemList<TKey, TItem>
        {
            private readonly List<KeyValuePair<TKey, TItem>> _items = new List<KeyValuePair<TKey, TItem>>();
            public void Add(TItem item) { _items.Add(new KeyValuePair<TKey, TItem>(default(TKey), item)); }
            // A copy: a mirroring handler adds to the list it walks.
            public IEnumerator<KeyValuePair<TKey, TItem>> GetEnumerator() { return _items.ToList().GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }

    /// <summary>Values kept for the current request (or, outside a request, the current thread).</summary>
    public class Context
    {
        [ThreadStatic] private static Dictionary<string, object> _threadItems;

        public static Context Current { get { return new Context(); } }

        public object this[string key]
        {
            get
            {
                if (System.Web.HttpContext.Current != null)
                {
                    return System.Web.HttpContext.Current.Items[key];
                }
                object value;
                return _threadItems != null && _threadItems.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                if (System.Web.HttpContext.Current != null)
                {
                    System.Web.HttpContext.Current.Items[key] = value;
                    return;
                }
                (_threadItems ?? (_threadItems = new Dictionary<string, object>()))[key] = value;
            }
        }
    }
}

namespace EPiServer.Events
{
    public class EventNotificationEventArgs : EventArgs
    {
        public EventNotificationEventArgs(Guid raiserId, object param)
        {
            RaiserId = raiserId;
            Param = param;
        }

        public Guid RaiserId { get; private set; }
        public object Param { get; private set; }
    }

    public delegate void EventNotificationHandler(object sender, EventNotificationEventArgs e);
}

namespace EPiServer.Events.Clients
{
    /// <summary>A named event that sites of a cluster raise for each other; here there is one site.</summary>
    public class Event
    {
        private static readonly Dictionary<Guid, Event> _events = new Dictionary<Guid, Event>();

        public event EventNotificationHandler Raised;

        public static Event Get(Guid eventId)
        {
            lock (_events)
            {
                Event e;
                if (!_events.TryGetValue(eventId, out e))
                {
                    _events[eventId] = e = new Event();
                }
                return e;
            }
        }

        public void Raise(Guid raiserId, object param)
        {
            if (Raised != null)
            {
                Raised(this, new EventNotificationEventArgs(raiserId, param));
            }
        }
    }
}
