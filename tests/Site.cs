using System;
using System.Diagnostics;
using System.IO;
using System.Net;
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
