/*
 * Drives the community features of a locally served demo site end to end over HTTP, the way a
 * browser and the site's script clients would. One CommunitySite fixture starts the server once
 * for the test class, runs the installer, copies the Call.aspx helper into the served folder and
 * records the page paths that setup creates. Every test shares that site and its mail folder.
 * Visitor objects stand for separate browsers, each with its own cookie jar, so a login,
 * registration or followed link affects only that visitor. Tests build state through service
 * calls, uploads and postbacks, read links and passwords back from the written mails, and assert
 * on the raw HTML or JSON text returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The demo site (004) served by the start command and set up, with the community pages added. Mono's
/// WCF hosting cannot read the services' wrapped JSON requests, so each service operation is run
/// in-process inside a request of the running site, through tests/site/Call.aspx.
/// </summary>
public sealed class CommunitySite : IDisposable
{
    /// <summary>
    /// The handle that Site.Serve returns for the running site, kept only so that Dispose can
    /// release it.
    /// </summary>
    private readonly IDisposable _server;
    /// <summary>
    /// A new GUID gives each fixture its own temporary folder; the copied Call.aspx and the mail
    /// folder are found under its site subfolder.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
    /// <summary>
    /// Filled through Site.Serve's out parameter; relative paths are appended to it with no
    /// separator, so they must start with a slash.
    /// </summary>
    public readonly string Address;
    /// <summary>
    /// Keys are short names and values are page paths that already carry an id query, so callers
    /// append more parameters with "&amp;", e.g. Pages["ClubBlog"] + "&amp;clubid=" + club.
    /// </summary>
    public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();

    public CommunitySite()
    {
        // Must run first, because the installer post and the file copy below need the folder and
        // address it produces.
        _server = Site.Serve(Folder, out Address);
        var visitor = new CommunityTests.Visitor(Address);
        // Posting the installer's first step back with its finish button runs setup, which creates
        // the community pages listed below; without it those page ids would not exist.
        visitor.PostBack("/Setup/InstallationStep1.aspx", null, "btnFinish", "Install");
        // Call.aspx sits outside the site in tests/site and is copied into the served site folder
        // so tests can reach it at /Call.aspx.
        File.Copy(Path.Combine(Site.Root, "tests", "site", "Call.aspx"), Path.Combine(Folder, "site", "Call.aspx"));
        // The community pages that setup makes (Setup/Overlook.episerverdata).
        foreach (var page in new Dictionary<string, string> { { "Club", "ClubHome.aspx?id=57" }, { "ClubBlog", "ClubBlog.aspx?id=58" },
            { "ClubEvent", "ClubEvent.aspx?id=59" }, { "BlogEntry", "BlogEntry.aspx?id=60" }, { "JoinClub", "JoinClubPage.aspx?id=61" },
            { "ClubRegister", "ClubRegisterPage.aspx?id=54" }, { "NoAccess", "NoClubAccess.aspx?id=62" } })
        {
            // The ids come from the setup data, so a change there must be matched here.
            Pages[page.Key] = "/Templates/DemoSite/Pages/" + page.Value;
        }
    }

    /// <summary>
    /// Tests take the newest matching mail with Last(), which only works while mail file names sort
    /// in the order the mails were written.
    /// </summary>
    public string[] Mails()
    {
        // Directory.GetFiles throws DirectoryNotFoundException if no mail folder has been made
        // yet.
        return Directory.GetFiles(Path.Combine(Folder, "site", "App_Data", "mail")).OrderBy(f => f).Select(File.ReadAllText).ToArray();
    }

    public void Dispose()
    {
        // xUnit disposes a class fixture after the last test of the class, so the site runs for
        // all tests of CommunityTests.
        _server.Dispose();
    }
}

/// <summary>
/// All tests share one CommunitySite through IClassFixture, so accounts, clubs and mails made by
/// one test stay visible to the others; this is why mail lookups filter by recipient and take the
/// last match.
/// </summary>
public class CommunityTests : IClassFixture<CommunitySite>
{
    private readonly CommunitySite _site;

    public CommunityTests(CommunitySite site)
    {
        _site = site;
    }

    /// <summary>A browser of one visitor: keeps its cookies, answers errors with their page.</summary>
    public sealed class Visitor
    {
        /// <summary>
        /// Joined to every path that does not start with "http".
        /// </summary>
        private readonly string _address;
        /// <summary>
        /// One container per visitor: session and login cookies carry across this visitor's
        /// requests but never reach another Visitor.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();
        /// <summary>
        /// Address of the last response after any redirects; tests read it to see where a link or
        /// postback led, such as the clubid query after registering a club.
        /// </summary>
        public string Url;

        public Visitor(string address)
        {
            _address = address;
        }

        public string Send(string path, string contentType, byte[] body)
        {
            // Absolute links, such as those cut from mails, are sent as they are; every other path
            // is appended to the site address.
            HttpWebResponse response = Site.Send(path.StartsWith("http") ? path : _address + path, _cookies, true, contentType, body);
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // ResponseUri is the final address after redirects, which NewClub and the join
                // tests inspect.
                Url = response.ResponseUri.ToString();
                return reader.ReadToEnd();
            }
        }

        public string Get(string path)
        {
            // With no content type and no body, this is a plain page fetch.
            return Send(path, null, null);
        }

        /// <summary>Posts the page's form back with the event target (or none) and the fields.</summary>
        public string PostBack(string path, string target, params string[] fields)
        {
            // The indexer keeps one value per key, so the event target and fields set below
            // replace any scraped value of the same name.
            var form = new NameValueCollection();
            // Fetches the page first and copies every field whose name starts with two
            // underscores, which carries ASP.NET's page state, so the server accepts the postback.
            // The pattern needs name to come before value inside the same tag.
            foreach (Match field in Regex.Matches(Get(path), "name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\""))
            {
                // Attribute values are HTML-decoded, e.g. "&amp;" back to "&", before being
                // escaped again for the form body.
                form[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
            }
            // An empty target leaves the event to the fields; a button's name and caption among
            // the fields acts as the clicked button, as "btnFinish" does for the installer.
            form["__EVENTTARGET"] = target ?? string.Empty;
            // Fields alternate name and value; an odd count makes fields[i + 1] throw
            // IndexOutOfRangeException.
            for (int i = 0; i < fields.Length; i += 2)
            {
                form[fields[i]] = fields[i + 1];
            }
            // Values are escaped with EscapeDataString, so a space becomes %20 and not +; keys are
            // left as they are, and control names containing $ pass through unchanged.
            string body = string.Join("&", form.AllKeys.Select(k => k + "=" + Uri.EscapeDataString(form[k])));
            // The GET and the POST share this visitor's cookie jar, so both fall in the same
            // session.
            return Send(path, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body));
        }

        /// <summary>Runs the service's operation with the wrapped JSON request its clients send.</summary>
        public string Call(string service, string operation, string json)
        {
            // Test JSON is written with single quotes, and every ' becomes ", so {'a':'b'} is sent
            // as {"a":"b"} and no value can hold an apostrophe. Service and operation are not
            // escaped in the query. Trimming the answer lets tests compare a bare JSON string
            // exactly, e.g. "\"Saved\"".
            return Send("/Call.aspx?service=" + service + "&op=" + operation, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(json.Replace('\'', '"'))).Trim();
        }

        /// <summary>Posts the form fields and files (name, content) to an UploadImage operation.</summary>
        public string Upload(string operation, string[] fields, params Tuple<string, byte[]>[] files)
        {
            // The boundary must not appear inside any part's content.
            const string boundary = "----community-test";
            var body = new MemoryStream();
            // Text goes into the body as UTF-8; file bytes are written raw between these pieces.
            Action<string> write = text => { byte[] bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); };
            for (int i = 0; i < fields.Length; i += 2)
            {
                // Each field part is a boundary line, a Content-Disposition header with the field
                // name, a blank line, the value and a closing CRLF.
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
            }
            foreach (var file in files)
            {
                // The file name serves as both the form field name and the filename, so "logo.png"
                // arrives as field "logo.png" with filename "logo.png"; every file is labelled
                // application/octet-stream.
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Item1 + "\"; filename=\"" + file.Item1 + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(file.Item2, 0, file.Item2.Length);
                // A CRLF ends the part before the next boundary.
                write("\r\n");
            }
            // The boundary with a trailing "--" closes the multipart body.
            write("--" + boundary + "--\r\n");
            // Every upload, club files included, goes to the UploadImage service, with the
            // operation choosing the kind.
            return Send("/Call.aspx?service=UploadImage&op=" + operation, "multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        /// <summary>
        /// User and password go into the JSON unescaped; a successful login leaves its cookie in
        /// this visitor's jar, and isPersistent is false.
        /// </summary>
        public string LogIn(string user, string password)
        {
            return Call("CommunityProfile", "Login", "{'username':'" + user + "','password':'" + password + "','isPersistent':false}");
        }
    }

    /// <summary>
    /// Lowercase hex of the UTF-8 text's MD5, two characters per byte through "x2", so always 32
    /// characters.
    /// </summary>
    private static string Md5(string text)
    {
        return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
    }

    /// <summary>The club-registration link that a conference booking's mail carries.</summary>
    private string RegistrationLink(string email, string company, string code = null)
    {
        // By default the code is the MD5 of the e-mail, the company and a fixed seed joined with
        // no separator; a given code replaces it, as the bad-registration test does with the hash
        // of the e-mail alone. The fn parameter is always "Test Person", the name the events test
        // expects in the attendee list.
        return _site.Pages["ClubRegister"] + "&fn=" + Uri.EscapeDataString("Test Person") + "&em=" + Uri.EscapeDataString(email) + "&cn=" +
            Uri.EscapeDataString(company) + "&code=" + (code ?? Md5(email + company + "EPiServer.DemoSite.SECURITY_SEED"));
    }

    /// <summary>A new visitor follows a registration link and registers the club (and so himself); the club's ID.</summary>
    private int NewClub(Visitor owner, string email, string club)
    {
        // The link is built for the same e-mail, so its code matches; the Confirm field carrying
        // the button caption acts as the clicked button. Every owner's password is "pw", which a
        // later test uses to log in as an owner.
        owner.PostBack(RegistrationLink(email, club), null, "ctl00$MainRegion$RegisterClubControl$Email", email,
            "ctl00$MainRegion$RegisterClubControl$Password", "pw", "ctl00$MainRegion$RegisterClubControl$Confirm", "Register the club");
        // A successful registration redirects to the club home with clubid in the URL; without a
        // match int.Parse("") throws FormatException, so a failed registration fails the test
        // here.
        return int.Parse(Regex.Match(owner.Url, "clubid=(\\d+)").Groups[1].Value);
    }

    /// <summary>
    /// Reads the first "name":digits pair without spaces, e.g. Id("{\"ID\":12,\"X\":3}") gives 12.
    /// The quote before the name keeps "NewsBlogID" from matching "ID". Quoted or negative numbers
    /// leave the group empty, and int.Parse then throws.
    /// </summary>
    private static int Id(string json, string name = "ID")
    {
        return int.Parse(Regex.Match(json, "\"" + name + "\":(\\d+)").Groups[1].Value);
    }

    private static byte[] Png()
    {
        // A blank 40 by 30 bitmap saved as PNG gives real image bytes for uploads whose format is
        // checked.
        using (var bitmap = new System.Drawing.Bitmap(40, 30))
        using (var stream = new MemoryStream())
        {
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            return stream.ToArray();
        }
    }

    [Fact]
    public void VisitorRegistersLogsInAndOutEditsProfileAndInterestsAndResetsPassword()
    {
        var visitor = new Visitor(_site.Address);
        // Answers are collected first and asserted at the end; the duplicate registration, the
        // wrong login and the reset come from fresh visitors that carry no cookies of the new
        // user.
        string registered = visitor.Call("CommunityProfile", "Register", "{'email':'eve@example.org','password':'eve-pw','enableSsl':false}");
        string again = new Visitor(_site.Address).Call("CommunityProfile", "Register", "{'email':'eve@example.org','password':'x','enableSsl':false}");
        string wrong = new Visitor(_site.Address).LogIn("eve@example.org", "nope");
        var eve = new Visitor(_site.Address);
        string login = eve.LogIn("eve@example.org", "eve-pw");
        // SaveProfile answers a bare JSON string, which Call's trimming lets Assert.Equal match
        // exactly.
        string saved = eve.Call("CommunityProfile", "SaveProfile", "{'name':'Eve Lund','email':'eve@example.org','birthDate':'1991-05-06','gender':'Female','location':'Shore'}");
        string badMail = eve.Call("CommunityProfile", "SaveProfile", "{'name':'Eve Lund','email':'eve-at-example','birthDate':'1991-05-06','gender':'Female','location':'Shore'}");
        string interests = eve.Call("CommunityProfile", "SaveInterests", "{'interests':'Sailing, Birds'}");
        // The start page for the logged-in user is expected to show the saved name and interests.
        string page = eve.Get("/");
        // A member without edit rights asks for a version in the on-page preview.
        string version = eve.Get("/Templates/DemoSite/Pages/Start.aspx?id=4&DE_VM=16&DE_LNK=4");
        // Logs out by posting the start page back with the community bar's log-out button as the
        // event target; the answer is expected to show the login panel.
        string loggedOut = eve.PostBack("/", "ctl00$CommunityBar$logOutButton");
        string reset = new Visitor(_site.Address).Call("CommunityProfile", "ResetPassword", "{'email':'eve@example.org','enableSsl':false}");
        // The reset mail is found by recipient and text, taking the last match in case earlier
        // mails also fit.
        string mail = _site.Mails().Last(m => m.Contains("To: eve@example.org") && m.Contains("new password"));
        // The new password is the word after the label in the mail; if it is absent this is empty,
        // and the final login assertion fails.
        string newPassword = Regex.Match(mail, "Overlook: (\\w+)").Groups[1].Value;

        Assert.Contains("\"IsSuccess\":true", registered);
        Assert.Contains(_site.Mails(), m => m.Contains("To: eve@example.org") && m.Contains("password: eve-pw"));
        Assert.Contains("The e-mail address eve@example.org is in use.", again);
        Assert.Contains("The user name or password is wrong.", wrong);
        Assert.Contains("\"IsSuccess\":true", login);
        Assert.Equal("\"Saved\"", saved);
        Assert.Equal("\"The e-mail address is not valid.\"", badMail);
        Assert.Equal("\"Sailing, Birds\"", interests);
        Assert.Contains("class=\"userName\">Eve Lund<", page);
        Assert.Contains(">Sailing, Birds</textarea>", page);
        Assert.DoesNotContain("hiddenPageStruct", version);
        Assert.Contains("class=\"loginPanel\"", loggedOut);
        Assert.Contains("\"IsSuccess\":true", reset);
        // The old password must stop working once it is reset.
        Assert.Contains("The user name or password is wrong.", new Visitor(_site.Address).LogIn("eve@example.org", "eve-pw"));
        Assert.Contains("\"IsSuccess\":true", new Visitor(_site.Address).LogIn("eve@example.org", newPassword));
    }

    [Fact]
    public void ClubIsRegisteredFromItsLinkAndJoinedFromAnInvitationWithWallMembersAndDescription()
    {
        var owner = new Visitor(_site.Address);
        // After NewClub the owner is logged in through its cookies, and its Url is the club's home
        // page.
        int club = NewClub(owner, "olga@example.org", "Rowers");
        string home = owner.Url;
        var guest = new Visitor(_site.Address);
        // The guest registers, and so is logged in, before following the invitation, which is
        // bound to the invited address.
        guest.Call("CommunityProfile", "Register", "{'email':'gus@example.org','password':'gus-pw','enableSsl':false}");
        string emptyPost = owner.Call("ClubService", "PostWall", "{'clubId':" + club + ",'messageContent':'','currentLanguageID':'en'}");
        owner.Call("ClubService", "PostWall", "{'clubId':" + club + ",'messageContent':'Boats out at six.','currentLanguageID':'en'}");
        string description = owner.Call("ClubService", "SaveClubDescription", "{'currentClubId':" + club + ",'description':'We row on the lake.'}");
        string logo = owner.Upload("UploadClubLogo", new[] { "objectIdToUpload", club.ToString() }, Tuple.Create("logo.png", Png()));
        string invited = owner.Call("ClubService", "InviteMemberByEmail", "{'listEmail':'gus@example.org','messageInvation':'Row with us','clubId':" + club + ",'enableSsl':false}");
        // The invitation link is the first http URL in the newest mail to the guest that names the
        // club.
        string link = Regex.Match(_site.Mails().Last(m => m.Contains("To: gus@example.org") && m.Contains("Rowers")), "http://\\S+").Value;
        // Putting "0" right after "code=" spoils the code, e.g. code=ab12 becomes code=0ab12, so
        // the page must call the link invalid.
        string badCode = guest.Get(link.Replace("code=", "code=0"));
        guest.Get(link);
        string joined = guest.Url;
        string members = guest.Call("ClubService", "GetClubMembers", "{'clubID':" + club + ",'query':'gus'}");
        string none = guest.Call("ClubService", "GetClubMembers", "{'clubID':" + club + ",'query':'nobody'}");
        string page = guest.Get(home);

        Assert.Contains("/ClubHome.aspx?id=", home);
        Assert.Contains("Write a message first.", emptyPost);
        Assert.Contains("\"IsSuccess\":true", description);
        Assert.Contains("\"IsSuccess\":true", logo);
        Assert.Contains("The invitations are sent.", invited);
        Assert.Contains("Row with us", _site.Mails().Last(m => m.Contains("To: gus@example.org")));
        Assert.Contains("The invitation link is not valid.", badCode);
        // home is cut from "/Templates" onward and prefixed with the site address again, so the
        // comparison does not depend on how the host appeared in the redirect URL.
        Assert.Equal(_site.Address + home.Substring(home.IndexOf("/Templates")), joined);
        Assert.Contains("\"DisplayName\":\"gus \"", members);
        Assert.Contains("\"Items\":[]", none);
        Assert.Contains("<h1>Rowers</h1>", page);
        Assert.Contains("Boats out at six.", page);
        Assert.Contains("gus  joined the club.", page);
        Assert.Contains("class=\"clubDescription\"", page);
        Assert.Contains("We row on the lake.", page);
        // Expects the uploaded logo to be served from /ImageGallery with alt text naming the club.
        Assert.Matches("src=\"/ImageGallery/[^\"]+\" alt=\"Logo of Rowers\"", page);
    }

    [Fact]
    public void ClubBlogEntriesAreCreatedUpdatedListedReportedAndRemoved()
    {
        var owner = new Visitor(_site.Address);
        int club = NewClub(owner, "bea@example.org", "Readers");
        // The blog id sits in escaped JSON inside the club blog page; turning \" back into " lets
        // Id find "NewsBlogID":n.
        int blog = Id(owner.Get(_site.Pages["ClubBlog"] + "&clubid=" + club).Replace("\\\"", "\""), "NewsBlogID");
        string created = owner.Call("BlogService", "CreateEntry", "{'blogID':" + blog + ",'title':'First book','postText':'<p>We read the lighthouse keeper.</p>','languageID':'en'}");
        // Id takes the first "ID" in the answer as the new entry's id.
        int entry = Id(created);
        string updated = owner.Call("BlogService", "UpdateEntry", "{'entryID':" + entry + ",'title':'First book, chapter one','postText':'<p>Chapter one is read.</p>'}");
        // This second entry exists only to be removed later.
        int second = Id(owner.Call("BlogService", "CreateEntry", "{'blogID':" + blog + ",'title':'Second book','postText':'<p>Next month.</p>','languageID':'en'}"));
        string listed = owner.Call("BlogService", "ListBlogEntries", "{'blogID':" + blog + "}");
        var reader = new Visitor(_site.Address);
        reader.Call("CommunityProfile", "Register", "{'email':'rex@example.org','password':'pw','enableSsl':false}");
        string entryPage = reader.Get(_site.Pages["BlogEntry"] + "&clubid=" + club + "&entryid=" + entry);
        // Another registered member reports the entry through the page's link button; the owner's
        // later list is expected to show IsReported.
        reader.PostBack(_site.Pages["BlogEntry"] + "&clubid=" + club + "&entryid=" + entry, "ctl00$MainRegion$ucBlogEntry$lbReportEntry");
        // Removal names the club as well as the entry.
        string removed = owner.Call("BlogService", "RemoveBlogEntry", "{'clubID':" + club + ",'entryID':" + second + "}");
        string after = owner.Call("BlogService", "ListBlogEntries", "{'blogID':" + blog + "}");

        Assert.Contains("The blog entry is posted.", created);
        Assert.Contains("\"Title\":\"First book, chapter one\"", updated);
        Assert.Contains("\"Title\":\"Second book\"", listed);
        Assert.Contains("\"Title\":\"First book, chapter one\"", listed);
        Assert.Contains("<h2>First book, chapter one</h2>", entryPage);
        Assert.Contains("<p>Chapter one is read.</p>", entryPage);
        Assert.Contains("Report abuse", entryPage);
        Assert.Contains("\"IsSuccess\":true", removed);
        Assert.DoesNotContain("Second book", after);
        Assert.Contains("\"IsReported\":true", after);
    }

    [Fact]
    public void ClubEventsAreSavedLoadedListedAttendedAndRemoved()
    {
        var owner = new Visitor(_site.Address);
        int club = NewClub(owner, "ed@example.org", "Stargazers");
        var member = new Visitor(_site.Address);
        member.Call("CommunityProfile", "Register", "{'email':'mo@example.org','password':'pw','enableSsl':false}");
        owner.Call("ClubService", "InviteMemberByEmail", "{'listEmail':'mo@example.org','messageInvation':'Hi','clubId':" + club + ",'enableSsl':false}");
        // The member joins by following the invitation link from its mail.
        member.Get(Regex.Match(_site.Mails().Last(m => m.Contains("To: mo@example.org")), "http://\\S+").Value);
        // Builds a SaveEvent request for this club; it is used with -1 to create an event and with
        // a returned EventID to change one.
        string Event(int id, string title, string date) => "{'clubId':" + club + ",'eventId':" + id + ",'eventTitle':'" + title + "','eventDescription':'Telescopes on the hill.','eventDate':'" + date +
            "','startTime':'21:00','endTime':'23:30','hostedBy':'Ed','location':'Green hill','categoryId':0}";
        // A date that cannot be parsed must be refused.
        string badDate = owner.Call("ClubService", "SaveEvent", Event(-1, "Star night", "the 40th"));
        int night = Id(owner.Call("ClubService", "SaveEvent", Event(-1, "Star night", "2027-02-12")), "EventID");
        // Changing the date of the same event; the answer is expected to carry the new date
        // written out in long form.
        string moved = owner.Call("ClubService", "SaveEvent", Event(night, "Star night", "2027-02-13"));
        int other = Id(owner.Call("ClubService", "SaveEvent", Event(-1, "Moon night", "2027-03-01")), "EventID");
        // The owner of another club names this club's event with his own club.
        var rival = new Visitor(_site.Address);
        int rivalClub = NewClub(rival, "rex@example.org", "Comet hunters");
        // Swaps in the rival's own club id while keeping this club's event id; saving, loading and
        // removing that way must all answer IsSuccess false.
        string hijacked = rival.Call("ClubService", "SaveEvent", Event(night, "Comet night", "2027-02-14").Replace("'clubId':" + club, "'clubId':" + rivalClub));
        string peeked = rival.Call("ClubService", "LoadEvent", "{'clubId':" + rivalClub + ",'eventId':" + night + "}");
        string taken = rival.Call("ClubService", "RemoveEvent", "{'clubId':" + rivalClub + ",'eventId':" + night + "}");
        // Owner and member both attend, which is why the event page is expected to count 2.
        owner.Call("ClubService", "AttendRegistration", "{'clubId':" + club + ",'eventId':" + night + "}");
        string attended = member.Call("ClubService", "AttendRegistration", "{'clubId':" + club + ",'eventId':" + night + "}");
        string loaded = member.Call("ClubService", "LoadEvent", "{'clubId':" + club + ",'eventId':" + night + "}");
        // Removes only the second event, which must then be missing from the list.
        string removed = owner.Call("ClubService", "RemoveEvent", "{'clubId':" + club + ",'eventId':" + other + "}");
        string list = member.Call("ClubService", "LoadEventList", "{'clubId':" + club + "}");
        string page = member.Get(_site.Pages["ClubEvent"] + "&clubid=" + club);

        Assert.Contains("The date or time is not valid.", badDate);
        Assert.Contains("Saturday, February 13, 2027", moved);
        Assert.All(new[] { hijacked, peeked, taken }, answer => Assert.Contains("\"IsSuccess\":false", answer));
        Assert.Contains("\"DisplayName\":\"mo \"", attended);
        Assert.Contains("\"PeriodTime\":\"21:00 - 23:30\"", loaded);
        Assert.Contains("\"IsAttended\":true", loaded);
        Assert.Contains("\"IsSuccess\":true", removed);
        Assert.DoesNotContain("Moon night", list);
        Assert.Contains("\"DisplayName\":\"Test Person\"", list);
        Assert.Contains("<h3>Star night</h3>", page);
        Assert.Contains("<span class=\"count\">2</span>", page);
    }

    [Fact]
    public void GalleryImagesAndClubFilesAreUploadedListedAndRemoved()
    {
        var owner = new Visitor(_site.Address);
        int club = NewClub(owner, "gil@example.org", "Painters");
        // A .txt file must be refused as not an image.
        string notImage = owner.Upload("UploadGalleryImage", new[] { "clubID", club.ToString(), "imageTitles", "notes" }, Tuple.Create("notes.txt", Encoding.UTF8.GetBytes("hello")));
        // Titles for several images travel in one field, split by "@#!~^": "Boats" for the first
        // file and "Hill" for the second.
        string images = owner.Upload("UploadGalleryImage", new[] { "clubID", club.ToString(), "imageTitles", "Boats@#!~^Hill" },
            Tuple.Create("boats.png", Png()), Tuple.Create("hill.png", Png()));
        // The answer joins the new image ids with "|" in UploadedFileUrl, e.g. "12|13"; inside the
        // character class the pipe is literal.
        string ids = Regex.Match(images, "\"UploadedFileUrl\":\"([\\d|]+)\"").Groups[1].Value;
        string refreshed = owner.Call("ClubService", "RefreshGalleryImages", "{'imageIDs':'" + ids + "'}");
        // Removes the first id, the Boats image, so the club page is expected to list Hill but not
        // Boats.
        string removedImage = owner.Call("ClubService", "RemoveGalleryImage", "{'imageID':" + ids.Split('|')[0] + "}");
        string gallery = owner.Get(_site.Pages["Club"] + "&clubid=" + club);
        Func<string, byte[]> text = Encoding.UTF8.GetBytes;
        // With clubFileReplace false, a second upload under the same file name must be refused,
        // which "twice" checks.
        string file = owner.Upload("UploadClubFile", new[] { "clubID", club.ToString(), "clubFileTitle", "Colours", "clubFileDescription", "What to buy", "clubFileReplace", "false" },
            Tuple.Create("colours.txt", text("Blue, white")));
        string twice = owner.Upload("UploadClubFile", new[] { "clubID", club.ToString(), "clubFileTitle", "Colours", "clubFileDescription", "", "clubFileReplace", "false" },
            Tuple.Create("colours.txt", text("Red")));
        owner.Upload("UploadClubFile", new[] { "clubID", club.ToString(), "clubFileTitle", "Easels", "clubFileDescription", "", "clubFileReplace", "false" },
            Tuple.Create("easels.txt", text("Four")));
        string files = owner.Call("ClubService", "GetClubFileList", "{'clubID':" + club + ",'listingMode':'All'}");
        // The pattern depends on ID, ClubID and FileName appearing in that order with no spaces.
        string easels = Regex.Match(files, "\"ID\":\"(\\w+)\",\"ClubID\":\\d+,\"FileName\":\"easels.txt\"").Groups[1].Value;
        owner.Call("ClubService", "DeleteClubFile", "{'clubID':" + club + ",'fileID':'" + easels + "'}");
        string after = owner.Call("ClubService", "GetClubFileList", "{'clubID':" + club + ",'listingMode':'All'}");

        Assert.Contains("The image format is not supported.", notImage);
        Assert.Contains("\"Title\":\"Boats\"", refreshed);
        Assert.Contains("\"Title\":\"Hill\"", refreshed);
        Assert.Contains("\"IsSuccess\":true", removedImage);
        Assert.Contains(">Hill</li>", gallery);
        Assert.DoesNotContain(">Boats</li>", gallery);
        Assert.Contains("\"Title\":\"Colours\"", file);
        Assert.Contains("A file with that name is there already.", twice);
        Assert.Contains("easels.txt", files);
        // After the refused duplicate and the deleted easels.txt, the one remaining DownloadUrl
        // must still give the first content, fetched by a fresh visitor that is not logged in.
        Assert.Equal("Blue, white", new Visitor(_site.Address).Get(Regex.Match(after, "\"DownloadUrl\":\"([^\"]+)\"").Groups[1].Value));
        Assert.DoesNotContain("easels.txt", after);
    }

    [Fact]
    public void CommentsArePostedListedReportedAndDeletedOnEntriesImagesAndProductPages()
    {
        var owner = new Visitor(_site.Address);
        int club = NewClub(owner, "cat@example.org", "Cooks");
        int blog = Id(owner.Get(_site.Pages["ClubBlog"] + "&clubid=" + club).Replace("\\\"", "\""), "NewsBlogID");
        int entry = Id(owner.Call("BlogService", "CreateEntry", "{'blogID':" + blog + ",'title':'Soup','postText':'Leek soup.','languageID':'en'}"));
        // A single image is uploaded, so UploadedFileUrl holds one id and the pattern allows
        // digits only.
        string image = Regex.Match(owner.Upload("UploadGalleryImage", new[] { "clubID", club.ToString(), "imageTitles", "Bread" }, Tuple.Create("bread.png", Png())),
            "\"UploadedFileUrl\":\"(\\d+)\"").Groups[1].Value;
        // The product page's comment box carries its entity id in data-entityid.
        string product = Regex.Match(owner.Get("/Templates/DemoSite/Pages/ConferenceProduct.aspx?id=21"), "data-entitytype=\"PageEntity\" data-entityid=\"([^\"]+)\"").Groups[1].Value;
        // Posts a comment as the given visitor; the type names the kind of entity and the id is
        // sent as a string.
        string Post(Visitor who, string type, string id, string body) => who.Call("CommunityComment", "PostComment", "{'entityType':'" + type + "','entityID':'" + id + "','header':'Re','body':'" + body + "'}");
        // A fresh visitor is not logged in, so its post must fail.
        string anonymous = Post(new Visitor(_site.Address), "BlogEntry", entry.ToString(), "Hello?");
        // A non-numeric entry id must fail; the next line's unknown numeric id is expected to
        // answer with ArgumentNullException text.
        string badEntity = Post(owner, "BlogEntry", "soup", "Which entry?");
        string noEntry = Post(owner, "BlogEntry", "99999", "Which soup?");
        Post(owner, "BlogEntry", entry.ToString(), "Add pepper.");
        Post(owner, "Image", image, "Crusty.");
        Post(owner, "PageEntity", product, "Is there a kitchen?");
        string onEntry = owner.Call("CommunityComment", "GetCommentList", "{'entityType':'BlogEntry','entityID':'" + entry + "'}");
        string onImage = owner.Call("CommunityComment", "GetCommentList", "{'entityType':'Image','entityID':'" + image + "'}");
        string onProduct = owner.Call("CommunityComment", "GetCommentList", "{'entityType':'PageEntity','entityID':'" + product + "'}");
        // Cuts out the one brace-free JSON object holding this comment's text and reads its ID, so
        // no other comment's id in the list is taken.
        int comment = Id(Regex.Match(onProduct, "\\{[^{}]*Is there a kitchen\\?[^{}]*\\}").Value);
        string reported = owner.Call("CommunityComment", "ReportComment", "{'entityType':'PageEntity','commentID':" + comment + "}");
        string deleted = owner.Call("CommunityComment", "DeleteComment", "{'entityType':'PageEntity','commentID':" + comment + "}");
        string after = owner.Call("CommunityComment", "GetCommentList", "{'entityType':'PageEntity','entityID':'" + product + "'}");

        Assert.Contains("\"IsSuccess\":false", anonymous);
        Assert.Contains("\"IsSuccess\":false", badEntity);
        Assert.Contains("ArgumentNullException", noEntry);
        Assert.Contains("Add pepper.", onEntry);
        Assert.Contains("Crusty.", onImage);
        Assert.Contains("Is there a kitchen?", onProduct);
        Assert.Contains("\"IsSuccess\":true", reported);
        Assert.Contains("\"IsSuccess\":true", deleted);
        Assert.DoesNotContain("Is there a kitchen?", after);
    }

    [Fact]
    public void InvitationAndRegistrationLinksValidateOnlyWithTheirCodes()
    {
        var owner = new Visitor(_site.Address);
        int club = NewClub(owner, "ian@example.org", "Chess players");
        // The owner's club page shows a shareable invitation link in a read-only input.
        string ownersLink = Regex.Match(owner.Get(_site.Pages["Club"] + "&clubid=" + club), "id=\"invitationLink\" readonly=\"readonly\" value=\"([^\"]+)\"").Groups[1].Value;
        owner.Call("ClubService", "InviteMemberByEmail", "{'listEmail':'jo@example.org','messageInvation':'Hi','clubId':" + club + ",'enableSsl':false}");
        string mailed = Regex.Match(_site.Mails().Last(m => m.Contains("To: jo@example.org")), "http://\\S+").Value;
        var other = new Visitor(_site.Address);
        other.Call("CommunityProfile", "Register", "{'email':'kim@example.org','password':'pw','enableSsl':false}");
        // Another registered user who follows a link mailed to a different address must be
        // refused.
        string someoneElse = other.Get(mailed);
        // The shared link pointed at club - 1 must be rejected, since its code belongs to this
        // club.
        string otherClub = other.Get(ownersLink.Replace("clubid=" + club, "clubid=" + (club - 1)));
        // The unchanged shared link lets the same user join.
        other.Get(ownersLink);
        string joined = other.Url;
        // The code here is the MD5 of the e-mail alone rather than of e-mail, company and seed, so
        // registration must be refused.
        string badRegistration = new Visitor(_site.Address).PostBack(RegistrationLink("len@example.org", "Chess club", Md5("len@example.org")), null,
            "ctl00$MainRegion$RegisterClubControl$Email", "len@example.org", "ctl00$MainRegion$RegisterClubControl$Password", "pw",
            "ctl00$MainRegion$RegisterClubControl$Confirm", "Register the club");

        Assert.Contains("The invitation was sent to another e-mail address.", someoneElse);
        Assert.Contains("The invitation link is not valid.", otherClub);
        Assert.Contains("/ClubHome.aspx?id=", joined);
        Assert.Contains("This link is not valid for this e-mail address.", badRegistration);
    }

    [Fact]
    public void InterestsJoinOpenClubsAndInvitationsToPrivateClubsWaitForApproval()
    {
        var owner = new Visitor(_site.Address);
        int open = NewClub(owner, "una@example.org", "Swimmers");
        int membership = NewClub(new Visitor(_site.Address), "val@example.org", "Divers");
        int closed = NewClub(new Visitor(_site.Address), "wes@example.org", "Secret society");
        // A form post to Call.aspx with op=club sets a club's interests and security level
        // directly; in form encoding "+" is a space. The three clubs get Open, OpenMembership and
        // Private.
        owner.Send("/Call.aspx?op=club", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes("club=" + open + "&interests=Swimming,+Lakes&security=Open"));
        owner.Send("/Call.aspx?op=club", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes("club=" + membership + "&interests=Swimming&security=OpenMembership"));
        owner.Send("/Call.aspx?op=club", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes("club=" + closed + "&interests=Swimming&security=Private"));
        var swimmer = new Visitor(_site.Address);
        swimmer.Call("CommunityProfile", "Register", "{'email':'xia@example.org','password':'pw','enableSsl':false}");
        // The assertions expect this to make the swimmer a member of the Open club only, whose
        // interests include Lakes in a different case.
        swimmer.Call("CommunityProfile", "SaveInterests", "{'interests':'lakes, Running'}");
        var secretOwner = new Visitor(_site.Address);
        // NewClub gave every owner the password "pw", so the private club's owner logs in with it.
        secretOwner.LogIn("wes@example.org", "pw");
        secretOwner.Call("ClubService", "InviteMemberByEmail", "{'listEmail':'xia@example.org','messageInvation':'Hi','clubId':" + closed + ",'enableSsl':false}");
        swimmer.Get(Regex.Match(_site.Mails().Last(m => m.Contains("To: xia@example.org")), "http://\\S+").Value);
        string followed = swimmer.Url;

        Assert.Contains("/ClubHome.aspx?id=", followed); // the invitation was taken: the membership waits
        Assert.Contains("\"DisplayName\":\"xia \"", owner.Call("ClubService", "GetClubMembers", "{'clubID':" + open + ",'query':'xia'}"));
        Assert.Contains("\"Items\":[]", owner.Call("ClubService", "GetClubMembers", "{'clubID':" + membership + ",'query':'xia'}"));
        Assert.Contains("\"Items\":[]", owner.Call("ClubService", "GetClubMembers", "{'clubID':" + closed + ",'query':'xia'}"));
        // The blog id is read through the private club's owner; the swimmer, whose membership
        // still waits, must be refused when posting there.
        Assert.Contains("\"IsSuccess\":false", swimmer.Call("BlogService", "CreateEntry", "{'blogID':" + Id(secretOwner.Get(_site.Pages["ClubBlog"] + "&clubid=" + closed).Replace("\\\"", "\""), "NewsBlogID") +
            ",'title':'x','postText':'y','languageID':'en'}"));
    }

    [Fact]
    public void OnlyTheOwnerAuthorOrAnAdministratorRemovesEntriesCommentsImagesAndFiles()
    {
        var owner = new Visitor(_site.Address);
        int club = NewClub(owner, "pat@example.org", "Gardeners");
        var member = new Visitor(_site.Address);
        member.Call("CommunityProfile", "Register", "{'email':'quin@example.org','password':'pw','enableSsl':false}");
        owner.Call("ClubService", "InviteMemberByEmail", "{'listEmail':'quin@example.org','messageInvation':'Hi','clubId':" + club + ",'enableSsl':false}");
        // The member joins through the invitation mail before any removal is tried.
        member.Get(Regex.Match(_site.Mails().Last(m => m.Contains("To: quin@example.org")), "http://\\S+").Value);
        int blog = Id(owner.Get(_site.Pages["ClubBlog"] + "&clubid=" + club).Replace("\\\"", "\""), "NewsBlogID");
        int entry = Id(owner.Call("BlogService", "CreateEntry", "{'blogID':" + blog + ",'title':'Roses','postText':'Prune in March.','languageID':'en'}"));
        owner.Call("CommunityComment", "PostComment", "{'entityType':'BlogEntry','entityID':'" + entry + "','header':'Re','body':'Mind the thorns.'}");
        // This is the entry's only comment, so the first ID in the list is its id.
        int comment = Id(owner.Call("CommunityComment", "GetCommentList", "{'entityType':'BlogEntry','entityID':'" + entry + "'}"));
        string image = Regex.Match(owner.Upload("UploadGalleryImage", new[] { "clubID", club.ToString(), "imageTitles", "Tulips" }, Tuple.Create("tulips.png", Png())),
            "\"UploadedFileUrl\":\"(\\d+)\"").Groups[1].Value;
        owner.Upload("UploadClubFile", new[] { "clubID", club.ToString(), "clubFileTitle", "Seeds", "clubFileDescription", "", "clubFileReplace", "false" },
            Tuple.Create("seeds.txt", Encoding.UTF8.GetBytes("Peas")));
        // The club has only seeds.txt at this point, so the first ID in the list is that file's.
        string fileId = Regex.Match(owner.Call("ClubService", "GetClubFileList", "{'clubID':" + club + ",'listingMode':'All'}"), "\"ID\":\"(\\w+)\"").Groups[1].Value;
        // An ordinary member must not be allowed to upload club files.
        string memberUpload = member.Upload("UploadClubFile", new[] { "clubID", club.ToString(), "clubFileTitle", "Mine", "clubFileDescription", "", "clubFileReplace", "false" },
            Tuple.Create("mine.txt", Encoding.UTF8.GetBytes("x")));

        string entryByMember = member.Call("BlogService", "RemoveBlogEntry", "{'clubID':" + club + ",'entryID':" + entry + "}");
        string commentByMember = member.Call("CommunityComment", "DeleteComment", "{'entityType':'BlogEntry','commentID':" + comment + "}");
        string imageByMember = member.Call("ClubService", "RemoveGalleryImage", "{'imageID':" + image + "}");
        // The answer is not checked; the list read next must still contain seeds.txt.
        member.Call("ClubService", "DeleteClubFile", "{'clubID':" + club + ",'fileID':'" + fileId + "'}");
        string files = owner.Call("ClubService", "GetClubFileList", "{'clubID':" + club + ",'listingMode':'All'}");
        // The owner removes the entry only after all of the member's attempts have failed.
        string entryByOwner = owner.Call("BlogService", "RemoveBlogEntry", "{'clubID':" + club + ",'entryID':" + entry + "}");

        Assert.Contains("You may not do that.", entryByMember);
        Assert.Contains("\"IsSuccess\":false", commentByMember);
        Assert.Contains("\"IsSuccess\":false", imageByMember);
        Assert.Contains("You may not do that.", memberUpload);
        Assert.Contains("seeds.txt", files);
        Assert.Contains("\"IsSuccess\":true", entryByOwner);
    }
}
