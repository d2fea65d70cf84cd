using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Xunit;

// Administering the add-on over HTTP as an administrator, on a site set up by its installer.
// The console's tabs (page types, categories, settings) need a licence and are not loaded; the jobs
// run on the pages of their own that the add-on has: ExtensionEditPageType and Install.
public class AdminTests : IClassFixture<AdminTests.SetUpSite>
{
    /// <summary>One site set up by its installer, for the tests of this class.</summary>
    public class SetUpSite
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        public SetUpSite()
        {
            using (Site.Serve(Folder, out string address))
            {
                var browser = new Browser(address);
                browser.Post("/Setup/InstallationStep1.aspx", browser.Get("/Setup/InstallationStep1.aspx"), "btnFinish", "Install");
                browser.Get("/");
            }
        }
    }

    private const string Admin = "/Galvinia/Plugin/Extension/UI/Admin/";
    private readonly string folder;

    public AdminTests(SetUpSite site)
    {
        folder = site.Folder;
    }

    /// <summary>A browser signed in as the administrator: it keeps its cookies and posts a page's form back.</summary>
    private class Browser
    {
        private readonly string address;
        private readonly CookieContainer cookies = new CookieContainer();
        public HttpWebResponse Answer;

        public Browser(string address, bool signIn = false)
        {
            this.address = address;
            if (signIn)
            {
                Send("/Login.aspx", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes("username=admin&password=admin"));
            }
        }

        public string Get(string path) { return Send(path, null, null); }

        /// <summary>Posts the page's form back: its fields as shown, changed by the given ones.</summary>
        public string Post(string path, string page, params string[] fields)
        {
            NameValueCollection form = Form(page, fields);
            return Send(path, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", form.AllKeys.SelectMany(k => form.GetValues(k).Select(v => Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(v))))));
        }

        /// <summary>Posts the page's form back as multipart data with an XML file in the field.</summary>
        public string Upload(string path, string page, string fileField, string xml, params string[] fields)
        {
            NameValueCollection form = Form(page, fields);
            string boundary = "----" + Guid.NewGuid().ToString("N");
            var body = new StringBuilder();
            foreach (string key in form.AllKeys)
            {
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + form[key] + "\r\n");
            }
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"ComposerData.xml\"\r\nContent-Type: text/xml\r\n\r\n" + xml + "\r\n--" + boundary + "--\r\n");
            return Send(path, "multipart/form-data; boundary=" + boundary, Encoding.UTF8.GetBytes(body.ToString()));
        }

        private static NameValueCollection Form(string page, string[] fields)
        {
            var form = new NameValueCollection();
            foreach (Match input in Regex.Matches(page, "<input [^>]*>"))
            {
                string type = Regex.Match(input.Value, "type=\"(\\w+)\"").Groups[1].Value;
                string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name.Length > 0 && (type == "hidden" || type == "text" || ((type == "checkbox" || type == "radio") && input.Value.Contains("checked"))))
                {
                    form[WebUtility.HtmlDecode(name)] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
                }
            }
            for (int i = 0; i < fields.Length; i += 2)
            {
                // A name given twice posts both values (check boxes of one name).
                if (Array.IndexOf(fields, fields[i]) < i) form.Add(fields[i], fields[i + 1]); else form[fields[i]] = fields[i + 1];
            }
            return form;
        }

        private string Send(string path, string contentType, byte[] body)
        {
            Answer = Site.Send(address + path, cookies, false, contentType, body);
            using (var reader = new StreamReader(Answer.GetResponseStream())) { return reader.ReadToEnd(); }
        }
    }

    private static string Text(string page)
    {
        return WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<script.*?</script>", "", RegexOptions.Singleline), "<[^>]+>", " "));
    }

    /// <summary>The value of the check box whose label is the text.</summary>
    private static string Box(string page, string list, string label)
    {
        return Regex.Match(page, "name=\"([^\"]*" + list + "\\$\\d+)\" value=\"([^\"]*)\"[^>]*/><label[^>]*>" + Regex.Escape(label) + "<").Groups[2].Value;
    }

    private static string BoxName(string page, string list, string label)
    {
        return Regex.Match(page, "name=\"([^\"]*" + list + "\\$\\d+)\" value=\"([^\"]*)\"[^>]*/><label[^>]*>" + Regex.Escape(label) + "<").Groups[1].Value;
    }

    [Fact]
    public void PageTypesAreMadeAndEditedOnTheirPageAndOneInUseIsNotDeleted()
    {
        string console, made, empty, duplicate, refused, deleted;
        string location;
        using (Site.Serve(folder, out string address))
        {
            var browser = new Browser(address, true);
            console = browser.Get(Admin + "ExtensionManager.aspx");
            string edit = Admin + "ExtensionEditPageType.aspx";
            browser.Post(edit, browser.Get(edit), "ctl00$MainRegion$PageTypeName", "Lakeside page", "ctl00$MainRegion$PageTypeFileName", "/Templates/DemoSite/Pages/Standard.aspx",
                "ctl00$MainRegion$PageTypeDescription", "A page by the lake", "ctl00$MainRegion$PageTypeSortOrder", "120", "ctl00$MainRegion$ApplyButton", "Save");
            location = browser.Answer.Headers["Location"];
            string saved = location.Substring(location.IndexOf(Admin));
            made = browser.Get(saved);
            empty = browser.Post(saved, made, "ctl00$MainRegion$PageTypeName", "", "ctl00$MainRegion$ApplyButton", "Save");
            duplicate = browser.Post(saved, made, "ctl00$MainRegion$PageTypeName", "[ExtensionSys] Standard page", "ctl00$MainRegion$ApplyButton", "Save");
            string standard = edit + "?typeId=" + Regex.Match(made, "name=\"ctl00\\$MainRegion\\$(\\d+)\"[^>]*/>\\[ExtensionSys\\] Standard page<").Groups[1].Value;
            refused = browser.Post(standard, browser.Get(standard), "ctl00$MainRegion$DeletePageTypeButton", "Delete");
            browser.Post(saved, browser.Get(saved), "ctl00$MainRegion$DeletePageTypeButton", "Delete");
            deleted = browser.Answer.Headers["Location"];
        }

        // The console opens; its tabs need a licence and none is loaded.
        Assert.Matches("id=\"ctl00_MainRegion_tabStrip\">\\s*</div>", console);
        Assert.Contains("ExtensionEditPageType.aspx?refreshframe=true&typeId=", location);
        Assert.Contains("value=\"Lakeside page\"", made);
        Assert.Contains("value=\"A page by the lake\"", made);
        Assert.Contains("Name is required.", Text(empty));
        Assert.Contains("There is already a page type named [ExtensionSys] Standard page.", Text(duplicate));
        Assert.Contains("The page type is used by these pages and cannot be deleted:", Text(refused));
        Assert.Contains("About the hotel [5]", Text(refused));
        // The new page type, in use nowhere, is deleted and the console shown.
        Assert.StartsWith(Admin + "ExtensionManager.aspx", deleted);
    }

    [Fact]
    public void BlockTypesAndPageTypesGoInAPackageThatAnEmptySiteImports()
    {
        string package, before, imported, after, control;
        using (Site.Serve(folder, out string address))
        {
            var browser = new Browser(address, true);
            // The install control (Install.ascx) has a page of its own beside the install page's code.
            control = browser.Get("/Galvinia/Plugin/Extension/UI/EPiServer/Composer/Install.aspx");
            string install = browser.Get(Admin + "Install.aspx");
            package = browser.Post(Admin + "Install.aspx", install,
                BoxName(install, "functionList", "[ExtensionSys] Text"), Box(install, "functionList", "[ExtensionSys] Text"),
                BoxName(install, "functionList", "[ExtensionSys] Divider 50-50"), Box(install, "functionList", "[ExtensionSys] Divider 50-50"),
                BoxName(install, "pageList", "[ExtensionSys] Standard page"), Box(install, "pageList", "[ExtensionSys] Standard page"),
                Regex.Match(install, "<input type=\"submit\" name=\"([^\"]+)\" value=\"Export\"").Groups[1].Value, "Export");
        }
        string empty = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        using (Site.Serve(empty, out string address))
        {
            var browser = new Browser(address, true);
            // The package converts a page type of the same name that the site has.
            string edit = Admin + "ExtensionEditPageType.aspx";
            browser.Post(edit, browser.Get(edit), "ctl00$MainRegion$PageTypeName", "[ExtensionSys] Standard page", "ctl00$MainRegion$PageTypeFileName", "/Templates/DemoSite/Pages/Standard.aspx",
                "ctl00$MainRegion$PageTypeSortOrder", "10", "ctl00$MainRegion$ApplyButton", "Save");
            before = browser.Get(Admin + "Install.aspx");
            imported = browser.Upload(Admin + "Install.aspx", before, "ctl00$MainRegion$file", package, "ctl00$MainRegion$ImportButton", "Import");
            after = browser.Get(Admin + "Install.aspx");
        }

        Assert.Contains(">[ExtensionSys] Divider 50-50</label>", control);
        Assert.Contains("<FunctionType Name=\"[ExtensionSys] Text\"", package);
        Assert.Contains("<PageTypeName>[ExtensionSys] Standard page</PageTypeName>", package);
        Assert.DoesNotContain(">[ExtensionSys] Text<", before);
        Assert.DoesNotContain(">[ExtensionSys] Standard page<", before);
        Assert.Contains("Block types that failed: 0", Text(imported));
        Assert.Contains("Page types that failed: 0", Text(imported));
        Assert.Contains(">[ExtensionSys] Text<", after);
        Assert.Contains(">[ExtensionSys] Divider 50-50<", after);
        Assert.NotEqual("", Box(after, "pageList", "[ExtensionSys] Standard page"));
    }

    [Fact]
    public void AGroupGivenAccessToAPageTypeIsStored()
    {
        string saved;
        using (Site.Serve(folder, out string address))
        {
            var browser = new Browser(address, true);
            string edit = Admin + "ExtensionEditPageType.aspx";
            string type = Regex.Match(browser.Get(edit), "name=\"ctl00\\$MainRegion\\$(\\d+)\"[^>]*/>\\[ExtensionSys\\] Contact page<").Groups[1].Value;
            string access = Admin + "MembershipAccessLevel.aspx?type=PageTypeDefinition&oid=" + type;
            string row = "ctl00$MainRegion$sidList$0$";
            browser.Post(access, browser.Get(access), "ctl00$MainRegion$sidList", "1", row + "n", "Lake guides", row + "t", "1", row + "o", "0",
                row + "a", "1", row + "a", "2", "ctl00$MainRegion$SaveButton", "Save");
            saved = browser.Get(access);
        }

        Assert.Contains("name=\"ctl00$MainRegion$sidList$0$n\" value=\"Lake guides\"", saved);
        Assert.Contains("name=\"ctl00$MainRegion$sidList$0$a\" value=\"2\" checked", saved);
        Assert.DoesNotContain("name=\"ctl00$MainRegion$sidList$0$a\" value=\"4\" checked", saved);
    }

    /// <summary>A new page of the standard page type, saved as a template.</summary>
    private static void MakeTemplate()
    {
        Site.Start();
        // The template list is read first, as the site's screens do (SaveAsTemplatePage finds the
        // template container from the page it is given unless the container is already known).
        Galvinia.Extension.Controllers.TemplateManager.List();
        var data = EPiServer.DataFactory.Instance;
        EPiServer.Core.PageData page = data.GetDefaultPageData(EPiServer.Core.PageReference.StartPage, EPiServer.DataAbstraction.PageType.Load("[ExtensionSys] Standard page").ID);
        page.PageName = "Lake walk";
        EPiServer.Core.PageReference link = data.Save(page, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
        Site.Result(Galvinia.Extension.Controllers.TemplateManager.SaveAsTemplatePage(link, "Lake template", "A walk by the lake", "", true).ToString());
    }

    [Fact]
    public void TemplatesAreExportedInAPackageWithTheirPages()
    {
        Site.Run(Path.Combine(folder, "site", "App_Data"), MakeTemplate);
        string package, type;
        Match box;
        using (Site.Serve(folder, out string address))
        {
            var browser = new Browser(address, true);
            string install = browser.Get(Admin + "Install.aspx");
            box = Regex.Match(install, "name=\"([^\"]*templateList\\$\\d+)\" value=\"([^\"]*)\"[^>]*/><label[^>]*>(Lake template)<");
            package = browser.Post(Admin + "Install.aspx", install, box.Groups[1].Value, box.Groups[2].Value,
                Regex.Matches(install, "<input type=\"submit\" name=\"([^\"]+)\" value=\"Export\"")[1].Groups[1].Value, "Export");
            type = browser.Answer.ContentType + " " + browser.Answer.Headers["Content-Disposition"];
        }

        // The template is listed by its name; the package holds its page.
        Assert.True(box.Success);
        Assert.StartsWith("binary/octet-stream attachment; filename=extension", type);
        Assert.Contains("Lake template", package);
    }

    /// <summary>
    /// What the page type and block type tabs do, through the add-on's classes they call: the
    /// tabs need a licence. Convert a page type back to a standard one, move a page type up, make
    /// a block type with two properties and allow it in a content area of another block type.
    /// </summary>
    private static void RunPageAndBlockTypeTabs()
    {
        Site.Start();
        var result = new StringBuilder();
        // Converting to a page type with content areas reads the areas from the template's markup,
        // which only the web application can (the install page's import does it, over HTTP).
        PageType sight = PageType.Load("[ExtensionSys] Sight page");
        PageTypeManager.ConvertToStandardPageType(sight);
        result.Append(PageTypeManager.IsExtensionPageType(sight.ID) + " " + PageTypeManager.List().Contains(sight) + " | ");

        PageTypeCollection types = PageTypeManager.List();
        string second = types[1].Name;
        PageTypeManager.MoveUp(types, types[1]);
        result.Append(second + " first: " + (PageTypeManager.List()[0].Name == second) + " | ");

        PageType block = ContentFunctionTypeManager.Create("Lake notice", "A notice by the lake", "~/Templates/DemoSite/ComposerFunctions/Text.ascx", 500, new ContentAreaCollection());
        foreach (string name in new[] { "Heading", "MainBody" })
        {
            ContentFunctionTypeManager.AddProperty(block, name, name, "", DefaultValueType.None, "", PageDefinitionType.Load(PropertyDataType.String), false, true, false, false);
        }
        ContentFunctionTypeManager.Update("Lake notices", "Notices by the lake", "~/Templates/DemoSite/ComposerFunctions/Text.ascx", true, block.ID);
        block = PageType.Load(block.ID);
        result.Append(block.Name + ", " + string.Join(" ", ContentFunctionTypeManager.ListNormalProperty(block).Cast<PageDefinition>().Select(d => d.Name)) + " | ");

        // The rules of a block type's area (a divider's left area) take the new block type.
        PageType divider = PageType.Load("[ExtensionSys] Divider 50-50");
        string area = ContentAreaManager.GetAvailableContentAreasViaProperty(divider)[0].ID;
        RuleContentAreaCollection rules = RuleContentAreaManager.XMLRuleContentAreaList();
        RuleType rule = rules.SingleOrDefault(r => r.ID == divider.ID);
        if (rule == null)
        {
            rules.Add(rule = new RuleType { ID = divider.ID });
        }
        rule.AddRule(area, block.ID);
        RuleContentAreaManager.SaveRuleContentAreaCollection(rules);
        result.Append(area + " " + RuleContentAreaManager.XMLRuleContentAreaList().Single(r => r.ID == divider.ID).ContainsRule(area, block.ID));
        Site.Result(result.ToString());
    }

    [Fact]
    public void BehindTheLicenceTheTypeTabsClassesConvertMoveAndStoreRules()
    {
        string[] result = Site.Run(Path.Combine(folder, "site", "App_Data"), RunPageAndBlockTypeTabs).Split(new[] { " | " }, StringSplitOptions.None);

        Assert.Equal("False False", result[0]);
        Assert.EndsWith(" first: True", result[1]);
        Assert.Equal("[ExtensionSys] Lake notices, Heading MainBody", result[2]);
        Assert.EndsWith(" True", result[3]);
    }

    /// <summary>
    /// What the categories and settings tabs do, through the add-on's classes they call (the tabs
    /// need a licence): three categories under the two roots, a block type put in one and the
    /// category deleted; admin groups, error level and the default access of new page types, the
    /// posted entries merged into the stored ones.
    /// </summary>
    private static void RunCategoryAndSettingsTabs()
    {
        Site.Start();
        var result = new StringBuilder();
        Category blocks = CategoryManager.GetFunctionBlockRootCategory(), global = CategoryManager.GetGlobalBlockRootCategory();
        ExtensionCategory lake = CategoryManager.CreateExtensionCategory("Lake blocks", "Blocks about the lake", blocks);
        CategoryManager.CreateExtensionCategory("Forest blocks", "Blocks about the forest", blocks);
        CategoryManager.CreateExtensionCategory("Shared lake blocks", "Shared blocks about the lake", global);
        int text = PageType.Load("[ExtensionSys] Text").ID;
        CategoryManager.AddFunctionTypeToCategory(text, lake.ID);
        result.Append(string.Join(", ", CategoryManager.GetListExtensionCategory().Cast<Category>().Select(c => c.Name)) + " | ");
        result.Append(string.Join(", ", CategoryManager.GetListGlobalFunctionCategory().Cast<Category>().Select(c => c.Name)) + " | ");
        result.Append(string.Join(", ", CategoryManager.ListContentFunctionTypesInCategory(lake.ID).Select(t => t.Name)) + " | ");
        CategoryManager.RemoveFunctionType(text);
        Category.Find(lake.ID).Delete();
        result.Append(CategoryManager.GetListExtensionCategory().Cast<Category>().Any(c => c.Name == "Lake blocks") + " | ");

        DefaultAccessManager.SaveDefaultExtensionAdminGroups(new[] { "WebAdmins", "Lake guides" });
        PageDataManager.SetErrorHandlingLevel(ExtensionGeneric.ErrorHandlingLevel.WriteLog);
        // Two saves of the grid: the second one's posted entries are merged into the first one's.
        foreach (var posted in new[] { "WebEditors=Read", "Lake guides=Read, Create", "WebEditors=Read, Create" })
        {
            var acl = new EPiServer.Security.AccessControlList();
            acl.Add(new EPiServer.Security.AccessControlEntry(posted.Substring(0, posted.IndexOf('=')),
                (EPiServer.Security.AccessLevel)Enum.Parse(typeof(EPiServer.Security.AccessLevel), posted.Substring(posted.IndexOf('=') + 1))));
            ManageAccessHandler.SaveDefaultAccessPageType(ManageAccessHandler.LoadDefaultAccessPageType(), acl);
        }
        result.Append(string.Join(" ", DefaultAccessManager.LoadDefaultExtensionAdminGroups()) + " | " + PageDataManager.GetErrorHandlingLevel() + " | ");
        result.Append(string.Join(", ", ManageAccessHandler.LoadDefaultAccessPageType().Values.Select(e => e.Name + " " + e.Access)));
        Site.Result(result.ToString());
    }

    [Fact]
    public void BehindTheLicenceTheCategoryAndSettingsClassesKeepWhatTheTabsSave()
    {
        string[] result = Site.Run(Path.Combine(folder, "site", "App_Data"), RunCategoryAndSettingsTabs).Split(new[] { " | " }, StringSplitOptions.None);

        Assert.Contains("Lake blocks", result[0]);
        Assert.Contains("Forest blocks", result[0]);
        Assert.DoesNotContain("Shared lake blocks", result[0]);
        Assert.Contains("Shared lake blocks", result[1]);
        Assert.Equal("[ExtensionSys] Text", result[2]);
        Assert.Equal("False", result[3]);
        Assert.Equal("WebAdmins Lake guides", result[4]);
        Assert.Equal("WriteLog", result[5]);
        // A posted entry joins the stored ones, or replaces the stored entry of its name.
        Assert.Equal("WebEditors Read, Create, Lake guides Read, Create", result[6]);
    }
}
