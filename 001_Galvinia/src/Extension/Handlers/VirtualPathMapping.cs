/*
 * HTTP handler that compiles and runs the requested page itself. A request whose URL contains the
 * edit UI's newpage.aspx is served by ExtensionNewPage.aspx. Any other request compiles the page
 * at its own path. Before the page runs, reflection puts it into HttpContext's private
 * _currentHandler field, so code reading the current handler sees the page and not this class.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.UI;
using EPiServer.Configuration;
using EPiServer.Core;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Handlers
{
    [Obsolete("Use the virtualMap instead", true)]
    public class VirtualPathMapping : IHttpHandler
    {
        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            IHttpHandler page = null;
            try
            {
                // Both URLs are lowercased so the match ignores case. IndexOf finds the target
                // anywhere in the full URL, including the query string.
                var newPage = string.Concat(Settings.Instance.UIUrl, "edit/newpage.aspx").ToLower();
                var currentPage = context.Request.Url.ToString().ToLower();
                if (currentPage.IndexOf(newPage) > -1)
                {
                    const string virtualFilename = "~/Galvinia/Plugin/Extension/UI/Edit/ExtensionNewPage.aspx";
                    string filename = context.Server.MapPath(virtualFilename);
                    page = PageParser.GetCompiledPageInstance(virtualFilename, filename, context);
                }
                else
                {
                    page = PageParser.GetCompiledPageInstance(context.Request.Url.AbsolutePath,
                                                              context.Server.MapPath(context.Request.Url.AbsolutePath), context);
                }
                UpdateHttpHandler(context, page);
                page.ProcessRequest(context);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A page that cannot be compiled is logged and turned into a 404 response; errors
                // raised by the page itself are logged and passed on.
                logger.Error("Error while loading ExtensionNewPage.aspx", ex);
                if (page != null)
                {
                    throw;
                }
                FileNotFound(context);
            }
        }

        private static void UpdateHttpHandler(HttpContext context, IHttpHandler handler)
        {
            var wrType = typeof(HttpContext);
            // If the running framework has no such field, GetField returns null and the handler
            // swap is skipped.
            var info = wrType.GetField("_currentHandler",
                                       BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance |
                                       BindingFlags.GetField | BindingFlags.SetField);
            if (info != null)
            {
                info.SetValue(context, handler);
            }
        }

        private void FileNotFound(HttpContext context)
        {
            // show 404 file
            var httpException = new HttpException(404, "404 Not Found");
            ExceptionManager.RenderHttpRuntimeError(httpException);
        }

        bool IHttpHandler.IsReusable
        {
            // One instance may serve many requests; the class keeps no per-request fields.
            get { return true; }
        }

        static readonly Logger logger = new Logger(typeof(VirtualPathMapping));
    }
}
