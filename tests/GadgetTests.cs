/*
 * Serves a demo site over a generated visits file once per test class and checks the statistics
 * and iframe gadgets by their rendered HTML. GadgetSite writes the CSV, starts the site and yields
 * the dashboard address, and GadgetTests shares that one instance. Because of that sharing, every
 * test builds its gadget address with a fresh Guid and starts from a gadget the site has never
 * seen. Open and Update fetch a gadget's view, with or without a posted profile and time span, and
 * Report flattens the HTML into one comparable line. Dates are counted back from DateTime.Today,
 * so the expected counts hold on whatever day the tests run.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The site served once for the gadget tests, over visits of two profiles dated from today.</summary>
public sealed class GadgetSite : IDisposable
{
    private readonly IDisposable _server;

    public GadgetSite()
    {
        // A fresh Guid per fixture keeps two runs from sharing a site folder or its stored gadget
        // settings.
        Folder = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid());
        // The visits file must exist before Site.Serve starts the site, so the folders are made
        // first.
        Directory.CreateDirectory(Path.Combine(Folder, "site", "App_Data"));
        DateTime today = DateTime.Today;
        var visits = new StringBuilder("timestamp,ids,profile,browser,country,city,pageviews,visitortype\n");
        // Each call appends one CSV row, and the id ga:1 gets the profile Hotel while any other id
        // gets Club. The city, page views and visitor type are the same on every row.
        Action<int, string, string, string, string> visit = (daysAgo, time, ids, browser, country) => visits.AppendFormat(
            "{0:yyyy-MM-dd} {1},{2},{3},{4},{5},X,1,New\n", today.AddDays(-daysAgo), time, ids, ids == "ga:1" ? "Hotel" : "Club", browser, country);
        // The ages give each time span a different count for ga:1: 4 rows within a day (0 and 1
        // days ago), 6 within a week (adding 2 and 7), 8 within a month (adding 8 and 20) and 10
        // within a year (adding 40 and 200). The 400-day row is left out of every span.
        visit(400, "10:00", "ga:1", "Internet Explorer", "Norway");
        visit(200, "10:00", "ga:1", "Internet Explorer", "Norway");
        visit(40, "10:00", "ga:1", "Internet Explorer", "Sweden");
        visit(20, "10:00", "ga:1", "Firefox", "Germany");
        visit(8, "10:00", "ga:1", "Opera", "France");
        visit(7, "10:00", "ga:1", "Opera", "Norway");
        visit(2, "10:00", "ga:1", "Safari", "Germany");
        visit(1, "09:15", "ga:1", "Chrome", "Sweden");
        visit(0, "09:00", "ga:1", "Firefox", "Sweden");
        visit(0, "09:30", "ga:1", "Firefox", "Sweden");
        visit(0, "14:00", "ga:1", "Chrome", "Norway");
        // ga:2 has one visit about 100 days back and two 3 days back, giving 3 in a year and 2 in
        // a month, spread over two calendar months.
        visit(100, "10:00", "ga:2", "Safari", "Denmark");
        visit(3, "10:00", "ga:2", "Chrome", "Denmark");
        visit(3, "11:00", "ga:2", "Chrome", "Finland");
        File.WriteAllText(Path.Combine(Folder, "site", "App_Data", "analytics-visits.csv"), visits.ToString());
        _server = Site.Serve(Folder, out string address);
        Address = address + "/dashboard/";
    }

    public string Folder { get; private set; }
    public string Address { get; private set; }

    public void Dispose()
    {
        _server.Dispose();
    }
}

// The dashboard gadgets of the demo site (004) and of the analytics package (007), each reached
// through its own controller at dashboard/{module}/{gadgetId}/{controller}/{action}.
public class GadgetTests : IClassFixture<GadgetSite>
{
    private readonly GadgetSite _site;
    /// <summary>
    /// A plain WebClient without cookies; the IFrame test needs the anti-forgery cookie and uses
    /// CookieClient instead.
    /// </summary>
    private readonly WebClient _client = new WebClient();

    public GadgetTests(GadgetSite site)
    {
        _site = site;
    }

    private string Open(string gadget)
    {
        return _client.DownloadString(_site.Address + gadget);
    }

    /// <summary>
    /// Posts profileID and timespan as a form to the gadget's Update action and decodes the answer
    /// as UTF-8. The gadget stores the choice and answers with its refreshed view, as
    /// SettingsAreSavedPerGadget relies on.
    /// </summary>
    private string Update(string gadget, string profile, string timespan)
    {
        return Encoding.UTF8.GetString(_client.UploadValues(_site.Address + gadget + "/Update", new NameValueCollection { { "profileID", profile }, { "timespan", timespan } }));
    }

    private static string New(string module, string controller)
    {
        // Builds module/id/controller with a new Guid as id, so each call names a gadget with no
        // saved settings.
        return module + "/" + Guid.NewGuid() + "/" + controller;
    }

    /// <summary>The report's rows ("dimension value") and totals, and the chosen profile and time span.</summary>
    private static string Report(string html)
    {
        // Without RegexOptions.Singleline the dot stops at a line break, so a row or cell split
        // over lines would not be matched. For a table of Firefox 3 and Chrome 2 with "Total: 5,
        // ..." in its first paragraph and Hotel and Month selected, the result reads "Firefox 3;
        // Chrome 2 | Total: 5, ... | Hotel Month".
        return string.Join("; ", Regex.Matches(html, "<tr>(.*?)</tr>").Cast<Match>()
                .Select(r => string.Join(" ", Regex.Matches(r.Groups[1].Value, "<td>(.*?)</td>").Cast<Match>().Select(c => c.Groups[1].Value))))
            + " | " + Regex.Match(html, "<p>(.*?)</p>").Groups[1].Value
            + " | " + string.Join(" ", Regex.Matches(html, "selected=\"selected\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void BrowsersGadgetNeverSeenShowsTheFirstProfilesMonthMostVisitedFirstTiesByName()
    {
        // Within the month ga:1 has Firefox 20 days ago and twice today, Opera 8 and 7 days ago,
        // Chrome yesterday and today, and Safari 2 days ago. The tie of Chrome and Opera at 2 goes
        // by name ascending, and Hotel and Month are a new gadget's defaults.
        Assert.Equal("Firefox 3; Chrome 2; Opera 2; Safari 1 | Total: 8, min: 1, max: 3 | Hotel Month",
            Report(Open(New("EPiServer.DemoSite", "StatisticsBrowsers"))));
    }

    [Fact]
    public void DemographicsGadgetShowsCountriesMostVisitedFirstTiesByNameDescending()
    {
        // Germany and Norway both reach 2 within the month, and Norway comes first, by name
        // descending.
        Assert.Equal("Sweden 3; Norway 2; Germany 2; France 1 | Total: 8, min: 1, max: 3 | Hotel Month",
            Report(Open(New("EPiServer.DemoSite", "StatisticsDemographics"))));
    }

    [Fact]
    public void VisitorsGadgetShowsAWeeksVisitsDayByDay()
    {
        DateTime today = DateTime.Today;
        // Days without visits get no row; the week reaches the row of 7 days ago, and today's
        // three visits make one row.
        string[] days = { today.AddDays(-7).ToString("dd/MM-yyyy") + " 1", today.AddDays(-2).ToString("dd/MM-yyyy") + " 1", today.AddDays(-1).ToString("dd/MM-yyyy") + " 1", today.ToString("dd/MM-yyyy") + " 3" };
        Assert.Equal(string.Join("; ", days) + " | Total: 6, min: 1, max: 3 | Hotel Week",
            Report(Update(New("EPiServer.DemoSite", "StatisticsVisitors"), "ga:1", "Week")));
    }

    [Fact]
    public void IFrameGadgetIsConfiguredReopenedAndDeletedWithItsSettings()
    {
        string gadget = _site.Address + New("EPiServer.DemoSite", "IFrame");
        var client = new CookieClient();
        string form = client.DownloadString(gadget + "/Configure");
        // The token comes from the configure form's hidden field. The pattern expects the
        // attributes in the order name, type, value, and yields an empty token if they differ.
        string token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        // The ampersand in the frame source must come back HTML-encoded as &amp; in the iframe's
        // src attribute.
        client.UploadValues(gadget + "/StoreConfiguration", new NameValueCollection { { "__RequestVerificationToken", token }, { "FrameSource", "http://127.0.0.1/a?b=1&c=2" } });
        string reopened = client.DownloadString(gadget);
        // An empty-bodied DELETE to the gadget's own address removes it together with its stored
        // configuration.
        client.UploadString(gadget, "DELETE", "");
        string afterDelete = client.DownloadString(gadget);

        // A gadget with a new id shows no iframe, so the one in reopened came from the stored
        // configuration.
        Assert.DoesNotContain("<iframe", client.DownloadString(_site.Address + New("EPiServer.DemoSite", "IFrame")));
        Assert.Contains("<iframe src=\"http://127.0.0.1/a?b=1&amp;c=2\">", reopened);
        Assert.DoesNotContain("<iframe", afterDelete);
        Assert.DoesNotContain("127.0.0.1/a?b=1", File.ReadAllText(Path.Combine(_site.Folder, "site", "App_Data", "cms-store.xml")));
    }

    [Fact]
    public void PackageBrowsersGadgetUpdatedToTheOtherProfile()
    {
        Assert.Equal("Chrome 2; Safari 1 | Total: 3, min: 1, max: 2 | Club Year",
            Report(Update(New("AnalyticsGadget", "StatisticsBrowsers"), "ga:2", "Year")));
    }

    [Fact]
    public void PackageDemographicsGadgetShowsCountriesTiesByNameDescending()
    {
        // Denmark's 100-day visit falls outside the month, leaving one visit each from 3 days ago,
        // with Finland before Denmark.
        Assert.Equal("Finland 1; Denmark 1 | Total: 2, min: 1, max: 1 | Club Month",
            Report(Update(New("AnalyticsGadget", "StatisticsDemographics"), "ga:2", "Month")));
    }

    [Fact]
    public void PackageVisitorsGadgetShowsADayHourByHour()
    {
        // The Day span takes yesterday's 09:15 and today's 09:00 and 09:30 into hour 09, so hours
        // from different dates share a row.
        Assert.Equal("09 3; 14 1 | Total: 4, min: 1, max: 3 | Hotel Day",
            Report(Update(New("AnalyticsGadget", "StatisticsVisitors"), "ga:1", "Day")));
    }

    [Fact]
    public void TimespansReachBackADayAWeekAMonthAndAYearFromToday()
    {
        string gadget = New("EPiServer.DemoSite", "StatisticsBrowsers");
        // The same gadget is updated four times in a row, and only each answer's total is kept.
        string totals = string.Join(" ", new[] { "Day", "Week", "Month", "Year" }.Select(span => Regex.Match(Update(gadget, "ga:1", span), "Total: (\\d+)").Groups[1].Value));
        Assert.Equal("4 6 8 10", totals);
    }

    [Fact]
    public void VisitorsOfAYearAreGroupedByMonth()
    {
        string report = Report(Update(New("EPiServer.DemoSite", "StatisticsVisitors"), "ga:2", "Year"));
        string month = DateTime.Today.AddDays(-3).ToString("MM");
        string earlier = DateTime.Today.AddDays(-100).ToString("MM");
        // The expected months are sorted by their two-digit text. If the earlier visit fell in
        // November and the recent ones in February, the report would read "02 2; 11 1".
        Assert.Equal(string.Join("; ", new[] { earlier + " 1", month + " 2" }.OrderBy(m => m, StringComparer.Ordinal)) + " | Total: 3, min: 1, max: 2 | Club Year", report);
    }

    [Fact]
    public void SettingsAreSavedPerGadget()
    {
        string id = Guid.NewGuid().ToString();
        string first = "EPiServer.DemoSite/" + id + "/StatisticsBrowsers", second = New("EPiServer.DemoSite", "StatisticsBrowsers");
        // The second gadget is only opened, so it keeps the defaults; the first gadget's updates
        // must not change them.
        Open(second);
        Update(first, "ga:2", "Week");
        Update(first, "ga:2", "Year");

        Assert.EndsWith("| Club Year", Report(Open(first)));
        Assert.EndsWith("| Hotel Month", Report(Open(second)));
        // The store keeps gadget settings as escaped markup, so the id follows "GadgetId&gt;".
        // Exactly one match means the first gadget's two updates left a single record.
        Assert.Single(Regex.Matches(File.ReadAllText(Path.Combine(_site.Folder, "site", "App_Data", "cms-store.xml")), "GadgetId&gt;" + id));
    }

    /// <summary>Keeps the cookies that the anti-forgery token needs.</summary>
    private sealed class CookieClient : WebClient
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        protected override WebRequest GetWebRequest(Uri address)
        {
            // Sharing one container across requests sends back the cookie set with the configure
            // form, which the anti-forgery check pairs with the posted token.
            var request = (HttpWebRequest)base.GetWebRequest(address);
            request.CookieContainer = _cookies;
            return request;
        }
    }
}
