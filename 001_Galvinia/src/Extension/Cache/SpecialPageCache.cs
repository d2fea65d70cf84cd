/*
 * Holds five special page references in one cache, each stored under the name of its
 * ContainerCustomPageType value within this class's prefix. Every getter casts the stored object
 * with as, so a missing entry reads as null. Every setter overwrites the entry through Insert.
 * ClearAll drops all five together.
 */
using System.Web.Caching;

using EPiServer.Core;

using static Galvinia.Extension.Core.ExtensionGeneric;

namespace Galvinia.Extension.Cache
{
    public sealed class SpecialPageCache : BaseCache
    {
        public const string CachePrefixKey = "Composer::SpecialPageCache::";
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SpecialPageCache));

        public SpecialPageCache() : base(CachePrefixKey)
        {

        }

        public PageReference ExtensionDataPage
        {
             get { return (this.Get(ContainerCustomPageType.ExtensionData.ToString()) as PageReference); }
             set { this.Insert(ContainerCustomPageType.ExtensionData.ToString(), value); }
        }

        public PageReference ContentDataPage
        {
            get { return (this.Get(ContainerCustomPageType.ContentData.ToString()) as PageReference);}
            set { this.Insert(ContainerCustomPageType.ContentData.ToString(), value); }
        }

        public PageReference GlobalContainerPage
        {
            get { return (this.Get(ContainerCustomPageType.GlobalFunction.ToString()) as PageReference); }
            set { this.Insert(ContainerCustomPageType.GlobalFunction.ToString(), value); }
        }

        public PageReference TemplateContainerPage
        {
            get { return (this.Get(ContainerCustomPageType.Template.ToString()) as PageReference); }
            set { this.Insert(ContainerCustomPageType.Template.ToString(), value); }
        }

        public PageReference StartShadowPage
        {
            // The start shadow page is stored under the Shadow value, which is the only shadow
            // entry this cache holds.
            get { return (this.Get(ContainerCustomPageType.Shadow.ToString()) as PageReference); }
            set { this.Insert(ContainerCustomPageType.Shadow.ToString(), value); }
        }

        /// <summary>
        /// Removes exactly the five keys the properties use, so every property reads null until it
        /// is set again. Other entries are left untouched.
        /// </summary>
        public void ClearAll()
        {
            logger.Debug("Resetting SpecialPageCache");

            Remove(ContainerCustomPageType.ContentData.ToString());
            Remove(ContainerCustomPageType.ExtensionData.ToString());
            Remove(ContainerCustomPageType.GlobalFunction.ToString());
            Remove(ContainerCustomPageType.Shadow.ToString());
            Remove(ContainerCustomPageType.Template.ToString());
        }
    }
}
