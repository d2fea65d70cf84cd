/*
 * Forwards Instance to ExtensionCacheManager. The Obsolete attribute with error set makes any
 * reference to this class a compile error.
 */
using System;
using System.Web;
using System.Web.Caching;

using EPiServer;

using Galvinia.Extension.Cache;
using EPiServer.Core;
using static Galvinia.Extension.Core.ExtensionGeneric;

namespace Galvinia.Extension.Controllers
{
    [Obsolete("Use the Galvinia.Extension.Cache.ExtensionCacheManager.", true)]
    public class CacheManager
    {
        public static ExtensionCacheManager Instance
        {
            get {return ExtensionCacheManager.Instance;}
        }
    }
}
