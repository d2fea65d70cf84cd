/*
 * Tests a demo site from end to end. A class fixture installs a new copy of the site once into a
 * temporary folder. Each test then either serves that folder and talks to it over HTTP, or runs a
 * delegate through Site.Run against the site's App_Data and checks the string the delegate passed
 * to Site.Result. The HTTP helper does not follow redirects, so tests read Location headers
 * directly. Postbacks are rebuilt from the hidden fields of a page fetched just before. Every test
 * shares the one installed folder, except the page-deletion test, which first copies App_Data so
 * its delete stays private.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Initialization;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using Xunit;

// Booking, newsletter, mobile site, map and housekeeping on a site set up by its installer.
public class BookingTests : IClassFixture<BookingTests.BookingSite>
{
    /// <summary>One set-up site for the tests of this class.</summary>
    public class BookingSite
    {
        /// <summary>
        /// A new folder under the temporary directory, named with a new GUID, so each fixture
        /// installs into a place no earlier run has touched.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        /// <summary>
        /// The constructor installs the site. xUnit builds the fixture once per test class and
        /// passes the same instance to every test, so installation happens before the first test
        /// and only once.
        /// </summary>
        public BookingSite() { NewSite(Folder); }
    }

    /// <summary>
    /// The fixture's folder; every test serves or reads this same installation.
    /// </summary>
    private readonly string folder;

    // The setup's booking pages for rooms and conferences, its booking action, newsletter and ordinary page.
    private readonly int[] id = { 50, 51, 53, 55, 56 };

    /// <summary>
    /// xUnit passes in the single BookingSite instance; only its folder is kept.
    /// </summary>
    public BookingTests(BookingSite site)
    {
        folder = site.Folder;
    }

    // A browser of the kind that Mono's list of browsers (browscap.ini) knows as a mobile device.
    private const string Mobile = "Mozilla/5.0 (iPhone; U; CPU iPhone OS 2_2 like Mac OS X; en-us) AppleWebKit/525.18.1 (KHTML, like Gecko) Version/3.1.1 Mobile/5H11 Safari/525.20";
    /// <summary>
    /// A desktop agent that the site should not treat as mobile. Every request that is not about
    /// the mobile templates uses it.
    /// </summary>
    private const string Desktop = "Mozilla/5.0 (X11; Linux x86_64; rv:60.0) Gecko/20100101 Firefox/60.0";

    /// <summary>
    /// Loads every descendant of the start page in turn and returns the first one with exactly this
    /// name. First throws when nothing matches, and among duplicates the earliest in descendant
    /// order wins. It calls DataFactory, so it is used only inside delegates after Site.Open.
    /// </summary>
    private static PageData Find(string name)
    {
        return DataFactory.Instance.GetDescendents(PageReference.StartPage).Select(l => DataFactory.Instance.GetPage(l)).First(p => p.PageName == name);
    }

    /// <summary>A request with the user agent, the cookie and (when given) the posted form; the answer's text, status and headers.</summary>
    private static string Send(string url, string agent, NameValueCollection form, out HttpWebResponse answer, string cookie = null)
    {
        // With redirects turned off, a 302 comes back as the answer itself, and callers read its
        // Location header instead of the target page.
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.UserAgent = agent;
        request.AllowAutoRedirect = false;
        if (cookie != null)
        {
            // The cookie goes in as a raw header, not through a CookieContainer, so only the
            // name=value text the caller passes is sent, and nothing the server sets is kept
            // between calls.
            request.Headers["Cookie"] = cookie;
        }
        if (form != null)
        {
            // Keys are written as given and values are percent-escaped, with null turned into
            // empty. For example, fields a=1 and b="x y" give the body a=1&b=x%20y.
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.AllKeys.Select(k => k + "=" + Uri.EscapeDataString(form[k] ?? ""))));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The body must be written before GetResponse is called, because that call sends the
            // request.
            using (var stream = request.GetRequestStream()) { stream.Write(body, 0, body.Length); }
        }
        try
        {
            answer = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e) when (e.Response != null)
        {
            // Error statuses such as 404 or 500 raise a WebException. Taking the response from the
            // exception lets tests still read the error page and its status. A failure with no
            // response at all, such as a refused connection, still throws.
            answer = (HttpWebResponse)e.Response;
        }
        // The body is read whole and returned. The answer object goes back through the out
        // parameter so the caller can read its status and headers.
        using (var reader = new StreamReader(answer.GetResponseStream())) { return reader.ReadToEnd(); }
    }

    /// <summary>The page's own form fields (view state and the like) with the given ones, as a postback sends them.</summary>
    private static NameValueCollection PostBack(string page, params string[] fields)
    {
        // Collects every input whose name starts with two underscores and whose value attribute
        // comes after the name in the same tag, such as __VIEWSTATE or __EVENTVALIDATION. The
        // value is HTML-decoded so it is posted in plain form, not as the page's entity-encoded
        // text.
        var form = new NameValueCollection();
        foreach (Match field in Regex.Matches(page, "name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\""))
        {
            form[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
        }
        // The extra arguments come in name, value pairs and overwrite any hidden field of the same
        // name. An odd count throws on the unpaired last name.
        for (int i = 0; i < fields.Length; i += 2)
        {
            form[fields[i]] = fields[i + 1];
        }
        return form;
    }

    /// <summary>A site set up by its installer, in the folder.</summary>
    private static void NewSite(string folder)
    {
        // The folder is served only while the installation runs; leaving the using block stops the
        // server.
        using (Site.Serve(folder, out string address))
        {
            // The installer page is fetched once without posting, only to collect its hidden
            // postback fields.
            string step1 = new WebClient().DownloadString(address + "/Setup/InstallationStep1.aspx");
            // Posting btnFinish with the value Install as a postback runs the installation. The
            // answer is not inspected.
            Send(address + "/Setup/InstallationStep1.aspx", Desktop, PostBack(step1, "btnFinish", "Install"), out HttpWebResponse installed);
            // After setup the root is requested once, and its answer is ignored.
            Send(address + "/", Desktop, null, out installed);
        }
    }

    /// <summary>
    /// Drives a booking from search to receipt, then follows the receipt's registration link and
    /// checks the newsletter page, all against one served site.
    /// </summary>
    [Fact]
    public void BookingSearchesProductsBooksAndMailsTheReceiptWithTheClubLink()
    {
        HttpWebResponse answer;
        // Every value the assertions need is captured inside the using block, because the server
        // stops when the block ends. The asserts then run on plain strings.
        string redirect, spaRedirect, found, none, booked, failed, mail, registered, newsletter;
        using (Site.Serve(folder, out string address))
        {
            string rooms = address + "/Templates/DemoSite/Pages/Booking.aspx?id=" + id[0];
            string filter = Send(rooms, Desktop, null, out answer);
            // The filter posts back with __EVENTTARGET set to the Go button, plus the two dates
            // and the party sizes. The site answers with a redirect carrying the search in its
            // query, not with a page.
            Send(rooms, Desktop, PostBack(filter, "__EVENTTARGET", "BookingFilter$btnGo", "BookingFilter$txtCheckInDate", "06/01/2026",
                "BookingFilter$txtCheckOutDate", "06/05/2026", "BookingFilter$ddlAdults", "2", "BookingFilter$ddlChildren", "1"), out answer);
            redirect = answer.Headers["Location"];
            string spa = address + "/Templates/DemoSite/Pages/Booking.aspx?id=" + id[2];
            // The other booking page gets only a check-in date. The inner Send fetches that page
            // for its hidden fields before the outer one posts.
            Send(spa, Desktop, PostBack(Send(spa, Desktop, null, out answer), "__EVENTTARGET", "BookingFilter$btnGo", "BookingFilter$txtCheckInDate", "07/01/2026"), out answer);
            spaRedirect = answer.Headers["Location"];
            // Following the redirect shows what the search found.
            found = Send(redirect, Desktop, null, out answer);
            // The search can also be given directly in the query. With these dates, three adults
            // and two children, the page is expected to report that nothing is available.
            none = Send(rooms + "&checkindate=01/10/2028&checkoutdate=01/12/2028&adults=3&children=2", Desktop, null, out answer);
            // The conference booking page takes a group-size range as adults. Its booking form
            // carries plain hidden inputs, not a postback.
            string conference = Send(address + "/Templates/DemoSite/Pages/Booking.aspx?id=" + id[1] + "&checkindate=09/10/2026&checkoutdate=09/11/2026&adults=11-20", Desktop, null, out answer);
            var book = new NameValueCollection();
            // A stricter pattern than the one in PostBack: type, name and value must come in that
            // order at the start of the tag, and names are word characters only.
            foreach (Match field in Regex.Matches(conference, "<input type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\""))
            {
                book[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
            }
            book["fullName"] = "Ann Lake";
            book["email"] = "ann@firm.example";
            book["company"] = "Firm";
            // The form's action is a path beginning with a slash and containing BookingAction. It
            // is joined to the server address so the booking is posted straight to it.
            string action = address + Regex.Match(conference, "<form method=\"post\" action=\"(/[^\"]+BookingAction[^\"]+)\"").Groups[1].Value;
            booked = Send(action, Desktop, book, out answer);
            // The same form is posted again with fromDate emptied, to reach the page that reports
            // a failed booking.
            book["fromDate"] = "";
            failed = Send(action, Desktop, book, out answer);
            // Single needs exactly one file in the mail folder. The successful booking must
            // therefore have sent one mail and the failed one none.
            mail = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "site", "App_Data", "mail")).Single());
            // The mail body is quoted-printable. Soft breaks (= at a line end) are joined and =3D
            // becomes =, so the registration URL is whole again. The regex then takes it up to the
            // next whitespace.
            string link = Regex.Match(mail.Replace("=\r\n", "").Replace("=3D", "="), "http://\\S+ClubRegisterPage\\.aspx\\?\\S+").Value;
            string register = Send(link, Desktop, null, out answer);
            // The form's control names carry a naming-container prefix. The email field's full
            // name is read from the page, and the Password and Confirm names are made by swapping
            // Email in it.
            string email = Regex.Match(register, "name=\"([^\"]*\\$Email)\"").Groups[1].Value;
            Send(link, Desktop, PostBack(register, email, "ann@firm.example", email.Replace("Email", "Password"), "secret", email.Replace("Email", "Confirm"), "OK"), out answer);
            // Status and Location are kept together in one string so the asserts can check that a
            // redirect happened and where it led.
            registered = answer.StatusCode + " " + answer.Headers["Location"];
            newsletter = Send(address + "/Templates/DemoSite/Pages/Newsletter.aspx?id=" + id[3], Desktop, null, out answer);
        }

        // The filter sends the search to the booking page, with one slash after the host.
        Assert.Matches("^http://127\\.0\\.0\\.1:\\d+/Templates/DemoSite/Pages/Booking\\.aspx\\?id=" + id[0] + "&checkindate=06/01/2026&checkoutdate=06/05/2026&adults=2&children=1$", redirect);
        // A single-date booking takes the check-in date for both dates.
        Assert.Contains("checkindate=07/01/2026&checkoutdate=07/01/2026&", spaRedirect);
        Assert.Contains("Lake view room", found);
        Assert.DoesNotContain("Meeting room", found);
        Assert.Contains("Nothing is available", none);
        Assert.DoesNotContain("Lake view room", none);
        // The reservation number is the digits inside the reservationNumber element. The pattern
        // wants five digits with no leading zero, so 10000 to 99999.
        string number = Regex.Match(booked, "class=\"reservationNumber\">(\\d+)<").Groups[1].Value;
        Assert.Matches("^[1-9]\\d{4}$", number);
        Assert.Contains("Meeting room", booked);
        Assert.Contains("The booking could not be made.", failed);
        Assert.Contains("To: ann@firm.example", mail);
        // The receipt mail carries the same reservation number that the confirmation page showed.
        Assert.Contains(number, mail);
        // The mail's club-registration link is valid: following it registers the company's club.
        Assert.StartsWith("Redirect", registered);
        // The redirect after registration lands on a club page with the new club's ID in its
        // query.
        Assert.Contains("clubid=", registered);
        Assert.Contains(">Lake view room</a>", newsletter);
        Assert.Contains(">Meeting room</a>", newsletter);
        // In the HTML the ampersand in the link is encoded as &amp;. The newsletter therefore
        // links to the room booking page with a check-in date already in its query.
        Assert.Contains("/Templates/DemoSite/Pages/Booking.aspx?id=" + id[0] + "&amp;checkindate=", newsletter);
    }

    /// <summary>
    /// Checks that a mobile agent gets the mobile templates, a desktop agent gets the regular ones,
    /// and the regular-site button plus its cookie switches a mobile agent back.
    /// </summary>
    [Fact]
    public void MobileBrowsersGetTheMobileTemplatesUntilTheyChooseTheRegularSite()
    {
        HttpWebResponse answer;
        string mobile, ordinary, desktop, regular, cookie, back;
        using (Site.Serve(folder, out string address))
        {
            mobile = Send(address + "/", Mobile, null, out answer);
            // The mobile layout also applies to an ordinary content page, not only to the start
            // page.
            ordinary = Send(address + "/Templates/DemoSite/Pages/OrdinaryPage.aspx?id=" + id[4], Mobile, null, out answer);
            desktop = Send(address + "/", Desktop, null, out answer);
            // The button posts back to the address the browser shows.
            Send(address + "/", Mobile, PostBack(mobile, "ctl00$RegularSite", "Regular site"), out answer);
            // Choosing the regular site answers with a redirect. Its status and target are kept
            // for the assert.
            regular = answer.StatusCode + " " + answer.Headers["Location"];
            cookie = answer.Headers["Set-Cookie"];
            // Only the name=value part before the first semicolon goes back, without attributes
            // such as path, the way a browser returns a cookie.
            back = Send(address + "/", Mobile, null, out answer, cookie.Split(';')[0]);
        }

        Assert.Contains("<body class=\"mobile\">", mobile);
        Assert.Contains("<h1>Welcome to the Overlook</h1>", mobile);
        Assert.Contains(">Getting here</a></li></ul>", mobile);
        Assert.Contains("value=\"Regular site\"", mobile);
        Assert.Contains("<body class=\"mobile\">", ordinary);
        Assert.Contains("Take the lake road.", ordinary);
        Assert.DoesNotContain("class=\"mobile\"", desktop);
        Assert.Contains("id=\"topMenu\"", desktop);
        // The redirect leads to the start page by its template path and page ID.
        Assert.Equal("Redirect /Templates/DemoSite/Pages/Start.aspx?id=4", regular);
        // The header starts with the cookie name twice, so the cookie's value itself begins with
        // epimobile=. Sending back everything up to the first semicolon returns it in that form.
        Assert.StartsWith("epimobile=epimobile=false;", cookie);
        Assert.DoesNotContain("class=\"mobile\"", back);
        // With the cookie the mobile agent gets the desktop menu and no mobile body class.
        Assert.Contains("id=\"topMenu\"", back);
    }

    /// <summary>
    /// Loads the demo site's built assembly from its Debug output under the repository root, so the
    /// delegates can reach its types by reflection.
    /// </summary>
    private static Assembly DemoSite()
    {
        return Assembly.LoadFrom(Path.Combine(Site.Root, "004_EPiServerDemoSite", "bin", "Debug", "net48", "EPiServer.DemoSite.dll"));
    }

    /// <summary>Gives "About the hotel" three versions (the published one, the one before and a draft), runs the scheduled job as the scheduler does and lists what is left.</summary>
    private static void CleanUpThreeVersions()
    {
        // Site.Open is called before the first DataFactory call in this delegate.
        Site.Open();
        PageReference about = new PageReference(Find("About the hotel").PageLink.ID);
        PageData published = DataFactory.Instance.GetPage(about).CreateWritableClone();
        published["MainBody"] = "<p>Forty-two rooms.</p>";
        // ForceNewVersion makes this publish add a version instead of updating the current one, so
        // the earlier version is left as PreviouslyPublished. AccessLevel.NoAccess means the save
        // asks for no access rights.
        DataFactory.Instance.Save(published, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
        PageData draft = DataFactory.Instance.GetPage(about).CreateWritableClone();
        draft["MainBody"] = "<p>Draft.</p>";
        // Save without Publish stores a draft on top of the published version. It is listed as
        // CheckedOut.
        DataFactory.Instance.Save(draft, SaveAction.Save | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
        // The statuses before the job runs, comma-joined in the order PageVersion.List returns
        // them.
        string before = string.Join(",", PageVersion.List(about).Select(v => v.Status));
        // The job is the one type in the site's assembly marked with ScheduledPlugInAttribute;
        // Single throws if there are none or several. Its static Execute takes no arguments, and
        // the string it returns is the job's report.
        Type job = DemoSite().GetTypes().Single(t => t.IsDefined(typeof(EPiServer.PlugIn.ScheduledPlugInAttribute), false));
        string result = (string)job.GetMethod("Execute").Invoke(null, null);
        // Five parts separated by " | ": statuses before, the job's report, statuses after, the
        // page's main body and the number of start-page versions. The test splits on the same
        // separator.
        Site.Result(before + " | " + result + " | " + string.Join(",", PageVersion.List(about).Select(v => v.Status)) + " | " +
            DataFactory.Instance.GetPage(about)["MainBody"] + " | " + PageVersion.List(PageReference.StartPage).Count);
    }

    [Fact]
    public void TheCleanUpJobKeepsOnlyThePublishedVersions()
    {
        // Site.Run runs the delegate against the shared installation's App_Data and returns the
        // string it reported.
        string[] result = Site.Run(Path.Combine(folder, "site", "App_Data"), CleanUpThreeVersions).Split(new[] { " | " }, StringSplitOptions.None);

        Assert.Equal("PreviouslyPublished,Published,CheckedOut", result[0]);
        Assert.Equal("Success", result[1]);
        // Only the published version is left, and the page body is the published text, not the
        // draft's.
        Assert.Equal("Published", result[2]);
        Assert.Equal("<p>Forty-two rooms.</p>", result[3]);
        // The job also leaves the start page with a single version.
        Assert.Equal("1", result[4]);
    }

    /// <summary>
    /// In a domain of the served site's configuration (its database): a comment on the product page's
    /// entity, made as the comment service makes it, then the page deleted; whether the entity is stored before and after.
    /// </summary>
    private static void DeleteCommentedProductPage()
    {
        // The connection string is read before System.Web takes over the configuration (see Site.Open).
        EPiServer.Common.Data.DatabaseHandler.Instance.RunInTransaction(() => { });
        // Site.Open follows the connection-string read above, as the comment there requires.
        Site.Open();
        Assembly site = DemoSite();
        // The initialization engine starts the site's initializable modules the way a starting web
        // application does.
        new InitializationEngine(HostType.WebApplication).Initialize();
        // The web application's first request, on which the site's modules hook the page events.
        typeof(EPiServer.Web.InitializationModule).GetMethod("OnBeginRequest", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null });
        PageData hike = Find("Guided hike");
        Type handler = site.GetType("EPiServer.DemoSite.PageEntity.PageEntityHandler");
        // The entity pairs the page's GUID with the current community site. AddPageEntity returns
        // the stored entity, which replaces the local object.
        object entity = Activator.CreateInstance(site.GetType("EPiServer.DemoSite.PageEntity.ProductPageEntity"), hike.PageGuid, EPiServer.Mail.Core.Site.SiteHandler.Instance.CurrentSite);
        entity = handler.GetMethod("AddPageEntity", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { entity });
        // The comment is attached to the stored entity returned above.
        EPiServer.Common.Comments.CommentHandler.Instance.AddComment(new EPiServer.Common.Comments.Comment((EPiServer.Common.IEntity)entity, "Great", "A fine walk.", null));
        // Looks the entity up by the page's GUID on every call and gives "stored" or "none". The
        // same closure is called before and after the delete.
        Func<string> stored = () => handler.GetMethod("GetPageEntityByGUID").Invoke(null, new object[] { hike.PageGuid }) == null ? "none" : "stored";
        string before = stored();
        // The second argument forces the delete. The test expects that delete, through the page
        // events hooked on the begin-request call, to remove the entity.
        DataFactory.Instance.Delete(hike.PageLink, true);
        Site.Result(before + " " + stored());
    }

    /// <summary>
    /// Runs in a private copy of the site, because deleting a page would change the shared
    /// installation the other tests read.
    /// </summary>
    [Fact]
    public void DeletingAProductPageRemovesItsPageEntity()
    {
        // A site of its own, from the shared site's stores.
        string own = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        // Only the top-level files of App_Data are copied, since Directory.GetFiles does not go
        // into subfolders. The mail folder and other subfolders are not carried over.
        Directory.CreateDirectory(Path.Combine(own, "site", "App_Data"));
        foreach (string file in Directory.GetFiles(Path.Combine(folder, "site", "App_Data")))
        {
            File.Copy(file, Path.Combine(own, "site", "App_Data", Path.GetFileName(file)));
        }
        string result;
        // The new domain is given the copy's web.config and App_Data while the copy is being
        // served.
        using (Site.Serve(own, out string address))
        {
            // InNewDomain runs the delegate in a separate application domain built on that
            // configuration and returns what the delegate reported. Only the copied stores are
            // touched.
            result = EntityTransfer.Program.InNewDomain(Path.Combine(own, "site", "web.config"), Path.Combine(own, "site", "App_Data"), DeleteCommentedProductPage);
        }

        // The entity is found before the delete and gone after it.
        Assert.Equal("stored none", result);
    }

    /// <summary>The site's URI provider's addresses for the imported club and its blog, entry, gallery, calendar and event, on the club pages the start page names.</summary>
    private static void DescribeCommunityUris()
    {
        Site.Open();
        // The provider is the site's own UriProvider subclass, created by its type name through
        // reflection.
        var provider = (EPiServer.Common.Uri.UriProvider)Activator.CreateInstance(DemoSite().GetType("EPiServer.DemoSite.CommunityModules.UriProvider"));
        // Exactly one approved club is expected among the first ten, whatever its hide status;
        // Single throws otherwise. The total count is not used.
        var hiking = EPiServer.Community.Club.ClubHandler.Instance.GetClubs(EPiServer.Common.EntityStatus.Approved, EPiServer.Community.Club.ClubHideStatus.All, null, 1, 10, out int count).Single();
        // At most one published, approved entry of the club's news blog. If there is none, the
        // report says "no entry" in its place.
        var entry = EPiServer.Community.Blog.BlogHandler.Instance.GetEntries(hiking.NewsBlog, EPiServer.Community.Blog.EntryPublishState.Published, EPiServer.Common.EntityStatus.Approved, 1, 1, out count).FirstOrDefault();
        // A new event on the club's calendar, lasting two hours from now, so the provider has an
        // event to address.
        var events = EPiServer.Community.Calendar.CalendarHandler.Instance.AddEvent(new EPiServer.Community.Calendar.Event(hiking.Calendar, "Night walk", "", null, DateTime.Now, DateTime.Now.AddHours(2), "Emma", "Lake"));
        // Gives the path and query of the provider's URI, or the word null when the provider
        // returns none.
        Func<object, string> uri = o => { Uri u = provider.GetUri(o); return u == null ? "null" : u.PathAndQuery; };
        // Seven parts in a fixed order: club, news blog, entry, image gallery, calendar, event,
        // and a plain string the provider does not handle.
        Site.Result(string.Join(" | ", uri(hiking), uri(hiking.NewsBlog), entry == null ? "no entry" : uri(entry), uri(hiking.ImageGallery), uri(hiking.Calendar), uri(events), uri("text")));
    }

    [Fact]
    public void TheSitesUriProviderGivesTheClubPagesAddresses()
    {
        string[] uris = Site.Run(Path.Combine(folder, "site", "App_Data"), DescribeCommunityUris).Split(new[] { " | " }, StringSplitOptions.None);

        Assert.Matches("^/Templates/DemoSite/Pages/ClubHome\\.aspx\\?id=57&clubid=\\d+$", uris[0]);
        // Cuts the club part from the club's address, for example &clubid=3 from
        // ClubHome.aspx?id=57&clubid=3. Every other address is expected to carry the same part.
        string clubid = uris[0].Substring(uris[0].IndexOf("&clubid="));
        Assert.Equal("/Templates/DemoSite/Pages/ClubBlog.aspx?id=58" + clubid, uris[1]);
        Assert.Matches("^/Templates/DemoSite/Pages/BlogEntry\\.aspx\\?id=60" + clubid + "&entryid=\\d+$", uris[2]);
        // The image gallery has no page of its own: it resolves to the club's home address.
        // Likewise the event resolves to the calendar's event page.
        Assert.Equal(uris[0], uris[3]);
        Assert.Equal("/Templates/DemoSite/Pages/ClubEvent.aspx?id=59" + clubid, uris[4]);
        Assert.Equal(uris[4], uris[5]);
        // An object the provider does not handle gets no URI.
        Assert.Equal("null", uris[6]);
    }

    /// <summary>The rich-text editor's plug-ins in the site's assembly, as the editor finds them, with their start-up options.</summary>
    private static void DescribeEditorPlugIns()
    {
        // Reads the TinyMCE non-visual plug-in attributes declared directly on every type in the
        // site's assembly, skipping inherited ones. Each is reported as its name, its
        // always-enabled flag and its start-up options, joined by " | ".
        Site.Result(string.Join(" | ", DemoSite().GetTypes()
            .SelectMany(t => t.GetCustomAttributes(typeof(EPiServer.Editor.TinyMCE.TinyMCEPluginNonVisualAttribute), false).Cast<EPiServer.Editor.TinyMCE.TinyMCEPluginNonVisualAttribute>())
            .Select(a => a.PlugInName + " " + a.AlwaysEnabled + " " + a.EditorInitConfigurationOptions)));
    }

    [Fact]
    public void TheEditorPlugInAllowsFramesAndLists()
    {
        string plugIns = Site.Run(Path.Combine(folder, "site", "App_Data"), DescribeEditorPlugIns);

        // The whole report must equal one entry, so exactly one such plug-in is expected, always
        // enabled, whose options let iframes with the listed attributes and ul and li elements
        // through.
        Assert.Equal("ExtendedValidElements True { extended_valid_elements: 'iframe[class|src|frameborder=0|alt|title|width|height|align|name],ul,li' }", plugIns);
    }
}
