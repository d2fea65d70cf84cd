/*
 * Drives the add-on's edit screens end to end over HTTP against one installed and prepared demo
 * site, and checks two pieces of the add-on's logic in stores of their own. The EditSite fixture
 * installs the site, runs Prepare against its App_Data folder, then serves it to every test of the
 * class. The tests therefore share one site, and what one test saves can be seen by the tests that
 * run after it. Each test acts through Browser as an editor, an administrator or an anonymous
 * visitor. It reads forms and hidden page structures from the served HTML, posts them back
 * changed, and asserts on responses, redirect locations and the store file read back through
 * Store. Versions, Block and Blocks look up page ids and version links in that file, while Cf and
 * Areas build and summarise the structure XML that the on-page editor posts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.Personalization.VisitorGroups;
using VisitorGroup = Galvinia.Extension.Core.Personalization.VisitorGroup;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.Core.Personalization;
using StoredGroup = EPiServer.Personalization.VisitorGroups.VisitorGroup;
using Xunit;

// Editing pages built of blocks: the add-on's edit screens (002 Edit/*) on a site set up
// by its installer, run over HTTP by a signed-in editor as the screens' own forms post.
public class EditTests : IClassFixture<EditTests.EditSite>
{
    /// <summary>One set-up site, served for all the tests of this class.</summary>
    public sealed class EditSite : IDisposable
    {
        /// <summary>
        /// A fresh folder under the temp path for each fixture, so repeated runs never share an
        /// installed site.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        /// <summary>
        /// Set only by the second Serve call in the constructor; every Browser the tests create is
        /// pointed at it.
        /// </summary>
        public readonly string Address;
        /// <summary>
        /// Holds the second serve open for the life of the fixture; Dispose releases it.
        /// </summary>
        private readonly IDisposable _served;

        public EditSite()
        {
            // This first serve exists only to run the installer over HTTP, and it is disposed
            // before Prepare touches the store. Prepare therefore works on the files while no
            // server from this fixture holds them.
            using (Site.Serve(Folder, out string address))
            {
                var browser = new Browser(address, null);
                // The step page is fetched first so that its form fields can be posted back with
                // the finish button's name and value.
                string step1 = browser.Get("/Setup/InstallationStep1.aspx");
                browser.Post("/Setup/InstallationStep1.aspx", Browser.Form(step1, "btnFinish", "Install"));
                browser.Get("/");
            }
            // Prepare is given the site's App_Data folder and finds cms-store.xml through the
            // DataDirectory domain value. It must run after installation has written that file and
            // before the site is served again.
            Site.Run(Path.Combine(Folder, "site", "App_Data"), Prepare);
            // The site is served again only after Prepare has finished, so every test sees the
            // prepared data.
            _served = Site.Serve(Folder, out Address);
        }

        /// <summary>
        /// Reads the file anew on each access, so a test sees the store as it stands after its last
        /// request. Each of Versions, Block, Blocks and the inline queries calls it again rather
        /// than keeping an earlier copy.
        /// </summary>
        public string Store { get { return File.ReadAllText(Path.Combine(Folder, "site", "App_Data", "cms-store.xml")); } }

        public void Dispose() { _served.Dispose(); }
    }

    /// <summary>
    /// What an administrator sets before editors start: the page properties editors may change in
    /// the page properties dialog, two visitor groups, the start page's image block made global, a
    /// form with postings in the about page's form block, and the newsletter page closed to visitors.
    /// </summary>
    private static void Prepare()
    {
        Site.Start();
        // A comma-separated list: only the page name and the visible-in-menu flag are left
        // editable in the dialog, which ThePagePropertiesDialogRenamesThePage relies on.
        PageDataManager.SetAllowedBuildinProperties("PageName,PageVisibleInMenu");
        var groups = new VisitorGroupStore(DynamicDataStoreFactory.Instance);
        // WebEditors is the group that the personalization, access-rights and visitor-list tests
        // match by name.
        groups.Save(new StoredGroup { Name = "WebEditors", Notes = "Editors of the site" });
        groups.Save(new StoredGroup { Name = "Night owls", Notes = "Visitors after midnight" });
        // The start page's text and line blocks, found in the store file: other blocks hold the site's own property types, which this domain does not load.
        var pages = XDocument.Load(Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "cms-store.xml")).Root.Element("PageRecords").Elements("PageRecord").ToList();
        // Returns the id of the first page record that has any version of the given block type
        // whose name starts with "CF__4_". The trailing underscore keeps a name such as "CF__45_…"
        // from matching. First throws if no such block exists.
        Func<string, int> block = type => (int)pages.First(p => p.Element("Versions").Elements("VersionRecord").Any(v => Property(v, "PageTypeName") == "[ExtensionSys] " + type && Property(v, "PageName").StartsWith("CF__4_"))).Element("ID");
        // The true flag is passed with the name and description. "Welcome text" is the global
        // block that the palette and renaming tests look up by name.
        ContentFunctionData.Load(new ContentFunctionReference(block("Text"))).SaveAsGlobal("Welcome text", "The hotel's welcome", true);
        // "Thin line" is the name that the renaming test later tries to reuse, and that the
        // information-tab and dynamic-block tests place on pages.
        ContentFunctionData.Load(new ContentFunctionReference(block("Horizontal line"))).SaveAsGlobal("Thin line", "A line between blocks", true);
        // The category is made under the global block root. The toolbar's dialog later offers it
        // as a radio button labelled "Lake blocks", whose value the tests read.
        CategoryManager.CreateExtensionCategory("Lake blocks", "Global blocks about the lake", CategoryManager.GetGlobalBlockRootCategory());
        // A dynamic property for blocks that pages of one type show in one of their areas, as an administrator defines it in the CMS.
        new EPiServer.DataAbstraction.PageDefinition { PageTypeID = 0, Name = "DynamicBlocks", EditCaption = "Dynamic blocks", TypeID = 102 }.Save();
        // The sight page type's main area registered as a content area property, as the page type's "re-register content areas" leaves it.
        typeof(PageTypeManager).GetMethod("AddContentAreaProperty", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Invoke(null, new object[] { EPiServer.DataAbstraction.PageType.Load("[ExtensionSys] Sight page"), "MainArea", "Main" });
        // A personalization block and two text blocks for its containers, made on the sight page (7) as the palette's drop makes them.
        Func<string, int> type = name => (int)XDocument.Load(Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "cms-store.xml")).Root.Descendants("PageType").First(t => (string)t.Element("Name") == "[ExtensionSys] " + name).Element("ID");
        // Loaded from the UI project's build output before the Create calls below that make the
        // personalization and text blocks.
        System.Reflection.Assembly.LoadFrom(Path.Combine(Site.Root, "002_GalviniaExtensionUI", "bin", "Debug", "net48", "Galvinia.Extension.UI.dll"));
        // Page 7 gets one personalization block and two text blocks.
        // APersonalizationBlockShowsEachVisitorGroupItsContent finds them through Blocks(…, 7, …)
        // and uses the first personalization block and both text blocks.
        ContentFunctionData.Create(new PageReference(7), type("Personalization"));
        ContentFunctionData.Create(new PageReference(7), type("Text"));
        ContentFunctionData.Create(new PageReference(7), type("Text"));
        // A booking form with three postings, chosen in the form block of the about page (5).
        var form = new EPiServer.XForms.XForm { Id = Guid.NewGuid(), FormName = "Booking request", Document = "<input name=\"Guest\" /><input name=\"Nights\" />" };
        // Returns the Dynamic Data Store for the type, creating it only when GetStore gives null,
        // so the form and its postings can be saved on a site that has no such store yet.
        Func<Type, DynamicDataStore> store = t => DynamicDataStoreFactory.Instance.GetStore(t) ?? DynamicDataStoreFactory.Instance.CreateStore(t);
        store(form.GetType()).Save(form);
        // The first "CF__" page whose versions include the Form type. A writable clone is needed
        // because a page read through DataFactory cannot be changed in place.
        PageData formBlock = DataFactory.Instance.GetPage(new PageReference((int)pages.First(p => p.Element("Versions").Elements("VersionRecord").Any(v => Property(v, "PageTypeName") == "[ExtensionSys] Form" && Property(v, "PageName").StartsWith("CF__"))).Element("ID"))).CreateWritableClone();
        // The form block names the form by its Guid as text; the postings below use the same Guid
        // as their FormId.
        formBlock["FormSelector"] = form.Id.ToString();
        // NoAccess is passed as the required access level, so this save requires no rights from
        // the current principal.
        DataFactory.Instance.Save(formBlock, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
        // Each entry splits on '|' into a guest name, a number of nights and the posting date. The
        // postings-tab test's search depends on the first posting falling before its begin date
        // and the other two on or after it.
        foreach (var guest in new[] { "Anna|2|2026-01-10", "Bert|3|2026-02-10", "Carl|1|2026-03-10" }.Select(g => g.Split('|')))
        {
            // Every posting is tied to the form and the block page by FormId and PageGuid. Its
            // DataXml uses the Guest and Nights names of the form's two inputs, which the export
            // test reads back as "Anna 2" and "Carl 1".
            store(typeof(EPiServer.XForms.XFormData)).Save(new EPiServer.XForms.XFormData { Id = Guid.NewGuid(), FormId = form.Id, PageGuid = formBlock.PageGuid, UserName = "visitor", DatePosted = DateTime.Parse(guest[2]).AddHours(12), DataXml = "<instance><Guest>" + guest[0] + "</Guest><Nights>" + guest[1] + "</Nights></instance>" });
        }
        // The about page's Twitter search block asks for a query with quotes.
        PageData twitter = DataFactory.Instance.GetPage(new PageReference((int)pages.First(p => p.Element("Versions").Elements("VersionRecord").Any(v => Property(v, "PageTypeName") == "[ExtensionSys] Twitter search")).Element("ID"))).CreateWritableClone();
        // The apostrophe and the double quotes are what the Twitter test checks come out escaped
        // for script and encoded for the HTML attribute.
        twitter["Query"] = "Ann's \"lake\" hotel";
        DataFactory.Instance.Save(twitter, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
        // The newsletter page's (55) rights give Everyone no read, as an administrator sets them in the CMS.
        EPiServer.Security.AccessControlList closed = DataFactory.Instance.GetPage(new PageReference(55)).ACL.CreateWritableClone();
        closed.Remove("Everyone");
        new EPiServer.Security.PageAccessControlList(new PageReference(55), closed).Save();
    }

    private readonly EditSite site;
    /// <summary>
    /// Every add-on edit page the tests call, such as SaveExtensionPage.aspx or PropertyEdit.aspx,
    /// is addressed under this prefix.
    /// </summary>
    private const string UI = "/Galvinia/Plugin/Extension/UI/Edit/";

    /// <summary>
    /// xUnit passes the one EditSite instance made for the class, so all tests reach the same
    /// served site.
    /// </summary>
    public EditTests(EditSite site) { this.site = site; }

    private static string Field(string page, string name)
    {
        // Looks the field up by its full posted name in the form read from the page, for example
        // "ctl00$hiddenPageStruct" for the on-page editor's structure.
        return Browser.Form(page)[name];
    }

    private static string SubmitName(string page, string text)
    {
        // Finds the name of the submit input whose value is text. The attributes must appear in
        // the order type, name, value. For `<input type="submit" name="ctl00$MainRegion$btnSave"
        // value="Save"` with text "Save", the result is "ctl00$MainRegion$btnSave". With no match,
        // Groups[1].Value is the empty string.
        return Regex.Match(page, "<input type=\"submit\" name=\"([^\"]+)\" value=\"" + text + "\"").Groups[1].Value;
    }

    /// <summary>The block links of each area of a posted structure, as "area: type|kind|link ...".</summary>
    private static string Areas(string structure)
    {
        return Areas(XDocument.Parse(structure).Root);
    }

    private static string Areas(XElement structure)
    {
        // Only direct cf children of the top-level ca elements are listed, and the text of each
        // one's a element is used. For a MainArea holding "23|Layout|33_34" with a nested area
        // inside it, the result is "MainArea: 23|Layout|33_34"; the nested block is left out.
        // Areas are joined with "; " and blocks with a space.
        return string.Join("; ", structure.Elements("ca").Select(ca => ca.Attribute("id").Value + ": " + string.Join(" ", ca.Elements("cf").Select(cf => cf.Element("a").Value))));
    }

    /// <summary>The stored versions of a page, newest last, each with its status and its structure.</summary>
    private IEnumerable<XElement> Versions(int id)
    {
        // Single throws if no record or more than one record has the id. The version records are
        // returned in the file's order.
        return XDocument.Parse(site.Store).Root.Element("PageRecords").Elements("PageRecord").Single(p => (int)p.Element("ID") == id).Element("Versions").Elements("VersionRecord");
    }

    /// <summary>The first block page (a "CF__" page) of the block type.</summary>
    private int Block(string type)
    {
        // Returns the first record in file order with any version of the type whose name starts
        // with "CF__", so it can belong to any page, unlike Blocks. First throws if there is none.
        return (int)XDocument.Parse(site.Store).Root.Element("PageRecords").Elements("PageRecord")
            .First(p => p.Element("Versions").Elements("VersionRecord").Any(v => Property(v, "PageTypeName") == "[ExtensionSys] " + type && Property(v, "PageName").StartsWith("CF__")))
            .Element("ID");
    }

    private static string Property(XElement version, string name)
    {
        // Gives null when the version has no property of that name, because FirstOrDefault yields
        // null, the ?. operator stops there, and the explicit string cast of a null element is
        // null.
        return (string)version.Element("Properties").Elements("PropertyRecord").FirstOrDefault(p => (string)p.Attribute("Name") == name)?.Element("Value");
    }

    /// <summary>The start page in the on-page editor at its newest version that names its blocks' pages, as the version list links it.</summary>
    private string NewestStartPage(Browser browser, out string link)
    {
        // This first request loads the on-page editor for page 4 before the store is read on the
        // next line.
        browser.Get("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8");
        // Takes the last stored version of page 4 whose extension structure names no block page
        // with pid 0. For example, a newest version "4_31" whose structure still holds pid="0" is
        // skipped, and an earlier "4_30" is used.
        string version = Property(Versions(4).Last(v => !Property(v, "ExtensionPageProperty").Contains("pid=\"0\"")), "PageLink");
        link = "/Templates/DemoSite/Pages/Start.aspx?id=" + version + "&DE_VM=8";
        return browser.Get(link);
    }

    [Fact]
    public void TheToolbarSavesAMovedBlockAndPublishesIt()
    {
        var editor = new Browser(site.Address, "editor");
        string page = NewestStartPage(editor, out string newest);
        // Collects the toolbar button ids in page order: id="ctl00_ctl06_btnSave" gives "btnSave".
        // This lets the assertion fix both the set of buttons and their order.
        string toolbar = string.Join(" ", Regex.Matches(page, "id=\"ctl00_ctl06_(btn\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        XDocument structure = XDocument.Parse(Field(page, "ctl00$hiddenPageStruct"));
        // The first block of MainArea; Single throws if the structure holds no area with that id,
        // or more than one.
        XElement text = structure.Root.Elements("ca").Single(a => (string)a.Attribute("id") == "MainArea").Element("cf");
        // Removing the element first makes this a move. In LINQ to XML, adding an element that
        // still has a parent adds a copy, so without Remove the block would stay in MainArea as
        // well.
        text.Remove();
        structure.Root.Elements("ca").Single(a => (string)a.Attribute("id") == "NavigationArea").AddFirst(text);
        // The posted fields are the page's own form with the changed structure, the dirty flag set
        // to True, and the save button as the postback target.
        editor.Post(newest, Browser.Form(page, "ctl00$hiddenPageStruct", structure.ToString(), "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", "ctl00$ctl06$btnSave"));
        // The redirect after saving; the assertion expects the address of a new version of page 4
        // with an underscore version suffix.
        string saved = editor.Location;
        page = editor.Get(saved);
        string moved = Areas(Field(page, "ctl00$hiddenPageStruct"));
        // The anonymous view is taken after the save but before publishing, so that "before" and
        // "after" differ only by the publish.
        string before = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Start.aspx?id=4");
        editor.Post(saved, Browser.Form(page, "__EVENTTARGET", "ctl00$ctl06$btnSaveAndPublish"));
        string published = editor.Location;
        string after = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Start.aspx?id=4");
        string contact = "/Templates/DemoSite/Pages/Contact.aspx?id=12&DE_VM=8";
        // The contact page is saved unchanged through "Save and view"; only the redirect address
        // and the buttons of the page it leads to are checked.
        editor.Post(contact, Browser.Form(editor.Get(contact), "__EVENTTARGET", "ctl00$ctl06$btnSaveAndView"));
        string viewed = editor.Location;
        string view = editor.Get(viewed);
        editor.Post(contact, Browser.Form(editor.Get(contact), "__EVENTTARGET", "ctl00$ctl06$btnCancel"));
        string cancelled = editor.Location;

        Assert.Equal("btnSave btnSaveAndView btnSaveAndPublish btnCancel btnPageSettings", toolbar);
        Assert.Matches("Start\\.aspx\\?id=4_\\d+&.*DE_VM=8", saved);
        // Cuts the summary at NavigationArea and checks that the moved block "4|Content|28_29" now
        // comes first, ahead of the area's own "11|Content|31_32".
        Assert.StartsWith("NavigationArea: 4|Content|28_29 11|Content|31_32", moved.Substring(moved.IndexOf("NavigationArea")));
        Assert.DoesNotContain("id=\"ctl00_NavigationRegion_NavigationArea_ctl01_Header\"", before);
        Assert.Contains("Start.aspx?id=4&issaved=true", published);
        Assert.Contains("id=\"ctl00_NavigationRegion_NavigationArea_ctl01_Header\"", after);
        // Save and view shows the saved version with the publish button; cancel goes back to the page.
        Assert.Matches("Contact\\.aspx\\?id=12_\\d+&.*DE_VM=4.*&issaved=true", viewed);
        Assert.Contains("id=\"ctl00_ctl06_btnSaveAndPublish\"", view);
        Assert.DoesNotContain("id=\"ctl00_ctl06_btnSave\"", view);
        // After cancel the address has no version suffix, and DE_RND is the last parameter.
        Assert.Matches("Contact\\.aspx\\?id=12&DE_RND=\\d+$", cancelled);
    }

    [Fact]
    public void SaveExtensionPageStoresThePostedStructureAsANewVersion()
    {
        var editor = new Browser(site.Address, "editor");
        string structure = Field(editor.Get("/Templates/DemoSite/Pages/Standard.aspx?id=5&DE_VM=8"), "ctl00$hiddenPageStruct");
        XDocument posted = XDocument.Parse(structure);
        XElement rss = posted.Root.Elements("ca").Single(a => (string)a.Attribute("id") == "MainArea").Element("cf");
        rss.Remove();
        posted.Root.Elements("ca").Single(a => (string)a.Attribute("id") == "NavigationArea").Add(rss);
        int before = Versions(5).Count();
        // Posts the raw fields instead of a page form: the page id, the version id and the changed
        // structure as "pss".
        editor.Post(UI + "SaveExtensionPage.aspx", new NameValueCollection { { "pid", "5" }, { "wid", "5" }, { "pss", posted.ToString() } });
        HttpStatusCode status = editor.Status;
        // Every stored version of page 5, oldest first, summarised by Areas through the
        // pagestructure element of its ExtensionPageProperty.
        List<string> stored = Versions(5).Select(v => Areas(XDocument.Parse(Property(v, "ExtensionPageProperty")).Root.Element("pagestructure"))).ToList();

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(before + 1, stored.Count);
        // The oldest version still holds the rss block "9|Content|47_48" at the head of MainArea.
        Assert.StartsWith("NavigationArea: 27|Content|46_47; MainArea: 9|Content|47_48 24|Layout|48_49", stored[0]);
        // In the newest version the rss block is the last one in NavigationArea, and MainArea
        // keeps only the layout block.
        Assert.StartsWith("NavigationArea: 27|Content|46_47 9|Content|47_48; MainArea: 24|Layout|48_49", stored.Last());
    }

    [Fact]
    public void ABlockMadeOnThePageIsPlacedAndPublished()
    {
        var editor = new Browser(site.Address, "editor");
        const string edit = "/Templates/DemoSite/Pages/Sight.aspx?id=7&DE_VM=8";
        string page = editor.Get(edit);
        XDocument structure = XDocument.Parse(Field(page, "ctl00$hiddenPageStruct"));
        // Only the type id is used here; the list of links is thrown away.
        Blocks("Horizontal line", 4, out int line);
        // The palette's drop: the block is made on the page being edited; the structure that the toolbar posts then holds it.
        string made = editor.Post(UI + "SaveExtensionPage.aspx", new NameValueCollection { { "pid", (string)structure.Root.Attribute("pid") }, { "wid", (string)structure.Root.Attribute("wid") }, { "typeid", line.ToString() } });
        XElement block = XDocument.Parse(made).Root;
        structure.Root.Elements("ca").Single(a => (string)a.Attribute("id") == "BannerArea").Add(block);
        // The button's id attribute is turned into its posted name by replacing every underscore,
        // for example "ctl00_ctl06_btnSaveAndPublish" becomes "ctl00$ctl06$btnSaveAndPublish".
        string publish = Regex.Match(page, "id=\"(\\w+_btnSaveAndPublish)\"").Groups[1].Value.Replace('_', '$');
        editor.Post(edit, Browser.Form(page, "ctl00$hiddenPageStruct", structure.ToString(), "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", publish));
        string view = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Sight.aspx?id=7");

        // The newest version of the block page that was made is checked to be of the Horizontal
        // line type.
        Assert.Equal("[ExtensionSys] Horizontal line", Property(Versions(int.Parse((string)block.Attribute("pid"))).Last(), "PageTypeName"));
        Assert.Contains("<hr class=\"\" />", view);
    }

    [Fact]
    public void ThePagePropertiesDialogRenamesThePage()
    {
        var editor = new Browser(site.Address, "editor");
        string dialog = UI + "PagePropertyEditor.aspx?pid=12";
        string form = editor.Get(dialog);
        // The name is read before saving so the assertion can show that the dialog opened with the
        // page's installed name.
        string name = Field(form, "ctl00$MainRegion$commonPropertyForm$PageName$Value");
        // Only the name box and the Save button are changed; every other field is posted as the
        // dialog sent it.
        string done = editor.Post(dialog, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$PageName$Value", "Write to us", SubmitName(form, "Save"), "Save"));
        string page = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Contact.aspx?id=12");

        Assert.Equal("Contact us", name);
        Assert.Contains("PagePropertySaveCompleteEvent", done);
        // The dialog's response carries the new name in the completion event's data.
        Assert.Contains("PageName:\"Write to us\"", done);
        Assert.Matches("<title>\\s*Write to us", page);
    }

    [Fact]
    public void ValuesTheDialogsCannotTakeAreReportedAndNotSaved()
    {
        var editor = new Browser(site.Address, "editor");
        string block = UI + "PropertyEdit.aspx?pid=" + Block("Teaser");
        string form = editor.Get(block);
        // A date box given text that cannot be read as a date.
        string date = editor.Post(block, Browser.Form(form, "ctl00$MainRegion$advancedPropertyForm$PageStopPublish$Value", "next tuesday", SubmitName(form, "Save"), "Save"));
        // The status is stored now, because the next request changes editor.Status.
        HttpStatusCode dateStatus = editor.Status;
        string dialog = UI + "PagePropertyEditor.aspx?pid=11";
        form = editor.Get(dialog);
        // An empty name for page 11, which the dialog refuses; the title check below shows that
        // the page kept its name.
        string name = editor.Post(dialog, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$PageName$Value", "", SubmitName(form, "Save"), "Save"));
        string page = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/ConferenceProduct.aspx?id=11");

        Assert.Equal(HttpStatusCode.OK, dateStatus);
        Assert.Contains("The value next tuesday of PageStopPublish is not valid.", date);
        Assert.DoesNotContain("PropertySaveCompleteEvent", date);
        Assert.Contains("PageName is required.", name);
        Assert.DoesNotContain("PagePropertySaveCompleteEvent", name);
        Assert.Matches("<title>\\s*Meeting room", page);
    }

    [Fact]
    public void TheBlockDialogShowsTheSavedInterestsSelected()
    {
        var editor = new Browser(site.Address, "editor");
        string dialog = UI + "PropertyEdit.aspx?pid=" + Block("Interest based layout");
        string form = editor.Get(dialog);
        // Posts the single value "Sailing" for the interests list, then reopens the dialog to see
        // it selected.
        editor.Post(dialog, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$InterestSelector$Interests", "Sailing", SubmitName(form, "Save"), "Save"));

        Assert.Contains("<option selected=\"selected\" value=\"Sailing\">", editor.Get(dialog));
    }

    [Fact]
    public void TheBlockDialogSavesContentSchedulingAndNoteAndReadsThemBack()
    {
        var editor = new Browser(site.Address, "editor");
        string text = UI + "PropertyEdit.aspx?pid=" + Block("Text");
        string form = editor.Get(text);
        // The captions of the dialog's tab strip, joined with spaces, from the text after each
        // GalviniaTabStrip_Select element.
        string tabs = string.Join(" ", Regex.Matches(form, "GalviniaTabStrip_Select[^>]*>([^<]+)<").Cast<Match>().Select(m => m.Groups[1].Value));
        string saved = editor.Post(text, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$Heading$Value", "Welcome to the lake",
            "ctl00$MainRegion$advancedPropertyForm$PageStopPublish$Value", "2030-01-01T00:00:00", "ctl00$MainRegion$txtNote", "Shorter for the summer", SubmitName(form, "Save"), "Save"));
        // The on-page editor names the block's saved version in the page's structure (PropertySaveCompleteEvent) and publishes the page.
        string start = editor.Get("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8");
        // Rewrites the wid beside the Text block's pid to the WorkPageID reported by the dialog.
        // For example pid="14" wid="15" becomes pid="14" wid="22" if the save reported
        // WorkPageID:22, so the published structure points at the version the dialog saved.
        string structure = Regex.Replace(Field(start, "ctl00$hiddenPageStruct"), "pid=\"" + Block("Text") + "\" wid=\"\\d+\"", "pid=\"" + Block("Text") + "\" wid=\"" + Regex.Match(saved, "WorkPageID:(\\d+)").Groups[1].Value + "\"");
        editor.Post("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8", Browser.Form(start, "ctl00$hiddenPageStruct", structure, "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", "ctl00$ctl06$btnSaveAndPublish"));
        // Reopening the dialog shows the values as stored, which the three Field assertions
        // compare.
        string again = editor.Get(text);
        string image = editor.Get(UI + "PropertyEdit.aspx?pid=" + Block("YouTube"));
        string page = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Start.aspx?id=4");

        // editor.Status is the status of the last request, the YouTube dialog.
        Assert.Equal(HttpStatusCode.OK, editor.Status);
        Assert.Contains("Content", tabs);
        Assert.Equal("Welcome to the lake", Field(again, "ctl00$MainRegion$commonPropertyForm$Heading$Value"));
        Assert.StartsWith("2030-01-01T00:00:00", Field(again, "ctl00$MainRegion$advancedPropertyForm$PageStopPublish$Value"));
        Assert.Equal("Shorter for the summer", Field(again, "ctl00$MainRegion$txtNote").Trim());
        Assert.Contains("Welcome to the lake", page);
        // The site's own property editor: the YouTube picker's input.
        Assert.Contains("name=\"ctl00$MainRegion$commonPropertyForm$YouTubeLink$ctl00$youtubePickerSelectedUrl\"", image);
    }

    [Fact]
    public void TheImagePickerSavesTheImagePickedInAFolder()
    {
        // Both the folder and the file are made under the served site's folder before the dialog
        // is fetched, and the tree in that dialog is asserted to list Global.
        Directory.CreateDirectory(Path.Combine(site.Folder, "site", "Global"));
        // The file holds only the six characters of a GIF header.
        File.WriteAllText(Path.Combine(site.Folder, "site", "Global", "lake.gif"), "GIF89a");
        var editor = new Browser(site.Address, "editor");
        string image = UI + "PropertyEdit.aspx?pid=" + Block("Image");
        string form = editor.Get(image);
        // The picker's script fills its hidden boxes with the clicked image's name and the folder's path in the tree.
        editor.Post(image, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$ImageUrl$ctl19", "lake.gif", "ctl00$MainRegion$commonPropertyForm$ImageUrl$ctl20", "site/Global", SubmitName(form, "Save"), "Save"));
        HttpStatusCode status = editor.Status;
        string again = editor.Get(image);

        Assert.Contains(">Global</a>", form);
        Assert.Equal(HttpStatusCode.OK, status);
        // The saved value joins the folder and the file name into the site path
        // "/Global/lake.gif".
        Assert.Equal("/Global/lake.gif", Field(again, "ctl00$MainRegion$commonPropertyForm$ImageUrl$ctl06"));
    }

    [Fact]
    public void ThePaletteFeedListsBlocksGlobalBlocksAndTemplatesAndDeletesATemplate()
    {
        var admin = new Browser(site.Address, "admin");
        string start = NewestStartPage(admin, out _);
        string save = UI + "TemplatePropertyEditor.aspx?id=4&tid=4&saveastemplate=true";
        string form = admin.Get(save);
        // The template name is left empty; the check below expects no save event for this post.
        string empty = admin.Post(save, Browser.Form(form, "ctl00$MainRegion$txtTemplateName", "", "ctl00$MainRegion$oInputPageStruct", Field(start, "ctl00$hiddenPageStruct"),
            "ctl00$MainRegion$oInputPageReference", "4", SubmitName(form, "Save"), "Save"));
        // The same form is posted again with a name, which makes the template that the feed then
        // lists.
        string made = admin.Post(save, Browser.Form(form, "ctl00$MainRegion$txtTemplateName", "Short-lived", "ctl00$MainRegion$oInputPageStruct", Field(start, "ctl00$hiddenPageStruct"),
            "ctl00$MainRegion$oInputPageReference", "4", SubmitName(form, "Save"), "Save"));
        string feed = admin.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en");
        // The pid of the new template in the palette feed; the empty string if the feed does not
        // list it, which the NotEqual assertion catches.
        string template = Regex.Match(feed, "<template name=\"Short-lived\"[^>]* pid=\"(\\d+)\"").Groups[1].Value;
        // Deleting goes through the same feed page with action=DELETE, and the response is the
        // feed without the template.
        string after = admin.Get(UI + "LoadFunctionBar.aspx?action=DELETE&pageid=" + template + "&epslanguage=en");

        Assert.DoesNotContain("TemplatePropertySaveOKEvent", empty);
        Assert.Contains("TemplatePropertySaveOKEvent", made);
        Assert.Contains("name=\"Content blocks\"", feed);
        Assert.Contains("<contentfunction name=\"[ExtensionSys] Text\"", feed);
        Assert.Contains("name=\"Layout blocks\"", feed);
        // The personalization category is expected to open with the Personalization type, marked
        // IsPersonalization="1".
        Assert.Matches("name=\"Personalization blocks\"[^>]*><contentfunction name=\"\\[ExtensionSys\\] Personalization\"[^>]*IsPersonalization=\"1\"", feed);
        Assert.Matches("categorytype=\"global\"[^>]*>.*Welcome text", feed);
        Assert.Contains("categorytype=\"clipboard\"", feed);
        Assert.Contains("categorytype=\"recyclebin\"", feed);
        Assert.NotEqual("", template);
        Assert.DoesNotContain("name=\"Short-lived\"", after);
    }

    [Fact]
    public void APageSavedAsTemplateIsEditedAndANewPageIsMadeFromIt()
    {
        var admin = new Browser(site.Address, "admin");
        string start = NewestStartPage(admin, out _);
        string save = UI + "TemplatePropertyEditor.aspx?id=4&tid=4&saveastemplate=true";
        string form = admin.Get(save);
        admin.Post(save, Browser.Form(form, "ctl00$MainRegion$txtTemplateName", "Hotel page", "ctl00$MainRegion$txtTemplateDesc", "Like the start page", "ctl00$MainRegion$chkEnabled", "on",
            "ctl00$MainRegion$oInputPageStruct", Field(start, "ctl00$hiddenPageStruct"), "ctl00$MainRegion$oInputPageReference", "4", SubmitName(form, "Save"), "Save"));
        // A second save with the same name and no description or enabled box; the response must
        // carry the duplicate message and no save event.
        string twice = admin.Post(save, Browser.Form(form, "ctl00$MainRegion$txtTemplateName", "Hotel page",
            "ctl00$MainRegion$oInputPageStruct", Field(start, "ctl00$hiddenPageStruct"), "ctl00$MainRegion$oInputPageReference", "4", SubmitName(form, "Save"), "Save"));
        // Group 1 is the template's page id and group 2 its version id, taken from the first
        // "Hotel page" entry in the feed.
        Match template = Regex.Match(admin.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en"), "<template name=\"Hotel page\"[^>]* pid=\"(\\d+)\" wid=\"(\\d+)\"");
        // The version link joins the two, for example "61_62" for pid 61 and wid 62.
        string id = template.Groups[1].Value, link = id + "_" + template.Groups[2].Value;
        string edit = UI + "TemplatePropertyEditor.aspx?id=" + id + "&tid=" + link;
        form = admin.Get(edit);
        // Renaming the template publishes a new version; the next lookup reads that version's wid.
        admin.Post(edit, Browser.Form(form, "ctl00$MainRegion$txtTemplateName", "Lake page", "ctl00$MainRegion$chkEnabled", "on", SubmitName(form, "Save"), "Save"));
        // Editing publishes a new version of the template; the palette names it.
        Match edited = Regex.Match(admin.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en"), "<template name=\"Lake page\"[^>]* pid=\"(\\d+)\" wid=\"(\\d+)\"");
        string access = UI + "TemplateAccessRights.aspx?id=" + id + "&pid=" + id + "&wid=" + edited.Groups[2].Value;
        string rights = admin.Get(access);
        // The template's first block: editors may only read it and add to it; the grid's script marks the rows it posts.
        string block = admin.Post(access, Browser.Form(rights, "__EVENTTARGET", "ctl00$MainRegion$TreeViewAccess", "__EVENTARGUMENT", "sel|0_0_0"));
        // The grid's fields with the Save button's pair, ready to post.
        NameValueCollection grid = Browser.Form(block, "ctl00$MainRegion$SaveButton", "Save");
        grid.Remove("ctl00$MainRegion$ctl00_MainRegion_mal_p_3_4");
        grid.Remove("ctl00$MainRegion$ctl00_MainRegion_mal_p_3_8");
        // Every row key that contains "mal_p_" and ends in "_save" is set to "true" before the
        // grid is posted.
        foreach (string row in grid.AllKeys.Where(k => k.Contains("mal_p_") && k.EndsWith("_save")))
        {
            grid[row] = "true";
        }
        string saved = admin.Post(access, grid);
        string create = UI + "ExtensionNewPage.aspx?id=4";
        string choose = admin.Get(create);
        // Finds the postback target of the link whose text is "Lake page". In the HTML attribute
        // the single quotes around the target are encoded as &#39;, so the name runs up to the
        // next '&'.
        string button = Regex.Match(choose, "__doPostBack\\(&#39;([^&]+)&#39;[^>]*>Lake page<").Groups[1].Value;
        string made = admin.Post(create, Browser.Form(choose, "__EVENTTARGET", button));
        // The new page's address is read from the UpdateCreatedPageLink text in the response's
        // script and ends before the next single quote.
        string created = Regex.Match(made, "UpdateCreatedPageLink:([^']+)'").Groups[1].Value;
        string page = admin.Get(created + "&DE_VM=8");

        Assert.Contains("A template of that name already exists.", twice);
        Assert.DoesNotContain("TemplatePropertySaveOKEvent", twice);
        // Editing keeps the template's page id; only the version changes.
        Assert.Equal(id, edited.Groups[1].Value);
        Assert.Equal("Lake page", Field(admin.Get(UI + "TemplatePropertyEditor.aspx?id=" + id + "&tid=" + id + "_" + edited.Groups[2].Value), "ctl00$MainRegion$txtTemplateName"));
        Assert.Equal("Lake page", Field(rights, "ctl00$MainRegion$txtTemplateName"));
        // The rights page lists the template's blocks by names starting with "CF__" and the
        // template's id.
        Assert.Matches("CF__" + id + "_\\d+_\\d+", rights);
        Assert.Equal("WebEditors", Field(block, "ctl00$MainRegion$HiddenUserOrGroupName3"));
        // Browser.Form(saved) is read twice: once for the keys and once per key for its value,
        // keeping only row-3 fields that are not save markers.
        Assert.Equal("1 2", string.Join(" ", Browser.Form(saved).AllKeys.Where(k => k.Contains("mal_p_3_") && !k.EndsWith("save")).Select(k => Browser.Form(saved)[k])));
        Assert.Matches("^/Templates/DemoSite/Pages/Start\\.aspx\\?id=\\d+_\\d+", created);
        Assert.Matches("<title>\\s*Lake page", page);
        // The new page has its own copies of the template's blocks, placed in the same areas (by kind: the installer's structures name the block types by the ids of the site they were exported from).
        Func<string, string> kinds = structure => Regex.Replace(Areas(structure), "\\d+\\|(\\w+)\\|[\\d_]+", "$1");
        Assert.Equal(kinds(Field(start, "ctl00$hiddenPageStruct")), kinds(Field(page, "ctl00$hiddenPageStruct")));
        // The copy of the template's first block keeps its rights.
        string copied = (string)XDocument.Parse(Field(page, "ctl00$hiddenPageStruct")).Descendants("cf").First().Attribute("pid");
        // Single throws if the copied block has no WebEditors entry or more than one.
        Assert.Equal("Read Create", XDocument.Parse(site.Store).Root.Element("PageRecords").Elements("PageRecord").Single(r => (string)r.Element("ID") == copied)
            .Element("Acl").Elements("AceRecord").Single(a => (string)a.Element("Name") == "WebEditors").Element("Access").Value);
    }

    [Fact]
    public void ANewPageOfAPageTypeIsMadeInTheEditPanel()
    {
        var editor = new Browser(site.Address, "editor");
        string types = editor.Get(UI + "ExtensionNewPage.aspx?id=4&mode=createpage");
        // The Create link in the table row whose next cell names the Standard page type.
        // HtmlDecode turns "&amp;" in the href back into "&" so the link can be requested.
        string panel = WebUtility.HtmlDecode(Regex.Match(types, "href=\"([^\"]*EditPanel\\.aspx\\?parent=4[^\"]*)\"[^>]*>Create</a>\\s*</td>\\s*<td>\\[ExtensionSys\\] Standard page").Groups[1].Value);
        string form = editor.Get(panel);
        // The edit panel's field names carry no ctl00 prefix; a page name and a heading are given
        // and the Save button is posted.
        editor.Post(panel, Browser.Form(form, "PageName$Value", "Lake walks", "Heading$Value", "Walks along the lake", "Save", "Save"));
        string made = editor.Location;
        // The new page's id is taken from the redirect address, for example "EditPanel.aspx?id=57"
        // gives 57.
        string page = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Standard.aspx?id=" + Regex.Match(made, "id=(\\d+)").Groups[1].Value);

        Assert.Matches("EditPanel\\.aspx\\?id=\\d+$", made);
        Assert.Matches("<title>\\s*Lake walks", page);
        Assert.Contains("Walks along the lake", page);
    }

    [Fact]
    public void TheToolbarsDialogSavesABlockAsAGlobalBlockInItsCategory()
    {
        var editor = new Browser(site.Address, "editor");
        const string edit = "/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8";
        string page = editor.Get(edit);
        // The dialog's hidden fields as the on-page editor fills them: the chosen block as the structure holds it, and its page.
        string text = Blocks("Text", 4, out int type).Last();
        const string dialog = "ctl00$ctl06$globalBlockDialog$";
        // The value of the radio button labelled with the category made in Prepare, or the empty
        // string if the page offers none.
        string category = Regex.Match(page, "name=\"GlobalBlockCategory\" value=\"(\\d+)\" /> Lake blocks").Groups[1].Value;
        // The container Guid.Empty is written as an all-zero vgcid attribute, which marks no
        // visitor group container.
        XElement block = Cf(text, type, "Content", "~/Templates/DemoSite/ComposerFunctions/Text.ascx", Guid.Empty);
        // The block's guid is set to the PageGUID of its page's first stored version, in place of
        // the fresh Guid that Cf writes.
        block.SetAttributeValue("guid", Property(Versions(int.Parse(text.Split('_')[0])).First(), "PageGUID"));
        NameValueCollection fields = Browser.Form(page, dialog + "oInputPageStruct", block.ToString(),
            dialog + "oInputPageReference", "4", dialog + "txtGlobalFunctionName", "Lakeside text", dialog + "txtGlobalFunctionDesc", "Shared from the start page",
            dialog + "chkVisible", "on", "GlobalBlockCategory", category, SubmitName(page, "Save"), "Save");
        // The same fields are posted twice: the first post saves the global block and the second
        // must be refused with the duplicate message.
        editor.Post(edit, fields);
        string twice = editor.Post(edit, fields);
        string feed = editor.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en");
        // The lazy .*? stops at the first globalpid after the name, which is the new global
        // block's page.
        string used = editor.Get(UI + "PropertyEdit.aspx?pid=" + Regex.Match(feed, "name=\"Lakeside text\".*?globalpid=\"(\\d+)\"").Groups[1].Value);

        Assert.NotEqual("", category);
        Assert.Contains("A global block of that name already exists.", twice);
        Assert.Matches("name=\"Lake blocks\"[^>]*>\\s*<contentfunction name=\"Lakeside text\" [^>]*description=\"Shared from the start page\"[^>]*isVisibleInMenu=\"1\"", feed);
        Assert.Contains(">Used in pages<", used);
        Assert.Contains("No page uses this global block.", used);
    }

    /// <summary>Saves the page as a template of the name, with its structure as its on-page editor posts it, and makes a new page of it under the start page; the new page's address.</summary>
    private static string NewPageFromTemplate(Browser admin, string edit, int id, string name)
    {
        // tid is the same id as the page, with no version part; the TemplatePropertyEditor.aspx
        // form is fetched before posting so its own fields go along.
        string save = UI + "TemplatePropertyEditor.aspx?id=" + id + "&tid=" + id + "&saveastemplate=true";
        string form = admin.Get(save);
        // The structure is fetched from the given edit address at the moment of saving.
        admin.Post(save, Browser.Form(form, "ctl00$MainRegion$txtTemplateName", name, "ctl00$MainRegion$chkEnabled", "on",
            "ctl00$MainRegion$oInputPageStruct", Field(admin.Get(edit), "ctl00$hiddenPageStruct"), "ctl00$MainRegion$oInputPageReference", id.ToString(), SubmitName(form, "Save"), "Save"));
        // The new page is always made under page 4, whatever page the template came from.
        string create = UI + "ExtensionNewPage.aspx?id=4";
        string choose = admin.Get(create);
        // The name is placed into the pattern unchanged; the postback target is the link whose
        // text is the template's name.
        string made = admin.Post(create, Browser.Form(choose, "__EVENTTARGET", Regex.Match(choose, "__doPostBack\\(&#39;([^&]+)&#39;[^>]*>" + name + "<").Groups[1].Value));
        // Returns the empty string if the response carries no created-page link.
        return Regex.Match(made, "UpdateCreatedPageLink:([^']+)'").Groups[1].Value;
    }

    [Fact]
    public void ABlockMadeGlobalStaysSharedWhenItsPageIsSavedAsATemplateAndAPageIsMadeFromIt()
    {
        var editor = new Browser(site.Address, "editor");
        var admin = new Browser(site.Address, "admin");
        const string edit = "/Templates/DemoSite/Pages/Sight.aspx?id=7&DE_VM=8";
        string page = editor.Get(edit);
        // A text block dropped on the lighthouse page and published with it, then made global with the toolbar's dialog.
        XDocument dropped = XDocument.Parse(Field(page, "ctl00$hiddenPageStruct"));
        Blocks("Text", 4, out int text);
        // The drop onto page 7's current version; the response is the new text block's cf, which
        // is both added to MainArea and, below, posted to the global dialog.
        string made = editor.Post(UI + "SaveExtensionPage.aspx", new NameValueCollection { { "pid", "7" }, { "wid", (string)dropped.Root.Attribute("wid") }, { "typeid", text.ToString() } });
        dropped.Root.Elements("ca").Single(a => (string)a.Attribute("id") == "MainArea").Add(XElement.Parse(made));
        editor.Post(edit, Browser.Form(page, "ctl00$hiddenPageStruct", dropped.ToString(), "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", "ctl00$ctl06$btnSaveAndPublish"));
        page = editor.Get(edit);
        const string dialog = "ctl00$ctl06$globalBlockDialog$";
        // The dialog is given the dropped block's cf as made, page 7 as its page, and the Lake
        // blocks category read from the page just fetched.
        editor.Post(edit, Browser.Form(page, dialog + "oInputPageStruct", made, dialog + "oInputPageReference", "7", dialog + "txtGlobalFunctionName", "Lighthouse words",
            dialog + "chkVisible", "on", "GlobalBlockCategory", Regex.Match(page, "name=\"GlobalBlockCategory\" value=\"(\\d+)\" /> Lake blocks").Groups[1].Value, SubmitName(page, "Save"), "Save"));
        // The page's structure after the block was made global, as the administrator sees it; it
        // is compared with the template and the new page.
        string structure = Field(admin.Get(edit), "ctl00$hiddenPageStruct");
        string created = NewPageFromTemplate(admin, edit, 7, "Lighthouse page");
        Match template = Regex.Match(admin.Get(UI + "LoadFunctionBar.aspx?pageid=7&epslanguage=en"), "<template name=\"Lighthouse page\"[^>]* pid=\"(\\d+)\"");
        // The newest stored version of the template holds the structure that the template was
        // saved with.
        string stored = Property(Versions(int.Parse(template.Groups[1].Value)).Last(), "ExtensionPageProperty");
        string copied = Field(admin.Get(created + "&DE_VM=8"), "ctl00$hiddenPageStruct");
        string feed = editor.Get(UI + "LoadFunctionBar.aspx?pageid=7&epslanguage=en");
        // The pid of each cf in the text, in order; for `<cf index="0" … pid="20" wid="21"` it
        // yields "20".
        Func<string, IEnumerable<string>> blocks = xml => Regex.Matches(xml, "<cf [^>]*pid=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value);
        string global = Regex.Match(feed, "name=\"Lighthouse words\".*?globalpid=\"(\\d+)\"").Groups[1].Value;

        Assert.NotEqual("", global);
        // The template and the new page hold copies of the lighthouse's blocks, none of them global.
        Assert.DoesNotContain("|Global|", stored);
        Assert.DoesNotContain("|Global|", copied);
        // The new page has as many blocks as the lighthouse page, nested ones included.
        Assert.Equal(blocks(structure).Count(), blocks(copied).Count());
        // None of the new page's block pids appears in the lighthouse page, in the template, or as
        // the global block's pid, so every block was copied.
        Assert.Empty(blocks(copied).Intersect(blocks(structure).Concat(blocks(stored)).Concat(new[] { global })));
    }

    [Fact]
    public void AVisitorSeesOnlyPublishedPagesThatTheyMayRead()
    {
        var admin = new Browser(site.Address, "admin");
        var editor = new Browser(site.Address, "editor");
        var visitor = new Browser(site.Address, null);
        // A page made from a template has only a checked-out version until it is published.
        string draft = NewPageFromTemplate(admin, "/Templates/DemoSite/Pages/Standard.aspx?id=5&DE_VM=8", 5, "About page");
        // The page id is taken from the draft's address, for example "Start.aspx?id=58_59" gives
        // "58", and the public address is built for the Standard template.
        string address = "/Templates/DemoSite/Pages/Standard.aspx?id=" + Regex.Match(draft, "id=(\\d+)").Groups[1].Value;
        visitor.Get(address);
        // The anonymous request is redirected to the login page while the page has no published
        // version.
        string unpublished = visitor.Location;
        string edited = editor.Get(draft + "&DE_VM=8");
        // Publishing from the toolbar of the draft makes the page visible to the visitor on the
        // next request.
        editor.Post(draft + "&DE_VM=8", Browser.Form(edited, "__EVENTTARGET", "ctl00$ctl06$btnSaveAndPublish"));
        string published = visitor.Get(address);
        visitor.Get("/Templates/DemoSite/Pages/Newsletter.aspx?id=55");
        string closed = visitor.Location;
        string shown = editor.Get("/Templates/DemoSite/Pages/Newsletter.aspx?id=55");

        Assert.StartsWith("/Login.aspx?ReturnUrl=", unpublished);
        Assert.Matches("<title>\\s*About page", edited);
        Assert.Matches("<title>\\s*About page", published);
        Assert.StartsWith("/Login.aspx?ReturnUrl=", closed);
        Assert.Matches("<title>\\s*Summer newsletter", shown);
    }

    [Fact]
    public void AGlobalBlockIsRenamedAndANameInUseIsRefused()
    {
        var editor = new Browser(site.Address, "editor");
        string palette = editor.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en");
        // Group 1 is the edit link, and groups 2 and 3 are the global block's page and version
        // ids. The lazy .*? keeps the match at the first of each after the name.
        Match global = Regex.Match(palette, "name=\"Welcome text\".*?urlToEdit=\"([^\"]+)\".*?globalpid=\"(\\d+)\" globalwid=\"(\\d+)\"");
        string query = "?id=4&pid=" + global.Groups[2].Value + "&wid=" + global.Groups[3].Value;
        // The palette's edit link passes through the edit UI's view-mode transfer to the global block edit page.
        var admin = new Browser(site.Address, "admin");
        // The link is HTML-decoded and followed; the Location after it is the global block's edit
        // page, as the existing comment says.
        admin.Get(WebUtility.HtmlDecode(global.Groups[1].Value));
        string editPage = admin.Location;
        string opened = admin.Get(editPage);
        HttpStatusCode openedStatus = admin.Status;
        // The editor opens the same edit page and gets the refusal text.
        string refused = editor.Get(editPage);
        string dialog = UI + "GlobalFunctionPropertyEditor.aspx" + query;
        string form = editor.Get(dialog);
        string name = Field(form, "ctl00$MainRegion$txtGlobalFunctionName");
        // "Thin line" is already the name of another global block made in Prepare, so this post
        // must be refused.
        string taken = editor.Post(dialog, Browser.Form(form, "ctl00$MainRegion$txtGlobalFunctionName", "Thin line", SubmitName(form, "Save"), "Save"));
        // The form fetched before the refused post is posted again with a free name. This renames
        // "Welcome text" for the rest of the site's life.
        string renamed = editor.Post(dialog, Browser.Form(form, "ctl00$MainRegion$txtGlobalFunctionName", "Welcome words", SubmitName(form, "Save"), "Save"));
        string feed = editor.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en");

        Assert.Equal(HttpStatusCode.OK, openedStatus);
        Assert.Contains("Editing \"Welcome text\"", opened);
        Assert.Contains("btnSaveAndViewGlobalFunction", opened);
        Assert.Contains("You may not edit global blocks.", refused);
        Assert.Equal("Welcome text", name);
        Assert.Contains("A global block of that name already exists.", taken);
        Assert.DoesNotContain("GlobalFunctionPropertySaveCompleteEvent", taken);
        Assert.Contains("GlobalFunctionPropertySaveCompleteEvent", renamed);
        Assert.Contains("name=\"Welcome words\"", feed);
    }

    [Fact]
    public void AGlobalBlocksContentIsEditedOnItsEditPage()
    {
        var admin = new Browser(site.Address, "admin");
        // Matches either name because the renaming test may or may not have run before this one.
        // Group 1 is the type id, 2 the edit link, 3 and 4 the block's page and version ids.
        Match global = Regex.Match(admin.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en"), "name=\"Welcome (?:text|words)\"[^>]*typeid=\"(\\d+)\"[^>]*urlToEdit=\"([^\"]+)\".*?globalpid=\"(\\d+)\" globalwid=\"(\\d+)\"");
        admin.Get(WebUtility.HtmlDecode(global.Groups[2].Value));
        string editPage = admin.Location;
        // The block dialog of the global block on its edit page, posted with the block as the on-page editor holds it.
        string file = (string)XDocument.Parse(site.Store).Root.Descendants("PageType").Single(t => (string)t.Element("ID") == global.Groups[1].Value).Element("FileName");
        XElement block = Cf(global.Groups[3].Value + "_" + global.Groups[4].Value, int.Parse(global.Groups[1].Value), "Global", file, Guid.Empty);
        block.SetAttributeValue("guid", Property(Versions(int.Parse(global.Groups[3].Value)).First(), "PageGUID"));
        // editingglobal=true marks the dialog as editing the global block itself.
        string dialog = UI + "PropertyEdit.aspx?pid=" + global.Groups[3].Value + "&editingglobal=true";
        string form = admin.Get(dialog);
        string saved = admin.Post(dialog, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$Heading$Value", "Welcome, walkers", "ctl00$MainRegion$txtNote", "Winter hours",
            "ctl00$MainRegion$oInputFunctionStruct", block.ToString(), SubmitName(form, "Save"), "Save"));
        string note = Field(admin.Get(dialog), "ctl00$MainRegion$txtNote");
        string again = admin.Get(editPage);
        // The toolbar's visible "Save and view" saves the block that the edit page holds and shows it.
        XDocument structure = XDocument.Parse(Field(again, "hiddenPageStruct"));
        // The block is added to the first area of that structure, which is where this page holds
        // the global block.
        structure.Root.Element("ca").Add(block);
        // The postback target ends in btnSaveAndViewGlobalFunction and is read from the page's
        // __doPostBack link.
        admin.Post(editPage, Browser.Form(again, "hiddenPageStruct", structure.ToString(), "hiddenExtensionPageDirty", "True", "__EVENTTARGET", Regex.Match(again, "__doPostBack\\(&#39;([^&]*btnSaveAndViewGlobalFunction)").Groups[1].Value));
        string viewed = admin.Location;

        Assert.Contains("PropertySaveCompleteEvent", saved);
        Assert.Equal("Winter hours", note.Trim());
        Assert.Contains("Welcome, walkers", again);
        // The redirect names the saved global block by its page id.
        Assert.Contains("issaved=true&pid=" + global.Groups[3].Value, viewed);
        Assert.Contains("Welcome, walkers", admin.Get(viewed));
    }

    [Fact]
    public void TheGlobalBlocksInformationTabListsThePagesUsingIt()
    {
        var admin = new Browser(site.Address, "admin");
        string feed = admin.Get(UI + "LoadFunctionBar.aspx?pageid=4&epslanguage=en");
        // Group 1 is the type id, 2 and 3 the global block's page and version ids.
        Match global = Regex.Match(feed, "name=\"Thin line\".*?typeid=\"(\\d+)\".*?globalpid=\"(\\d+)\" globalwid=\"(\\d+)\"");
        // A separate pattern with [^>]* keeps the edit link inside the same element as the "Thin
        // line" name.
        admin.Get(WebUtility.HtmlDecode(Regex.Match(feed, "name=\"Thin line\"[^>]*urlToEdit=\"([^\"]+)\"").Groups[1].Value));
        string edit = admin.Location;
        // The information tab is read before the block is placed on any page.
        string unused = admin.Get(edit);
        // The palette's drop of the global block into the contact page's first area, published from the toolbar.
        string contact = "/Templates/DemoSite/Pages/Contact.aspx?id=12&DE_VM=8";
        string page = admin.Get(contact);
        XDocument structure = XDocument.Parse(Field(page, "ctl00$hiddenPageStruct"));
        string file = (string)XDocument.Parse(site.Store).Root.Descendants("PageType").Single(t => (string)t.Element("ID") == global.Groups[1].Value).Element("FileName");
        // The global block is added at the end of the contact page's first area, with its kind set
        // to Global.
        structure.Root.Element("ca").Add(Cf(global.Groups[2].Value + "_" + global.Groups[3].Value, int.Parse(global.Groups[1].Value), "Global", file, Guid.Empty));
        admin.Post(contact, Browser.Form(page, "ctl00$hiddenPageStruct", structure.ToString(), "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", "ctl00$ctl06$btnSaveAndPublish"));
        // The same edit page is read again after publishing, when its information tab lists the
        // contact page.
        string used = admin.Get(edit);
        string view = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Contact.aspx?id=12");

        Assert.Contains(">Information<", unused);
        Assert.Contains("No page uses this global block.", unused);
        Assert.Contains("<hr class=\"dottedLine\" />", view);
        Assert.Matches("<a href=\"[^\"]*Contact\\.aspx\\?id=12", used);
    }

    [Fact]
    public void ADynamicBlockShowsInTheChosenAreaOfPagesOfTheChosenTypeBelow()
    {
        var editor = new Browser(site.Address, "editor");
        const string dialog = "/UI/Edit/EditPanel.aspx?id=4&dynamic=true";
        string form = editor.Get(dialog);
        // The full posted name of the first select whose name ends in "$" followed by the given
        // list id.
        Func<string, string, string> select = (page, list) => Regex.Match(page, "name=\"([^\"]*\\$" + list + ")\"").Groups[1].Value;
        // The value of the option whose text equals text, with or without the "[ExtensionSys] "
        // prefix and whether or not it is selected.
        Func<string, string, string> option = (page, text) => Regex.Match(page, "<option (?:selected=\"selected\" )?value=\"([^\"]+)\">(?:\\[ExtensionSys\\] )?" + text + "</option>").Groups[1].Value;
        string typeList = select(form, "PageTypeList");
        // Choosing the page type posts back and fills the list of its areas.
        string chosen = editor.Post(dialog, Browser.Form(form, typeList, option(form, "Sight page"), "__EVENTTARGET", typeList));
        // The first real option after the "-" placeholder of the area list.
        string area = Regex.Match(chosen, "<select name=\"[^\"]*ContentAreaList\"[^>]*>\\s*<option[^>]*>-</option>\\s*<option value=\"([^\"]+)\"").Groups[1].Value;
        // The type, area, position "Top" and the "Thin line" global block are posted together with
        // Save.
        editor.Post(dialog, Browser.Form(chosen, typeList, option(form, "Sight page"), select(chosen, "ContentAreaList"), area,
            select(chosen, "GlobalFunctionPositionList"), "Top", select(chosen, "GlobalFunctionList"), option(chosen, "Thin line"), "Save", "Save"));
        string again = editor.Get(dialog);
        string sight = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Sight.aspx?id=7");
        string about = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Standard.aspx?id=5");

        Assert.NotEqual("", area);
        // Reopening the dialog shows the saved area as selected.
        Assert.Contains("<option selected=\"selected\" value=\"" + area + "\">", again);
        Assert.Contains("<hr class=\"dottedLine\" />", sight);
        // The about page uses the Standard template and shows no dotted line, so the block is
        // limited to the chosen page type.
        Assert.DoesNotContain("<hr class=\"dottedLine\" />", about);
    }

    [Fact]
    public void TheVersionsTabListsThePagesVersionsAndMarksTheOpenOne()
    {
        var editor = new Browser(site.Address, "editor");
        string page = NewestStartPage(editor, out string link);
        // The version list is embedded as XML inside a script element. Singleline lets .*? run
        // across its lines, and the lazy match stops at the first closing tag.
        XElement versions = XElement.Parse(Regex.Match(page, "<script type=\"text/xml\" id=\"VersionListVersions\">(.*?)</script>", RegexOptions.Singleline).Groups[1].Value);
        // Single throws unless exactly one version is marked current.
        string current = versions.Elements("Version").Single(v => (string)v.Element("Current") == "True").Element("Link").Value;
        string published = editor.Get(versions.Elements("Version").Single(v => (string)v.Element("Status") == "Published").Element("Link").Value);

        Assert.Matches(">Versions \\(\\d+\\)<", page);
        // Assert.Subset checks that every version link in the tab names a stored version of page
        // 4. A link containing "id=4_12&" must match a stored PageLink "4_12" turned into
        // "id=4_12&".
        Assert.Subset(new HashSet<string>(Versions(4).Select(v => "id=" + Property(v, "PageLink") + "&")), new HashSet<string>(versions.Elements("Version").Select(v => Regex.Match(v.Element("Link").Value, "id=4_\\d+&").Value)));
        // The version marked current is the one that NewestStartPage opened.
        Assert.Contains(Regex.Match(link, "id=4_\\d+").Value + "&", current);
        Assert.Equal(HttpStatusCode.OK, editor.Status);
        Assert.Contains("btnSaveAndPublish", published);
    }

    [Fact]
    public void AFunctionPickerPicksABlockOfAnotherPageAndTheReportListsIt()
    {
        var editor = new Browser(site.Address, "editor");
        string picker = editor.Get(UI + "FunctionPicker.aspx?page=4");
        string block = UI + "PropertyEdit.aspx?pid=" + Block("Function picker");
        string form = editor.Get(block);
        string image = Block("Image").ToString();
        // The posted value is "4|" followed by the image block's page id: the start page and a
        // block on it.
        editor.Post(block, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$FunctionPicker$Value", "4|" + image, SubmitName(form, "Save"), "Save"));
        string picked = Field(editor.Get(block), "ctl00$MainRegion$commonPropertyForm$FunctionPicker$Display");
        // Tags are replaced by spaces and runs of whitespace collapsed to one, so the report's
        // text can be matched as a single line.
        string report = Regex.Replace(Regex.Replace(editor.Get(UI + "Reports/FunctionPickerReport.aspx"), "<[^>]+>", " "), "\\s+", " ");
        string page = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Standard.aspx?id=5");

        // The picker shows the page's areas to choose a block from.
        Assert.Matches("BannerArea<(.|\\n)*NavigationArea<(.|\\n)*MainArea<", picker);
        Assert.Equal("Overlook [4] / [ExtensionSys] Image [" + image + "]", picked);
        // The report arrow appears as "=&gt;" because the > stays HTML-encoded after the tags are
        // removed.
        Assert.Matches("Function picker \\[\\d+_\\d+\\] =&gt; Overlook \\[4_\\d+\\]/\\[ExtensionSys\\] Image \\[" + image + "_", report);
        Assert.Contains("lighthouse", page);
    }

    [Fact]
    public void TheVisitorGroupListShowsTheGroupsOfTheStore()
    {
        // Read as the editor; the list is expected to show both groups that Prepare saved.
        string list = new Browser(site.Address, "editor").Get(UI + "Controls/Personalization/VisitorGroupList.aspx");

        Assert.Contains("<div>Night owls</div>", list);
        Assert.Contains("<div>WebEditors</div>", list);
    }

    [Fact]
    public void EditModesNeedEditRights()
    {
        string visitor = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8");
        string editor = new Browser(site.Address, "editor").Get("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=8");
        var anonymous = new Browser(site.Address, null);
        // An anonymous post straight to the save page, with a minimal structure.
        anonymous.Post(UI + "SaveExtensionPage.aspx", new NameValueCollection { { "pid", "4" }, { "wid", "4" }, { "pss", "<page />" } });

        Assert.DoesNotContain("hiddenPageStruct", visitor);
        Assert.DoesNotContain("btnSave", visitor);
        Assert.Contains("hiddenPageStruct", editor);
        // The Location is resolved against the site address, so a relative or an absolute redirect
        // both give "/Login.aspx?…".
        Assert.StartsWith("/Login.aspx?ReturnUrl=", new Uri(new Uri(site.Address), anonymous.Location).PathAndQuery);
    }

    /// <summary>The newest links ("id_wid") of the block pages of a type made for a page, and the type's id.</summary>
    private List<string> Blocks(string type, int page, out int typeId)
    {
        XElement root = XDocument.Parse(site.Store).Root;
        // The type id of the first page type with that name; First throws if there is none.
        typeId = (int)root.Descendants("PageType").First(t => (string)t.Element("Name") == "[ExtensionSys] " + type).Element("ID");
        // For each page record only its last version is checked, and the PageLink of the matching
        // ones is returned in file order. The "CF__" + page + "_" prefix means page 4 matches
        // "CF__4_…" but not "CF__45_…".
        return root.Element("PageRecords").Elements("PageRecord").Select(p => p.Element("Versions").Elements("VersionRecord").Last())
            .Where(v => Property(v, "PageTypeName") == "[ExtensionSys] " + type && Property(v, "PageName").StartsWith("CF__" + page + "_")).Select(v => Property(v, "PageLink")).ToList();
    }

    private static XElement Cf(string link, int typeId, string kind, string file, Guid container, params object[] areas)
    {
        // A link "28_29" gives pid 28 and wid 29; a link without an underscore throws on ids[1].
        string[] ids = link.Split('_');
        // The a element links the control file with the block's page id and holds
        // "typeId|kind|link". Any areas passed in, such as nested ca elements, become further
        // children.
        return new XElement("cf", new XAttribute("index", 0), new XAttribute("guid", Guid.NewGuid()), new XAttribute("vgcid", container), new XAttribute("pid", ids[0]), new XAttribute("wid", ids[1]),
            new XAttribute("remoteSite", ""), new XElement("a", new XAttribute("href", file + "?id=" + ids[0]), typeId + "|" + kind + "|" + link), areas);
    }

    [Fact]
    public void APersonalizationBlockShowsEachVisitorGroupItsContent()
    {
        var editor = new Browser(site.Address, "editor");
        var headings = new[] { "Evening tours for editors", "Welcome to the lighthouse" };
        // The two text blocks that Prepare made on page 7, and their type id.
        List<string> texts = Blocks("Text", 7, out int text);
        // The first text block gets the editors' heading and the second the default heading.
        for (int i = 0; i < 2; i++)
        {
            string dialog = UI + "PropertyEdit.aspx?pid=" + texts[i].Split('_')[0];
            string form = editor.Get(dialog);
            editor.Post(dialog, Browser.Form(form, "ctl00$MainRegion$commonPropertyForm$Heading$Value", headings[i], SubmitName(form, "Save"), "Save"));
        }
        // Read again because each dialog save adds a version, so the newest links have changed
        // since the first read.
        texts = Blocks("Text", 7, out text);
        Guid editors = Guid.NewGuid(), others = Guid.NewGuid();
        string block = UI + "PropertyEdit.aspx?pid=" + Blocks("Personalization", 7, out int personalization)[0].Split('_')[0];
        string dialogForm = editor.Get(block);
        // The full name of the hidden field that holds the containers as JSON.
        string holder = Regex.Match(dialogForm, "name=\"([^\"]*PersonalizationContainerHolder)\"").Groups[1].Value;
        // Three containers: one for WebEditors, one default with an empty group list, and a third
        // with no group list at all. The dialog is expected to drop the third, leaving two
        // ContainerID entries.
        string containers = "[{\"ContainerID\":\"" + editors + "\",\"IsDefaultContent\":false,\"VisitorGroupList\":[{\"VisitorGroupID\":\"\",\"VisitorGroupName\":\"WebEditors\"}]},"
            + "{\"ContainerID\":\"" + others + "\",\"IsDefaultContent\":true,\"VisitorGroupList\":[]},{\"ContainerID\":\"" + Guid.NewGuid() + "\",\"IsDefaultContent\":false}]";
        editor.Post(block, Browser.Form(dialogForm, holder, containers, SubmitName(dialogForm, "Save"), "Save"));
        // The PersonalizationData of the block page's newest version, the one the dialog just
        // saved.
        string stored = Property(Versions(int.Parse(Blocks("Personalization", 7, out _)[0].Split('_')[0])).Last(), "PersonalizationData");
        // The block placed in the sight page's main area, a text block in each of its containers; saved and published from the toolbar.
        string edit = "/Templates/DemoSite/Pages/Sight.aspx?id=7&DE_VM=8";
        string page = editor.Get(edit);
        XDocument structure = XDocument.Parse(Field(page, "ctl00$hiddenPageStruct"));
        const string textFile = "~/Templates/DemoSite/ComposerFunctions/Text.ascx";
        // The personalization block is put first in MainArea. Its nested PersonalizationArea holds
        // the two text blocks, and each one's vgcid is set to the Guid of the container it belongs
        // to.
        structure.Root.Elements("ca").Single(a => (string)a.Attribute("id") == "MainArea").AddFirst(Cf(Blocks("Personalization", 7, out _)[0], personalization, "Personalization",
            "~/Galvinia/Plugin/Extension/UI/Edit/Controls/Personalization/PersonalizationFunction.ascx", Guid.Empty,
            new XElement("ca", new XAttribute("desc", "Personalization"), new XAttribute("id", "PersonalizationArea"), Cf(texts[0], text, "Content", textFile, editors), Cf(texts[1], text, "Content", textFile, others))));
        string publish = Regex.Match(page, "id=\"(\\w+_btnSaveAndPublish)\"").Groups[1].Value.Replace('_', '$');
        editor.Post(edit, Browser.Form(page, "ctl00$hiddenPageStruct", structure.ToString(), "ctl00$hiddenExtensionPageDirty", "True", "__EVENTTARGET", publish));
        string published = editor.Location;
        // An anonymous visitor is shown the default container's heading.
        string visitor = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/Sight.aspx?id=7");
        // The signed-in editor is shown the WebEditors container's heading and not the default
        // one.
        string member = editor.Get("/Templates/DemoSite/Pages/Sight.aspx?id=7");

        // The dialog keeps the containers for a group or the default, and drops the empty one.
        Assert.Contains("\"VisitorGroupName\":\"WebEditors\"", stored);
        Assert.Equal(2, Regex.Matches(stored, "ContainerID").Count);
        Assert.Contains("issaved=true", published);
        Assert.Contains(headings[1], visitor);
        Assert.DoesNotContain(headings[0], visitor);
        Assert.Contains(headings[0], member);
        Assert.DoesNotContain(headings[1], member);
    }

    [Fact]
    public void TheEditPanelShowsTheAddOnsPropertyControlsAndSavesThePage()
    {
        var editor = new Browser(site.Address, "editor");
        const string panel = "/UI/Edit/EditPanel.aspx?id=10";
        string form = editor.Get(panel);
        // A block page opened in the edit panel shows the ExtensionContentFunctionProperty
        // control.
        string block = editor.Get("/UI/Edit/EditPanel.aspx?id=" + Block("Text"));
        string before = Areas(Field(editor.Get("/Templates/DemoSite/Pages/ActivityProduct.aspx?id=10&DE_VM=8"), "ctl00$hiddenPageStruct"));
        // Only the heading is changed; the page's block structure is posted back as the panel sent
        // it.
        editor.Post(panel, Browser.Form(form, "Heading$Value", "A guided hike to the falls", "Save", "Save"));
        string page = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/ActivityProduct.aspx?id=10");
        string after = Areas(Field(editor.Get("/Templates/DemoSite/Pages/ActivityProduct.aspx?id=10&DE_VM=8"), "ctl00$hiddenPageStruct"));

        // The page's blocks are edited in the on-page editor that the page property's control frames.
        Assert.Matches("<iframe src=\"[^\"]*ActivityProduct\\.aspx\\?id=10_\\d+[^\"]*DE_VM=8", form);
        Assert.Contains("name=\"ExtensionContentFunctionProperty$Value\"", block);
        Assert.Contains("A guided hike to the falls", page);
        // Version suffixes are removed before comparing, so "9|Content|47_48" becomes
        // "9|Content|47"; the blocks must keep their places and only their versions may change.
        Assert.Equal(Regex.Replace(before, "_\\d+", ""), Regex.Replace(after, "_\\d+", ""));
    }

    [Fact]
    public void AMapPlacedInAPagesTextShowsOnThePageAndReopens()
    {
        var editor = new Browser(site.Address, "editor");
        const string panel = "/UI/Edit/EditPanel.aspx?id=56";
        const string map = "EPiServer.DemoSite.DynamicContents.MapDynamicContent, EPiServer.DemoSite";
        // A postback from the dynamic content list that chooses the map type; the response holds
        // the map's settings fields.
        string chosen = editor.Post(panel, Browser.Form(editor.Get(panel), "__EVENTTARGET", "MainBody_DynamicContent", "MainBody_DynamicContent", map));
        // The height is the non-numeric "tall", which the rendered page shows as height:0px.
        editor.Post(panel, Browser.Form(chosen, "MainBody_DynamicContent", map, "MainBody_DynamicContent0$Address", "Lake Road 1", "MainBody_DynamicContent0$MapWidth", "400", "MainBody_DynamicContent0$MapHeight", "tall", "Save", "Save"));
        string page = new Browser(site.Address, null).Get("/Templates/DemoSite/Pages/OrdinaryPage.aspx?id=56");
        string reopened = editor.Get(panel);

        Assert.Contains("<p>Take the lake road.</p><div class=\"map\" style=\"width:400px;height:0px\" data-address=\"Lake Road 1\"", page);
        Assert.Equal("Lake Road 1", Field(reopened, "MainBody_DynamicContent0$Address"));
    }

    /// <summary>The page's form fields with every row of the postings grid checked.</summary>
    private static NameValueCollection Checked(string page, params string[] fields)
    {
        NameValueCollection form = Browser.Form(page, fields);
        // Each match is one table row: the tempered token (?:(?!</tr>).)* keeps the match from
        // running past "</tr>", and Singleline lets it cross line breaks. Group 1 is that row's
        // chkGridRow checkbox name.
        foreach (Match row in Regex.Matches(page, "<tr[^>]*>(?:(?!</tr>).)*name=\"([^\"]+chkGridRow)\"(?:(?!</tr>).)*</tr>", RegexOptions.Singleline))
        {
            // A checkbox is posted as "on" when checked, so this checks every row found.
            form[row.Groups[1].Value] = "on";
        }
        return form;
    }

    private static string Input(string page, string id)
    {
        // The full name of the first field whose name contains "$" followed by the id, for example
        // "BeginDate" finds "ctl00$…$BeginDate$Value".
        return Regex.Match(page, "name=\"([^\"]*\\$" + id + "[^\"]*)\"").Groups[1].Value;
    }

    [Fact]
    public void ThePostingsTabSearchesDeletesAndExportsTheFormBlocksPostings()
    {
        var editor = new Browser(site.Address, "editor");
        const string panel = "/UI/Edit/EditPanel.aspx?id=5";
        string tab = editor.Get(panel);
        // A begin date between the first of Prepare's postings and the other two, so only Bert and
        // Carl are found.
        string found = editor.Post(panel, Browser.Form(tab, Input(tab, "BeginDate"), "2026-02-01", SubmitName(tab, "Search"), "Search"));
        // The checkbox name from the row that holds Bert, kept within one row by the same tempered
        // pattern that Checked uses.
        string bert = Regex.Match(found, "<tr[^>]*>(?:(?!</tr>).)*name=\"([^\"]+chkGridRow)\"(?:(?!</tr>).)*Bert", RegexOptions.Singleline).Groups[1].Value;
        // Only Bert's row is checked before "Delete selected", so the response lists one posting.
        string left = editor.Post(panel, Browser.Form(found, bert, "on", SubmitName(found, "Delete selected"), "Delete selected"));
        // Clearing the begin date searches all postings again, which brings Anna back.
        string all = editor.Post(panel, Browser.Form(left, Input(left, "BeginDate"), "", SubmitName(left, "Search"), "Search"));
        // Every row is checked and exported; the response body is parsed as XML with one element
        // per posting.
        string file = editor.Post(panel, Checked(all, SubmitName(all, "Export as XML"), "Export as XML"));

        Assert.Contains("Booking request", tab);
        Assert.Contains("<p>2 postings</p>", found);
        Assert.Contains("Carl", found);
        Assert.DoesNotContain("Anna", found);
        Assert.Contains("<p>1 postings</p>", left);
        Assert.DoesNotContain("Bert", left);
        // Sorted so that the check does not depend on the export's order.
        Assert.Equal(new[] { "Anna 2", "Carl 1" }, XDocument.Parse(file).Root.Elements().Select(r => r.Element("Guest").Value + " " + r.Element("Nights").Value).OrderBy(r => r));
    }

    [Fact]
    public void AVisitorsPostingsOfAFormBlockAreFoundInThePostingsTab()
    {
        const string about = "/Templates/DemoSite/Pages/Standard.aspx?id=5";
        foreach (string guest in new[] { "Dora", "Emil" })
        {
            var visitor = new Browser(site.Address, null);
            string form = visitor.Get(about);
            // Each guest is sent by a fresh anonymous browser through the form block on the about
            // page.
            visitor.Post(about, Browser.Form(form, "Guest", guest, "Nights", "2", SubmitName(form, "Send"), "Send"));
        }
        var editor = new Browser(site.Address, "editor");
        const string panel = "/UI/Edit/EditPanel.aspx?id=5";
        string tab = editor.Get(panel);
        // The range runs from today to tomorrow, which holds the postings just sent.
        string found = editor.Post(panel, Browser.Form(tab, Input(tab, "BeginDate"), DateTime.Today.ToString("yyyy-MM-dd"), Input(tab, "EndDate"), DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), SubmitName(tab, "Search"), "Search"));
        // The test's postings go again, so that the other test of the tab finds its own alone.
        editor.Post(panel, Checked(found, SubmitName(found, "Delete selected"), "Delete selected"));

        Assert.Contains("<p>2 postings</p>", found);
        Assert.Contains("Dora", found);
        Assert.Contains("Emil", found);
    }

    [Fact]
    public void TheTwitterBlockWritesItsQueryEncodedIntoItsScriptOnEveryRequest()
    {
        const string about = "/Templates/DemoSite/Pages/Standard.aspx?id=5";
        var visitor = new Browser(site.Address, null);
        string page = visitor.Get(about);
        // Posting the page's own form back shows that the script is written on a postback as well
        // as on the first request.
        string postback = visitor.Post(about, Browser.Form(page));

        Assert.Contains("q: 'Ann\\u0027s \\\"lake\\\" hotel'", page);
        // In the HTML attribute the same query has its apostrophe encoded as &#39; and its quotes
        // as &quot;.
        Assert.Contains("data-query=\"Ann&#39;s &quot;lake&quot; hotel\"", page);
        Assert.Contains("getTweetData('", postback);
    }

    /// <summary>A structure of two areas, one block holding a nested area, written and read back by the add-on's serializer.</summary>
    private static void RoundTripStructure()
    {
        // Opens the store that Site.Run gives this method, which is separate from the fixture's
        // site.
        Site.Open();
        // Format slots: 0 is the block's guid, 1 its pid and wid (both the same), 2 the control
        // file name, 3 the link text, and 4 any nested content.
        const string cf = "<cf index=\"0\" guid=\"{0}\" vgcid=\"00000000-0000-0000-0000-000000000000\" pid=\"{1}\" wid=\"{1}\" remoteSite=\"\"><a href=\"~/Templates/DemoSite/ComposerFunctions/{2}.ascx?id={1}\">{3}</a>{4}</cf>";
        // MainArea holds a layout block with a nested LeftArea and one block in it; NavigationArea
        // holds one text block.
        string xml = "<page sid=\"0\" pid=\"4\" wid=\"9\" remoteSite=\"\" guid=\"" + Guid.NewGuid() + "\" shadowguid=\"" + Guid.NewGuid() + "\">"
            + "<ca desc=\"Main\" id=\"MainArea\">" + string.Format(cf, Guid.NewGuid(), 19, "Divider_50_50", "23|Layout|33_34",
                "<ca desc=\"Left\" id=\"LeftArea\">" + string.Format(cf, Guid.NewGuid(), 20, "ClubInfo", "18|Content|34_35", "") + "</ca>") + "</ca>"
            + "<ca desc=\"Navigation\" id=\"NavigationArea\">" + string.Format(cf, Guid.NewGuid(), 14, "Text", "4|Content|28_29", "") + "</ca></page>";
        ExtensionPageData read = Serializer.Deserialize<ExtensionPageData>(xml);
        string written = read.Serialize();
        // Reports the area count, the Areas summary, every cf pid in document order, and whether a
        // second read and write gives the same text. Descendants walks nested blocks too, so the
        // pids come out 19, 20, 14.
        Site.Result(read.AreaCount + " " + Areas(written) + " | " + string.Join(",", XDocument.Parse(written).Descendants("cf").Select(c => (string)c.Attribute("pid")))
            + " | " + (Serializer.Deserialize<ExtensionPageData>(written).Serialize() == written));
    }

    [Fact]
    public void APageStructureReadsBackAsItWasWritten()
    {
        // AreaCount is 2 because the nested LeftArea is not counted. Areas leaves out the nested
        // block, so its link does not appear while its pid 20 does.
        Assert.Equal("2 MainArea: 23|Layout|33_34; NavigationArea: 4|Content|28_29 | 19,20,14 | True", Site.Run(Site.NewStore(), RoundTripStructure));
    }

    /// <summary>The container that a visitor in the given roles is shown.</summary>
    private static void ChooseContainers()
    {
        var containers = new List<PersonalizationContainer>
        {
            new PersonalizationContainer { ContainerID = "owls", VisitorGroupList = new List<VisitorGroup> { new VisitorGroup { VisitorGroupName = "Night owls" } } },
            new PersonalizationContainer { ContainerID = "editors", VisitorGroupList = new List<VisitorGroup> { new VisitorGroup { VisitorGroupName = "WebEditors" } } },
            new PersonalizationContainer { ContainerID = "everyone", IsDefaultContent = true },
        };
        // Matches the containers against a principal named "x" that holds the given roles, and
        // returns the ContainerID of the container chosen.
        Func<string[], string> choose = roles => PersonalizeFunctionManager.Instance.FindMatchedContainer(containers, new VisitorGroupHelper(), new GenericPrincipal(new GenericIdentity("x"), roles)).ContainerID;
        // WebEditors alone chooses "editors"; both roles choose "owls", the first matching
        // container in the list; no roles fall to the default "everyone".
        Site.Result(choose(new[] { "WebEditors" }) + " " + choose(new[] { "Night owls", "WebEditors" }) + " " + choose(new string[0]));
    }

    [Fact]
    public void TheFirstMatchingVisitorGroupChoosesTheContainerElseTheDefault()
    {
        Assert.Equal("editors owls everyone", Site.Run(Site.NewStore(), ChooseContainers));
    }
}
