/*
 * Keeps page entities in step with page deletions in the CMS. In a web application, startup only
 * subscribes to the first request. On that first request the DataFactory DeletingPage event is
 * hooked, once, behind a static flag. When a page is deleted, its PageEntity is found by page GUID
 * and removed through PageEntityHandler. When the link being deleted is the wastebasket, each
 * child page in it is handled instead.
 */
using System;
using System.Linq;
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Web;

namespace EPiServer.DemoSite.PageEntity
{
    /// <summary>
    /// The dependency makes the initialization engine run InitializationModule first, so its
    /// FirstBeginRequest event is there to subscribe to.
    /// </summary>
    [ModuleDependency(typeof(InitializationModule))]
    internal class PageEntityEventHandler : IInitializableModule
    {
        /// <summary>
        /// Static, so the DeletingPage hook is added only once per application domain, however many
        /// instances or first-request events there are.
        /// </summary>
        private static bool _isInitialized;

        public void Initialize(InitializationEngine context)
        {
            // Other host types never subscribe, so deleting pages there leaves page entities in
            // place.
            if (context.HostType == HostType.WebApplication)
            {
                InitializationModule.FirstBeginRequest += InitializationModule_FirstBeginRequest;
            }
        }

        public void Preload(string[] parameters)
        {

        }

        public void Uninitialize(InitializationEngine context)
        {

        }

        private void InitializationModule_FirstBeginRequest(object sender, EventArgs e)
        {
            //There may be a minor timing issue with this code. 
            //Since Initialize is called as the application is initializing, we wait 
            //until the BeginRequest because we need to allow all other modules to load.
            lock (this)
            {
                if (!_isInitialized)
                {
                    DataFactory.Instance.DeletingPage += (DeletingPage);
                    _isInitialized = true;
                }
            }
        }

        private void DeletingPage(object sender, PageEventArgs e)
        {
            // An empty link gives no page to look up, so the event is ignored.
            if (PageReference.IsNullOrEmpty(e.PageLink) == false)
            {
                // Deleting the wastebasket link removes what it holds, so the entity of each child
                // now in it is removed instead of one for the wastebasket page.
                if (DataFactory.Instance.IsWastebasket(e.PageLink))
                {
                    // ToList takes the children as a list before any entity is removed.
                    var pages = DataFactory.Instance.GetChildren(e.PageLink).ToList();
                    pages.ForEach((PageData page) =>
                    {
                        DeletePageEntityByPageData(page);
                    });
                }
                else
                {
                    DeletePageEntityByPageData(DataFactory.Instance.GetPage(e.PageLink));
                }
            }
        }

        private void DeletePageEntityByPageData(PageData pageBeingDeleted)
        {
            // A page that never got an entity gives null here and is skipped; an empty GUID
            // returns null before the cache is consulted.
            var pageEntity = PageEntityHandler.GetPageEntityByGUID(pageBeingDeleted.PageGuid);
            if (pageEntity != null)
            {
                PageEntityHandler.RemovePageEntity(pageEntity);
            }
        }
    }
}
