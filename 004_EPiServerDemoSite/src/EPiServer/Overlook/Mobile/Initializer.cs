/*
 * Sends mobile browsers to mobile templates and hides one gadget. Initialize subscribes to the
 * rewrite module's init event, and that handler subscribes to the provider's ConvertedToInternal
 * event. The conversion handler swaps the internal URL for a same-named file under
 * /Templates/DemoSite/Mobile when that file exists, unless the epimobile cookie opts out.
 * Uninitialize detaches the two handlers that Initialize attached.
 */
using System;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Core;
using System.Web;
using System.Linq;
using EPiServer.Shell.Gadgets;
using EPiServer.Shell;
using EPiServer.Configuration;
using System.IO;

namespace EPiServer.Overlook.Mobile
{
    /// <summary>
    /// Makes the initialization engine run EPiServer.Web.InitializationModule before this module.
    /// </summary>
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class Initializer : IInitializableModule
    {
        public PageReference RedirectToPage { get; set; }

        public void Initialize(InitializationEngine context)
        {
            EPiServer.Web.UrlRewriteModuleBase.HttpRewriteInit += new EventHandler<EPiServer.Web.UrlRewriteEventArgs>(UrlRewriteModule_HttpRewriteInit);

            // Remove unwanted gadget from the gadget list
            IGadgetFactory gadgetFactory = ShellContext.Instance.Container.GetExportedValue<IGadgetFactory>();
            gadgetFactory.GettingGadgetTemplates += new EventHandler<GadgetTemplatesEventArgs>(gadgetFactory_GettingGadgetTemplates);
        }

        private void gadgetFactory_GettingGadgetTemplates(object sender, GadgetTemplatesEventArgs e)
        {
            // Only the first template whose title matches exactly (case-sensitive) is removed.
            var gadget = e.GadgetTemplates.Where(g => g.Title == "Community Activity").FirstOrDefault();
            if (gadget != null)
                e.GadgetTemplates.Remove(gadget);
        }

        void UrlRewriteModule_HttpRewriteInit(object sender, EPiServer.Web.UrlRewriteEventArgs e)
        {
            Global.UrlRewriteProvider.ConvertedToInternal += UrlRewriteProvider_Converted;
        }

        private void UrlRewriteProvider_Converted(object sender, EPiServer.Web.UrlRewriteEventArgs e)
        {
            if (e.Internal is PageReference)
            {
                // URLs already under the mobile folder are skipped, so a rewritten page is not
                // rewritten again; only browsers that report a mobile device go further.
                if ((!e.Url.Uri.AbsolutePath.Contains("Templates/DemoSite/Mobile")) && (HttpContext.Current.Request.Browser.IsMobileDevice))
                {
                    //if the mobile device cookie exists, don't perform the check
                    string cookieValue = string.Empty;
                    if (HttpContext.Current.Request.Cookies["epimobile"] != null)
                        cookieValue = HttpContext.Current.Request.Cookies["epimobile"].Value;

                    // MobileMaster stores key epimobile with value false inside a cookie of the
                    // same name, so Value reads epimobile=false; any other value, or no cookie,
                    // keeps the redirect.
                    if (cookieValue != "epimobile=false")
                    {
                        string oldPath = e.Url.Uri.AbsolutePath;
                        int lastSlash = oldPath.LastIndexOf('/');

                        //change /templates/ to /templates/Mobile/
                        string path = HttpContext.Current.Server.MapPath("/Templates/DemoSite/Mobile" + oldPath.Substring(lastSlash));
                        if (File.Exists(path)) //uri if pointing to a non-existing page, throws errors
                        {
                            // PathAndQuery starts with AbsolutePath, so the same index keeps the
                            // file name plus the query, e.g. /Page.aspx?id=5.
                            e.Url.Uri = new Uri(Settings.Instance.SiteUrl, "/Templates/DemoSite/Mobile" + e.Url.Uri.PathAndQuery.Substring(lastSlash));
                        }
                    }
                }
            }
        }

        public void Preload(string[] parameters)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
            // A new delegate over the same instance and method compares equal, so this removes the
            // handler added in Initialize.
            EPiServer.Web.UrlRewriteModuleBase.HttpRewriteInit -= new EventHandler<EPiServer.Web.UrlRewriteEventArgs>(UrlRewriteModule_HttpRewriteInit);
            IGadgetFactory gadgetFactory = ShellContext.Instance.Container.GetExportedValue<IGadgetFactory>();
            gadgetFactory.GettingGadgetTemplates -= new EventHandler<GadgetTemplatesEventArgs>(gadgetFactory_GettingGadgetTemplates);
        }
    }
}
