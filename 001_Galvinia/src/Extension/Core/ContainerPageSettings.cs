/*
 * Stores a container page's custom page type, page link and a free-form string, serialized to XML
 * under a ContainerPageSettings root. For transfer, ToExportableData clears the page link's
 * numeric IDs, and ToImportableData swaps the link's Guid through a shared map.
 * RebuildExtensionLink then turns that Guid back into page and work IDs.
 */
namespace Galvinia.Extension.Core
{
	using System;
	using System.Collections.Generic;
	using Galvinia.Extension.Controllers;
	using Galvinia.Extension.Enterprise;
    using EPiServer.Core;
    using EPiServer.Web;
    using System.Xml.Serialization;
	using Galvinia.Extension.Common;

    /// <summary>
    /// The class <c>ContainerPageSettings</c> represents the configuration settings for the ContainerPage.
    /// </summary>
    [Serializable()]
    [XmlRootAttribute(Namespace = "", ElementName = "ContainerPageSettings")]
    public class ContainerPageSettings : IObjectStore<ContainerPageSettings>, IExtensionTransfer<ContainerPageSettings>
	{
		private ExtensionGeneric.ContainerCustomPageType _customPageType;
		private ContainerPageLink _pageLink;
		private string _specializedData = string.Empty;

		public ContainerPageSettings() {}

		internal ContainerPageSettings(ExtensionGeneric.ContainerCustomPageType customPageType, ContainerPageLink pageLink)
		{
			_customPageType = customPageType;
			_pageLink = pageLink;
		}

        public ExtensionGeneric.ContainerCustomPageType CustomPageType
        {
            get { return _customPageType; }
            set { _customPageType = value; }
        }

        public ContainerPageLink PageLink
        {
            get { return _pageLink; }
            set { _pageLink = value; }
        }

        public string SpecializedData
        {
            get { return _specializedData; }
            set { _specializedData = value; }
        }

		public ContainerPageSettings Deserialize(string xml)
		{
			return Serializer.Deserialize<ContainerPageSettings>(xml);
		}

		public string Serialize()
		{
			return Serializer.Serialize(this);
		}

		private static readonly Logger logger = new Logger(typeof(ContainerPageSettings));

		public void ToExportableData()
		{
			// Only the numeric IDs are zeroed; the Guid is kept, because import and
			// RebuildExtensionLink locate the page by it. _pageLink must be set before this call.
			_pageLink.PageID = 0;
			_pageLink.WorkPageID = 0;
		}

		public void ToImportableData(ref IDictionary<Guid, Guid> linkMap)
		{
			Guid globalGuid = Guid.NewGuid();
			try
			{
                Guid localGuid = _pageLink.Guid;

				// A local Guid missing from the map raises KeyNotFoundException, which is logged
				// and leaves the Guid unchanged. A mapping to Guid.Empty is replaced by a fresh
				// Guid that is written back to the map, so later objects with the same local Guid
				// receive the same new value.
				globalGuid = linkMap[localGuid];
				if (globalGuid == Guid.Empty)
				{
					globalGuid = Guid.NewGuid();
					logger.Debug(string.Format("Create new guid: {0}", globalGuid.ToString()));
                    linkMap[localGuid] = globalGuid;
				}
                _pageLink.Guid = globalGuid;
			}
			catch (KeyNotFoundException e)
			{
				logger.Error(e.Message);
                logger.Error(string.Format("Not found the guid {0}", _pageLink.Guid.ToString()));
			}
		}

		public bool RebuildExtensionLink()
		{
			PageReference newPageReference = PermanentLinkUtility.FindPageReference(_pageLink.Guid);
            
			// The Guid is first resolved to a page reference, then passed through
			// ResolvePageVersion before its ID and WorkID are copied. An empty result returns
			// false and leaves the IDs as they were.
			newPageReference = PageDataManager.ResolvePageVersion(newPageReference);

			if (!PageReference.IsNullOrEmpty(newPageReference))
			{
				_pageLink.PageID = newPageReference.ID;
				_pageLink.WorkPageID = newPageReference.WorkID;
				return true;
			}

			logger.Error(string.Format("Could not find the PageReference for Page {0}", _pageLink.Guid));
			return false;
		}
	}
}
