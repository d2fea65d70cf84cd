/*
 * Creates shadow pages for content pages and fills ContentData container pages up to the
 * configured DataContainerSize before starting a new one. A lazily created singleton keeps the
 * current container and a count of its children. The constructor seeds both from the last existing
 * container. CurrentPageDataContainer rolls over to a new GUID-named container under the content
 * data root when the count reaches the limit, or after Reset has cleared it. NewShadowPage places
 * each shadow in whatever container that property returns and then increments the count.
 */
using System;

using Galvinia.Extension.Common;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Core;
using Galvinia.Extension.SpecializedProperties;

using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.DataAccess;
using EPiServer.DataAbstraction;
using EPiServer.Personalization;

namespace Galvinia.Extension.Controllers
{
    public class ShadowPageManager
    {
        private static readonly Logger logger = new Logger(typeof(ContainerManager));
        private static readonly ILanguageSelector CurrentMasterLanguage = LanguageSelector.MasterLanguage();
        private static object syncRoot = new Object();
        /// <summary>
        /// Declared volatile so that threads checking it outside the lock in Instance see the fully
        /// constructed instance.
        /// </summary>
        private static volatile ShadowPageManager _instance;
        private PageReference _currentDataContainer;
        private int _counter;
        /// <summary>
        /// Read once per instance. Example with a size of 100: after the 100th NewShadowPage the
        /// counter is 100, so the next read of CurrentPageDataContainer creates a new container and
        /// resets the counter to 0.
        /// </summary>
        private int _containerSize = GlobalSettings.ConfigurationSettings.DataContainerSize;

        public ShadowPageManager()
        {
            // Expects at least one content container to exist already, because data.PageLink is
            // read without a null check.
            PageData data = ContainerManager.GetLastContentDataContainer();
            _currentDataContainer = data.PageLink;
            _counter = DataFactory.Instance.GetChildren(_currentDataContainer).Count;
        }

        public static ShadowPageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new ShadowPageManager();
                    }
                }
                return _instance;
            }
        }

        public PageReference NewShadowPage(PageReference pageLink)
        {
            // Reading CurrentPageDataContainer here may itself create a new container and reset
            // the counter to 0 before this page is counted.
            PageReference newPageLink = ContainerManager.CreateContainerPage(CurrentPageDataContainer, pageLink, ExtensionGeneric.ContainerCustomPageType.Shadow, ContainerManager.GetShadowPageName(pageLink));
            lock (syncRoot)
            {
                _counter++;
            }
            return newPageLink;
        }

        public PageReference CurrentPageDataContainer
        {
            get
            {
                if (_currentDataContainer == null || _counter >= _containerSize)
                {
                    lock (syncRoot)
                    {
                        if (_currentDataContainer == null || _counter >= _containerSize)
                        {
                            // Each new container is named with a random GUID, has no linked page
                            // and sits under the root returned by ContentFunctionContainer.
                            string name = Guid.NewGuid().ToString();
                            logger.Info(string.Format("Create new ContentData container {0}", name));
                            _currentDataContainer = ContainerManager.CreateContainerPage(ContentFunctionContainer, PageReference.EmptyReference, ExtensionGeneric.ContainerCustomPageType.ContentData, name);
                            _counter = 0;
                        }
                    }
                }
                return _currentDataContainer;
            }
        }

        /// <summary>
        /// Clearing the reference makes the next read of CurrentPageDataContainer create a fresh
        /// container. The counter is left as it is and is reset at that point.
        /// </summary>
        internal void Reset()
        {
            if (_currentDataContainer != null)
            {
                lock (syncRoot)
                {
                    if (_currentDataContainer != null)
                    {
                        _currentDataContainer = null;
                    }
                }
            }
        }

        private PageReference ContentFunctionContainer
        {
            get
            {
                return ContainerManager.GetContentDataContainer();
            }
        }
    }
}
