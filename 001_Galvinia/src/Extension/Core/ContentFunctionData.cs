/*
 * Represents one content function instance stored as its own page, tying together the function
 * page, the parent page it sits on, a facade of its custom properties and the content areas nested
 * below it. A constructor sets FunctionPageLink, whose setter copies the ID, work ID, remote site
 * and guid into the serialized fields. Load then fetches the page, and SetupData builds the
 * property facade and fills the content areas according to a FunctionStatus. Static Create, Load
 * and Delete wrap manager calls, raise static events and route failures through
 * CommonErrorHandler. The object serializes to compact XML, and Save writes the facade values back
 * into the page before saving it through DataFactory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

using EPiServer;
using EPiServer.BaseLibrary;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Enterprise;
using EPiServer.Personalization;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using EPiServer.Web;

using Galvinia.Extension.Cache;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Enterprise;
using Galvinia.Extension.SpecializedProperties;

using PermanentLinkUtility = EPiServer.Web.PermanentLinkUtility;
using System.Xml;

namespace Galvinia.Extension.Core
{
#pragma warning disable 612, 618
	/// <summary>
	/// A function represents an instance of ContentFunctionType.
	/// All events and methods will enclose with error handler.
	/// When an error occurs in a module,
	/// 		if the assembly is trusted, all exceptions will be throw to triger default EPiServer error handler;
	/// 		otherwise, the error message will be logged in to log4net and a dummy letter will be return.
	/// You need to handle the caught exception if you want to do something else at this level.
	/// </summary>
	/// <seealso cref="Galvinia.Extension.Core.ContentFunctionType"/>
	[Serializable]
#pragma warning disable 612, 618
	[XmlRoot(ElementName = "cf")]
	public class ContentFunctionData : IFunctionSource, IExtensionSource, IObjectStore<ContentFunctionData>, IExtensionTransfer<ContentFunctionData>
#pragma warning restore 612, 618
	{
		#region Variables

		/// <summary>
		/// Permanent-link guid of the function page. The Guid getter fills it lazily from the link,
		/// and Load uses it to find the page again when no link is set.
		/// </summary>
		private Guid _guid = Guid.Empty;
		/// <summary>
		/// Content areas nested inside this function, serialized as "ca" elements; LoadContentAreas
		/// may replace the whole list.
		/// </summary>
		private List<ContentAreaData> _areas;
		/// <summary>
		/// Serialized parts of the link; when the link is empty, ContentFunctionLink rebuilds it
		/// from _functionId and _workId.
		/// </summary>
		private int _functionId;
		private int _workId;
		private string _remoteSite = String.Empty;
		ContentFunctionReference _functionLink;
		/// <summary>
		/// Lazily loaded function page; IsLoaded, ControlPath and the date accessors depend on
		/// whether it has been set.
		/// </summary>
		PageData _functionPageData;
		PageReference _parentPageLink = PageReference.EmptyReference;
		private int _index;
		private ContentFunctionAnchor _anchor;
		/// <summary>
		/// Holds only the function page's custom properties on the extension tab; it stays null
		/// until SetupFacadePropertyCollection runs.
		/// </summary>
		PropertyDataCollection _propertyCollectionFacade;
		/// <summary>
		/// Cached result of the GlobalFunction getter, built from the function settings on first
		/// access.
		/// </summary>
		GlobalFunctionInfo _globalFunctionInfo;

		private static readonly Logger logger = new Logger(typeof(ContentFunctionData));
		private bool _isDynamicFunction;
		private Guid _VisitorGroupContainerID;
		/// <summary>
		/// Static backing fields, so a subscriber receives create and delete events for every
		/// instance, always with a null sender.
		/// </summary>
		private static EventHandler<ContentFunctionDataEventArgs> s_creating;
		private static EventHandler<ContentFunctionDataEventArgs> s_created;
		private static EventHandler<ContentFunctionDataEventArgs> s_deleting;
		private static EventHandler<ContentFunctionDataEventArgs> s_deleted;
		/// <summary>
		/// Guards the one-time construction of _propertyCollectionFacade.
		/// </summary>
		private object lockObj = new object();

		#endregion
		#region Constructors

		/// <summary>
		/// Leaves the link empty and gives the object an empty anchor and an empty area list; the
		/// link fields are filled later through the serialized properties.
		/// </summary>
		internal ContentFunctionData()
		{
			_anchor = new ContentFunctionAnchor();
			_areas = new List<ContentAreaData>();
		}

		/// <summary>
		/// context should be FunctionGeneric or derivative.
		/// </summary>
		/// <param name="contentFunctionData"></param>
		public ContentFunctionData(PageReference parentPageLink, PageData contentFunctionData)
		{
			// The page is taken as given and Load is not called, so the facade and content areas
			// stay unset until SetupData runs.
			_parentPageLink = parentPageLink;
			FunctionPageLink = new ContentFunctionReference(contentFunctionData.PageLink);

			_functionPageData = contentFunctionData;
		}

		/// <summary>
		/// context should be FunctionGeneric or derivative.
		/// </summary>
		public ContentFunctionData(PageReference parentPageLink, ContentFunctionReference functionLink)
		{
			// Resolve link version now since link can be modified if not done
			_parentPageLink = parentPageLink;
			// Load() uses LoadByParent, which fetches the page but keeps the content areas already
			// on this object instead of reading stored ones.
			this.FunctionPageLink = new ContentFunctionReference(
					PageDataManager.ResolvePageVersion(functionLink));

			this.Load();
		}

		/// <summary>
		/// Calling Load with FunctionStatus.Load also replaces the content areas with the ones
		/// stored in the function settings.
		/// </summary>
		public ContentFunctionData(ContentFunctionReference functionLink)
		{
			// Resolve link version now since link can be modified if not done
			this.FunctionPageLink = new ContentFunctionReference(
					PageDataManager.ResolvePageVersion(functionLink));

			// This will force immediate database call to check, performance hit
			this.Load(FunctionStatus.Load);
		}

		#endregion
		#region Methods

#pragma warning disable 612, 618
		public static ContentFunctionData FetchFunctionData(PageReference pageLink)
#pragma warning restore 612, 618
		{
			// Returns the first content function the page structure reports, or null when the
			// structure can't be loaded or holds no function.
			ExtensionPageData extensionData = PageDataManager.LoadPageStruct(pageLink);
			if (extensionData != null)
			{
				IList<ContentFunctionData> cfs = extensionData.GetAllContentFunctions(true);
				if (cfs.Count > 0)
					return cfs[0];
			}
			return null;
		}

		public static ContentFunctionData FetchFunctionData(PageReference pageLink, ContentFunctionReference functionLink)
		{
			// Loads the function by its link, then searches the page's area tree for the same
			// function and copies that occurrence's areas onto the loaded object; returns null
			// when the page doesn't contain it.
			ContentFunctionData cf = Load(functionLink);
			ExtensionPageData extensionData = PageDataManager.LoadPageStruct(pageLink);
			ContentFunctionData searchedCF = null;
			foreach (ContentAreaData area in extensionData.ContentAreas)
			{
				searchedCF = FindContentFunction(area, cf);
				if (searchedCF != null)
					break;
			}
			if (searchedCF != null)
			{
				cf.ContentAreas.Clear();
				foreach (ContentAreaData area in searchedCF.ContentAreas)
					cf.ContentAreas.Add(area);

				return cf;
			}
			return null;
		}

		internal static ContentFunctionData FetchFunctionData(PageReference pageLink, ContentFunctionReference functionLink, String languageBranch)
		{
			// A global function is returned right away without searching the page in the given
			// language branch.
			ContentFunctionData cf = Load(functionLink);
			if (cf.IsGlobal)
				return cf;

			ExtensionPageData extensionData = PageDataManager.LoadPageStruct(pageLink, languageBranch);
			ContentFunctionData searchedCF = null;
			foreach (ContentAreaData area in extensionData.ContentAreas)
			{
				searchedCF = FindContentFunction(area, cf);
				if (searchedCF != null)
					break;
			}
			if (searchedCF != null)
			{
				cf.ContentAreas.Clear();
				foreach (ContentAreaData area in searchedCF.ContentAreas)
					cf.ContentAreas.Add(area);

				return cf;
			}
			return null;
		}

		/// <summary>
		/// Return ContentFunctionData object with the only content area associated with it
		/// </summary>
		public static ContentFunctionData FindContentFunction(ContentAreaData area, ContentFunctionData function)
		{
			// Depth-first search that returns the first function whose ContentFunctionLink
			// matches, looking at each function before descending into its own areas; it loads any
			// unloaded function it passes, which may hit the database.
			ContentFunctionData found = null;
			foreach (ContentFunctionData cf in area.ContentFunctions)
			{
				if (!cf.IsLoaded)
					cf.Load();

				if (cf.ContentFunctionLink == function.ContentFunctionLink)
					// ContentAreaData fetched is a duplication
					return cf;

				foreach (ContentAreaData cfArea in cf.ContentAreas)
				{
					found = FindContentFunction(cfArea, function);
					if (found != null)
						// The duplicated ContentAreaData below ContentFunctionData is ignored from fetch
						return found;
				}
			}
			return null;
		}

		/// <summary>
		/// this method will always load normal Mode data
		/// </summary>
		internal void LoadContentAreas(FunctionStatus status)
		{
			// New takes the default areas defined on the function's page type, Load takes the
			// areas saved in the function settings (unchanged if none were saved), and
			// LoadByParent keeps the current list.
			logger.Info(String.Format("Load content areas {0}", status.ToString()));
			switch (status)
			{
				case FunctionStatus.New:
					logger.Info("Get areas from page type");
					_areas = ContentAreaManager.GetAvailableContentAreasViaProperty(
							FunctionTypeID);
					break;

				case FunctionStatus.Load:
					if (SpecializedFunctionProperty.ContentFunctionSettings.FunctionData != null)
					{
						logger.Info("Get areas from function data page");
						_areas = SpecializedFunctionProperty.ContentFunctionSettings.FunctionData.ContentAreas;
					}
					break;

				case FunctionStatus.LoadByParent:
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Collects the function page's properties whose OwnerTab is the extension tab and whose
		/// definition belongs to the page type, leaving out extension function properties; with
		/// duplicate names only the first is kept.
		/// </summary>
		void SetupFacadePropertyCollection()
		{
			if (_propertyCollectionFacade == null)
			{
				// Double-checked lock: the facade is built only once even when several threads
				// read Property at the same time, and is published only when it is complete.
				lock (lockObj)
				{
					if (_propertyCollectionFacade == null)
					{
						TabDefinition tab = PageTypeManager.LoadExtensionTab();
						PropertyDataCollection explicitFunctionProperties = FunctionPageData.Property;

						PropertyDataCollection facade = new PropertyDataCollection();

						var customFunctionProperties = from p in explicitFunctionProperties
													   where tab.ID == p.OwnerTab
													   select p;

						var pageDefinitionList = PageDataManager.PageDefinitionList(FunctionPageData.PageTypeID);
						foreach (PropertyData property in customFunctionProperties)
						{
							var def = pageDefinitionList.FirstOrDefault(p => p.ID == property.PageDefinitionID);
							if (def != null && !ContentFunctionTypeManager.IsExtensionFunctionProperty(def) && !facade.ExistsLocally(property.Name))
								facade.Add(property);
						}
						_propertyCollectionFacade = facade;
					}
				}
			}
		}

		internal bool SetupData()
		{
			// LoadByParent keeps areas that were parsed from the parent page structure.
			return SetupData(FunctionStatus.LoadByParent);
		}

		internal bool SetupData(FunctionStatus status)
		{
			// Any failure is logged and reported as false; the facade may already have been built
			// when the area loading fails.
			try
			{
				SetupFacadePropertyCollection();
				LoadContentAreas(status);
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Setup basic information
		/// </summary>
		public bool Load(FunctionStatus status)
		{
			// First recovers the link from the guid if needed, then loads the page; every
			// exception ends in false after logging, so callers must check the result.
			try
			{
				// Workaround if ExtensionFunctionLink could not be used
				if (PageReference.IsNullOrEmpty(FunctionPageLink) &&
					_guid != Guid.Empty)
				{
					// An unknown guid ends the load with false before any page fetch.
					PageReference pageRef = PermanentLinkUtility.FindPageReference(_guid);
					if (PageReference.IsNullOrEmpty(pageRef))
						return false;

					pageRef = PageDataManager.ResolvePageVersion(pageRef);
					FunctionPageLink = new ContentFunctionReference(pageRef);
#pragma warning disable 612, 618
					// Flags that the link held in the parent structure is stale and must be stored
					// again.
					PageStructChanged = true;
#pragma warning restore 612, 618
				}

				// A page supplied to the constructor or loaded earlier is reused; otherwise it is
				// fetched by ID alone, which yields the published version.
				if (_functionPageData == null)
				{
					_functionPageData = DataFactory.Instance.GetPage(new PageReference(_functionLink.ID));
					// A global function keeps that published version and its link is replaced with
					// it; any other function is fetched again by the full link, including its work
					// ID.
					if (_functionPageData != null && GlobalFunctionManager.IsGlobalFunction(_functionPageData))
					{
						logger.Info("Loading published version of global function");
						FunctionPageLink = new ContentFunctionReference(_functionPageData.PageLink);
						return SetupData(status);
					}

					// Loading non global content function
					_functionPageData = DataFactory.Instance.GetPage(_functionLink);
				}

				if (_functionPageData != null)
				{
#pragma warning disable 612, 618
					// A successfully loaded page means the function exists, so any earlier removed
					// flag is cleared.
					IsRemoved = false;
#pragma warning restore 612, 618
					return SetupData(status);
				}
				return false;
			}
			catch (PageNotFoundException e)
			{
				logger.Error("SetupData() - Page not found.", e);
				return false;
			}
			catch (AccessDeniedException e)
			{
				logger.Error("SetupData() - current user has no read access", e);
				return false;
			}
			catch (EPiServerException e)
			{
				logger.Error(e.Message);
				return false;
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
				return false;
			}
		}

		public bool Load()
		{
			return Load(FunctionStatus.LoadByParent);
		}

		/// <summary>
		/// Reading ContentFunctionLink may resolve the page version and replace the cached link as
		/// a side effect.
		/// </summary>
		public bool IsLoaded
		{
			get
			{
				return !PageReference.IsNullOrEmpty(ContentFunctionLink) &&
					_functionPageData != null;
			}
		}

		/// <summary>
		/// Works on a writable clone when the source is read-only, so the facade holds the clone's
		/// properties; each definition is loaded one property at a time.
		/// </summary>
		[Obsolete]
		internal void CopyFacadePropertyCollection(PageData pageSource)
		{
			if (pageSource.IsReadOnly)
				pageSource = pageSource.CreateWritableClone();

			TabDefinition tab = PageTypeManager.LoadExtensionTab();
			PropertyDataCollection explicitFunctionProperties = pageSource.Property;

			_propertyCollectionFacade = new PropertyDataCollection();

			foreach (string key in explicitFunctionProperties.Keys)
			{
				PropertyData functionProperty = explicitFunctionProperties.Get(key);
				if (functionProperty.OwnerTab == tab.ID)
				{
					PageDefinition pageDefinition = PageDefinition.Load(functionProperty.PageDefinitionID);
					if (pageDefinition != null && !ContentFunctionTypeManager.IsExtensionFunctionProperty(pageDefinition))
						_propertyCollectionFacade.Add(functionProperty);
				}
			}
		}

		/// <summary>
		/// Returns null when the page has no such property or it is not a boolean.
		/// </summary>
		internal PropertyBoolean GetNeverUsedProperty()
		{
			return FunctionPageData.Property["NeverUsedProperty"] as PropertyBoolean;
		}

		/// <summary>
		/// A required XHTML property with an empty value gets a single space, so it no longer
		/// counts as empty when the page is saved.
		/// </summary>
		internal void SetRequiredXhtmlProperties()
		{
			foreach (PropertyData property in this.Property)
			{
				if (property is PropertyXhtmlString)
					if (property.IsRequired && String.IsNullOrEmpty(property.ToString()))
						property.Value = " ";
			}
		}

		/// <summary>
		/// Returns the full XML serialization, so every debug log line that concatenates this
		/// object serializes it.
		/// </summary>
		public override string ToString()
		{
			return Serialize();
		}

		/// <summary>
		/// Get value of property
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public object this[string propertyName]
		{
			// Returns the PropertyData object from the facade, not its value, and needs the facade
			// to be built first.
			get
			{
				return Property[propertyName];
			}
		}

		#endregion
		#region Properties

		#region Serialized

		[XmlAttribute(AttributeName = "index")]
		public int Index
		{
			get { return _index; }
			set { _index = value; }
		}

		[XmlAttribute(AttributeName = "guid")]
		public Guid Guid
		{
			// With no guid set yet, the guid is taken from the link once and cached; without a
			// link it stays Guid.Empty.
			get
			{
				if (_guid.Equals(Guid.Empty) && !PageReference.IsNullOrEmpty(ContentFunctionLink))
				{
					_guid = ContentFunctionLink.GetGuid();
					logger.Debug(String.Format("Get Guid for content data {0}: {1}", ContentFunctionLink,
							_guid.ToString()));
				}

				return _guid;
			}
			set
			{
				_guid = value;
			}
		}

		[XmlAttribute(AttributeName = "vgcid")]
		public Guid VisitorGroupContainerID
		{
			get
			{
				return _VisitorGroupContainerID;
			}
			set
			{
				_VisitorGroupContainerID = value;
			}
		}

		/// <summary>
		/// Falls back to the link's ID while the stored ID is still 0.
		/// </summary>
		[XmlAttribute(AttributeName = "pid")]
		public int FunctionID
		{
			get
			{
				if (_functionId == 0 && !PageReference.IsNullOrEmpty(_functionLink))
					_functionId = _functionLink.ID;
				return _functionId;
			}
			set
			{
				_functionId = value;
			}
		}

		[XmlAttribute(AttributeName = "wid")]
		public int WorkID
		{
			get
			{
				return _workId;
			}
			set
			{
				_workId = value;
			}
		}

		[XmlAttribute(AttributeName = "remoteSite")]
		public String RemoteSite
		{
			get
			{
				return _remoteSite;
			}
			set
			{
				_remoteSite = value;
			}
		}

		/// <summary>
		/// Built on first access from the function type and page, which forces the function page to
		/// load.
		/// </summary>
		[XmlElement(ElementName = "a")]
		public ContentFunctionAnchor Anchor
		{
			get
			{
				if (_anchor == null)
					_anchor = new ContentFunctionAnchor(
							FunctionTypeID,
							FunctionType,
							ContentFunctionLink,
							FunctionPageData.StaticLinkURL);
				return _anchor;
			}
			set
			{
				_anchor = value;
			}
		}

		[XmlIgnore]
		public ContentFunctionReference FunctionPageLink
		{
			get
			{
				return _functionLink;
			}
			// Every assignment also overwrites the ID, work ID, remote site and guid fields.
			set
			{
				_functionLink = value;

				ExtractFunctionLink();
			}
		}

		/// <summary>
		/// An empty link leaves the stored fields untouched, so clearing FunctionPageLink doesn't
		/// clear the ID or guid.
		/// </summary>
		private void ExtractFunctionLink()
		{
			if (!PageReference.IsNullOrEmpty(_functionLink))
			{
				_functionId = _functionLink.ID;
				_workId = _functionLink.WorkID;
				_remoteSite = String.IsNullOrEmpty(_functionLink.RemoteSite) ? String.Empty : _functionLink.RemoteSite;
				_guid = _functionLink.GetGuid();
			}
		}

		[XmlElement(ElementName = "ca")]
		public virtual List<ContentAreaData> ContentAreas
		{
			get
			{
				if (_areas == null)
					_areas = new List<ContentAreaData>();

				return _areas;
			}
			set
			{
				_areas = value;
			}
		}

		/// <summary>
		/// The new instance reloads the page from the link with FunctionStatus.Load; guid, index,
		/// anchor and each content area are then cloned onto it one by one.
		/// </summary>
		public ContentFunctionData Clone()
		{
			ContentFunctionData clone = new ContentFunctionData(FunctionPageLink);
			clone.Guid = Guid;
			clone.Index = Index;
			clone.Anchor = Anchor.Clone();
			for (int i = 0; i < AreaCount; i++)
				clone.ContentAreas.Add(ContentAreas[i].Clone());

			return clone;
		}

		private void InsertContentArea(ContentAreaData contentArea)
		{
			_areas.Add(contentArea);
		}

		/// <summary>
		/// Only ExtensionNormalMode filters; every other view mode lets the function through.
		/// </summary>
		public bool AccessFilter(ExtensionGeneric.ViewMode viewMode)
		{
			if (viewMode == ExtensionGeneric.ViewMode.ExtensionNormalMode)
			{
				// In normal view mode the function is hidden without read access or outside its
				// publish window. A missing start date is the current time, a missing stop date never comes.
				if (!ACL.QueryDistinctAccess(AccessLevel.Read) ||
					StartPublishTime > DateTime.Now || StopPublishTime < DateTime.Now)
				{
					return false;
				}
			}
			return true;
		}

		#endregion
		#region Custom attributes

		/// <summary>
		/// Set by Load when the link had to be recovered from the guid.
		/// </summary>
		internal bool PageStructChanged
		{
			get;
			set;
		}

		[XmlIgnore]
		public PageReference ExtensionPageLink
		{
			get
			{
				return _parentPageLink;
			}
			set
			{
				_parentPageLink = value;
			}
		}

		/// <summary>
		/// Reads the field directly, so unlike ContentAreas it never creates an empty list.
		/// </summary>
		[XmlIgnore]
		public bool HavingAreas
		{
			get
			{
				return _areas.Count > 0;
			}
		}

		[XmlIgnore]
		public int AreaCount
		{
			get
			{
				return _areas.Count;
			}
		}

		/// <summary>
		/// Returns the page type's file name only when the page is already loaded; it never
		/// triggers a load and yields an empty string instead.
		/// </summary>
		[XmlIgnore,]
		public string ControlPath
		{
			get
			{
				if (_functionPageData != null)
				{
					PageType pageType = PageType.Load(_functionPageData.PageTypeID);	// No hit to database
					return pageType.FileName;
				}
				return String.Empty;
			}
		}

		[XmlIgnore]
		public bool IsDynamicFunction
		{
			get
			{
				return _isDynamicFunction;
			}
			set
			{
				_isDynamicFunction = value;
			}
		}

		#endregion
		#region Virtual properties

		/// <summary>
		/// Null until SetupFacadePropertyCollection has run through SetupData.
		/// </summary>
		[XmlIgnore]
		public virtual PropertyDataCollection Property
		{
			get { return _propertyCollectionFacade; }
		}

		[XmlIgnore]
		public virtual string LinkUrl
		{
			get
			{
				return _functionPageData.LinkURL;
			}
		}

		/// <summary>
		/// Reads false when the page isn't loaded or has no boolean NeverUsedProperty; the setter
		/// writes the value to both the function settings and that page property.
		/// </summary>
		[XmlIgnore]
		public virtual bool NeverUsed
		{
			get
			{
				if (_functionPageData != null)
				{
					PropertyBoolean b = FunctionPageData.Property["NeverUsedProperty"] as PropertyBoolean;
					if (b == null)
						return false;
					return b.Boolean;
				}
				return false;
			}
			set
			{
				SpecializedFunctionProperty.ContentFunctionSettings.NeverUsed = value;

				PropertyBoolean b = GetNeverUsedProperty();
				b.Boolean = value;
			}
		}

		/// <summary>
		/// Each of these date getters falls back to the current time when the page lacks the
		/// property, and each reads _functionPageData without loading it.
		/// </summary>
		[XmlIgnore]
		public virtual DateTime CreatedTime
		{
			get
			{
				if (GetValue("PageCreated") != null)
					return (DateTime)GetValue("PageCreated");
				return DateTime.Now;
			}
		}

		[XmlIgnore]
		public virtual DateTime SavedTime
		{
			get
			{
				if (GetValue("PageSaved") != null)
					return (DateTime)GetValue("PageSaved");
				return DateTime.Now;
			}
		}

		[XmlIgnore]
		public virtual DateTime ModifiedTime
		{
			get
			{
				if (GetValue("PageChanged") != null)
					return (DateTime)GetValue("PageChanged");
				return DateTime.Now;

			}
		}

		[XmlIgnore]
		public virtual DateTime StartPublishTime
		{
			get
			{
				if (GetValue("PageStartPublish") != null)
					return (DateTime)GetValue("PageStartPublish");
				return DateTime.Now;
			}
			set
			{
				SetValue("PageStartPublish", value);
			}
		}

		/// <summary>
		/// A missing stop date reads as DateTime.MaxValue, so the function never expires.
		/// </summary>
		[XmlIgnore]
		public virtual DateTime StopPublishTime
		{
			get
			{
				if (GetValue("PageStopPublish") != null)
					return (DateTime)GetValue("PageStopPublish");

				return DateTime.MaxValue;
			}
			set
			{
				SetValue("PageStopPublish", value);
			}
		}

		/// <summary>
		/// The setter stores the info and copies name, description and language into the function
		/// settings at once.
		/// </summary>
		[XmlIgnore]
		public GlobalFunctionInfo GlobalFunction
		{
			get
			{
				// Rebuild the GlobalFunctionInfo class if necessary
				if (_globalFunctionInfo != null)
					return _globalFunctionInfo;

				if (SpecializedFunctionProperty != null)
				{
					_globalFunctionInfo = new GlobalFunctionInfo();
					_globalFunctionInfo.Name = SpecializedFunctionProperty.ContentFunctionSettings.Name;
					_globalFunctionInfo.Description = SpecializedFunctionProperty.ContentFunctionSettings.Description;
					_globalFunctionInfo.Language = SpecializedFunctionProperty.ContentFunctionSettings.Language;
				}

				return _globalFunctionInfo;
			}
			set
			{
				_globalFunctionInfo = value;

				SpecializedFunctionProperty.ContentFunctionSettings.Name = _globalFunctionInfo.Name;
				SpecializedFunctionProperty.ContentFunctionSettings.Description = _globalFunctionInfo.Description;
				SpecializedFunctionProperty.ContentFunctionSettings.Language = _globalFunctionInfo.Language;
			}
		}

		internal bool IsRemoved
		{
			get;
			set;
		}

		/// <summary>
		/// An Empty category, or no specialized property at all, reads as Content.
		/// </summary>
		[XmlIgnore]
		public ExtensionGeneric.ContentFunctionInstanceCategory FunctionType
		{
			get
			{
				if (SpecializedFunctionProperty == null ||
					SpecializedFunctionProperty.ContentFunctionSettings.Type == ExtensionGeneric.ContentFunctionInstanceCategory.Empty)
					return ExtensionGeneric.ContentFunctionInstanceCategory.Content;

				return SpecializedFunctionProperty.ContentFunctionSettings.Type;
			}
			set
			{
				SpecializedFunctionProperty.ContentFunctionSettings.Type = value;
			}
		}

		/// <summary>
		/// Each access asks the manager again, going through FunctionPageData, which can trigger a
		/// Load.
		/// </summary>
		[XmlIgnore]
		ExtensionFunctionProperty SpecializedFunctionProperty
		{
			get
			{
				return ContentFunctionDataManager.GetExtensionFunctionProperty(FunctionPageData);
			}
			set
			{
				FunctionPageData.Property["ExtensionContentFunctionProperty"] = value;
			}
		}

		[XmlIgnore]
		public string Note
		{
			get
			{
				return SpecializedFunctionProperty.ContentFunctionSettings.Note;
			}
			set
			{
				SpecializedFunctionProperty.ContentFunctionSettings.Note = value;
			}
		}

		/// <summary>
		/// Without a function page an empty list is returned, so any QueryDistinctAccess check on
		/// it has no entries to grant access.
		/// </summary>
		[XmlIgnore]
		public virtual AccessControlList ACL
		{
			get
			{
				if (this.FunctionPageData != null)
					return this.FunctionPageData.ACL;
				return new AccessControlList();
			}
		}

		/// <summary>
		///	Try to load and return available data, don't want to return null value for specializedFunctionProperty
		/// </summary>
		[XmlIgnore]
		internal PageData FunctionPageData
		{
			// Loads with LoadByParent on first access, so content areas already on the object are
			// kept; stays null when the load fails.
			get
			{
				if (_functionPageData == null)
					Load();

				return _functionPageData;
			}
			set
			{
				_functionPageData = value;
			}
		}

		#endregion
		#region GlobalFunction

		/// <summary>
		/// Evaluated through GlobalFunctionManager on every access; nothing is cached.
		/// </summary>
		[XmlIgnore]
		public virtual bool IsGlobal
		{
			get
			{
				return GlobalFunctionManager.IsGlobalFunction(ContentFunctionLink);
			}
		}

		/// <summary>
		/// The instance's own category wins; otherwise the default category of its function type
		/// decides.
		/// </summary>
		[XmlIgnore]
		public virtual bool IsPersonalization
		{
			get
			{
				if (FunctionType == ExtensionGeneric.ContentFunctionInstanceCategory.Personalization)
					return true;

				ContentFunctionType cft = ContentFunctionType.Load(FunctionTypeID);
				ExtensionGeneric.ContentFunctionInstanceCategory type = ContentFunctionTypeManager.GetFunctionInstanceCategory(cft);
				if (type == ExtensionGeneric.ContentFunctionInstanceCategory.Personalization)
					return true;

				return false;
			}
		}

		/// <summary>
		///	Specialized function will not be visible in extension menu.
		/// </summary>
		[XmlIgnore]
		public virtual bool VisibleInMenu
		{
			// Reads the loaded page directly, while the setter goes through SetValue, which
			// accepts only existing properties.
			get
			{
				return _functionPageData.VisibleInMenu;
			}
			set
			{
				SetValue("PageVisibleInMenu", value);
			}
		}

		#endregion
		#region Property Accessor

		/// <summary>
		/// Returns null when the page has no property of that name.
		/// </summary>
		protected virtual object GetValue(string name)
		{
			PropertyData pData = _functionPageData.Property.Get(name);
			if (pData != null)
				return pData.Value;
			return null;
		}

		/// <summary>
		/// Throws instead of adding the property when the name doesn't exist on the page.
		/// </summary>
		protected virtual void SetValue(string name, object value)
		{
			PropertyData pData = _functionPageData.Property.Get(name);
			if (pData == null)
				throw new EPiServerException(String.Format(
						"Property '{0}' does not exist, can only assign values to existing properties", name));
			pData.Value = value;
		}

		#endregion
		#region Save

		/// <summary>
		/// Copies facade values and settings into the function page and saves it through
		/// DataFactory, returning the link of the saved version.
		/// </summary>
		public virtual ContentFunctionReference Save(SaveAction action, AccessLevel access)
		{
			// Read before the page is made writable; when it is null, or the function is global,
			// the Publish flag is added to the action.
			PageVersion defaultPageVersion = PageVersion.LoadPublishedVersion(FunctionPageLink);

			try
			{
				// Must make it writable first, because maybe page doesn't have publish version
				if (FunctionPageData.IsReadOnly)
					FunctionPageData = FunctionPageData.CreateWritableClone();

				// Example: with a published version saved at 10:30, this version is stamped 10:29,
				// with the context flag set during the save and cleared in the finally block.
				if (defaultPageVersion != null && !IsGlobal)
				{
					Context.Current["PageSaveDB:PageSaved"] = true;
					// Specify saved date to be one minute in the past
					FunctionPageData["PageSaved"] = defaultPageVersion.Saved.AddMinutes(-1);
				}
				else
					action |= SaveAction.Publish;

				FunctionPropertyStruct functionSetting =
						SpecializedFunctionProperty.ContentFunctionSettings;

				// Update instance settings
				if (IsGlobal)
				{
					functionSetting.Name = GlobalFunction.Name;
					functionSetting.Description = GlobalFunction.Description;
					functionSetting.Language = GlobalFunction.Language;

					SpecializedFunctionProperty.SaveSettings();
					ExtensionCacheManager.Instance.GlobalFunctionCache.Clear();
				}

				// Stores this instance, including its content areas, in the settings;
				// LoadContentAreas with FunctionStatus.Load reads them back from there.
				functionSetting.FunctionData = this;
				SpecializedFunctionProperty.ContentFunctionSettings = functionSetting;

				if (_propertyCollectionFacade != null)
				{
					foreach (PropertyData p in _propertyCollectionFacade)
					{
						// Required properties with a null or empty string value are skipped, so
						// the page keeps its stored value; NeverUsedProperty is always written.
						if (p.IsRequired && p.Name != "NeverUsedProperty" &&
							(p.Value == null || (p.Value is string && ((string)p.Value).Length == 0)))
							continue;

						if (FunctionPageData.Property[p.Name] == null)
							FunctionPageData.Property.Add(p);

						FunctionPageData.Property[p.Name].Value = p.Value;
					}
				}

				// Content function saving could not raise Required property error if the function is dynamic
				Context.Current[ContentFunctionDataManager.SkipValidateRequiredKey] = true;
				PageReference functionLink;
				try
				{
					functionLink = DataFactory.Instance.Save(FunctionPageData, action, access);	// No hit to database if no changes
				}
				finally
				{
					// The flag is cleared even when the save throws, so later saves in the same
					// context are validated again.
					Context.Current[ContentFunctionDataManager.SkipValidateRequiredKey] = null;
				}

				logger.Debug("ContentFunctionData saved id=" + ContentFunctionLink + " new link=" + functionLink);

				return new ContentFunctionReference(functionLink);
			}
			finally
			{
				Context.Current["PageSaveDB:PageSaved"] = null;
			}
		}

		#endregion
		#region Save As Global Function

		/// <summary>
		/// An already global function just returns its own link and no copy is created.
		/// </summary>
		public ContentFunctionReference SaveAsGlobal(String name, String description, bool enabled)
		{
			if (this.IsGlobal)
				return ContentFunctionLink;

			ContentFunctionReference functionLink = GlobalFunctionManager.CreateGlobalFunction(this, name, description, enabled);
			logger.Debug(String.Format("ContentFunctionData saved as global function from {0}. New function {1}",
					ContentFunctionLink.ToString(), functionLink.ToString()));
			return functionLink;
		}

		#endregion
		#region Copy

		/// <summary>
		/// Return the page type ID of Content Function(not the function link)
		/// </summary>
		[XmlIgnore]
		public int FunctionTypeID
		{
			// Reading FunctionPageData may trigger a Load; 0 means the page could not be loaded.
			get
			{
				if (FunctionPageData != null)
					return FunctionPageData.PageTypeID;
				return 0;
			}
		}

		/// <summary>
		/// Copies the function to the target page and returns the new ContentFunctionData object.
		/// </summary>
		public ContentFunctionData Copy(PageReference targetPageLink)
		{
			// Copies through the page manager into the target page and its shadow link, grants the
			// creator rights on the copy, then reloads it with its stored content areas.
			ContentFunctionData cfData = PageDataManager.CopyContentFunction(this, targetPageLink, ContainerManager.GetShadowLink(targetPageLink));
			UserManager.UpdateNewFunctionACLForCreator(cfData, DataFactory.Instance.GetPage(cfData.ExtensionPageLink));

			cfData = Load(cfData.ExtensionPageLink, cfData.FunctionPageLink);
			cfData.Load(FunctionStatus.Load);
			logger.Debug("ContentFunctionData copied\r\n" + cfData);
			return cfData;
		}

		#endregion
		#region Indexing

		/// <summary>
		/// Collects the value of every searchable property, one per line, and reduces the text with
		/// ExtractKeyWords.
		/// </summary>
		internal String GetIndexText()
		{
			StringBuilder sb = new StringBuilder();

			if (FunctionPageData != null && FunctionPageData.Property != null)
			{
				foreach (PropertyData pData in FunctionPageData.Property)
				{
					PageDefinition definition = PageDefinition.Load(pData.PageDefinitionID);
					if (definition != null && definition.Searchable)
					{
						if (pData.Value != null)
							sb.AppendLine(pData.Value.ToString());
					}
				}
			}
			return sb.ToString().ExtractKeyWords();
		}

		#endregion
		#region Publish

		/// <summary>
		/// Saves the function page as published with required-property validation skipped; the flag
		/// is cleared in finally, and nothing is saved when the page can't be loaded.
		/// </summary>
		public void Publish()
		{
			logger.Info(String.Format("Republish content function {0}", FunctionPageLink));
			Context.Current[ContentFunctionDataManager.SkipValidateRequiredKey] = true;
			try
			{
				if (FunctionPageData != null)
				{
					if (FunctionPageData.IsReadOnly)
						FunctionPageData = FunctionPageData.CreateWritableClone();

					// Content function saving could not raise Required property error if the function is dynamic
					DataFactory.Instance.Save(FunctionPageData, SaveAction.Publish);
				}
			}
			finally
			{
				Context.Current[ContentFunctionDataManager.SkipValidateRequiredKey] = null;
			}
		}

		#endregion
		#region Utilities

		/// <summary>
		/// For page and function references whose ToString gives 5 and 12, the result is
		/// "CF__5_12", since the prefix already ends in an underscore.
		/// </summary>
		internal static string GetContentFunctionPageName(PageReference pageRef, PageReference contentFunctionRef)
		{
			return String.Format("{0}_{1}_{2}", "CF_", pageRef.ToString(), contentFunctionRef.ToString());
		}

		#endregion

#pragma warning restore 612, 618
		#endregion

		#region IReadOnly<ContentFunctionData> Members

		/// <summary>
		/// MemberwiseClone is shallow: the clone shares the page, facade, area list and lock object
		/// with this instance.
		/// </summary>
		public ContentFunctionData CreateWritableClone()
		{
			ContentFunctionData writableContentFunction = (ContentFunctionData)MemberwiseClone();

			return writableContentFunction;
		}

		/// <summary>
		/// Reads the page field directly and does not load the page first.
		/// </summary>
		[XmlIgnore]
		public bool IsReadOnly
		{
			get { return _functionPageData.IsReadOnly; }
		}

		public void MakeWritable()
		{
			// The function page is lazy loaded
			if (_functionPageData != null && IsReadOnly)
				_functionPageData = _functionPageData.CreateWritableClone();
		}

		/// <summary>
		/// Only the property facade is made read-only; the function page itself is left as it is.
		/// </summary>
		public void MakeReadOnly()
		{
			if (!IsReadOnly)
				this.Property.MakeReadOnly();
		}

		#endregion

		#region Content areas

		/// <summary>
		/// Returns the live list, so changes made by a caller affect this instance.
		/// </summary>
		public IList<ContentAreaData> GetContentAreas()
		{
			return _areas;
		}

		/// <summary>
		/// Returns the first area with a matching ID, or null when none matches.
		/// </summary>
		public ContentAreaData GetContentAreaById(string id)
		{
			return _areas.FirstOrDefault(area => area.ID == id);
		}

		#endregion

		#region Events

		/// <summary>
		/// Handlers get a null sender and read the data from the event args.
		/// </summary>
		public static event EventHandler<ContentFunctionDataEventArgs> Creating
		{
			add { s_creating += value; }
			remove { s_creating -= value; }
		}

		/// <summary>
		/// The delegate is copied to a local first, so a handler removed between the null check and
		/// the call can't cause a null invocation.
		/// </summary>
		private static void OnCreating(ContentFunctionDataEventArgs args)
		{
			EventHandler<ContentFunctionDataEventArgs> handler = s_creating;
			if (handler == null)
				return;

			handler(null, args);
		}

		public static event EventHandler<ContentFunctionDataEventArgs> Created
		{
			add { s_created += value; }
			remove { s_created -= value; }
		}

		private static void OnCreated(ContentFunctionData contentFunctionData)
		{
			EventHandler<ContentFunctionDataEventArgs> handler = s_created;
			if (handler == null)
				return;

			handler(null, new ContentFunctionDataEventArgs(contentFunctionData));
		}

		public static event EventHandler<ContentFunctionDataEventArgs> Deleting
		{
			add { s_deleting += value; }
			remove { s_deleting -= value; }
		}

		private static void OnDeleting(ContentFunctionData contentFunctionData)
		{
			EventHandler<ContentFunctionDataEventArgs> handler = s_deleting;
			if (handler == null)
				return;

			handler(null, new ContentFunctionDataEventArgs(contentFunctionData));
		}

		public static event EventHandler<ContentFunctionDataEventArgs> Deleted
		{
			add { s_deleted += value; }
			remove { s_deleted -= value; }
		}

		private static void OnDeleted(ContentFunctionData contentFunctionData)
		{
			EventHandler<ContentFunctionDataEventArgs> handler = s_deleted;
			if (handler == null)
				return;

			handler(null, new ContentFunctionDataEventArgs(contentFunctionData));
		}

		#endregion

		#region Static create, load and delete

		/// <summary>
		/// A Creating handler can cancel creation, which yields null; when CommonErrorHandler
		/// returns false the exception is rethrown, otherwise null is returned.
		/// </summary>
		public static ContentFunctionData Create(PageReference extensionPageLink, int functionTypeId)
		{
			try
			{
				ContentFunctionDataEventArgs args = new ContentFunctionDataEventArgs(extensionPageLink, functionTypeId);
				OnCreating(args);
				if (args.Cancel)
					return null;

				ContentFunctionData cfData = ContentFunctionDataManager.CreateContentFunctionData(extensionPageLink, functionTypeId);
				OnCreated(cfData);
				logger.Debug("ContentFunctionData created\r\n" + cfData);
				return cfData;
			}
			catch (Exception e)
			{
				if (!BaseContentFunction.CommonErrorHandler(typeof(ContentFunctionData),
						String.Format("Error occurred while creating content function of type {0}", functionTypeId), e))
					throw;
			}
			return null;
		}

		/// <summary>
		/// Same flow as the overload above, with the access level passed on to the manager.
		/// </summary>
		public static ContentFunctionData Create(PageReference extensionPageLink, int functionTypeId, AccessLevel accessLevel)
		{
			try
			{
				ContentFunctionDataEventArgs args = new ContentFunctionDataEventArgs(extensionPageLink, functionTypeId);
				OnCreating(args);
				if (args.Cancel)
					return null;

				ContentFunctionData cfData = ContentFunctionDataManager.CreateContentFunctionData(extensionPageLink, functionTypeId, accessLevel);
				OnCreated(cfData);
				logger.Debug("ContentFunctionData created\r\n" + cfData);
				return cfData;
			}
			catch (Exception e)
			{
				if (!BaseContentFunction.CommonErrorHandler(typeof(ContentFunctionData),
						String.Format("Error occurred while creating content function of type {0}", functionTypeId), e))
					throw;
			}
			return null;
		}

		public static ContentFunctionData Load(ContentFunctionReference functionLink)
		{
			return Load(PageReference.EmptyReference, functionLink);
		}

		/// <summary>
		/// Picks the constructor by whether a parent page is given; the same error-handler rule as
		/// Create applies to each exception type.
		/// </summary>
		public static ContentFunctionData Load(PageReference extensionPageLink, ContentFunctionReference functionLink)
		{
			try
			{
				ContentFunctionData cfData;
				// Without a parent the constructor loads with FunctionStatus.Load, taking the
				// stored areas; with a parent it keeps them empty for the caller to fill.
				if (PageReference.IsNullOrEmpty(extensionPageLink))
					cfData = new ContentFunctionData(functionLink);
				else
					cfData = new ContentFunctionData(extensionPageLink, functionLink);

				logger.Debug("ContentFunctionData loaded\r\n" + cfData);
				return cfData;
			}
			catch (PageNotFoundException e)
			{
				if (!BaseContentFunction.CommonErrorHandler(typeof(ContentFunctionData),
						String.Format("Page not found {0}", functionLink), e))
					throw;
			}
			catch (AccessDeniedException e)
			{
				if (!BaseContentFunction.CommonErrorHandler(typeof(ContentFunctionData),
						String.Format("Access denied {0}", functionLink), e))
					throw;
			}
			catch (Exception e)
			{
				if (!BaseContentFunction.CommonErrorHandler(typeof(ContentFunctionData),
						String.Format("Error occurred while loading content function {0}", functionLink), e))
					throw;
			}
			return null;
		}

		/// <summary>
		/// Forwards with Guid.Empty as the visitor group container.
		/// </summary>
		[Obsolete("Change to use LoadGlobalFunction(ContentFunctionReference, Guid) to load global functon with the correct VisitorGroupContainer. Can use empty guid to load global function as normal")]
		public static ContentFunctionData LoadGlobalFunction(ContentFunctionReference functionLink)
		{
			return LoadGlobalFunction(functionLink, Guid.Empty);
		}

		/// <summary>
		/// Returns null when the global version can't be resolved or loading fails; otherwise the
		/// loaded instance is tagged with the given container ID.
		/// </summary>
		public static ContentFunctionData LoadGlobalFunction(ContentFunctionReference functionLink, Guid visitorGroupContainerID)
		{
			ContentFunctionReference resolvedLink = ContentFunctionDataManager.ResolveGlobalFunctionVersion(functionLink);
			ContentFunctionData cfData = null;
			if (!PageReference.IsNullOrEmpty(resolvedLink))
			{
				cfData = Load(resolvedLink);
				if (cfData != null)
					cfData.VisitorGroupContainerID = visitorGroupContainerID;
			}
			return cfData;
		}

		/// <summary>
		/// Loads the function first so the Deleting and Deleted handlers receive it, then deletes
		/// the page.
		/// </summary>
		public static void Delete(PageReference functionLink)
		{
			try
			{
				ContentFunctionData cfData = Load(PageReference.EmptyReference, new ContentFunctionReference(functionLink));
				OnDeleting(cfData);
				DataFactory.Instance.Delete(functionLink, true, AccessLevel.NoAccess);
				// The global function cache is cleared after every delete, whether or not the
				// deleted function was global.
				Global.CacheManager.GlobalFunctionCache.Clear();
				OnDeleted(cfData);
			}
			catch (Exception e)
			{
				if (!BaseContentFunction.CommonErrorHandler(typeof(ContentFunctionData),
						String.Format("Error occurred while deleting content function {0}", functionLink.ToString()), e))
					throw;
			}
		}

		#endregion

		#region IFunctionSource Members

		/// <summary>
		/// The getter returns this instance and the setter ignores any value.
		/// </summary>
		ContentFunctionData IFunctionSource.ContentFunctionData
		{
			get
			{
				return this;
			}
			set
			{
			}
		}

		/// <summary>
		/// Original ContentFunctionReference assigned into current tree
		/// </summary>
		[XmlIgnore]
		public virtual ContentFunctionReference ContentFunctionLink
		{
			// With no link set, one is rebuilt from the stored ID and work ID; any link with work
			// ID 0 is resolved to a concrete version. Example: ID 12 with work ID 0 becomes the
			// reference ResolvePageVersion returns for page 12.
			get
			{
				if (PageReference.IsNullOrEmpty(_functionLink))
				{
					if (_functionId > 0 && _workId >= 0)
					{
						_functionLink = new ContentFunctionReference(_functionId, _workId);

						// ContentFunctionLink can not be a work id link
						if (_workId == 0)
							_functionLink = new ContentFunctionReference(PageDataManager.ResolvePageVersion(_functionLink));
					}
				}
				else if (_functionLink.WorkID == 0)
					_functionLink = new ContentFunctionReference(PageDataManager.ResolvePageVersion(_functionLink));

				return _functionLink;
			}
			set
			{
				throw new ExtensionException("ContentFunctionLink is readonly.");
			}
		}

		#endregion

		#region IPrincipal Members

		/// <param name="principal">IPrincipal object</param>
		/// <param name="level">Access level needed</param>
		/// <returns>True if principal has access</returns>
		public bool HasAccess(IPrincipal principal, AccessLevel level)
		{
			// A function whose page can't be loaded grants nothing to any principal.
			if (FunctionPageData == null)
				return false;

			return FunctionPageData.GetSecurityDescriptor().HasAccess(principal, level);
		}

		public bool HasAccess(PageData page, AccessLevel level)
		{
			return HasAccess(page, level, PrincipalInfo.CurrentPrincipal);
		}

		/// <summary>
		/// Edit or Delete is also granted when the principal can administer the given page; other
		/// levels depend only on the function page.
		/// </summary>
		public bool HasAccess(PageData page, AccessLevel level, IPrincipal principal)
		{
			bool success = HasAccess(principal, level);
			if (success)
				return true;

			if (level == AccessLevel.Edit || level == AccessLevel.Delete)
				return page.GetSecurityDescriptor().HasAccess(principal, AccessLevel.Administer);

			return false;
		}

		#endregion

		#region IExtensionTransfer implements

		/// <summary>
		/// Returns a new deserialized object and leaves this instance unchanged.
		/// </summary>
		public ContentFunctionData Deserialize(String xml)
		{
			return Serializer.Deserialize<ContentFunctionData>(xml);
		}

		public String Serialize()
		{
			return Serializer.Serialize<ContentFunctionData>(this);
		}

		/// <summary>
		/// Zeroes the page IDs so only the guids identify the function after transfer, then does
		/// the same for the anchor and each content area.
		/// </summary>
		public void ToExportableData()
		{
			// ToDataFormat
			WorkID = 0;
			FunctionID = 0;
			Anchor.ToExportableData();

			foreach (ContentAreaData area in ContentAreas)
				area.ToExportableData();
		}

		public void ToImportableData(ref IDictionary<Guid, Guid> linkMap)
		{
			try
			{
				// A mapped empty guid is replaced with a new one and written back into the map, so
				// later references to the same source guid get the same target.
				var newGuid = linkMap[Guid];
				if (newGuid == Guid.Empty)
					newGuid = Guid.NewGuid();

				linkMap[Guid] = newGuid;
				Guid = newGuid;
			}
			catch (KeyNotFoundException)
			{
				// Use the transferred guid which is the target link
				Guid = GuidTranslationUtil.Translate(Guid);
				// A guid missing from the map is passed through GuidTranslationUtil instead.
				if (Guid == Guid.Empty)
					logger.Error(String.Format("Not found the guid {0}", Guid.ToString()));
			}
			WorkID = 0;
			FunctionID = 0;

			foreach (ContentAreaData area in ContentAreas)
				area.ToImportableData(ref linkMap);
		}

		/// <summary>
		/// Turns the guid back into a resolved page reference and restores the ID, work ID and link
		/// from it; returns false without touching the areas when the guid isn't found.
		/// </summary>
		public bool RebuildExtensionLink()
		{
			PageReference linkRef = PermanentLinkUtility.FindPageReference(Guid);
			linkRef = PageDataManager.ResolvePageVersion(linkRef);						// Resolve any paersistence for link
			if (!PageReference.IsNullOrEmpty(linkRef))
			{
				FunctionID = linkRef.ID;
				WorkID = linkRef.WorkID;
				FunctionPageLink = new ContentFunctionReference(linkRef);
			}
			else
			{
				logger.Error(String.Format("Could not find the PageReference for the content function : {0}", Guid.ToString()));
				return false;	// Terminate caller
			}

			bool success = true;
			// The non-short-circuit &= rebuilds every area even after one fails, and the result is
			// true only if all succeed.
			foreach (ContentAreaData area in ContentAreas)
				success &= area.RebuildExtensionLink();
			return success;
		}

		#endregion

		/// <summary>
		/// Chooses the source LoadContentAreas uses: the page type's defaults, the stored settings,
		/// or the areas already on the object.
		/// </summary>
		public enum FunctionStatus
		{
			New,
			Load,
			LoadByParent,
		}
	}
}
