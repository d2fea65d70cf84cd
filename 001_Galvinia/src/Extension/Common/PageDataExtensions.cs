using System;
using System.Collections.Generic;
using System.Web;
using EPiServer;
using EPiServer.Data;
using EPiServer.DataAccess;
using EPiServer.DataAbstraction;
using EPiServer.Core;
using EPiServer.Enterprise;
using EPiServer.Editor;
using EPiServer.Web;

namespace Galvinia.Extension.Common
{
    public static class PageDataExtensions
    {
        private static Logger logger = new Logger(typeof(PageDataExtensions));

        #region Version

        /// <summary>
        /// Gets a PageDataCollection of all page versions for this page
        /// </summary>
        public static PageDataCollection GetAvailableVersions(this PageReference pageLink)
        {

            PageDataCollection pdc = new PageDataCollection();
            PageVersionCollection vc = PageVersion.ListPublishedVersions(pageLink);
            if (vc.Count == 0)
            {
                PageVersionCollection ac = PageVersion.List(pageLink);
                if (ac.Count > 0)
                {
                    vc.Add(ac[0]);
                }
            }
            foreach (PageVersion v in vc)
            {
                PageData p = DataFactory.Instance.GetPage(v.ID);
                pdc.Add(p);
            }
            return pdc;
        }

        #endregion

        /// <summary>
        /// Gets the global unique identifier given a specific page data.
        /// Return Guid.Empty if page is null
        /// </summary>
        /// <param name="page">The page.</param>
        public static Guid GetGuid(this PageData page)
        {
            if (page == null)
            {
                return Guid.Empty;
            }
            return GetGuid(page.PageLink);
        }

        /// <summary>
        /// Gets the global unique identifier given a specific page reference.
        /// return Guid.Empty if page reference is null
        /// </summary>
        /// <param name="pageRef">The page reference.</param>
        public static Guid GetGuid(this PageReference pageRef)
        {
            // The empty reference maps to Guid.Empty without a store lookup.
            if (pageRef.Equals(PageReference.EmptyReference))
            {
                return Guid.Empty;
            }

            PermanentPageLinkMap m = PermanentLinkMapStore.Find(pageRef);
            if (m == null)
            {
                return Guid.Empty;
            }
            logger.Debug(string.Format("Find GUID for {0} : {1}", pageRef.ToString(), m.Guid.ToString()));
            return m.Guid;
        }

        /// <summary>
        /// Gets the first property in page, which is property and the data inside is instance of spcific property type
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="propertyType">Type of the property.</param>
        public static PropertyData GetFirstPropertyByType(this PageData page, Type propertyType)
        {
            if (page == null)
            {
                return null;
            }
            PropertyDataCollection pdc = page.Property;
            foreach (PropertyData p in pdc)
            {
                if (p.GetType().FullName == propertyType.FullName)
                {
                    return p;
                }
            }
            return null;
        }
    }
}
