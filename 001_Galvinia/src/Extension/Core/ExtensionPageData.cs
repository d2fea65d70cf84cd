using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Xml;
using System.Xml.Serialization;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Enterprise;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Web;
using System.Text;
using System.Linq;

using Util = Galvinia.Extension.Common.PageDataExtensions;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// Orders page types by SortOrder ascending. Null arguments are not handled.
    /// </summary>
    internal class PageTypeComparer : IComparer<EPiServer.DataAbstraction.PageType>
    {
        #region IComparer<PageType> Members

        public int Compare(EPiServer.DataAbstraction.PageType x, EPiServer.DataAbstraction.PageType y)
        {
            return x.SortOrder.CompareTo(y.SortOrder);
        }

        #endregion
    }

    /// <summary>
    /// Orders content function types by SortOrder ascending.
    /// </summary>
    internal class ContentFunctionTypeComparer : IComparer<ContentFunctionType>
    {
        #region IComparer<ContentFunctionType> Members

        public int Compare(ContentFunctionType x, ContentFunctionType y)
        {
            return x.SortOrder.CompareTo(y.SortOrder);
        }

        #endregion
    }

    /// <summary>
    /// Data structure class that represents page data (including all content 
    /// area and extension function data) 
    /// </summary>
    [Serializable, XmlRoot(ElementName = "page")]
    public class ExtensionPageData : IPageSource, IExtensionSource, IObjectStore<ExtensionPageData>, IExtensionTransfer<ExtensionPageData>
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionPageData));

        #region Events

        public event EventHandler<ExtensionPageDataEventArgs> ContentFunctionDataInserted;
        public event EventHandler<ExtensionPageDataEventArgs> ContentFunctionDataMoved;
        public event EventHandler<ExtensionPageDataEventArgs> ContentFunctionDataRemoved;

        #endregion

        #region private fields

        private string _remoteSite = string.Empty;
        private List<ContentAreaData> _contentAreas;

        private PageReference _pageLink = PageReference.EmptyReference;
        private int _pageId = 0, _workPageId = 0;

        private Guid _guid = Guid.Empty;

        [NonSerialized]
        private EPiServer.Core.PageData _currentPage = null;

        private int _shadowPageId = 0;
        private PageReference _shadowPageLink = PageReference.EmptyReference;
        private Guid _shadowGuid = Guid.Empty;

        #endregion

        #region ctors

        public ExtensionPageData()
        {
            _contentAreas = new List<ContentAreaData>();
        }

        /// <summary>
        /// Constructor.
        /// Create an empty page structure for the given page
        /// </summary>
        /// <param name="page">EPiServer Page</param>
        internal ExtensionPageData(PageData page)
        {
            //store the page ref
            this.PageLink = page.PageLink;

            //create a new shadow page
            PageReference r = ShadowPageManager.Instance.NewShadowPage(this.PageLink);
            // The shadow page ID and link are kept. ShadowGuid is resolved lazily from this ID on
            // first read.
            this.ShadowPageID = r.ID;
            _shadowPageLink = r;

            //load content area from the page property
            _contentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(page.PageTypeID, this);
        }

        #endregion

        #region private methods

        internal void OnContentFunctionDataMoved(ContentAreaData contentAreaData, ContentFunctionData contentFunctionData, ContentAreaData targetContentAreaData)
        {
            if (ContentFunctionDataMoved != null)
            {
                ExtensionPageDataEventArgs args = new ExtensionPageDataEventArgs(this, contentAreaData, contentFunctionData, targetContentAreaData);
                ContentFunctionDataMoved(this, args);
            }
        }

        internal void OnContentFunctionDataInserted(ContentAreaData contentAreaData, ContentFunctionData contentFunctionData)
        {
            if (ContentFunctionDataInserted != null)
            {
                ExtensionPageDataEventArgs args = new ExtensionPageDataEventArgs(this, contentAreaData, contentFunctionData);
                ContentFunctionDataInserted(this, args);
            }
        }

        internal void OnContentFunctionDataRemoved(ContentAreaData contentAreaData, ContentFunctionData contentFunctionData)
        {
            if (ContentFunctionDataRemoved != null)
            {
                ExtensionPageDataEventArgs args = new ExtensionPageDataEventArgs(this, contentAreaData, contentFunctionData);
                ContentFunctionDataRemoved(this, args);
            }
        }

        /// <summary>
        /// Removes content functions flagged IsRemoved from every area, at any nesting depth.
        /// </summary>
        internal void Trim()
        {
            logger.Info("Remove any deleted global functions from page struct...");
            foreach (ContentAreaData area in ContentAreas)
            {
                Trim(area);
            }
        }

        private void Trim(ContentAreaData area)
        {
            // Iterates backwards so RemoveAt does not shift the indexes still to be visited.
            // Nested areas are trimmed before their owner is checked.
            for (int i = area.ContentFunctions.Count - 1; i >= 0; i--)
            {
                foreach (ContentAreaData innerArea in area.ContentFunctions[i].ContentAreas)
                {
                    Trim(innerArea);
                }

                if (area.ContentFunctions[i].IsRemoved)
                {
                    area.ContentFunctions.RemoveAt(i);
                }
            }
        }
        #endregion

        #region public properties

        [XmlAttribute(AttributeName = "sid")]
        public int ShadowPageID
        {
            get { return _shadowPageId; }
            set { _shadowPageId = value; }
        }

        public PageReference ShadowPageLink
        {
            get
            {
                return _shadowPageLink;
            }
        }

        [XmlAttribute(AttributeName = "pid")]
        public int PageID
        {
            get { return _pageId; }
            set { _pageId = value; }
        }

        [XmlAttribute(AttributeName = "wid")]
        public int WorkPageID
        {
            get { return _workPageId; }
            set { _workPageId = value; }
        }

        [XmlAttribute(AttributeName = "remoteSite")]
        public string RemoteSite
        {
            get { return _remoteSite; }
            set { _remoteSite = value; }
        }

        [XmlAttribute(AttributeName = "guid")]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// Not serialized. On save the link is kept as pid, wid, remoteSite and guid, and on import
        /// it is rebuilt from the guid.
        /// </summary>
        [XmlIgnore]
        public PageReference PageLink
        {
            get
            {
                return _pageLink;
            }
            set
            {
                _pageLink = value;
                // Setting the link overwrites the ID, work ID, remote site and guid fields. An
                // empty link leaves them unchanged.
                ExtractPageLink();
            }
        }

        private void ExtractPageLink()
        {
            if (!PageReference.IsNullOrEmpty(_pageLink))
            {
                _pageId = _pageLink.ID;
                _workPageId = _pageLink.WorkID;
                _remoteSite = (string.IsNullOrEmpty(_pageLink.RemoteSite) ? string.Empty : _pageLink.RemoteSite);

                _guid = this._pageLink.GetGuid();
            }
        }

        [XmlIgnore]
        public bool IsExported
        {
            get
            {
                // True after ToExportableData. Either the page IDs are cleared while the guid
                // remains, or the shadow ID is cleared while its guid remains.
                return
                    (Guid != Guid.Empty && PageID == 0 && WorkPageID == 0) ||
                    (ShadowPageID == 0 && ShadowGuid != Guid.Empty);
            }
        }

        /// <summary>
        /// Returns list of ContentAreaData.
        /// </summary>
        [XmlElement(ElementName = "ca")]
        public virtual List<ContentAreaData> ContentAreas
        {
            get { return _contentAreas; }
            set { _contentAreas = value; }
        }

        /// <summary>
        /// Returns the count of Area
        /// </summary>
        /// <returns>Count of Area</returns>
        [XmlIgnore]
        public int AreaCount
        {
            get { return _contentAreas.Count; }
        }

        [XmlAttribute(AttributeName = "shadowguid")]
        public Guid ShadowGuid
        {
            get
            {
                // Guid.Empty means not yet resolved, so the guid is looked up from ShadowPageID on
                // first read and cached. With ShadowPageID 0 the lookup uses page reference 0.
                if (Guid.Empty == _shadowGuid)
                {
                    _shadowGuid = Util.GetGuid(new PageReference(this.ShadowPageID));
                }

                return _shadowGuid;
            }
            set
            {
                _shadowGuid = value;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns keywords from the index text of every content function, global functions
        /// included. Returns an empty string when the page link is empty.
        /// </summary>
        public string GetIndexText()
        {
            logger.Info("Indexing page content...");

            if (PageReference.IsNullOrEmpty(_pageLink))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            List<ContentFunctionData> content = Global.GetAllInnerContentFunctions(_pageLink, true/*includeGlobalFunction*/);

            foreach (ContentFunctionData item in content)
            {
                sb.AppendLine(item.GetIndexText());
            }

            return sb.ToString().ExtractKeyWords();
        }

        /// <summary>
        /// Get all top content area within the data structure
        /// </summary>
        /// <returns>All content area</returns>
        public IList<ContentAreaData> GetContentAreas()
        {
            return _contentAreas;
        }

        /// <summary>
        /// Get a content area for a given content area id
        /// </summary>
        /// <param name="id">ID of target content area</param>
        /// <returns>Target content area</returns>
        public ContentAreaData GetContentAreaById(string id)
        {
            // Searches only top-level areas. Nested areas inside content functions are not found
            // here.
            foreach (ContentAreaData area in _contentAreas)
            {
                if(area.ID == id)
                {
                    return area;
                }
            }

            return null;
        }

        /// <summary>
        /// Get all extension functions from a page recursively
        /// </summary>
        /// <returns>List of extension functions</returns>
        public List<ContentFunctionData> GetAllContentFunctions()
        {
            return Global.GetAllInnerContentFunctions(this.PageLink);
        }

        /// <summary>
        /// Get all extension functions from a page recursively.
        /// Supports Multilanguage.
        /// </summary>
        /// <param name="languageBranch">Given language branch</param>
        /// <returns></returns>
        internal List<ContentFunctionData> GetAllContentFunctions(string languageBranch)
        {
            return Global.GetAllInnerContentFunctions(this.PageLink, languageBranch);
        }

        /// <summary>
        /// Get all extension functions from a page recursively
        /// </summary>
        /// <returns>List of extension functions</returns>
        public List<ContentFunctionData> GetAllContentFunctions(PageReference pageRef)
        {
            return Global.GetAllInnerContentFunctions(pageRef);
        }

        /// <summary>
        /// Get all extension functions from a page recursively
        /// </summary>
        /// <param name="pageRef">Given page reference</param>
        /// <param name="languagebranch">Given language branch</param>
        /// <returns></returns>
        internal List<ContentFunctionData> GetAllContentFunctions(PageReference pageRef, string languageBranch)
        {
            return Global.GetAllInnerContentFunctions(pageRef, languageBranch);
        }

        /// <summary>
        /// Get all extension functions from a page recursively
        /// </summary>
        /// <returns>List of extension functions</returns>
        public List<ContentFunctionData> GetAllContentFunctions(bool includeGlobalFunctions)
        {
            return Global.GetAllInnerContentFunctions(this.PageLink, includeGlobalFunctions);
        }

        /// <summary>
        /// Get all extension functions from a page recursively.
        /// Supports Multilanguage.
        /// </summary>
        /// <param name="languageBranch">Given language branch</param>
        /// <returns></returns>
        internal List<ContentFunctionData> GetAllContentFunctions(bool includeGlobalFunctions, string languageBranch)
        {
            return Global.GetAllInnerContentFunctions(this.PageLink, includeGlobalFunctions, languageBranch);
        }

        /// <summary>
        /// Get current page
        /// </summary>
        /// <returns></returns>
        [XmlIgnore]
        public PageData CurrentPage
        {
            get
            {
                // Loaded lazily and cached. Not serialized, so it is fetched again after
                // deserialization. Stays null when the link is empty.
                if (this._currentPage == null && !PageReference.IsNullOrEmpty(_pageLink))
                {
                    _currentPage = DataFactory.Instance.GetPage(this._pageLink);
                }

                return _currentPage;
            }
        }

        /// <summary>
        /// Get children pages
        /// </summary>
        /// <param name="pageLink"></param>
        /// <returns></returns>
        public PageDataCollection GetChildren(PageReference pageLink)
        {
            return DataFactory.Instance.GetChildren(pageLink);
        }

        /// <summary>
        /// Get page data
        /// </summary>
        /// <param name="pageLink"></param>
        /// <returns></returns>
        public PageData GetPage(PageReference pageLink)
        {
            return DataFactory.Instance.GetPage(pageLink);
        }

        /// <summary>
        /// Saving the page structure
        /// </summary>
        /// <returns></returns>
        public PageReference Save(SaveAction action, AccessLevel access)
        {
            // Pages read from the data factory can be read-only, so a writable clone replaces the
            // cached page before the structure is written into it.
            if (this.CurrentPage.IsReadOnly)
            {
                _currentPage = _currentPage.CreateWritableClone();
            }

            // The structure must be written into the page before Save, otherwise the saved version
            // lacks the current layout.
            PageDataManager.UpdatePageStruct(this.CurrentPage, this);
            return DataFactory.Instance.Save(this.CurrentPage, action, access);
        }

        /// <summary>
        /// Create an extension page base on the specified extension page type
        /// </summary>
        /// <param name="parentLink">the page reference of the parent page</param>
        /// <param name="extensionPageTypeID"></param>
        /// <returns></returns>
        public static ExtensionPageData Create(PageReference parentLink, int extensionPageTypeID)
        {
            // Default name is the parent link plus the type ID, for example "12_5" for parent 12
            // and type 5. The same name is used as the URL segment.
            return Create(parentLink, extensionPageTypeID, parentLink.ToString() + "_" + extensionPageTypeID);
        }

        /// <summary>
        /// Create an extension page base on the specified extension page type
        /// </summary>
        /// <param name="parentLink">the page reference of the parent page</param>
        /// <param name="extensionPageTypeID"></param>
        /// <returns></returns>
        public static ExtensionPageData Create(PageReference parentLink, int extensionPageTypeID, string pageName)
        {
            return Create(parentLink, extensionPageTypeID, pageName, EPiServer.DataAccess.SaveAction.Save);
        }

        /// <summary>
        /// Create an extension page base on the specified extension page type
        /// </summary>
        /// <param name="parentLink">the page reference of the parent page</param>
        /// <param name="extensionPageTypeID"></param>
        /// <returns></returns>
        public static ExtensionPageData Create(PageReference parentLink, int extensionPageTypeID, string pageName, SaveAction saveAction)
        {
            // AccessLevel.NoAccess is passed as the access level to check on save.
            return Create(parentLink, extensionPageTypeID, pageName, saveAction, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Create an extension page base on the specified extension page type
        /// </summary>
        /// <param name="parentLink">the page reference of the parent page</param>
        /// <param name="extensionPageTypeID"></param>
        /// <returns></returns>
        public static ExtensionPageData Create(PageReference parentLink, int extensionPageTypeID, string pageName, SaveAction saveAction, AccessLevel accessLevel)
        {
            // Throws ExtensionException for non-extension page types. EPiServer errors are logged
            // and rethrown.
            if (PageTypeManager.IsExtensionPageType(extensionPageTypeID))
            {
                try
                {
                    PageData newPage = DataFactory.Instance.GetDefaultPageData(parentLink, extensionPageTypeID);
                    newPage.PageName = pageName;
                    newPage.URLSegment = pageName;

                    PageReference newPageRef = DataFactory.Instance.Save(newPage, saveAction, accessLevel);

                    //return the newly created page.
                    //It returns the specified extension page data when called not within requestcontext (web page request).
                    //This can only happen when doing import/export stuff.
                    if (HttpContext.Current == null)
                    {
                        SpecializedExtensionPageData data = new SpecializedExtensionPageData(newPage);
                        PageDataManager.SaveSpecializedPageData(newPageRef, data, SaveAction.Save | SaveAction.ForceNewVersion);
                        return data.ExtensionPageData;
                    }
                    else
                    {
                        return ExtensionPageData.Load(newPageRef);
                    }
                }
                catch (EPiServerException ex)
                {
                    logger.Error("Error when creating Extension page " + extensionPageTypeID, ex);

                    throw;
                }
            }
            else
            {
                throw new ExtensionException("The specified page type is not an Extension page type.");
            }
        }

        /// <summary>
        /// Create an extension page from the specified extension page type
        /// </summary>
        /// <param name="parentLink">The page reference of the parent page</param>
        /// <param name="templateLink">The page link of the template</param>
        /// <returns></returns>
        public static ExtensionPageData CreatePageFromTemplate(PageReference parentLink, PageReference templateLink)
        {
            PageReference pageRef = TemplateManager.CreatePageFromTemplate(parentLink, templateLink);
            return ExtensionPageData.Load(pageRef);
        }

        /// <summary>
        /// Load the PageStruct from a given page reference
        /// </summary>
        /// <param name="pageLink">Given page reference</param>
        /// <returns></returns>
        public static ExtensionPageData Load(PageReference pageLink)
        {
            return PageDataManager.LoadPageStruct(pageLink);
        }

        /// <summary>
        /// Load the PageStruct from a given page reference.
        /// Supports Multilanguage.
        /// </summary>
        /// <param name="pageLink">Given page reference</param>
        /// <param name="languageBranch">Given language branch</param>
        /// <returns></returns>
        internal static ExtensionPageData Load(PageReference pageLink, string languageBranch)
        {
            return PageDataManager.LoadPageStruct(pageLink, languageBranch);
        }

        internal static void UpdateContentFunctionStatus()
        {
        }

        #endregion

        #region Pagestruct Serializing

        public ExtensionPageData Deserialize(string xml)
        {
            return Serializer.Deserialize<ExtensionPageData>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<ExtensionPageData>(this);
        }

        public override string ToString()
        {
            return Serialize();
        }

        #endregion

        #region Import/Export/Clipboard operations

        /// <summary>
        /// Transform to exportable data
        /// </summary>
        public void ToExportableData()
        {
            // Clears the local IDs but keeps the guids, so IsExported becomes true and links can
            // be resolved by guid on import.
            _shadowGuid = this.ShadowGuid;
            this.ShadowPageID = 0;

            this.PageID = 0;
            this.WorkPageID = 0;

            this.WorkPageID = 0;

            foreach (ContentAreaData ca in this.ContentAreas)
            {
                ca.ToExportableData();
            }
        }

        /// <summary>
        /// Transform to importable data
        /// </summary>
        /// <param name="linkMap"></param>
        public void ToImportableData(ref IDictionary<Guid, Guid> linkMap)
        {
            // Each guid is remapped through linkMap. An entry that maps to Guid.Empty gets a new
            // guid, and that guid is stored back so later objects sharing the old guid receive the
            // same new one.
            Guid newGuid = Guid.NewGuid();

            try
            {
                newGuid = linkMap[this.Guid];

                if (newGuid == Guid.Empty)
                {
                    newGuid = Guid.NewGuid();
                    logger.Debug(String.Format("Create new guid: {0}", newGuid.ToString()));

                    linkMap[this.Guid] = newGuid;
                }

                this.Guid = newGuid;
            }
            catch (KeyNotFoundException ex)
            {
                logger.Error(ex.Message);
                logger.Error(String.Format("Not found the guid {0}", this.Guid.ToString()));
            }

            try
            {
                newGuid = linkMap[this.ShadowGuid];

                if (newGuid == Guid.Empty)
                {
                    newGuid = Guid.NewGuid();
                    logger.Debug(String.Format("Create new guid: {0}", newGuid.ToString()));

                    linkMap[this.ShadowGuid] = newGuid;
                }

                this.ShadowGuid = newGuid;
            }
            catch (KeyNotFoundException ex)
            {
                logger.Error(ex.Message);
                logger.Error(String.Format("Not found the guid {0}", this.ShadowGuid.ToString()));
            }

            foreach (ContentAreaData ca in this.ContentAreas)
            {
                ca.ToImportableData(ref linkMap);
            }
        }

        /// <summary>
        /// This operation is used when Extension needs to rebuild all links, 
        /// e.g. Import/Export, Clipboard. This will build all links recursively.
        /// </summary>
        public bool RebuildExtensionLink()
        {
            logger.Info(String.Format("Rebuild extension link: {0}", this.Guid.ToString()));

            PageReference pageRef = PermanentLinkUtility.FindPageReference(this.Guid);
            pageRef = PageDataManager.ResolvePageVersion(pageRef);

            if (!PageReference.IsNullOrEmpty(pageRef))
            {
                this.PageID = pageRef.ID;
                this.WorkPageID = pageRef.WorkID;

                // Assigning PageLink also resets the guid and remote site from the resolved
                // reference.
                this.PageLink = pageRef;
            }
            else
            {
                logger.Error(String.Format("Could not find the PageReference for Page {0}", this.Guid));
                return false;
            }

            PageReference shadowPageRef = PermanentLinkUtility.FindPageReference(this.ShadowGuid);

            if (!PageReference.IsNullOrEmpty(shadowPageRef))
            {
                shadowPageRef = PageDataManager.ResolvePageVersion(shadowPageRef);
                this.ShadowPageID = shadowPageRef.ID;
                _shadowPageLink = shadowPageRef;
            }
            else
            {
                logger.Error(String.Format("Could not find the PageReference for ShadowPage {0} (Page Guid: {1})", this.ShadowGuid, pageRef));
                return false;
            }

            bool b = true;
            foreach (ContentAreaData ca in this.ContentAreas)
            {
                // Non-short-circuit &, so every area is relinked even after one fails.
                b = b & ca.RebuildExtensionLink();
            }

            if (b)
            {
                logger.Info(String.Format("Rebuild Extension links for page {0} ({1}) successed", PageLink, Guid));
            }
            else
            {
                logger.Error(String.Format("There is an error when rebuild extension links for Page {0} ({1})", PageLink, Guid));
            }

            return b;
        }
        #endregion
    }
}
