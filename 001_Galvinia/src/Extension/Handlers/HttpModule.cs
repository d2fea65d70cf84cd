/*
 * An ASP.NET HTTP module whose Init and Dispose do nothing. It is marked obsolete with a warning,
 * not an error, so code that still references it compiles.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using EPiServer.PlugIn;
using EPiServer.Core;
using EPiServer.DataAccess;
using Galvinia.Extension.PlugIns;

namespace Galvinia.Extension.Handlers
{
    /// <summary>
    /// Extension HttpModule
    /// </summary>
    [Obsolete("Using new Initialization engine from EPiServer.Framework to initialize Composer", false)]
    class HttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            
        }

        public void Dispose()
        {
            
        }
    }
}
