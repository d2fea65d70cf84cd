// Stand-in for the CMS's web layer (EPiServer.UriSupport, EPiServer.Web.*, the page base classes):
// addresses are the page template's path with "?id=N" (friendly URLs are not rebuilt), and the
// base classes find the current page from that id.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using EPiServer.Core;
using EPiServer.Web.PageExtensions;

namespace EPiServer
{
    public static class UriSupport
    {
        /// <summary>The site's root address, "/" when none is configured.</summary>
        public static Uri SiteUrl { get { return Configuration.Settings.Instance.SiteUrl; } }

        public static Uri UIUrl { get { return Configuration.Settings.Instance.UIUrl; } }

        /// <summary>An application-relative path ("~/...") as a path from the site root.</summary>
        public static string ResolveUrlBySettings(string url)
        {
            if (url == null || !url.StartsWith("~"))
            {
                return url;
            }
            string root = HttpRuntime.AppDomainAppVirtualPath ?? "/";
            return (root.TrimEnd('/') + "/" + url.Substring(1).TrimStart('/'));
        }

        /// <summary>A path under the edit and admin user interface ("UI/..." relative to its root); a path from the site root stays as it is.</summary>
        public static string ResolveUrlFromUIBySettings(string url)
        {
            return url != null && url.StartsWith("/") ? url : Combine(Configuration.Settings.Instance.UIUrl.ToString(), url);
        }

        /// <summary>A path under the shared scripts and pages ("Util/..." relative to its root).</summary>
        public static string ResolveUrlFromUtilBySettings(string url)
        {
            return Combine(Configuration.Settings.Instance.UtilUrl.ToString(), url);
        }

        public static string AbsoluteUrlBySettings(string url)
        {
            return Combine(SiteUrl.ToString(), ResolveUrlBySettings(url));
        }

        public static string AbsoluteUrlFromUIBySettings(string url)
        {
            return Combine(SiteUrl.ToString(), ResolveUrlFromUIBySettings(url));
        }

        public static string Combine(string first, string second)
        {
            if (string.IsNullOrEmpty(first)) return second ?? string.Empty;
            if (string.IsNullOrEmpty(second)) return first;
            if (Uri.IsWellFormedUriString(second, UriKind.Absolute)) return second;
            return first.TrimEnd('/') + "/" + second.TrimStart('/');
        }

        /// <summary>The address with the query parameter set to the value (replacing an earlier value).</summary>
        public static string AddQueryString(string url, string parameter, string value)
        {
            var builder = new UrlBuilder(url);
            builder.QueryCollection[parameter] = value;
            return builder.ToString();
        }
    }

    /// <summary>An address split into its path and query parameters.</summary>
    public class UrlBuilder
    {
        public UrlBuilder(string url)
        {
            url = url ?? string.Empty;
            int query = url.IndexOf('?');
            Path = query < 0 ? url : url.Substring(0, query);
            QueryCollection = HttpUtility.ParseQueryString(query < 0 ? string.Empty : url.Substring(query + 1));
        }

        public string Path { get; set; }
        public NameValueCollection QueryCollection { get; private set; }
        public string Query { get { return QueryCollection.ToString(); } }

        /// <summary>The address as a URI; a relative one is taken from the site's root.</summary>
        public Uri Uri
        {
            get { return new Uri(UriSupport.SiteUrl, ToString()); }
            set
            {
                var url = new UrlBuilder(value.ToString());
                Path = url.Path;
                QueryCollection = url.QueryCollection;
            }
        }

        public override string ToString()
        {
            string query = QueryCollection.ToString();
            return query.Length == 0 ? Path : Path + "?" + query;
        }
    }
}

namespace EPiServer.Web
{
    /// <summary>
    /// Converts between internal and external addresses; friendly addresses are not made, so both
    /// are the same. The internal object of an address with "?id=N" is the page's reference.
    /// </summary>
    public class UrlRewriteProvider
    {
        /// <summary>Raised after an address was converted; handlers may change its Url.</summary>
        public event EventHandler<UrlRewriteEventArgs> ConvertedToInternal;

        public static bool IsFurlEnabled { get { return false; } }

        public bool ConvertToExternal(UrlBuilder url, object internalObject, Encoding toEncoding)
        {
            return true;
        }

        public bool ConvertToInternal(UrlBuilder url, out object internalObject)
        {
            PageReference page;
            internalObject = PageReference.TryParse(url.QueryCollection["id"], out page) ? page : null;
            if (internalObject == null && url.Uri.AbsolutePath == "/" && PageReference.StartPage.ID != PageReference.RootPage.ID)
            {
                // The site's root address serves the start page.
                var start = new UrlBuilder(DataFactory.Instance.GetPage(PageReference.StartPage).LinkURL);
                url.Path = start.Path;
                url.QueryCollection.Add(start.QueryCollection);
                internalObject = PageReference.StartPage;
            }
            var handler = ConvertedToInternal;
            if (handler != null)
            {
                handler(this, new UrlRewriteEventArgs(url) { Internal = internalObject });
            }
            return true;
        }
    }

    public class UrlRewriteEventArgs : EventArgs
    {
        public UrlRewriteEventArgs(UrlBuilder url) { Url = url; }
        public UrlBuilder Url { get; private set; }
        public object Internal { get; set; }
    }

    /// <summary>
    /// The module that converts each request's address to the internal one (see UrlRewriteProvider)
    /// and serves the request from there when it changed. EPiServer.Global starts one per application instance.
    /// </summary>
    public class UrlRewriteModuleBase : IHttpModule
    {
        /// <summary>Raised when the module starts in an application instance.</summary>
        public static event EventHandler<UrlRewriteEventArgs> HttpRewriteInit;

        public void Init(HttpApplication application)
        {
            var handler = HttpRewriteInit;
            if (handler != null)
            {
                handler(this, new UrlRewriteEventArgs(null));
            }
            application.BeginRequest += (sender, e) => Rewrite(((HttpApplication)sender).Context);
        }

        private static void Rewrite(HttpContext context)
        {
            var url = new UrlBuilder(context.Request.Url.ToString());
            string original = url.ToString();
            object internalObject;
            if (Global.UrlRewriteProvider.ConvertToInternal(url, out internalObject) && url.ToString() != original)
            {
                Uri target = url.Uri;
                context.RewritePath(target.AbsolutePath, string.Empty, target.Query.TrimStart('?'));
            }
        }

        public void Dispose() { }
    }

    public static class PermanentLinkUtility
    {
        /// <summary>The page with the GUID, or an empty reference.</summary>
        public static PageReference FindPageReference(Guid pageGuid)
        {
            var map = PermanentLinkMapStore.Find(pageGuid) as PermanentPageLinkMap;
            return map == null ? PageReference.EmptyReference : map.PageReference;
        }

        public static Guid FindGuid(PageReference pageLink)
        {
            var map = PermanentLinkMapStore.Find(pageLink);
            return map == null ? Guid.Empty : map.Guid;
        }
    }

    public class PermanentLinkMap
    {
        public Guid Guid { get; set; }
        public string MappedUrl { get; set; }
    }

    public class PermanentPageLinkMap : PermanentLinkMap
    {
        public PageReference PageReference { get; set; }
    }

    /// <summary>Finds pages by their permanent GUID and back.</summary>
    public static class PermanentLinkMapStore
    {
        public static PermanentPageLinkMap Find(Guid guid)
        {
            lock (Store.Instance)
            {
                PageNode node = Store.Instance.Pages.Values.FirstOrDefault(n => n.Versions.Any(v => v.PageGuid == guid));
                return node == null ? null : Map(node);
            }
        }

        public static PermanentPageLinkMap Find(PageReference pageLink)
        {
            lock (Store.Instance)
            {
                PageNode node = PageReference.IsNullOrEmpty(pageLink) ? null : Store.Instance.Node(pageLink.ID);
                return node == null ? null : Map(node);
            }
        }

        private static PermanentPageLinkMap Map(PageNode node)
        {
            PageData page = node.Versions.First();
            return new PermanentPageLinkMap { Guid = page.PageGuid, PageReference = new PageReference(node.ID), MappedUrl = "?id=" + node.ID };
        }

        /// <summary>Replaces "~/link/GUID" addresses in the text with the pages' addresses.</summary>
        public static bool TryToMapped(string url, out string mappedUrl)
        {
            mappedUrl = url;
            Guid guid;
            string marker = "/link/";
            int at = url == null ? -1 : url.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (at < 0 || !Guid.TryParse(url.Substring(at + marker.Length).Split('.', '?')[0], out guid))
            {
                return false;
            }
            PageReference page = PermanentLinkUtility.FindPageReference(guid);
            if (PageReference.IsNullOrEmpty(page))
            {
                return false;
            }
            mappedUrl = DataFactory.Instance.GetPage(page).LinkURL;
            return true;
        }

        /// <summary>Maps the address in place; see TryToMapped.</summary>
        public static bool ToMapped(UrlBuilder url)
        {
            string mapped;
            if (!TryToMapped(url.ToString(), out mapped))
            {
                return false;
            }
            var target = new UrlBuilder(mapped);
            url.Path = target.Path;
            url.QueryCollection.Clear();
            url.QueryCollection.Add(target.QueryCollection);
            return true;
        }

        public static string ToMapped(string url)
        {
            string mapped;
            return TryToMapped(url, out mapped) ? mapped : url;
        }
    }
}

namespace EPiServer.Web.PageExtensions
{
    /// <summary>The page extension that sets the content language from the request.</summary>
    public static class CultureSupport
    {
        public const int OptionFlag = 1;
    }

    /// <summary>The page extension that saves the current page (SystemPageBase.SavePage).</summary>
    public static class SaveCurrentPage
    {
        public const int OptionFlag = 4;
    }

    /// <summary>The page extension that sends a request for a page to its own site.</summary>
    public static class SiteRedirect
    {
        public const int OptionFlag = 8;
    }

    /// <summary>The page extension that applies the edit and admin screens' theme, and the theme's images.</summary>
    public static class ThemeUtility
    {
        public const int OptionFlag = 16;

        public static string GetImageThemeUrl(Page page, string imagePath)
        {
            return UriSupport.ResolveUrlFromUIBySettings("App_Themes/Default/Images/" + imagePath);
        }
    }

    /// <summary>The page extension that loads the current page.</summary>
    public static class LoadCurrentPage
    {
        public const int OptionFlag = 2;
    }

    public interface ICurrentPage
    {
        PageData CurrentPage { get; set; }
    }
}

namespace EPiServer
{
    /// <summary>A page of the site: its current page is the one whose id the address carries.</summary>
    public class PageBase : Page, ICurrentPage, IPageSource
    {
        private PageData _currentPage;
        private readonly int _enabledOptions;
        private readonly int _disabledOptions;

        public PageBase() { }

        /// <summary>The page extensions (option flags) to turn on and off; the others are on.</summary>
        public PageBase(int enable, int disable)
        {
            _enabledOptions = enable;
            _disabledOptions = disable;
        }

        public bool IsOptionEnabled(int option)
        {
            return (_enabledOptions & option) != 0 || (_disabledOptions & option) == 0;
        }

        /// <summary>Adds a script file to the page.</summary>
        public void RegisterClientScriptFile(string url)
        {
            ClientScript.RegisterClientScriptInclude(typeof(PageBase), url, url);
        }

        public string ResolveUrlFromUtil(string path) { return UriSupport.ResolveUrlFromUtilBySettings(path); }

        public virtual PageData CurrentPage
        {
            get
            {
                if (_currentPage == null && !PageReference.IsNullOrEmpty(CurrentPageLink))
                {
                    _currentPage = DataFactory.Instance.GetPage(CurrentPageLink);
                }
                return _currentPage;
            }
            set { _currentPage = value; }
        }

        private PageReference _currentPageLink;

        public virtual PageReference CurrentPageLink
        {
            get
            {
                PageReference link;
                string id = HttpContext.Current == null ? null : HttpContext.Current.Request.QueryString["id"];
                return _currentPageLink ?? (PageReference.TryParse(id, out link) ? link : PageReference.StartPage);
            }
            set { _currentPageLink = value; _currentPage = null; }
        }

        /// <summary>The client events of the request.</summary>
        public EPiServer.ClientScript.ScriptManager ScriptManager { get { return EPiServer.ClientScript.ScriptManager.Current; } }

        public string TranslateForScript(string key) { return LanguageManager.Instance.TranslateForScript(key); }

        public PageDataCollection GetChildren(PageReference pageLink) { return DataFactory.Instance.GetChildren(pageLink); }
        public PageData GetPage(PageReference pageLink) { return DataFactory.Instance.GetPage(pageLink); }

        /// <summary>A key's text; a key "#name" is the page's own: /admin/{the page class, in lower case}/name.</summary>
        public string Translate(string key) { return LanguageManager.Instance.Translate(PageKey(this, key)); }

        internal static string PageKey(Page page, string key)
        {
            if (page == null || !key.StartsWith("#")) return key;
            Type type = page.GetType().Namespace == "ASP" ? page.GetType().BaseType : page.GetType();
            return "/admin/" + type.Name.ToLowerInvariant() + "/" + key.Substring(1);
        }

        public ContextMenu ContextMenu { get; } = new ContextMenu();
    }

    public class TemplatePage : PageBase
    {
        public TemplatePage() { }
        public TemplatePage(int enable, int disable) : base(enable, disable) { }

        /// <summary>
        /// Sends a visitor to sign in unless they may read the current page and it is published; one who
        /// may edit it also sees its drafts and versions. An address naming no stored page is left to the page.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            PageData page;
            try
            {
                page = CurrentPage;
            }
            catch (PageNotFoundException)
            {
                return;
            }
            if (page != null && (!page.QueryDistinctAccess(Security.AccessLevel.Read)
                || !page.CheckPublishedStatus(PagePublishedStatus.Published) && !page.QueryDistinctAccess(Security.AccessLevel.Edit)))
            {
                // Forms authentication sends a request answered 401 to sign in, with its address to come back to.
                Response.StatusCode = 401;
                Response.End();
            }
        }
    }

    public class SimplePage : PageBase { }

    /// <summary>A user control on a page of the site, seeing the page's current page.</summary>
    public class UserControlBase : UserControl, IPageSource
    {
        public virtual PageData CurrentPage
        {
            get { var page = Page as ICurrentPage; return page == null ? null : page.CurrentPage; }
        }

        public PageDataCollection GetChildren(PageReference pageLink) { return DataFactory.Instance.GetChildren(pageLink); }
        public PageData GetPage(PageReference pageLink) { return DataFactory.Instance.GetPage(pageLink); }

        public string Translate(string key) { return LanguageManager.Instance.Translate(key); }

        public string TranslateForScript(string key) { return LanguageManager.Instance.TranslateForScript(key); }
    }
}

namespace EPiServer.UI
{
    /// <summary>
    /// A page of the edit and admin screens: it shows a SystemMessageContainer at the top of its
    /// form (unless its markup places one), warns before leaving it with unsaved changes when asked,
    /// and saves CurrentPage as SavePageHandler says.
    /// </summary>
    public class SystemPageBase : PageBase
    {
        private SystemMessageContainer _messageContainer;

        public SystemPageBase() { }
        public SystemPageBase(int enable, int disable) : base(enable, disable) { }

        public SystemMessageContainer SystemMessageContainer
        {
            get { return _messageContainer ?? (_messageContainer = Find(this) ?? new SystemMessageContainer()); }
        }

        public bool IsPageLeaveCheckEnabled { get; set; }

        public SavePageHandler SavePageHandler { get; } = new SavePageHandler();

        /// <summary>The address of a file of the edit and admin screens.</summary>
        public string ResolveUrlFromUI(string path) { return UriSupport.ResolveUrlFromUIBySettings(path); }

        /// <summary>Copies what the property controls of the page were posted into their properties.</summary>
        public void PrepareForSave()
        {
            Apply(this);
        }

        private static void Apply(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                var control = child as IPropertyControl;
                if (control != null)
                {
                    control.ApplyChanges();
                }
                Apply(child);
            }
        }

        /// <summary>Saves CurrentPage with SavePageHandler.RequestedSaveAction; shows the page after when GoToViewPageAfterSave.</summary>
        public virtual bool SavePage()
        {
            PageReference saved = DataFactory.Instance.Save(CurrentPage, SavePageHandler.RequestedSaveAction);
            if (SavePageHandler.GoToViewPageAfterSave)
            {
                Response.Redirect(DataFactory.Instance.GetPage(saved).LinkURL);
            }
            return true;
        }

        /// <summary>The container goes into the form before view state is read, so the form's controls keep their places in it.</summary>
        protected override void OnInitComplete(EventArgs e)
        {
            base.OnInitComplete(e);
            if (Find(this) == null)
            {
                _messageContainer = SystemMessageContainer;
                PlaceMessageContainer();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            PlaceMessageContainer();
            if (IsPageLeaveCheckEnabled)
            {
                ClientScript.RegisterStartupScript(typeof(SystemPageBase), "pageleave",
                    "var EPiPageLeave={enabled:true,dirty:false};document.addEventListener('change',function(){EPiPageLeave.dirty=true;});" +
                    "(function(f){if(!f)return;var s=f.submit;f.submit=function(){EPiPageLeave.enabled=false;s.call(f);};" +
                    "f.addEventListener('submit',function(){EPiPageLeave.enabled=false;});})(document.forms[0]);" +
                    "window.addEventListener('beforeunload',function(e){if(EPiPageLeave.enabled&&EPiPageLeave.dirty){e.preventDefault();e.returnValue='';}});", true);
            }
        }

        private void PlaceMessageContainer()
        {
            if (_messageContainer != null && _messageContainer.Parent == null && Form != null)
            {
                try
                {
                    Form.Controls.AddAt(0, _messageContainer);
                }
                catch (HttpException)
                {
                    // The form holds <%= %> blocks, so no control can be added to it.
                }
            }
        }

        private static SystemMessageContainer Find(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                // HasControls does not make a control build its children (a data list would build them before its view state is read).
                SystemMessageContainer found = child as SystemMessageContainer ?? (child.HasControls() ? Find(child) : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>How SystemPageBase.SavePage saves.</summary>
    public class SavePageHandler
    {
        public EPiServer.DataAccess.SaveAction RequestedSaveAction { get; set; } = EPiServer.DataAccess.SaveAction.Save;
        public bool GoToViewPageAfterSave { get; set; }
        public bool IgnoreModifiedOnSave { get; set; }
    }

    public class SystemUserControlBase : UserControlBase { }
}
