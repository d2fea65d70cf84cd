/*
 * Checks page transfer end to end in two ways. Sites serves a source site set up by its installer
 * and an empty target site. ExportAndImport edits a block on the source once per fixture, exports
 * and mirrors a page tree, imports the package on the target and caches the responses for tests
 * that read the stores' XML and rendered pages. The later tests call the exporter and importer
 * directly: Transfer runs an export delegate in one new store and an import delegate in another,
 * handing over only the package file and each run's reported text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Enterprise;
using EPiServer.Security;
using EPiServer.Web;
using Galvinia.Extension;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Xunit;

// Export, import and mirroring of pages built of blocks, and the scheduled jobs: through the
// CMS stand-in's admin pages, from a site set up by its installer to a second new site; the rules of the
// add-on's transfer handlers in sites of their own domain (see Site).
public class TransferTests : IClassFixture<TransferTests.Sites>
{
    /// <summary>A site set up by its installer and a second new one, served for the tests of this class.</summary>
    public sealed class Sites : IDisposable
    {
        /// <summary>
        /// Each site gets its own fresh temp folder, so the two stores never share a file.
        /// </summary>
        public readonly string SourceFolder = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid()), TargetFolder = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        public readonly string Source, Target;
        /// <summary>
        /// ExportAndImport fills this on first use, and all tests of the class share it, so the
        /// edit, export and imports happen once.
        /// </summary>
        public readonly Dictionary<string, string> Transferred = new Dictionary<string, string>();
        private readonly IDisposable _source, _target;

        public Sites()
        {
            // Both sites are served, but only the source site runs the installer.
            _source = Site.Serve(SourceFolder, out Source);
            _target = Site.Serve(TargetFolder, out Target);
            var browser = new Browser(Source, null);
            // Posting the first installation step's form with its finish button runs the
            // installer; the following GET follows the answer's Location.
            browser.Post("/Setup/InstallationStep1.aspx", Browser.Form(browser.Get("/Setup/InstallationStep1.aspx"), "btnFinish", "Install"));
            browser.Get(browser.Location);
        }

        public void Dispose()
        {
            _source.Dispose();
            _target.Dispose();
        }
    }

    private readonly Sites sites;

    public TransferTests(Sites sites) { this.sites = sites; }

    /// <summary>The latest version of each stored page of the site: id, guid, name, and its block structure.</summary>
    private static List<XElement> Pages(string folder)
    {
        // Reads the store file directly, so assertions see what was saved rather than what a page
        // renders.
        return XDocument.Load(Path.Combine(folder, "site", "App_Data", "cms-store.xml")).Root.Element("PageRecords").Elements("PageRecord").ToList();
    }

    private static string Property(XElement page, string name)
    {
        // The last version record is taken as the latest. A missing property gives null through
        // the null-conditional and the string cast.
        return (string)page.Element("Versions").Elements("VersionRecord").Last().Element("Properties").Elements("PropertyRecord").FirstOrDefault(p => (string)p.Attribute("Name") == name)?.Element("Value");
    }

    /// <summary>
    /// First throws when no page has the name.
    /// </summary>
    private static XElement Named(List<XElement> pages, string name) { return pages.First(p => Property(p, "PageName") == name); }

    /// <summary>
    /// On the set-up site an editor changes the lighthouse page's image block in its dialog and publishes the page
    /// with the new version, as the on-page editor does on the dialog's PropertySaveCompleteEvent; an administrator
    /// exports "Sights" with its sub-page, imports the file on the second site, and runs a mirroring job of "Sights".
    /// </summary>
    private Dictionary<string, string> ExportAndImport()
    {
        Dictionary<string, string> transferred = sites.Transferred;
        // Only the first caller does the work; later tests reuse the stored responses, whatever
        // order the tests run in.
        if (transferred.Count == 0)
        {
            var editor = new Browser(sites.Source, "editor");
            // The image file must exist in the source site's Global folder before the dialog can
            // pick it; its content is only a GIF header.
            Directory.CreateDirectory(Path.Combine(sites.SourceFolder, "site", "Global"));
            File.WriteAllText(Path.Combine(sites.SourceFolder, "site", "Global", "lake.gif"), "GIF89a");
            XElement lighthouse = Named(Pages(sites.SourceFolder), "The old lighthouse");
            // The first cf element of the page structure gives the block's page id, and the
            // pattern expects pid before wid.
            string block = Regex.Match(Property(lighthouse, "ExtensionPageProperty"), "<cf [^>]*pid=\"(\\d+)\" wid=\"(\\d+)\"").Groups[1].Value;
            string dialog = "/Galvinia/Plugin/Extension/UI/Edit/PropertyEdit.aspx?pid=" + block, form = editor.Get(dialog);
            string saved = editor.Post(dialog, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$AltText$Value", "The lighthouse at high tide",
                "ctl00$MainRegion$commonPropertyForm$ImageUrl$ctl19", "lake.gif", "ctl00$MainRegion$commonPropertyForm$ImageUrl$ctl20", "site/Global", "ctl00$MainRegion$ctl00", "Save"));
            // The save answer names the block's new work version as
            // "PageID:<block>,WorkPageID:<n>"; the page must point to that n.
            string version = Regex.Match(saved, "PageID:" + block + ",WorkPageID:(\\d+)").Groups[1].Value;
            string onPage = "/Templates/DemoSite/Pages/Sight.aspx?id=" + (string)lighthouse.Element("ID") + "&DE_VM=8", page = editor.Get(onPage);
            // Rewrites only this block's wid in the hidden page structure to the saved version, so
            // publishing the page makes the changed block its shown version.
            string structure = Regex.Replace(Browser.Form(page)["ctl00$hiddenPageStruct"], "pid=\"" + block + "\" wid=\"\\d+\"", "pid=\"" + block + "\" wid=\"" + version + "\"");
            // The dirty flag and the save-and-publish button as event target make the postback
            // publish the edited structure.
            editor.Post(onPage, Browser.Form(page, "ctl00$hiddenPageStruct", structure, "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", "ctl00$ctl06$btnSaveAndPublish"));
            var admin = new Browser(sites.Source, "admin");
            // The "Sights" id is read again from the store after the publish. The export answer is
            // the package itself, later uploaded to the target.
            transferred["package"] = admin.Post("/UI/admin/ExportData.aspx", new NameValueCollection { { "page", (string)Named(Pages(sites.SourceFolder), "Sights").Element("ID") }, { "export", "Export" } });
            // The mirroring answer is kept as a package too, and its own test imports it.
            transferred["mirroring"] = admin.Post("/UI/admin/MirroringData.aspx", new NameValueCollection { { "page", (string)Named(Pages(sites.SourceFolder), "Sights").Element("ID") }, { "mirror", "Run job" } });
            transferred["imported"] = new Browser(sites.Target, "admin").Upload("/UI/admin/ImportData.aspx", transferred["package"], "destination", "1", "import", "Import");
        }
        return transferred;
    }

    [Fact]
    public void APageTreeExportedFromTheAdminPageIsImportedOnASecondSiteWithItsChangedBlocks()
    {
        Dictionary<string, string> run = ExportAndImport();
        // The target page is found by name, since it has its own id there.
        string id = (string)Named(Pages(sites.TargetFolder), "The old lighthouse").Element("ID");
        string shown = new Browser(sites.Target, null).Get("/Templates/DemoSite/Pages/Sight.aspx?id=" + id);

        Assert.Contains("<TransferPackage", run["package"]);
        Assert.Matches("Imported:</p><ul><li><a href=\"/Templates/DemoSite/Pages/ContainerPage.aspx\\?id=\\d+\">Sights</a>", run["imported"]);
        Assert.Contains("title=\"The lighthouse at high tide\"", shown);
        // The picked folder site/Global is served as /Global.
        Assert.Contains("src=\"/Global/lake.gif\"", shown);
    }

    [Fact]
    public void AnImportedPagesStructureNamesItsNewPagesAndAViewAddsNoVersion()
    {
        ExportAndImport();
        List<XElement> pages = Pages(sites.TargetFolder);
        XElement lighthouse = Named(pages, "The old lighthouse");
        // Three anonymous views must add no versions: the count read before the views is compared
        // with a fresh read afterwards.
        for (int i = 0; i < 3; i++)
        {
            new Browser(sites.Target, null).Get("/Templates/DemoSite/Pages/Sight.aspx?id=" + (string)lighthouse.Element("ID"));
        }
        // The page property holds XML whose pagestructure element carries the page id (pid) and
        // the container page id (sid), with one cf element per block.
        XElement structure = XDocument.Parse(Property(lighthouse, "ExtensionPageProperty")).Root.Element("pagestructure");
        Func<string, XElement> page = id => pages.Single(p => (string)p.Element("ID") == id);

        // pid equals the imported page's own id, so the structure now names target pages.
        Assert.Equal((string)lighthouse.Element("ID"), (string)structure.Attribute("pid"));
        Assert.Equal("[ExtensionSys] Extension Container", Property(page((string)structure.Attribute("sid")), "PageTypeName"));
        // The blocks are checked in the order of their cf elements.
        Assert.Equal(new[] { "[ExtensionSys] Image", "[ExtensionSys] Related activities", "[ExtensionSys] Product comment" },
            structure.Descendants("cf").Select(cf => Property(page((string)cf.Attribute("pid")), "PageTypeName")));
        Assert.Equal(lighthouse.Element("Versions").Elements().Count(), Named(Pages(sites.TargetFolder), "The old lighthouse").Element("Versions").Elements().Count());
    }

    [Fact]
    public void AMirroringJobsPackageImportedOnASecondSiteKeepsTheGuidsAndTheBlocks()
    {
        string mirroring = ExportAndImport()["mirroring"];
        // The mirroring package goes to the target's mirroring page rather than the import page.
        string imported = new Browser(sites.Target, "admin").Upload("/UI/admin/MirroringData.aspx", mirroring, "destination", "1", "import", "Import");
        string guid = Property(Named(Pages(sites.SourceFolder), "The old lighthouse"), "PageGUID");
        // The mirrored page is found by the source page's guid, so mirroring must keep the guid,
        // and exactly one target page may carry it.
        XElement mirrored = Pages(sites.TargetFolder).Single(p => Property(p, "PageGUID") == guid);
        string shown = new Browser(sites.Target, null).Get("/Templates/DemoSite/Pages/Sight.aspx?id=" + (string)mirrored.Element("ID"));

        Assert.Contains(">Sights</a>", imported);
        Assert.Equal("[ExtensionSys] Sight page", Property(mirrored, "PageTypeName"));
        Assert.Contains("title=\"The lighthouse at high tide\"", shown);
    }

    [Fact]
    public void TheScheduledJobsPageRunsTheReindexAndTheVersionCleanUp()
    {
        var admin = new Browser(sites.Source, "admin");
        string jobs = admin.Get("/UI/admin/ScheduledJobs.aspx");
        // A job is run by posting its type name, and the answer reports its result.
        string reindexed = admin.Post("/UI/admin/ScheduledJobs.aspx", new NameValueCollection { { "job", "Galvinia.Extension.Schedule.ExtensionIndexContent" } });
        for (int i = 0; i < 2; i++)
        {
            // Two saves of the start page in on-page edit mode, through the plain save button with
            // the dirty flag, add versions.
            string start = admin.Get("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8");
            admin.Post("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8", Browser.Form(start, "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", "ctl00$ctl06$btnSave"));
        }
        // The expected 3 versions assume the saved start page is the one named Overlook; the
        // clean-up must then leave one.
        int before = Named(Pages(sites.SourceFolder), "Overlook").Element("Versions").Elements().Count();
        string cleaned = admin.Post("/UI/admin/ScheduledJobs.aspx", new NameValueCollection { { "job", "EPiServer.Templates.DemoSite.Plugins.CleanUpVersions" } });

        Assert.Contains(">Reindexing composer pages<", jobs);
        Assert.Contains(">Clean Up Older versions<", jobs);
        Assert.Contains("ExtensionIndexContent: 8 pages built of blocks were indexed.", reindexed);
        Assert.Contains("CleanUpVersions: Success", cleaned);
        Assert.Equal(3, before);
        Assert.Single(Named(Pages(sites.SourceFolder), "Overlook").Element("Versions").Elements());
    }

    [Fact]
    public void TheAdminPagesAreForAdministratorsAndRefuseAFileThatIsNoPackage()
    {
        var editor = new Browser(sites.Target, "editor");
        editor.Get("/UI/admin/ImportData.aspx");
        // Status gives the HTTP status of the editor's last request; admin pages answer editors
        // with 403 Forbidden.
        HttpStatusCode forEditors = editor.Status;
        // Text that is not a package is refused, and the refusal names the uploaded file.
        string refused = new Browser(sites.Target, "admin").Upload("/UI/admin/ImportData.aspx", "Dear guest, thank you for your stay.", "destination", "1", "import", "Import");

        Assert.Equal(HttpStatusCode.Forbidden, forEditors);
        Assert.Contains("package.episerverdata is not an export package", refused);
    }

    /// <summary>The package file in the store folder of the domain's site.</summary>
    private static string Package { get { return Path.Combine((string)AppDomain.CurrentDomain.GetData("file"), "package.xml"); } }

    /// <summary>Runs the export in a site of its own, then the import in another, with the package handed on.</summary>
    private static string[] Transfer(CrossAppDomainDelegate export, CrossAppDomainDelegate import)
    {
        string source = Site.NewStore(), target = Site.NewStore();
        // The export delegate writes package.xml into its store. File.Copy throws if it did not,
        // and the target's copy is what the import reads.
        string exported = Site.Run(source, export);
        File.Copy(Path.Combine(source, "package.xml"), Path.Combine(target, "package.xml"));
        // Cross-domain delegates carry no instance state, so ExportPage and ImportPage are static
        // and pass data only through the package file and the reported text.
        return new[] { exported, Site.Run(target, import) };
    }

    private static DataImporter Import(DataImporter importer, string file, PageReference destination)
    {
        // The destination must be set before Import reads the stream, and the stream is closed
        // when the import returns.
        importer.DestinationRoot = destination;
        using (var stream = File.OpenRead(file)) { importer.Import(stream); }
        return importer;
    }

    /// <summary>Starts the site with a page type built of blocks and the site's text and function picker block types (as the add-on's block type import makes them).</summary>
    private static void StartBlockSite()
    {
        Site.Start();
        var article = new PageType { Name = "Article", FileName = "/Templates/Article.aspx" };
        article.Save();
        // The page type gets the extension page property that holds its block structure, hidden
        // from the edit form.
        new PageDefinition { PageTypeID = article.ID, Name = "ExtensionPageProperty", Type = PageTypeManager.ExtensionPageDefinitionType, DisplayEditUI = false }.Save();
        ContentFunctionTypeManager.Create("Text", "", "~/Templates/DemoSite/ComposerFunctions/Text.ascx", 10, new ContentAreaCollection());
        var picker = ContentFunctionTypeManager.Create("Function picker", "", "~/Templates/DemoSite/ComposerFunctions/FunctionPicker.ascx", 20, new ContentAreaCollection());
        // The picker's property type points at the add-on's FunctionPickerProperty class by name
        // and assembly, stored as a long string.
        var type = new PageDefinitionType { DataType = PropertyDataType.LongString, Name = "FunctionPicker", TypeName = typeof(Galvinia.Extension.SpecializedProperties.FunctionPickerProperty).FullName, AssemblyName = "Galvinia.Extension" };
        type.Save();
        new PageDefinition { PageTypeID = picker.ID, Name = "FunctionPicker", Type = type, Tab = PageTypeManager.LoadExtensionTab() }.Save();
    }

    /// <summary>A page under the parent with a text block, a global text block (when asked) and a function picker that picks the text block.</summary>
    private static PageReference MakePage(PageReference parent, bool withGlobal, out ContentFunctionReference globalBlock)
    {
        // Block type names carry a prefix ("[ExtensionSys] Text" in the asserts), so a type is
        // found by the end of its name, and the first match wins.
        Func<string, int> type = name => ContentFunctionTypeManager.List().First(t => t.Name.EndsWith(name)).FunctionTypeID;
        PageReference page = ExtensionPageData.Create(parent, PageType.Load("Article").ID, "Export me").PageLink;
        ContentFunctionData text = ContentFunctionDataManager.CreateContentFunctionData(page, type("Text"));
        // The global block is made from a second text block even when withGlobal is false; only
        // the area's use of it depends on the flag.
        globalBlock = GlobalFunctionManager.CreateGlobalFunction(ContentFunctionDataManager.CreateContentFunctionData(page, type("Text")), "Shared welcome", "", true);
        ContentFunctionData picker = ContentFunctionDataManager.CreateContentFunctionData(page, type("Function picker"));
        ExtensionPageData structure = PageDataManager.LoadPageStruct(page);
        // The area holds text, then the global block if asked, then the picker. Describe relies on
        // the plain text block first and the picker last.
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
        // The picker links to the page and to the plain text block by guid, so an import must
        // rewrite both guids for the links to reach the imported copies.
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
        // The first page named "Export me" among all descendants of the root is taken; First
        // throws if there is none.
        PageData page = DataFactory.Instance.GetDescendents(PageReference.RootPage).Select(l => DataFactory.Instance.GetPage(l)).First(p => p.PageName == "Export me");
        ExtensionPageData structure = PageDataManager.LoadPageStruct(page.PageLink);
        Func<Guid, PageData> find = guid => DataFactory.Instance.GetPage(PermanentLinkUtility.FindPageReference(guid));
        Func<PageData, string> where = p => p.PageName + " under " + DataFactory.Instance.GetPage(p.ParentLink).PageName;
        // Blocks are listed in area order, so blocks[0] is the plain text block and the last is
        // the picker.
        var blocks = structure.ContentAreas.SelectMany(a => a.ContentFunctions).Select(f => find(f.Guid)).ToList();
        FunctionPickerData picker = FunctionPickerData.Deserialize((string)blocks.Last()["FunctionPicker"]);
        ContentFunctionData pickerBlock = structure.ContentAreas.SelectMany(a => a.ContentFunctions).Last();
        // Tests split these lines by spaces. In "page: 12 <guid> under 4" the third token is the
        // page's guid, and in both picker lines the third token is the linked guid.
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
        // The global block's id is used as a page reference, so its page is exported as a second
        // root.
        exporter.SourceRoots.Add(new ExportSource(new PageReference(globalBlock.ID), 0));
        using (var stream = File.Create(Package)) { exporter.Export(stream); }
        // The root count is read after the export, so roots the exporter adds itself are counted.
        Site.Result(Describe("") + "\nroots: " + exporter.SourceRoots.Count);
    }

    private static void ImportPage()
    {
        Site.Start();
        DataImporter importer = Import(new DataImporter(), Package, PageReference.RootPage);
        // Warnings are joined with " | ", so a log without that separator holds a single warning.
        Site.Result(Describe(string.Join(" | ", importer.Log.Warnings)));
    }

    /// <summary>
    /// Lazy runs the two application domains once, on first use, even when both tests ask for the
    /// result at once.
    /// </summary>
    private static readonly Lazy<string[]> ExportedAndImported = new Lazy<string[]>(() => Transfer(ExportPage, ImportPage));

    [Fact]
    public void APageBuiltOfBlocksExportedFromOneSiteIsImportedIntoAnEmptyStoreWithItsBlocksInTheirContainers()
    {
        string source = ExportedAndImported.Value[0], imported = ExportedAndImported.Value[1];

        // The add-on's export adds the page's shadow page with the blocks under it.
        Assert.Contains("roots: 3", source);
        // The shadow page is named S_ and a number, and its parent has a guid as its name.
        Assert.Matches(@"shadow: S_\d+ under [0-9a-f-]+ under \[Content data container\]", imported);
        Assert.Matches(@"blocks: \[ExtensionSys\] Text CF__\w+ under S_\d+ global=False; \[ExtensionSys\] Text CF__\w+ under \[Global function container\] global=True; \[ExtensionSys\] Function picker CF__\w+ under S_\d+ global=False", imported);
        // The third token of the source's first line is the page's guid; its absence means the
        // import gave the page a new guid.
        Assert.DoesNotContain(source.Split('\n')[0].Split(' ')[2], imported);
        // The end-of-import handler that reaches for SQL Server (GuidTranslationUtil) fails; the import goes on.
        Assert.Matches(@"log: Galvinia.Extension.Enterprise.ImportInitializableModule: [^|]+$", imported);
    }

    [Fact]
    public void TheFunctionPickersLinksLeadToTheImportedPageAndBlock()
    {
        string source = ExportedAndImported.Value[0], imported = ExportedAndImported.Value[1];
        string sourcePicker = source.Split('\n').First(l => l.StartsWith("picker page")).Split(' ')[2];

        // The picker's page link must hold the imported page's guid and lead to "Export me".
        Assert.Contains("picker page: " + imported.Split('\n')[0].Split(' ')[2] + " = Export me", imported);
        Assert.DoesNotContain(sourcePicker, imported);
        // Neither guid the picker held on the source remains, so both links were rewritten.
        Assert.DoesNotContain(source.Split('\n').First(l => l.StartsWith("picker block")).Split(' ')[2], imported);
        Assert.Matches(@"picker block: [0-9a-f-]+ = True", imported);
        // The block's control reads its properties on the add-on's tab, where the import keeps them.
        Assert.Contains("shown: True", imported);
    }
}
