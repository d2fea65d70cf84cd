using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Enterprise;
using EPiServer.Enterprise.Mirroring;
using EPiServer.Security;
using EPiServer.Web;
using Galvinia.Extension;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.Schedule;
using Xunit;

// Export, import and mirroring of pages built of blocks, and the scheduled re-index (J16, J18), each
// site in a domain of its own (see Site). The source site holds the demo site's setup data.
public class TransferTests
{
    private static string Setup(string name) { return Path.Combine(Site.Root, "004_EPiServerDemoSite", "src", "Setup", name); }

    /// <summary>The package file in the store folder of the domain's site.</summary>
    private static string Package { get { return Path.Combine((string)AppDomain.CurrentDomain.GetData("file"), "package.xml"); } }

    /// <summary>Runs the export in a site of its own, then the import in another, with the package handed on.</summary>
    private static string[] Transfer(CrossAppDomainDelegate export, CrossAppDomainDelegate import)
    {
        string source = Site.NewStore(), target = Site.NewStore();
        string exported = Site.Run(source, export);
        File.Copy(Path.Combine(source, "package.xml"), Path.Combine(target, "package.xml"));
        return new[] { exported, Site.Run(target, import) };
    }

    private static DataImporter Import(DataImporter importer, string file, PageReference destination)
    {
        importer.DestinationRoot = destination;
        using (var stream = File.OpenRead(file)) { importer.Import(stream); }
        return importer;
    }

    /// <summary>Starts the site on the setup's page types and pages, with the start page the setup gives it.</summary>
    private static void StartSetUpSite()
    {
        Site.Start();
        // The page types name a property type of the site's own (the community category selector).
        System.Reflection.Assembly.LoadFrom(Path.Combine(Site.Root, "004_EPiServerDemoSite", "bin", "Debug", "net48", "EPiServer.DemoSite.dll"));
        Import(new DataImporter(), Setup("Overlook.PageTypes.episerverdata"), PageReference.RootPage);
        Import(new DataImporter(), Setup("Overlook.episerverdata"), PageReference.RootPage);
        EPiServer.Configuration.Settings.Instance.PageStartId = DataFactory.Instance.GetChildren(PageReference.RootPage).First(p => p.PageTypeName == "[ExtensionSys] Start page").PageLink.ID;
        EPiServer.Configuration.Settings.Instance.Save();
    }

    /// <summary>Starts the site with a page type built of blocks and the site's text and function picker block types (as the add-on's block type import makes them).</summary>
    private static void StartBlockSite()
    {
        Site.Start();
        var article = new PageType { Name = "Article", FileName = "/Templates/Article.aspx" };
        article.Save();
        new PageDefinition { PageTypeID = article.ID, Name = "ExtensionPageProperty", Type = PageTypeManager.ExtensionPageDefinitionType, DisplayEditUI = false }.Save();
        ContentFunctionTypeManager.Create("Text", "", "~/Templates/DemoSite/ComposerFunctions/Text.ascx", 10, new ContentAreaCollection());
        var picker = ContentFunctionTypeManager.Create("Function picker", "", "~/Templates/DemoSite/ComposerFunctions/FunctionPicker.ascx", 20, new ContentAreaCollection());
        var type = new PageDefinitionType { DataType = PropertyDataType.LongString, Name = "FunctionPicker", TypeName = typeof(Galvinia.Extension.SpecializedProperties.FunctionPickerProperty).FullName, AssemblyName = "Galvinia.Extension" };
        type.Save();
        new PageDefinition { PageTypeID = picker.ID, Name = "FunctionPicker", Type = type, Tab = PageTypeManager.LoadExtensionTab() }.Save();
    }

    /// <summary>A page under the parent with a text block, a global text block (when asked) and a function picker that picks the text block.</summary>
    private static PageReference MakePage(PageReference parent, bool withGlobal, out ContentFunctionReference globalBlock)
    {
        Func<string, int> type = name => ContentFunctionTypeManager.List().First(t => t.Name.EndsWith(name)).FunctionTypeID;
        PageReference page = ExtensionPageData.Create(parent, PageType.Load("Article").ID, "Export me").PageLink;
        ContentFunctionData text = ContentFunctionDataManager.CreateContentFunctionData(page, type("Text"));
        globalBlock = GlobalFunctionManager.CreateGlobalFunction(ContentFunctionDataManager.CreateContentFunctionData(page, type("Text")), "Shared welcome", "", true);
        ContentFunctionData picker = ContentFunctionDataManager.CreateContentFunctionData(page, type("Function picker"));
        ExtensionPageData structure = PageDataManager.LoadPageStruct(page);
        var area = new ContentAreaData("MainArea", "Main");
        area.ContentFunctions.Add(text);
        if (withGlobal)
        {
            area.ContentFunctions.Add(ContentFunctionData.Load(PageReference.EmptyReference, globalBlock));
        }
        area.ContentFunctions.Add(picker);
        structure.ContentAreas.Add(area);
        PageDataManager.SavePageStruct(page, structure, SaveAction.Publish);
        PageData pickerPage = DataFactory.Instance.GetPage(picker.FunctionPageLink).CreateWritableClone();
        pickerPage["FunctionPicker"] = new FunctionPickerData
        {
            PageLanguage = "en",
            PageLink = new FunctionPickerLink { Guid = DataFactory.Instance.GetPage(page).PageGuid, Link = new FunctionPickerAnchor { Text = "Export me" } },
            FunctionLink = new FunctionPickerLink { Guid = text.Guid, Link = new FunctionPickerAnchor { Text = "Text" } }
        }.Serialize();
        DataFactory.Instance.Save(pickerPage, SaveAction.Publish, AccessLevel.NoAccess);
        return page;
    }

    /// <summary>The page named "Export me": its blocks (page, parent, guid) and the picker's links, with the pages they lead to.</summary>
    private static string Describe(string log)
    {
        PageData page = DataFactory.Instance.GetDescendents(PageReference.RootPage).Select(l => DataFactory.Instance.GetPage(l)).First(p => p.PageName == "Export me");
        ExtensionPageData structure = PageDataManager.LoadPageStruct(page.PageLink);
        Func<Guid, PageData> find = guid => DataFactory.Instance.GetPage(PermanentLinkUtility.FindPageReference(guid));
        Func<PageData, string> where = p => p.PageName + " under " + DataFactory.Instance.GetPage(p.ParentLink).PageName;
        var blocks = structure.ContentAreas.SelectMany(a => a.ContentFunctions).Select(f => find(f.Guid)).ToList();
        FunctionPickerData picker = FunctionPickerData.Deserialize((string)blocks.Last()["FunctionPicker"]);
        ContentFunctionData pickerBlock = structure.ContentAreas.SelectMany(a => a.ContentFunctions).Last();
        return string.Join("\n",
            "page: " + page.PageLink.ID + " " + page.PageGuid + " under " + page.ParentLink.ID,
            "shadow: " + where(find(structure.ShadowGuid)) + " under " + DataFactory.Instance.GetPage(DataFactory.Instance.GetPage(find(structure.ShadowGuid).ParentLink).ParentLink).PageName,
            "blocks: " + string.Join("; ", blocks.Select(b => b.PageTypeName + " " + where(b) + " global=" + GlobalFunctionManager.IsGlobalFunction(b))),
            "picker page: " + picker.PageLink.Guid + " = " + find(picker.PageLink.Guid).PageName,
            "picker block: " + picker.FunctionLink.Guid + " = " + (find(picker.FunctionLink.Guid).PageLink.ID == blocks[0].PageLink.ID),
            "shown: " + (pickerBlock.Load() && pickerBlock.Property["FunctionPicker"] != null),
            "log: " + log);
    }

    private static void ExportPage()
    {
        StartBlockSite();
        PageReference page = MakePage(PageReference.StartPage, true, out ContentFunctionReference globalBlock);
        var exporter = new DataExporter();
        exporter.SourceRoots.Add(new ExportSource(page, 0));
        exporter.SourceRoots.Add(new ExportSource(new PageReference(globalBlock.ID), 0));
        using (var stream = File.Create(Package)) { exporter.Export(stream); }
        Site.Result(Describe("") + "\nroots: " + exporter.SourceRoots.Count);
    }

    private static void ImportPage()
    {
        Site.Start();
        DataImporter importer = Import(new DataImporter(), Package, PageReference.RootPage);
        Site.Result(Describe(string.Join(" | ", importer.Log.Warnings)));
    }

    private static readonly Lazy<string[]> ExportedAndImported = new Lazy<string[]>(() => Transfer(ExportPage, ImportPage));

    [Fact]
    public void APageBuiltOfBlocksExportedFromOneSiteIsImportedIntoAnEmptyStoreWithItsBlocksInTheirContainers()
    {
        string source = ExportedAndImported.Value[0], imported = ExportedAndImported.Value[1];

        // The add-on's export adds the page's shadow page with the blocks under it.
        Assert.Contains("roots: 3", source);
        Assert.Matches(@"shadow: S_\d+ under [0-9a-f-]+ under \[Content data container\]", imported);
        Assert.Matches(@"blocks: \[ExtensionSys\] Text CF__\w+ under S_\d+ global=False; \[ExtensionSys\] Text CF__\w+ under \[Global function container\] global=True; \[ExtensionSys\] Function picker CF__\w+ under S_\d+ global=False", imported);
        Assert.DoesNotContain(source.Split('\n')[0].Split(' ')[2], imported);
        // The end-of-import handlers reach for SQL Server (ImportDB, GuidTranslationUtil) and fail; the import goes on.
        Assert.Matches(@"log: Galvinia.Extension.Handlers.InitializationModule: .+ \| Galvinia.Extension.Enterprise.ImportInitializableModule: ", imported);
    }

    [Fact]
    public void TheFunctionPickersLinksLeadToTheImportedPageAndBlock()
    {
        string source = ExportedAndImported.Value[0], imported = ExportedAndImported.Value[1];
        string sourcePicker = source.Split('\n').First(l => l.StartsWith("picker page")).Split(' ')[2];

        Assert.Contains("picker page: " + imported.Split('\n')[0].Split(' ')[2] + " = Export me", imported);
        Assert.DoesNotContain(sourcePicker, imported);
        Assert.DoesNotContain(source.Split('\n').First(l => l.StartsWith("picker block")).Split(' ')[2], imported);
        Assert.Matches(@"picker block: [0-9a-f-]+ = True", imported);
        // The block's control reads its properties on the add-on's tab, where the import keeps them.
        Assert.Contains("shown: True", imported);
    }

    private static void MirrorTree()
    {
        StartBlockSite();
        PageReference page = MakePage(PageReference.StartPage, false, out _);
        ExtensionPageData.Create(page, PageType.Load("Article").ID, "Below");
        var info = new MirroringInfo();
        info.Destinations.Add(new DestinationInfo { Id = Guid.NewGuid(), Type = "PageMirroring" });
        using (var stream = File.Create(Package)) { MirroringManager.Mirror(info, page, stream); }
        Site.Result(Describe(""));
    }

    private static void ReceiveMirror()
    {
        Site.Start();
        DataImporter importer = Import(new MirroringDataImporter(), Package, PageReference.RootPage);
        Site.Result(Describe(string.Join(" | ", importer.Log.Warnings)) + "\nchildren: " + string.Join(", ", DataFactory.Instance.GetChildren(PermanentLinkUtility.FindPageReference(importer.LinkGuidMap.Keys.First())).Select(p => p.PageName)));
    }

    [Fact]
    public void APageTreeMirroredToASecondStoreKeepsItsGuidsAndItsBlocks()
    {
        string[] run = Transfer(MirrorTree, ReceiveMirror);
        string source = run[0], target = run[1];

        Assert.Equal(source.Split('\n')[0].Split(' ')[2], target.Split('\n')[0].Split(' ')[2]);
        Assert.Equal(source.Split('\n').Where(l => l.StartsWith("picker")), target.Split('\n').Where(l => l.StartsWith("picker")));
        Assert.Contains("children: Below", target);
        Assert.Matches(@"blocks: \[ExtensionSys\] Text CF__\w+ under S_\d+ global=False; ", target);
        Assert.Matches(@"shadow: S_\d+ under [0-9a-f-]+ under \[Content data container\]", target);
    }

    private static void Reindex()
    {
        StartSetUpSite();
        PageData plain = DataFactory.Instance.GetDefaultPageData(PageReference.StartPage, PageType.Load("SysRecycleBin").ID);
        plain.PageName = "Plain page";
        DataFactory.Instance.Save(plain, SaveAction.Publish, AccessLevel.NoAccess);
        ExtensionPageData.Create(PageReference.RootPage, PageType.Load("[ExtensionSys] Standard page").ID, "Outside the start page");
        var indexed = new StringWriter();
        Trace.Listeners.Add(new TextWriterTraceListener(indexed));
        string result = ExtensionIndexContent.Execute();
        Trace.Flush();
        Site.Result(result + "\n" + indexed);
    }

    [Fact]
    public void TheReindexJobIndexesTheBlockPagesUnderTheStartPageOnly()
    {
        string result = Site.Run(Site.NewStore(), Reindex);

        string[] indexed = result.Split('\n').Where(l => l.StartsWith("LazyIndexer: Indexed page")).Select(l => l.Substring(l.IndexOf(':', 20) + 2).Trim()).ToArray();
        Assert.Equal("8 pages built of blocks were indexed.", result.Split('\n')[0]);
        Assert.Equal(new[] { "About the hotel", "Sights", "The old lighthouse", "Rooms and activities", "Lake view room", "Guided hike", "Meeting room", "Contact us" }, indexed);
    }
}
