// Stand-in for the CMS's core page model (EPiServer.Core): page references, pages and their typed
// properties. Only what the project calls; pages are stored by the DataFactory stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using EPiServer.DataAbstraction;
using EPiServer.Security;

namespace EPiServer.Core
{
    /// <summary>
    /// A link to a page: its ID, optionally one version of it (WorkID) and the provider that holds
    /// it (RemoteSite). Written as "ID", "ID_WorkID" or "ID_WorkID_RemoteSite".
    /// </summary>
    [Serializable]
    public class PageReference : IComparable
    {
        public static readonly PageReference EmptyReference = new PageReference();

        public PageReference() { }
        public PageReference(int pageId) : this(pageId, 0, null) { }
        public PageReference(int pageId, int workId) : this(pageId, workId, null) { }
        public PageReference(int pageId, string remoteSite) : this(pageId, 0, remoteSite) { }

        /// <summary>The page's published version (no version id).</summary>
        public PageReference(int pageId, bool published) : this(pageId, 0, null) { }

        /// <summary>The page's address with the language given.</summary>
        public static string OverrideLanguageInUrl(PageReference pageLink, string language)
        {
            return UriSupport.AddQueryString(DataFactory.Instance.GetPage(pageLink).LinkURL, "epslanguage", language);
        }

        public PageReference(int pageId, int workId, string remoteSite)
        {
            ID = pageId;
            WorkID = workId;
            RemoteSite = string.IsNullOrEmpty(remoteSite) ? null : remoteSite;
        }

        public PageReference(string complexReference)
        {
            PageReference parsed = Parse(complexReference);
            ID = parsed.ID;
            WorkID = parsed.WorkID;
            RemoteSite = parsed.RemoteSite;
        }

        public int ID { get; set; }
        public int WorkID { get; set; }
        public string RemoteSite { get; set; }

        public static PageReference RootPage { get { return new PageReference(Configuration.Settings.Instance.PageRootId); } }
        public static PageReference StartPage { get { return new PageReference(Configuration.Settings.Instance.PageStartId); } }
        public static PageReference WasteBasket { get { return new PageReference(Configuration.Settings.Instance.PageWastebasketId); } }

        public static bool IsNullOrEmpty(PageReference pageLink)
        {
            return pageLink == null || pageLink.ID == 0;
        }

        public static bool IsValue(PageReference pageLink)
        {
            return !IsNullOrEmpty(pageLink);
        }

        public static PageReference Parse(string complexReference)
        {
            PageReference result;
            if (!TryParse(complexReference, out result))
            {
                throw new EPiServerException("The text '" + complexReference + "' is not a page reference.");
            }
            return result;
        }

        public static bool TryParse(string complexReference, out PageReference result)
        {
            result = EmptyReference;
            if (string.IsNullOrEmpty(complexReference))
            {
                return false;
            }
            string[] parts = complexReference.Split(new[] { '_' }, 3);
            int id, workId = 0;
            if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
                || (parts.Length > 1 && parts[1].Length > 0 && !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out workId)))
            {
                return false;
            }
            result = new PageReference(id, workId, parts.Length > 2 ? parts[2] : null);
            return true;
        }

        /// <summary>The page that an internal address ("...?id=N") leads to, or an empty reference.</summary>
        public static PageReference ParseUrl(string url)
        {
            PageReference result;
            TryParse(url == null ? null : new UrlBuilder(url).QueryCollection["id"], out result);
            return result;
        }

        public PageReference CreateWritableClone()
        {
            return new PageReference(ID, WorkID, RemoteSite);
        }

        /// <summary>Whether the page is kept by another page provider than this site's.</summary>
        public bool IsRemote()
        {
            return RemoteSite != null;
        }

        public bool CompareToIgnoreWorkID(PageReference other)
        {
            return other != null && other.ID == ID && other.RemoteSite == RemoteSite;
        }

        public override string ToString()
        {
            if (RemoteSite != null)
            {
                return ID + "_" + WorkID + "_" + RemoteSite;
            }
            return WorkID != 0 ? ID + "_" + WorkID : ID.ToString(CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            var other = obj as PageReference;
            return other != null && other.ID == ID && other.WorkID == WorkID && other.RemoteSite == RemoteSite;
        }

        public override int GetHashCode()
        {
            return ID ^ (WorkID << 16);
        }

        public int CompareTo(object obj)
        {
            var other = (PageReference)obj;
            return ID != other.ID ? ID.CompareTo(other.ID) : WorkID.CompareTo(other.WorkID);
        }

        public static bool operator ==(PageReference a, PageReference b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(PageReference a, PageReference b)
        {
            return !(a == b);
        }
    }

    public interface ILanguageSelector
    {
        string LanguageBranch { get; }
    }

    /// <summary>Picks a language branch of a page; with no branch named, the preferred language is used.</summary>
    public class LanguageSelector : ILanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            LanguageBranch = languageBranch;
        }

        public string LanguageBranch { get; private set; }

        public static ILanguageSelector AutoDetect() { return new LanguageSelector(null); }
        /// <summary>
        /// The flag is ignored in this stub, which gives the same selector as AutoDetect(); in the
        /// library, true lets a page that is missing in the detected language fall back to its
        /// master language.
        /// </summary>
        public static ILanguageSelector AutoDetect(bool enableMasterLanguageFallback) { return new LanguageSelector(null); }
        public static ILanguageSelector MasterLanguage() { return new LanguageSelector(MasterLanguageName); }
        /// <summary>
        /// useMasterLanguage is ignored in this stub, which selects only the given branch; in the
        /// library, true lets a page that is missing in that branch fall back to its master
        /// language.
        /// </summary>
        public static ILanguageSelector Fallback(string languageBranch, bool useMasterLanguage) { return new LanguageSelector(languageBranch); }

        internal const string MasterLanguageName = "";
    }

    public interface IPageSource
    {
        PageData CurrentPage { get; }
        PageDataCollection GetChildren(PageReference pageLink);
        PageData GetPage(PageReference pageLink);
    }

    public interface IPropertyControl
    {
        PropertyData PropertyData { get; set; }
        PropertyDataCollection Properties { get; set; }
        RenderType RenderType { get; set; }
        bool Enabled { get; set; }
        string ValidationGroup { get; set; }
        bool IsInlineEdit { get; set; }
        TableRowLayout RowLayout { get; }
        void SetupControl();
        void ApplyChanges();
        bool DisplayEditUI { get; }
    }

    public enum TableRowLayout { Default, Wide }

    public enum RenderType { Unknown, Default, Standard, Edit, OnPageEdit, EditDefaultView }

    public enum VersionStatus { NotCreated, CheckedOut, CheckedIn, Published, PreviouslyPublished, Rejected }

    public enum PropertyDataType { Boolean, Number, FloatNumber, PageType, PageReference, Date, String, LongString, Category, LinkCollection }

    [Serializable]
    public class EPiServerException : ApplicationException
    {
        protected EPiServerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        public EPiServerException() { }
        public EPiServerException(string message) : base(message) { }
        public EPiServerException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    /// <summary>An action called off by a handler of its event.</summary>
    public class EPiServerCancelException : EPiServerException
    {
        public EPiServerCancelException(string message) : base(message) { }
    }

    public class PageNotFoundException : EPiServerException
    {
        protected PageNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        public PageNotFoundException(PageReference pageLink) : base("Page " + pageLink + " was not found.") { PageLink = pageLink; }
        public PageReference PageLink { get; private set; }
    }

    [Serializable]
    public class AccessDeniedException : EPiServerException
    {
        protected AccessDeniedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        public AccessDeniedException() : base("Access was denied.") { }
    }

    /// <summary>
    /// A page in one language and version: its built-in properties (PageLink, PageName, ...) and
    /// the properties of its page type, all kept in Property.
    /// </summary>
    [Serializable]
    public class PageData
    {
        private PropertyDataCollection _property = new PropertyDataCollection();
        private AccessControlList _acl = new AccessControlList();

        public PageData()
        {
            foreach (var builtIn in BuiltInProperties())
            {
                _property.Add(builtIn);
            }
        }

        /// <summary>The page ID that stands for no page.</summary>
        public const int NotFoundPageId = -1;

        /// <summary>The property's value as text, or null when the page has no such property or it is empty.</summary>
        public string GetPropertyValueString(string name)
        {
            PropertyData property = Property[name];
            return property == null || property.IsNull ? null : property.ToString();
        }

        internal static IEnumerable<PropertyData> BuiltInProperties()
        {
            yield return new PropertyPageReference { Name = "PageLink" };
            yield return new PropertyPageReference { Name = "PageParentLink" };
            yield return new PropertyString { Name = "PageName", IsRequired = true };
            yield return new PropertyNumber { Name = "PageTypeID" };
            yield return new PropertyString { Name = "PageTypeName" };
            yield return new PropertyGuid { Name = "PageGUID" };
            yield return new PropertyString { Name = "PageLanguageBranch" };
            yield return new PropertyString { Name = "PageMasterLanguageBranch" };
            yield return new PropertyDate { Name = "PageCreated" };
            yield return new PropertyDate { Name = "PageChanged" };
            yield return new PropertyDate { Name = "PageSaved" };
            yield return new PropertyDate { Name = "PageStartPublish" };
            yield return new PropertyDate { Name = "PageStopPublish" };
            yield return new PropertyBoolean { Name = "PageVisibleInMenu" };
            yield return new PropertyBoolean { Name = "PageDeleted" };
            yield return new PropertyNumber { Name = "PageWorkStatus" };
            yield return new PropertyString { Name = "PageURLSegment" };
            yield return new PropertyString { Name = "PageCreatedBy" };
            yield return new PropertyString { Name = "PageChangedBy" };
            yield return new PropertyNumber { Name = "PagePeerOrder" };
            yield return new PropertyString { Name = "PageExternalURL" };
            // How the page's children are ordered (a FilterSortOrder number); none unless set.
            yield return new PropertyNumber { Name = "PageChildOrderRule", Value = 0 };
        }

        public PropertyDataCollection Property { get { return _property; } }

        public object this[string name]
        {
            get
            {
                PropertyData property = _property[name];
                return property == null ? null : property.Value;
            }
            set
            {
                PropertyData property = _property[name];
                if (property == null)
                {
                    throw new EPiServerException("Property \"" + name + "\" does not exist on the page; only existing properties can be set.");
                }
                property.Value = value;
            }
        }

        public object GetValue(string name) { return this[name]; }
        public void SetValue(string name, object value) { this[name] = value; }

        public PageReference PageLink { get { return (PageReference)this["PageLink"] ?? PageReference.EmptyReference; } set { this["PageLink"] = value; } }
        public PageReference ParentLink { get { return (PageReference)this["PageParentLink"] ?? PageReference.EmptyReference; } set { this["PageParentLink"] = value; } }
        public string PageName { get { return (string)this["PageName"]; } set { this["PageName"] = value; } }
        public int PageTypeID { get { return (int?)this["PageTypeID"] ?? 0; } set { this["PageTypeID"] = value; } }
        public string PageTypeName { get { return (string)this["PageTypeName"]; } set { this["PageTypeName"] = value; } }
        public Guid PageGuid { get { return (Guid?)this["PageGUID"] ?? Guid.Empty; } set { this["PageGUID"] = value; } }
        public string LanguageBranch { get { return (string)this["PageLanguageBranch"] ?? ""; } set { this["PageLanguageBranch"] = value; } }
        public string LanguageID { get { return LanguageBranch; } }
        public string MasterLanguageBranch { get { return (string)this["PageMasterLanguageBranch"] ?? ""; } set { this["PageMasterLanguageBranch"] = value; } }
        public bool IsMasterLanguageBranch { get { return LanguageBranch == MasterLanguageBranch; } }
        public DateTime Created { get { return (DateTime?)this["PageCreated"] ?? DateTime.MinValue; } set { this["PageCreated"] = value; } }
        public DateTime Changed { get { return (DateTime?)this["PageChanged"] ?? DateTime.MinValue; } set { this["PageChanged"] = value; } }
        public DateTime Saved { get { return (DateTime?)this["PageSaved"] ?? DateTime.MinValue; } set { this["PageSaved"] = value; } }
        public DateTime StartPublish { get { return (DateTime?)this["PageStartPublish"] ?? DateTime.MinValue; } set { this["PageStartPublish"] = value; } }
        public DateTime StopPublish { get { return (DateTime?)this["PageStopPublish"] ?? DateTime.MaxValue; } set { this["PageStopPublish"] = value; } }
        public bool VisibleInMenu { get { return (bool?)this["PageVisibleInMenu"] ?? false; } set { this["PageVisibleInMenu"] = value; } }
        public bool IsDeleted { get { return (bool?)this["PageDeleted"] ?? false; } set { this["PageDeleted"] = value; } }
        public VersionStatus Status { get { return (VersionStatus)((int?)this["PageWorkStatus"] ?? 0); } set { this["PageWorkStatus"] = (int)value; } }
        public string URLSegment { get { return (string)this["PageURLSegment"]; } set { this["PageURLSegment"] = value; } }
        public string CreatedBy { get { return (string)this["PageCreatedBy"]; } set { this["PageCreatedBy"] = value; } }
        public string ChangedBy { get { return (string)this["PageChangedBy"]; } set { this["PageChangedBy"] = value; } }

        /// <summary>The page's address: its template with the page's id (and version, unless it is the published one).</summary>
        private string _linkUrl;

        /// <summary>The page's address; a set value replaces it for this object.</summary>
        public string LinkURL
        {
            set { _linkUrl = value; }
            get
            {
                if (_linkUrl != null)
                {
                    return _linkUrl;
                }
                PageType pageType = PageType.Load(PageTypeID);
                string file = pageType == null ? "/default.aspx" : pageType.FileName;
                return file + (file.Contains("?") ? "&" : "?") + "id=" + (Status == VersionStatus.Published ? PageLink.ID.ToString() : PageLink.ToString());
            }
        }

        public string StaticLinkURL { get { return LinkURL; } }

        public AccessControlList ACL { get { return _acl; } set { _acl = value; } }

        /// <summary>The languages the page exists in.</summary>
        public IEnumerable<string> PageLanguages
        {
            get { return DataFactory.Instance.GetLanguageBranches(new PageReference(PageLink.ID)).Select(p => p.LanguageBranch).ToList(); }
        }

        public bool IsReadOnly { get; private set; }

        public bool IsModified { get; set; }

        /// <summary>Whether no version of the page has been published yet.</summary>
        public bool PendingPublish
        {
            get { return PageVersion.List(new PageReference(PageLink.ID)).All(v => v.Status != VersionStatus.Published && v.Status != VersionStatus.PreviouslyPublished); }
        }

        public void MakeReadOnly()
        {
            IsReadOnly = true;
            _property.MakeReadOnly();
        }

        /// <summary>A copy that can be changed and saved; the page's own properties are copied too.</summary>
        public PageData CreateWritableClone()
        {
            var clone = (PageData)MemberwiseClone();
            clone._property = _property.Copy();
            clone._acl = _acl.Copy();
            clone.IsReadOnly = false;
            return clone;
        }

        public bool CheckPublishedStatus(PagePublishedStatus status)
        {
            return status == PagePublishedStatus.Ignore || (Status == VersionStatus.Published && StartPublish <= DateTime.Now && StopPublish > DateTime.Now && !IsDeleted);
        }

        public bool QueryDistinctAccess(AccessLevel access)
        {
            return _acl.QueryDistinctAccess(PrincipalInfo.CurrentPrincipal, access);
        }

        public bool QueryDistinctAccess(IPrincipal principal, AccessLevel access)
        {
            return _acl.QueryDistinctAccess(principal, access);
        }

        public ISecurityDescriptor GetSecurityDescriptor()
        {
            return _acl;
        }

        public bool HasChildren
        {
            get { return DataFactory.Instance.GetChildren(PageLink).Count > 0; }
        }
    }

    /// <summary>
    /// This stub has only two values, unlike the library, which also has PublishedIgnoreDates and
    /// PublishedIgnoreStopPublish.
    /// </summary>
    public enum PagePublishedStatus { Ignore, Published }

    public class PageDataCollection : List<PageData>
    {
        public PageDataCollection() { }
        public PageDataCollection(IEnumerable<PageData> pages) : base(pages) { }
    }
}
