// Stand-in for the CMS's services: cache, settings, language texts, profile, dynamic data store,
// licensing (always refuses), soft links, virtual roles, HTML parsing and the edit context menu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Serialization;
using EPiServer.Core;
using EPiServer.Data;

namespace EPiServer
{
    /// <summary>The site's object cache: ASP.NET's runtime cache.</summary>
    public static class CacheManager
    {
        public static readonly Guid RemoveFromCacheEventId = new Guid("3d9a5a18-5a8c-4a6c-9f1a-6ab7f0e0c001");
        public static readonly Guid LocalCacheManagerRaiserId = Guid.NewGuid();

        public static object Get(string key) { return HttpRuntime.Cache.Get(key); }
        public static void Add(string key, object value) { HttpRuntime.Cache.Insert(key, value); }
        public static void Insert(string key, object value) { HttpRuntime.Cache.Insert(key, value); }

        /// <summary>Removes the item here and tells the other sites of a cluster (there are none) to do the same.</summary>
        public static void Remove(string key)
        {
            RemoveLocalOnly(key);
            Events.Clients.Event.Get(RemoveFromCacheEventId).Raise(LocalCacheManagerRaiserId, key);
        }

        public static void RemoveLocalOnly(string key) { HttpRuntime.Cache.Remove(key); }
        public static object RuntimeCacheGet(string key) { return HttpRuntime.Cache.Get(key); }
        public static void RuntimeCacheInsert(string key, object value) { HttpRuntime.Cache.Insert(key, value); }
        public static void RuntimeCacheInsert(string key, object value, CacheDependency dependency) { HttpRuntime.Cache.Insert(key, value, dependency); }
        public static void RuntimeCacheInsert(string key, object value, CacheDependency dependency, DateTime absoluteExpiration, TimeSpan slidingExpiration) { HttpRuntime.Cache.Insert(key, value, dependency, absoluteExpiration, slidingExpiration); }
        public static void RuntimeCacheAdd(string key, object value) { HttpRuntime.Cache.Insert(key, value); }
        public static void RuntimeCacheAdd(string key, object value, CacheDependency dependency) { HttpRuntime.Cache.Insert(key, value, dependency); }
        public static void RuntimeCacheRemove(string key) { HttpRuntime.Cache.Remove(key); }
    }

    /// <summary>The page cache; pages are read from the store each time, so there is nothing to remove.</summary>
    public static class DataFactoryCache
    {
        public static void RemovePage(PageReference pageLink) { }

        public static void Clear() { }

        /// <summary>The cache key under which things about a page are kept.</summary>
        public static string PageCommonCacheKey(PageReference pageLink) { return "EPPageCommon:" + pageLink; }

        public static string ResolveCacheKey(string cacheKey, out int pageId)
        {
            pageId = 0;
            return cacheKey;
        }
    }

    /// <summary>The search index; this stand-in keeps none: indexing a page writes a trace line (category "LazyIndexer") naming it.</summary>
    public static class LazyIndexer
    {
        public static void IndexNow() { }

        public static void IndexPage(int pageId)
        {
            System.Diagnostics.Trace.WriteLine("Indexed page " + pageId + ": " + DataFactory.Instance.GetPage(new PageReference(pageId)).PageName, "LazyIndexer");
        }
    }
}

namespace EPiServer.Configuration
{
    public class SiteElement
    {
        public string SiteId { get; set; }
    }

    /// <summary>
    /// The site's settings, from appSettings ("cms:siteUrl", "cms:uiUrl", "cms:siteId",
    /// "cms:siteDisplayName", "cms:pageStartId"); a start page set with Save is kept in the store.
    /// </summary>
    public class Settings
    {
        private static readonly Settings _instance = new Settings();

        public static Settings Instance { get { return _instance; } }

        private static string App(string key, string fallback)
        {
            return ConfigurationManager.AppSettings["cms:" + key] ?? fallback;
        }

        public Uri SiteUrl { get { return new Uri(App("siteUrl", "http://localhost/")); } }
        public Uri UIUrl { get { return new Uri(App("uiUrl", SiteUrl + "UI/")); } }
        public Uri UtilUrl { get { return new Uri(App("utilUrl", SiteUrl + "Util/")); } }
        public string SiteDisplayName { get { return App("siteDisplayName", "Site"); } }
        public string ConnectionStringName { get { return App("connectionStringName", "EPiServerDB"); } }
        public bool UIShowGlobalizationUserInterface { get; set; } = bool.Parse(App("showGlobalizationUserInterface", "false"));
        public SiteElement Parent { get { return new SiteElement { SiteId = App("siteId", "site") }; } }
        public int PageRootId { get { return 1; } }
        public int PageWastebasketId { get { return 2; } }

        public int PageStartId
        {
            get
            {
                int stored = Store.Instance.Data.PageStartId;
                return stored != 0 ? stored : int.Parse(App("pageStartId", "1"), CultureInfo.InvariantCulture);
            }
            set { _pendingStartId = value; }
        }

        private int _pendingStartId;

        public void Save()
        {
            if (_pendingStartId != 0)
            {
                lock (Store.Instance)
                {
                    Store.Instance.Data.PageStartId = _pendingStartId;
                    Store.Instance.Save();
                }
            }
        }
    }
}

namespace EPiServer.Core
{
    /// <summary>Texts of the site's language files (lang/*.xml): a key such as "/club/heading" is a path below the language element.</summary>
    public class LanguageManager
    {
        private static readonly LanguageManager _instance = new LanguageManager();
        private List<XmlElement> _languages;

        public static LanguageManager Instance { get { return _instance; } }

        private IEnumerable<XmlElement> Languages(string language)
        {
            if (_languages == null)
            {
                var list = new List<XmlElement>();
                string folder = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/lang") : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var document = new XmlDocument();
                        document.Load(file);
                        list.AddRange(document.SelectNodes("/languages/language").Cast<XmlElement>());
                    }
                }
                _languages = list;
            }
            return _languages.Where(l => string.Equals(l.GetAttribute("id"), language, StringComparison.OrdinalIgnoreCase))
                .Concat(_languages.Where(l => string.Equals(l.GetAttribute("id"), "en", StringComparison.OrdinalIgnoreCase)));
        }

        public string Translate(string key)
        {
            return Translate(key, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        public string Translate(string key, string language)
        {
            return TranslateFallback(key, "[Missing text " + key + " for " + language + "]", language);
        }

        public string Translate(string key, CultureInfo culture)
        {
            return Translate(key, culture.TwoLetterISOLanguageName);
        }

        public string TranslateFallback(string key, string fallback)
        {
            return TranslateFallback(key, fallback, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        private string TranslateFallback(string key, string fallback, string language)
        {
            string path = (key ?? string.Empty).TrimStart('/');
            if (path.Length == 0)
            {
                return fallback;
            }
            foreach (XmlElement element in Languages(language))
            {
                XmlNode node;
                try
                {
                    node = element.SelectSingleNode(path);
                }
                catch (System.Xml.XPath.XPathException)
                {
                    return fallback;
                }
                if (node != null)
                {
                    return node.InnerText;
                }
            }
            return fallback;
        }

        /// <summary>The text made safe inside a JavaScript string literal.</summary>
        public string TranslateForScript(string key)
        {
            return HttpUtility.JavaScriptStringEncode(Translate(key));
        }
    }
}

namespace EPiServer.Globalization
{
    public class ContentLanguage
    {
        private static readonly ContentLanguage _instance = new ContentLanguage();

        public static ContentLanguage Instance { get { return _instance; } }

        /// <summary>The language pages are read in: the request's "epslanguage" parameter, else English.</summary>
        public static CultureInfo PreferredCulture
        {
            get
            {
                string language = HttpContext.Current == null ? null : HttpContext.Current.Items["cms:contentLanguage"] as string;
                return CultureInfo.GetCultureInfo(string.IsNullOrEmpty(language) ? "en" : language);
            }
        }

        public static CultureInfo SpecificCulture { get { return CultureInfo.CreateSpecificCulture(PreferredCulture.Name); } }
        public static CultureInfo SpecificCultureInfo { get { return SpecificCulture; } }

        public void SetCulture()
        {
            if (HttpContext.Current != null)
            {
                string language = HttpContext.Current.Request.QueryString["epslanguage"];
                if (!string.IsNullOrEmpty(language))
                {
                    HttpContext.Current.Items["cms:contentLanguage"] = language;
                }
            }
        }

        public void SetCulture(string language)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Items["cms:contentLanguage"] = language;
            }
        }
    }

    public class UserInterfaceLanguage
    {
        private static readonly UserInterfaceLanguage _instance = new UserInterfaceLanguage();

        public static UserInterfaceLanguage Instance { get { return _instance; } }

        public void SetCulture(string name)
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(name);
        }
    }

    /// <summary>The culture that dates and numbers are written in.</summary>
    public class SystemLanguage
    {
        private static readonly SystemLanguage _instance = new SystemLanguage();

        public static SystemLanguage Instance { get { return _instance; } }

        public void SetCulture(string name)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(name);
        }
    }

    public static class GlobalizationSettings
    {
        public static string UICultureLanguageCode { get { return ConfigurationManager.AppSettings["cms:uiCulture"] ?? "en"; } }
    }
}

namespace EPiServer.Personalization
{
    /// <summary>The current user's settings; this stand-in keeps no profiles, so the language is the configured one.</summary>
    public class EPiServerProfile
    {
        public static bool Enabled { get { return false; } }
        public static EPiServerProfile Current { get { return new EPiServerProfile(); } }
        public string Language { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }
}

namespace EPiServer.Personalization.VisitorGroups
{
    /// <summary>A group of visitors that content can be personalized for.</summary>
    public class VisitorGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
    }

    public interface IVisitorGroupRepository
    {
        VisitorGroup Load(Guid id);
        IEnumerable<VisitorGroup> List();
        void Save(VisitorGroup group);
    }

    /// <summary>Visitor groups kept in the dynamic data store.</summary>
    public class VisitorGroupStore : IVisitorGroupRepository
    {
        private readonly Data.Dynamic.DynamicDataStore _store;

        public VisitorGroupStore(Data.Dynamic.DynamicDataStoreFactory factory)
        {
            _store = factory.GetStore(typeof(VisitorGroup)) ?? factory.CreateStore(typeof(VisitorGroup));
        }

        public VisitorGroup Load(Guid id) { return List().FirstOrDefault(g => g.Id == id); }

        public IEnumerable<VisitorGroup> List() { return _store.LoadAll<VisitorGroup>().OrderBy(g => g.Name).ToList(); }

        public void Save(VisitorGroup group)
        {
            if (group.Id == Guid.Empty)
            {
                group.Id = Guid.NewGuid();
            }
            _store.Save(group);
        }
    }

    /// <summary>Tells whether a visitor belongs to a visitor group: a role of that name.</summary>
    public class VisitorGroupHelper
    {
        public bool IsPrincipalInGroup(IPrincipal principal, string visitorGroupName)
        {
            return principal != null && principal.IsInRole(visitorGroupName);
        }
    }
}

namespace EPiServer.ClientScript
{
    public static class ClientScriptUtility
    {
        public static string ToScriptSafeString(string value)
        {
            return "'" + HttpUtility.JavaScriptStringEncode(value) + "'";
        }

        public static string ToScriptSafeIdentifier(string value)
        {
            return Regex.Replace(value ?? string.Empty, "[^A-Za-z0-9_]", "_");
        }
    }
}

namespace EPiServer.Data
{
    public class Identity
    {
        public Guid ExternalId { get; set; }
        public static Identity NewIdentity() { return new Identity { ExternalId = Guid.NewGuid() }; }
        public static Identity NewIdentity(Guid id) { return new Identity { ExternalId = id }; }
        public override string ToString() { return ExternalId.ToString(); }
    }
}

namespace EPiServer.Data.Dynamic
{
    public interface IDynamicData
    {
        Identity Id { get; set; }
    }

    /// <summary>A store of objects of one kind; objects are kept as XML in the CMS store.</summary>
    public class DynamicDataStore : IDisposable
    {
        private static readonly ConditionalWeakTable<object, Identity> _loaded = new ConditionalWeakTable<object, Identity>();

        internal DynamicDataStore(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IEnumerable<T> LoadAll<T>()
        {
            return Records().Select(Read).OfType<T>().ToList();
        }

        public IEnumerable<T> Items<T>() { return LoadAll<T>(); }

        public T Load<T>(Identity id)
        {
            return Records().Where(r => r.Id == id.ExternalId).Select(Read).OfType<T>().FirstOrDefault();
        }

        public object Load(Identity id)
        {
            return Records().Where(r => r.Id == id.ExternalId).Select(Read).FirstOrDefault();
        }

        /// <summary>The objects whose property of that name equals the value.</summary>
        public IEnumerable<object> Find(string propertyName, object value)
        {
            return Find<object>(propertyName, value);
        }

        public IEnumerable<T> Find<T>(string propertyName, object value)
        {
            return LoadAll<T>().Where(o =>
            {
                PropertyInfo property = o.GetType().GetProperty(propertyName);
                return property != null && Equals(property.GetValue(o, null), value);
            }).ToList();
        }

        /// <summary>Stores the object: again under its id when it has one (or was loaded from here), else as a new item.</summary>
        public Identity Save(object value)
        {
            var dynamicData = value as IDynamicData;
            Identity id;
            if (dynamicData != null && dynamicData.Id != null)
            {
                id = dynamicData.Id;
            }
            else if (!_loaded.TryGetValue(value, out id))
            {
                id = Identity.NewIdentity();
            }
            if (dynamicData != null)
            {
                dynamicData.Id = id;
            }
            var writer = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(writer, value);
            lock (Store.Instance)
            {
                var data = Store.Instance.Data;
                data.DynamicData.RemoveAll(r => r.StoreName == Name && r.Id == id.ExternalId);
                data.DynamicData.Add(new DynamicDataRecord { StoreName = Name, Id = id.ExternalId, Type = value.GetType().AssemblyQualifiedName, Xml = writer.ToString() });
                Store.Instance.Save();
            }
            _loaded.Remove(value);
            _loaded.Add(value, id);
            return id;
        }

        public void Delete(Identity id)
        {
            lock (Store.Instance)
            {
                Store.Instance.Data.DynamicData.RemoveAll(r => r.StoreName == Name && r.Id == id.ExternalId);
                Store.Instance.Save();
            }
        }

        public void Delete(object value)
        {
            Identity id;
            var dynamicData = value as IDynamicData;
            if (dynamicData != null && dynamicData.Id != null)
            {
                Delete(dynamicData.Id);
            }
            else if (_loaded.TryGetValue(value, out id))
            {
                Delete(id);
            }
        }

        public void DeleteAll()
        {
            lock (Store.Instance)
            {
                Store.Instance.Data.DynamicData.RemoveAll(r => r.StoreName == Name);
                Store.Instance.Save();
            }
        }

        public void Dispose() { }

        private List<DynamicDataRecord> Records()
        {
            lock (Store.Instance)
            {
                return Store.Instance.Data.DynamicData.Where(r => r.StoreName == Name).ToList();
            }
        }

        private static object Read(DynamicDataRecord record)
        {
            Type type = Type.GetType(record.Type);
            if (type == null)
            {
                return null;
            }
            object value = new XmlSerializer(type).Deserialize(new StringReader(record.Xml));
            var dynamicData = value as IDynamicData;
            if (dynamicData != null)
            {
                dynamicData.Id = Identity.NewIdentity(record.Id);
            }
            _loaded.Remove(value);
            _loaded.Add(value, Identity.NewIdentity(record.Id));
            return value;
        }
    }

    /// <summary>Stores are named after the type of their objects (its full name) unless named otherwise.</summary>
    public class DynamicDataStoreFactory
    {
        private static readonly DynamicDataStoreFactory _instance = new DynamicDataStoreFactory();

        public DynamicDataStoreFactory() { }

        public static DynamicDataStoreFactory Instance { get { return _instance; } }

        public DynamicDataStore GetStore(Type type) { return GetStore(type.FullName); }

        public DynamicDataStore GetStore(string storeName)
        {
            lock (Store.Instance)
            {
                return Store.Instance.Data.StoreNames.Contains(storeName) ? new DynamicDataStore(storeName) : null;
            }
        }

        public DynamicDataStore CreateStore(Type type) { return CreateStore(type.FullName, type); }

        public DynamicDataStore CreateStore(string storeName, Type type)
        {
            lock (Store.Instance)
            {
                if (!Store.Instance.Data.StoreNames.Contains(storeName))
                {
                    Store.Instance.Data.StoreNames.Add(storeName);
                    Store.Instance.Save();
                }
                return new DynamicDataStore(storeName);
            }
        }
    }
}

namespace EPiServer.Licensing
{
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message) { }
    }

    public class RestrictionEntry
    {
        public string Description { get; set; }
    }

    public class Restriction
    {
        public IList<RestrictionEntry> Entries { get; } = new List<RestrictionEntry>();
    }

    public class LicenseData
    {
        public IList<Restriction> Restrictions { get; } = new List<Restriction>();
        public void Validate() { }
    }

    /// <summary>Loads licences. The stand-in has no licence to give: it always refuses.</summary>
    public static class LicenseRuntime
    {
        public static LicenseData LoadLicense(Assembly assembly, string fileName, string licenseName, string keyName)
        {
            throw new LicenseException("No valid " + licenseName + " license was found (" + fileName + ").");
        }
    }
}

namespace EPiServer.Licensing.RestrictionTypes
{
    public class NotCommercialRestriction : RestrictionEntry { }
}

namespace EPiServer.DataAbstraction
{
    /// <summary>A link from one page's content to another page.</summary>
    public class SoftLink
    {
        public PageReference OwnerPageLink { get; set; }
        public PageReference ReferencedPageLink { get; set; }

        /// <summary>
        /// The pages whose properties point at the page: a page reference to it, its address
        /// ("id=N") or its permanent GUID in their text.
        /// </summary>
        public static SoftLinkCollection LoadReferencing(PageReference pageLink)
        {
            var links = new SoftLinkCollection();
            lock (Store.Instance)
            {
                PageNode target = Store.Instance.Node(pageLink.ID);
                string guid = target == null ? null : target.Versions.Select(v => v.PageGuid.ToString()).FirstOrDefault();
                var address = new Regex(@"\bid=" + pageLink.ID + @"(\b|_)");
                foreach (PageNode node in Store.Instance.Pages.Values.Where(n => n.ID != pageLink.ID))
                {
                    bool refers = node.Versions.SelectMany(v => v.Property).Where(p => !p.Name.StartsWith("Page", StringComparison.Ordinal) && !p.IsNull).Any(p =>
                    {
                        var reference = p.Value as PageReference;
                        if (reference != null)
                        {
                            return reference.ID == pageLink.ID;
                        }
                        string text = p.ToString();
                        return address.IsMatch(text) || (guid != null && text.IndexOf(guid, StringComparison.OrdinalIgnoreCase) >= 0);
                    });
                    if (refers)
                    {
                        links.Add(new SoftLink { OwnerPageLink = new PageReference(node.ID), ReferencedPageLink = new PageReference(pageLink.ID) });
                    }
                }
            }
            return links;
        }
    }

    public class SoftLinkCollection : List<SoftLink> { }
}

namespace EPiServer.Security
{
    /// <summary>An access list to be stored on a page.</summary>
    public class PageAccessControlList : AccessControlList
    {
        public PageAccessControlList(PageReference pageLink, AccessControlList acl)
        {
            PageLink = pageLink;
            foreach (var entry in acl.Values)
            {
                Add(entry);
            }
        }
    }

    /// <summary>The roles a principal has: those of the site's role provider, and Everyone and Authenticated.</summary>
    public static class VirtualRoles
    {
        public static string[] GetAllRoles()
        {
            var roles = System.Web.Security.Roles.Enabled ? System.Web.Security.Roles.GetAllRoles() : new string[0];
            return roles.Concat(new[] { "Everyone", "Authenticated", "Anonymous", "Creator" }).Distinct().ToArray();
        }

        public static string[] GetAllRolesForUser(string userName)
        {
            var roles = System.Web.Security.Roles.Enabled ? System.Web.Security.Roles.GetRolesForUser(userName) : new string[0];
            return roles.Concat(new[] { "Everyone", "Authenticated" }).Distinct().ToArray();
        }

        public static bool IsPrincipalInVirtualRole(IPrincipal principal, string role, object context)
        {
            return role == "Everyone" || (role == "Authenticated" && principal.Identity.IsAuthenticated) || (role == "Anonymous" && !principal.Identity.IsAuthenticated);
        }
    }

    public static class WindowsAdministratorsRole
    {
        public const string RoleName = "Administrators";
    }
}

namespace EPiServer.HtmlParsing
{
    public enum ParserOptions { Default }

    public class AttributeFragment
    {
        public string Name { get; set; }
        public string UnquotedValue { get; set; }
    }

    public class AttributeCollection : Dictionary<string, AttributeFragment>
    {
        public AttributeCollection() : base(StringComparer.OrdinalIgnoreCase) { }
        public new AttributeFragment this[string name] { get { AttributeFragment a; return TryGetValue(name, out a) ? a : null; } set { base[name] = value; } }
    }

    public class HtmlFragment
    {
        public string Value { get; set; }
    }

    public class ElementFragment : HtmlFragment
    {
        public string Name { get; set; }
        public AttributeCollection Attributes { get; } = new AttributeCollection();
        public bool NameEquals(string name) { return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>The start tags of a markup text, as element fragments with their attributes; other text is skipped.</summary>
    public class HtmlStreamReader : IEnumerable<HtmlFragment>
    {
        private static readonly Regex Tag = new Regex(@"<(?<name>[A-Za-z][\w:.-]*)(?<attributes>(?:\s+[\w:.-]+(?:\s*=\s*(?:""[^""]*""|'[^']*'|[^\s>]+))?)*)\s*/?>", RegexOptions.Compiled);
        private static readonly Regex Attribute = new Regex(@"(?<name>[\w:.-]+)(?:\s*=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s>]+)))?", RegexOptions.Compiled);
        private readonly string _text;

        public HtmlStreamReader(TextReader reader, ParserOptions options)
        {
            _text = reader.ReadToEnd();
        }

        public IEnumerator<HtmlFragment> GetEnumerator()
        {
            foreach (Match match in Tag.Matches(Regex.Replace(_text, "<!--.*?-->|<%--.*?--%>", string.Empty, RegexOptions.Singleline)))
            {
                var element = new ElementFragment { Name = match.Groups["name"].Value, Value = match.Value };
                foreach (Match attribute in Attribute.Matches(match.Groups["attributes"].Value))
                {
                    element.Attributes[attribute.Groups["name"].Value] = new AttributeFragment { Name = attribute.Groups["name"].Value, UnquotedValue = attribute.Groups["value"].Value };
                }
                yield return element;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace EPiServer.DataAccess
{
    /// <summary>What a save does; the low bits are the action, the high bits flags that modify it.</summary>
    [Flags]
    public enum SaveAction
    {
        None = 0,
        Save = 1,
        CheckIn = 2,
        Publish = 3,
        Reject = 4,
        ForceNewVersion = 128,
        ForceCurrentVersion = 256,
        SkipValidation = 512
    }

    /// <summary>Direct access to the CMS's database, which here is the stand-in's store: a command runs a stored procedure on it (see StoreCommand).</summary>
    public abstract class DataAccessBase
    {
        protected T Execute<T>(Func<T> action) { return action(); }

        protected IDbCommand CreateCommand(string storedProcedure)
        {
            return new StoreCommand { CommandType = CommandType.StoredProcedure, CommandText = storedProcedure };
        }
    }

    /// <summary>Lists of pages in the tree.</summary>
    public class PageListDB
    {
        public IList<PageReference> ListAll(PageReference pageLink)
        {
            return DataFactory.Instance.GetDescendents(pageLink);
        }
    }

    /// <summary>The page types as a table (pkID, name), as the create-page list reads them.</summary>
    public class PageTypeDB
    {
        public DataSet ListForNewPage(PageReference pageLink)
        {
            var table = new DataTable();
            table.Columns.Add("pkID", typeof(int));
            table.Columns.Add("name", typeof(string));
            foreach (var pageType in DataAbstraction.PageType.List().Where(t => t.IsAvailable))
            {
                table.Rows.Add(pageType.ID, pageType.Name);
            }
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }
    }
}

namespace EPiServer.Core
{
    public static class ExceptionManager
    {
        /// <summary>Sends the error's status and message as the response.</summary>
        public static void RenderHttpRuntimeError(HttpException exception)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.StatusCode = exception.GetHttpCode();
            response.Write(HttpUtility.HtmlEncode(exception.Message));
            response.End();
        }
    }
}

namespace EPiServer.Web
{
    public static class VirtualPathUtilityEx
    {
        public static string ToAppRelative(string virtualPath)
        {
            return string.IsNullOrEmpty(virtualPath) || virtualPath.StartsWith("~") || !virtualPath.StartsWith("/") ? virtualPath : VirtualPathUtility.ToAppRelative(virtualPath, HttpRuntime.AppDomainAppVirtualPath ?? "/");
        }
    }
}
