using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using EPiServer;
using EPiServer.Common;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Xunit;

// The demo site (004) served by the start command, on a new store.
public class SiteTests
{
    private static void DescribeStartPage()
    {
        Site.Open();
        PageData start = DataFactory.Instance.GetPage(PageReference.StartPage);
        // The global blocks of the start page's site: in the global block container below its shadow page in the add-on's data container (3).
        PageData shadow = DataFactory.Instance.GetChildren(new PageReference(3)).Single(p => p.PageName == "S_" + start.PageLink.ID);
        PageData globals = DataFactory.Instance.GetChildren(shadow.PageLink).Single(p => p.PageName == "[Global function container]");
        Site.Result(start.PageName + " | " + PageType.Load(start.PageTypeID).FileName + " | " +
            string.Join(", ", DataFactory.Instance.GetChildren(start.PageLink).Select(p => p.PageName)) + " | global blocks: " +
            string.Join(", ", DataFactory.Instance.GetChildren(globals.PageLink).Select(p => p.PageName)) + " | clubs: " +
            string.Join(", ", ClubHandler.Instance.GetClubs(EntityStatus.Approved, ClubHideStatus.All, null, 1, 10, out int count).Select(c => c.Header + " of " + c.Owner.UserName)));
    }

    [Fact]
    public void SetupOnANewSiteImportsTheContentAndMakesItsStartPageTheSites()
    {
        string site = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        string again, home, about, contact;
        HttpStatusCode missing;
        using (Site.Serve(site, out string address))
        {
            var client = new WebClient();
            string step1 = client.DownloadString(address + "/Setup/InstallationStep1.aspx");
            var form = new NameValueCollection { { "btnFinish", "Install" } };
            foreach (Match field in Regex.Matches(step1, "name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\""))
            {
                form.Add(field.Groups[1].Value, WebUtility.HtmlDecode(field.Groups[2].Value));
            }
            try
            {
                client.UploadValues(address + "/Setup/InstallationStep1.aspx", form);
            }
            catch (WebException e) when (e.Response != null)
            {
                // Step 2 ends by sending the browser to the start page; its answer is not this test's.
            }
            home = client.DownloadString(address + "/");
            about = client.DownloadString(address + "/Templates/DemoSite/Pages/Standard.aspx?id=5");
            contact = client.DownloadString(address + "/Templates/DemoSite/Pages/Contact.aspx?id=12");
            try
            {
                client.DownloadString(address + "/Templates/DemoSite/Pages/Standard.aspx?id=999");
                missing = HttpStatusCode.OK;
            }
            catch (WebException e) when (e.Response != null)
            {
                missing = ((HttpWebResponse)e.Response).StatusCode;
            }
            var request = (HttpWebRequest)WebRequest.Create(address + "/Setup/InstallationStep1.aspx");
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                again = response.StatusCode + " " + response.Headers["Location"];
            }
        }
        string start = Site.Run(Path.Combine(site, "site", "App_Data"), DescribeStartPage);

        Assert.StartsWith("Overlook | /Templates/DemoSite/Pages/Start.aspx | ", start);
        Assert.Contains("Contact us", start);
        // Step 2 moved the setup data's global block from the global blocks of the start page that step 1 ran under (the root) to the new start page's.
        Assert.Contains(" | global blocks: Opening hours | ", start);
        // The community data, imported through 006 before the site restarted, is still there.
        Assert.EndsWith(" | clubs: Hiking club of emma", start);
        Assert.StartsWith("Redirect", again);
        // The site's root address shows the start page, to a visitor in view mode.
        Assert.Contains("Overlook - Overlook", home);
        Assert.Contains("PageMode: 'ViewMode', PageID: 4,", home);
        Assert.Contains(">About the hotel</a>", home);
        // The footer lists the children of the page the start page names.
        Assert.Contains("<h3>Rooms and activities</h3>", home);
        Assert.Equal(HttpStatusCode.NotFound, missing);
        // The start page's blocks show their own values, nested ones too (a club's blocks in dividers).
        Assert.Contains("class=\"teaser teaserBlue\"", home);
        Assert.Contains("<h2>Stay and play</h2>", home);
        Assert.Contains("Welcome to the Overlook", home);
        Assert.Contains("<h2>News from the hiking club</h2>", home);
        Assert.Contains("First walk of the season", home);
        Assert.Contains("<hr class=\"dottedLine\" />", home);
        Assert.Contains("<h3>A guided hike</h3>", home);
        Assert.Contains("padding:10px 5px 20px 5px", home);
        // A function picker on another page shows the start page's text block; a form block its heading.
        Assert.Contains("Welcome to the Overlook", about);
        Assert.Contains("Tell us about your stay", about);
        // Every page has the logo and the footer of the start page's dynamic properties; the contact page shows the global block.
        Assert.Contains("<img src=\"/Templates/DemoSite/Styles/Images/logo.png\"", about);
        Assert.Contains("<h3>Rooms and activities</h3>", contact);
        Assert.Contains("<span>Opening hours</span>", contact);
    }
}
