using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EPiServer.Framework.Initialization;

/// <summary>
/// Runs work against a site of its own: a new application domain whose CMS store lives in a folder
/// of its own (started from the seed store of a new site) and whose configuration is the site's.
/// </summary>
public static class Site
{
    public static string Root
    {
        get
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "All.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }

    /// <summary>A new site's store folder, with the seed store and the site's language files.</summary>
    public static string NewStore()
    {
        string folder = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(Root, "004_EPiServerDemoSite", "seed", "cms-store.xml"), Path.Combine(folder, "cms-store.xml"));
        return folder;
    }

    /// <summary>Runs the work in a new domain over the store folder; the work leaves its text under "result".</summary>
    public static string Run(string store, CrossAppDomainDelegate work)
    {
        return EntityTransfer.Program.InNewDomain(Path.Combine(Root, "004_EPiServerDemoSite", "src", "web.config"), store, work);
    }

    /// <summary>Called first by each work: points the CMS store at the domain's store folder.</summary>
    public static void Open()
    {
        AppDomain.CurrentDomain.SetData("DataDirectory", AppDomain.CurrentDomain.GetData("file"));
        // Outside a web server, Mono's System.Web takes over the configuration system once it is
        // touched, after which the domain's own sections no longer read; they are read first.
        EPiServer.Composer.Configuration.ComposerSection.Initialize(HostType.WebApplication);
    }

    /// <summary>Starts the site as the web application does: the initialization engine runs every module.</summary>
    public static void Start()
    {
        Open();
        new InitializationEngine(HostType.WebApplication).Initialize();
    }

    /// <summary>Sends a request with the browser's cookies (a body makes it a POST); an error status answers with its page.</summary>
    public static HttpWebResponse Send(string url, CookieContainer cookies, bool followRedirects, string contentType, byte[] body)
    {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.CookieContainer = cookies;
        request.AllowAutoRedirect = followRedirects;
        request.Timeout = 300000;
        if (body != null)
        {
            request.Method = "POST";
            request.ContentType = contentType;
            using (var stream = request.GetRequestStream()) { stream.Write(body, 0, body.Length); }
        }
        try { return (HttpWebResponse)request.GetResponse(); }
        catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
    }

    /// <summary>
    /// Starts the site with the start command (already built) in the folder, waits until the
    /// application answers (nginx answers 502 until then), and stops it when disposed.
    /// </summary>
    public static IDisposable Serve(string outFolder, out string address)
    {
        // Sites served at the same time by test classes running in parallel get ports of their own.
        int port = new Random(Guid.NewGuid().GetHashCode()).Next(20000, 30000);
        address = "http://127.0.0.1:" + port;
        var start = new ProcessStartInfo("bash", Path.Combine(Root, "start") + " --no-build") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        start.EnvironmentVariables["OUT"] = outFolder;
        start.EnvironmentVariables["PORT"] = port.ToString();
        Process server = Process.Start(start);
        var deadline = DateTime.Now.AddSeconds(120);
        while (true)
        {
            try
            {
                using (var response = (HttpWebResponse)WebRequest.Create(address + "/").GetResponse()) { }
                break;
            }
            catch (WebException e) when (e.Response != null && ((HttpWebResponse)e.Response).StatusCode != HttpStatusCode.BadGateway)
            {
                break;
            }
            catch (WebException)
            {
                if (DateTime.Now > deadline || server.HasExited)
                {
                    throw new InvalidOperationException("The site did not start: " + server.StandardError.ReadToEnd());
                }
                Thread.Sleep(1000);
            }
        }
        return new Stopper(server);
    }

    private sealed class Stopper : IDisposable
    {
        private readonly Process _server;
        public Stopper(Process server) { _server = server; }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + _server.Id).WaitForExit();
            _server.WaitForExit(60000);
        }
    }

    public static void Result(string text)
    {
        AppDomain.CurrentDomain.SetData("result", text);
    }
}

/// <summary>A signed-in browser: keeps the sign-in cookie, does not follow redirects.</summary>
public sealed class Browser
{
    private readonly CookieContainer _jar = new CookieContainer();
    private readonly string _address;
    public HttpStatusCode Status;
    public string Location;

    public Browser(string address, string user)
    {
        _address = address;
        if (user != null)
        {
            Post("/Login.aspx", new NameValueCollection { { "username", user }, { "password", user } });
        }
    }

    public string Get(string path) { return Send(path, null); }

    public string Post(string path, NameValueCollection form) { return Send(path, form); }

    /// <summary>Posts the fields as multipart data with the text as the file of the field "package".</summary>
    public string Upload(string path, string file, params string[] fields)
    {
        string boundary = "----" + Guid.NewGuid().ToString("N");
        var body = new StringBuilder();
        for (int i = 0; i < fields.Length; i += 2)
        {
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
        }
        body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"package\"; filename=\"package.episerverdata\"\r\n\r\n" + file + "\r\n--" + boundary + "--\r\n");
        return Send(path, "multipart/form-data; boundary=" + boundary, Encoding.UTF8.GetBytes(body.ToString()));
    }

    private string Send(string path, NameValueCollection form)
    {
        return Send(path, "application/x-www-form-urlencoded", form == null ? null : Encoding.UTF8.GetBytes(string.Join("&", form.AllKeys.Select(k => Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(form[k] ?? "")))));
    }

    private string Send(string path, string contentType, byte[] body)
    {
        HttpWebResponse answer = Site.Send(path.StartsWith("http") ? path : _address + path, _jar, false, contentType, body);
        Status = answer.StatusCode;
        Location = answer.Headers["Location"];
        using (var reader = new StreamReader(answer.GetResponseStream())) { return reader.ReadToEnd(); }
    }

    /// <summary>The page's form fields as the browser posts them (checked boxes, first or selected options), with the given ones.</summary>
    public static NameValueCollection Form(string page, params string[] fields)
    {
        var form = new NameValueCollection();
        foreach (Match input in Regex.Matches(page, "<input\\b[^<]*>"))
        {
            var attributes = Regex.Matches(input.Value, "(\\w+)=\"([^\"]*)\"").Cast<Match>().GroupBy(a => a.Groups[1].Value).ToDictionary(a => a.Key, a => WebUtility.HtmlDecode(a.First().Groups[2].Value));
            string type = attributes.ContainsKey("type") ? attributes["type"] : "text";
            if (!attributes.ContainsKey("name") || type == "submit" || type == "button" || type == "image" || ((type == "checkbox" || type == "radio") && !input.Value.Contains("checked")))
            {
                continue;
            }
            form[attributes["name"]] = attributes.ContainsKey("value") ? attributes["value"] : type == "checkbox" ? "on" : "";
        }
        foreach (Match area in Regex.Matches(page, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
        {
            form[WebUtility.HtmlDecode(area.Groups[1].Value)] = WebUtility.HtmlDecode(area.Groups[2].Value).TrimStart('\r', '\n');
        }
        for (int i = 0; i < fields.Length; i += 2)
        {
            form[fields[i]] = fields[i + 1];
        }
        return form;
    }
}
