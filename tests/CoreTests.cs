/*
 * Exercises the add-on's core through three xUnit facts, each of which runs a private scenario
 * method with Site.Run against a store folder and asserts on the newline-joined text the scenario
 * passes to Site.Result. The start-up fact starts the same site twice and compares two
 * descriptions of what start-up created. The structure fact saves a page holding an area and a
 * block, then reloads it to check shadow pages, visibility and the edit link. The licence fact
 * records ten successive licence checks.
 */
using System;
using System.IO;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.License;
using Xunit;

// The add-on core (001) on the CMS stand-in, each test on a site of its own (see Site).
public class CoreTests
{
    /// <summary>
    /// Reports everything start-up is expected to create, one line per item, so that two runs can
    /// be compared as whole strings.
    /// </summary>
    private static void Describe()
    {
        Site.Open();
        var setting = SettingFactory.Instance.Setting;
        Site.Result(string.Join("\n",
            "categories: " + string.Join(", ", Category.GetRoot().GetList().Select(c => c.Name)),
            "container page type: " + (PageType.Load("[ExtensionSys] Extension Container") != null),
            "settings: " + setting.IsPersonalizationDataImported + " " + setting.IsComposerAdminsConfigured + " " + setting.IsDefaultAccessRightConfigured,
            "admin groups: " + string.Join(", ", DefaultAccessManager.LoadDefaultExtensionAdminGroups()),
            "default access: " + string.Join(", ", ManageAccessHandler.LoadDefaultAccessFunctionType().Values.Select(e => e.Name + "=" + e.Access))));
    }

    [Fact]
    public void TheSitesStartUpMakesTheAddOnsCategoriesGroupsAccessAndSettingsOnceOnly()
    {
        string site = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        string store = Path.Combine(site, "site", "App_Data");
        // Serving and disposing the site runs its start-up against the store. The second serve
        // below repeats this on the same folder, so anything created twice would change the
        // description.
        using (Site.Serve(site, out _)) { }
        string first = Site.Run(store, Describe);
        using (Site.Serve(site, out _)) { }
        string second = Site.Run(store, Describe);

        Assert.Contains("categories: [Extension Category], [Composer Layout and Content Block Categories], [Composer Global Block Categories]", first);
        Assert.Contains("container page type: True", first);
        Assert.Contains("settings: True True True", first);
        Assert.Contains("admin groups: Administrators", first);
        Assert.Contains("default access: Administrators=Read, Create, Edit, Delete", first);
        Assert.Contains("Everyone=Read", first);
        // Equal text after the second start shows that start-up found its earlier work and added
        // no duplicates.
        Assert.Equal(first, second);
    }

    private static void SaveAndLoadStructure()
    {
        Site.Start();
        var pageType = new PageType { Name = "Article", FileName = "/Templates/Article.aspx" };
        pageType.Save();
        // Article gets a hidden property of the add-on's page-definition type before any structure
        // is created from it.
        new PageDefinition { PageTypeID = pageType.ID, Name = "ExtensionPageProperty", Type = PageTypeManager.ExtensionPageDefinitionType, DisplayEditUI = false }.Save();
        var blockType = ContentFunctionTypeManager.Create("Text", "A text block", "~/Blocks/Text.ascx", 10, new ContentAreaCollection());

        var structure = ExtensionPageData.Create(PageReference.RootPage, pageType.ID, "Home");
        PageReference pageLink = structure.PageLink;
        ContentFunctionData block = ContentFunctionDataManager.CreateContentFunctionData(pageLink, blockType.ID);
        var area = new ContentAreaData("MainArea", "Main area");
        area.ContentFunctions.Add(block);
        // The area is added to a freshly loaded structure and then saved, and the loads below read
        // it back from storage.
        structure = PageDataManager.LoadPageStruct(pageLink);
        structure.ContentAreas.Add(area);
        PageDataManager.SavePageStruct(pageLink, structure);

        ExtensionPageData loaded = PageDataManager.LoadPageStruct(pageLink);
        ContentAreaData loadedArea = loaded.GetContentAreaById("MainArea");
        ContentFunctionData loadedBlock = loadedArea.ContentFunctions.Single();
        // The shadow page is looked up by its ID to check that the block's page sits under it and
        // that it counts as a container page.
        PageData shadow = DataFactory.Instance.GetPage(new PageReference(loaded.ShadowPageID));
        Site.Result(string.Join("\n",
            "area: " + loadedArea.ID + " / " + loadedArea.Description,
            "block type: " + (loadedBlock.FunctionTypeID == blockType.ID),
            "block page: " + loadedBlock.FunctionPageLink.ID + " under shadow " + DataFactory.Instance.GetPage(loadedBlock.FunctionPageLink).ParentLink.ID + " = " + loaded.ShadowPageID,
            "shadow: " + shadow.PageName + " in a container: " + PageDataManager.IsContainerPage(shadow),
            "shown to visitors: " + loadedBlock.AccessFilter(ExtensionGeneric.ViewMode.ExtensionNormalMode),
            "link: " + PageDataManager.BuildExtensionPageLink(DataFactory.Instance.GetPage(pageLink), ExtensionGeneric.ViewMode.ExtensionEditMode, "")));
    }

    [Fact]
    public void APageStructureWithABlockIsSavedAndLoadedBack()
    {
        string result = Site.Run(Site.NewStore(), SaveAndLoadStructure);

        Assert.Contains("area: MainArea / Main area", result);
        Assert.Contains("block type: True", result);
        // The back-reference \1 requires the block page's parent ID to equal the structure's
        // shadow page ID, as in "block page: 12 under shadow 11 = 11".
        Assert.Matches(@"block page: \d+ under shadow (\d+) = \1", result);
        Assert.Contains("in a container: True", result);
        Assert.Contains("shown to visitors: True", result);
        // The link must end with DE_LNK repeating the id value, for example id=5_7 with
        // DE_LNK=5_7, followed by a numeric DE_RND.
        Assert.Matches(@"link: .*/Templates/Article\.aspx\?id=(\d+_\d+)&epslanguage=en&idkeep=True&DE_VM=4&DE_LNK=\1&DE_RND=\d+$", result);
    }

    private static void CallLicenceTest()
    {
        Site.Open();
        // Each of the ten calls is numbered from 1, so every result line shows which call passed
        // or failed.
        var calls = Enumerable.Range(1, 10).Select(i =>
        {
            string message;
            bool passed = LicenseControl.Test(out message);
            return i + ":" + (passed ? "pass" : "fail " + message);
        });
        // Select is lazy, so the ten licence checks actually run here, in order, as string.Join
        // enumerates them.
        Site.Result(string.Join("\n", calls));
    }

    [Fact]
    public void TheLicenceCheckRunsOnEveryFifthCallAndRefusesWithoutALicence()
    {
        string[] calls = Site.Run(Site.NewStore(), CallLicenceTest).Split('\n');

        // Calls 1 to 4 and 6 to 9 pass, while calls 5 and 10 fail with the no-licence message, so
        // only every fifth call on the fresh store performs the check.
        Assert.Equal(new[] { "1:pass", "2:pass", "3:pass", "4:pass" }, calls.Take(4));
        Assert.StartsWith("5:fail No valid licence was found for the block add-on.", calls[4]);
        Assert.Equal(new[] { "6:pass", "7:pass", "8:pass", "9:pass" }, calls.Skip(5).Take(4));
        Assert.StartsWith("10:fail", calls[9]);
    }
}
