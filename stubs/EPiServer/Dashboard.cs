// Stand-in for the CMS's dashboard (a host program, not rebuilt), which shows gadgets: MVC
// controllers with a Gadget attribute, each gadget under an id of its own. Only what runs a gadget is
// here: the address dashboard/{module}/{gadgetId}/{controller}/{action} runs that action of the
// module's gadget controller with the gadget id; a DELETE of it removes the gadget (a controller that
// is an IGadgetNotify is told). A module is an assembly named in the appSetting "shell:modules"
// ("Assembly=~/folder/;..."), whose views are in the folder's Views/{controller}/ and Views/Shared/.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer.Data.Dynamic;
using EPiServer.Framework.Initialization;
using EPiServer.PlugIn;
using EPiServer.Shell.Gadgets;

namespace EPiServer.Shell
{
    /// <summary>Registers the gadgets' route, controller factory and view engines when the site starts.</summary>
    internal sealed class DashboardInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            if (!HostingEnvironment.IsHosted)
            {
                return;
            }
            var modules = new Dictionary<string, GadgetModule>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in (ConfigurationManager.AppSettings["shell:modules"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('=');
                var module = new GadgetModule(parts[0].Trim(), parts[1].Trim());
                modules[module.Name] = module;
                ViewEngines.Engines.Insert(0, new GadgetViewEngine(module));
            }
            RouteTable.Routes.Add(new GadgetRoute(modules));
            ControllerBuilder.Current.SetControllerFactory(new GadgetControllerFactory());
        }

        public void Uninitialize(InitializationEngine context) { }

        public void Preload(string[] parameters) { }
    }

    /// <summary>An assembly of gadgets: the namespaces of its gadget controllers and the folder of its views.</summary>
    internal sealed class GadgetModule
    {
        public GadgetModule(string name, string folder)
        {
            Name = name;
            Folder = folder.TrimEnd('/') + "/";
            Namespaces = PlugInLocator.FindTypes(t => t.IsDefined(typeof(GadgetAttribute), false) && t.Assembly.GetName().Name == name)
                .Select(t => t.Namespace).Distinct().ToArray();
        }

        public string Name { get; private set; }
        public string Folder { get; private set; }
        public string[] Namespaces { get; private set; }
    }

    /// <summary>Matches a module's gadget address; only that module's controllers are looked for.</summary>
    internal sealed class GadgetRoute : Route
    {
        private readonly IDictionary<string, GadgetModule> _modules;

        public GadgetRoute(IDictionary<string, GadgetModule> modules)
            : base("dashboard/{module}/{gadgetId}/{controller}/{action}",
                new RouteValueDictionary { { "action", "Index" } },
                new RouteValueDictionary { { "gadgetId", "[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}" } },
                new GadgetRouteHandler())
        {
            _modules = modules;
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            RouteData data = base.GetRouteData(httpContext);
            GadgetModule module;
            if (data == null || !_modules.TryGetValue((string)data.Values["module"], out module))
            {
                return null;
            }
            data.DataTokens["Namespaces"] = module.Namespaces;
            data.DataTokens["UseNamespaceFallback"] = false;
            data.DataTokens["module"] = module;
            return data;
        }
    }

    /// <summary>Runs the action, or on DELETE removes the gadget.</summary>
    internal sealed class GadgetRouteHandler : MvcRouteHandler
    {
        protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return requestContext.HttpContext.Request.HttpMethod == "DELETE" ? new RemoveGadgetHandler(requestContext) : base.GetHttpHandler(requestContext);
        }
    }

    internal sealed class RemoveGadgetHandler : IHttpHandler
    {
        private readonly RequestContext _requestContext;

        public RemoveGadgetHandler(RequestContext requestContext)
        {
            _requestContext = requestContext;
        }

        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            IControllerFactory factory = ControllerBuilder.Current.GetControllerFactory();
            IController controller = factory.CreateController(_requestContext, _requestContext.RouteData.GetRequiredString("controller"));
            var notify = controller as IGadgetNotify;
            if (notify != null)
            {
                notify.OnDeleted(new Guid(_requestContext.RouteData.GetRequiredString("gadgetId")));
            }
            factory.ReleaseController(controller);
            context.Response.StatusCode = 204;
        }
    }

    /// <summary>Makes gadget controllers and fills their imports (the dynamic data store factory).</summary>
    internal sealed class GadgetControllerFactory : DefaultControllerFactory
    {
        private readonly CompositionContainer _container = new CompositionContainer();

        public GadgetControllerFactory()
        {
            _container.ComposeExportedValue(DynamicDataStoreFactory.Instance);
        }

        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            IController controller = base.GetControllerInstance(requestContext, controllerType);
            _container.SatisfyImportsOnce(controller);
            return controller;
        }
    }

    /// <summary>Finds a module's views in its folder, for its own requests only.</summary>
    internal sealed class GadgetViewEngine : WebFormViewEngine
    {
        private readonly GadgetModule _module;

        public GadgetViewEngine(GadgetModule module)
        {
            _module = module;
            string views = module.Folder + "Views/";
            ViewLocationFormats = PartialViewLocationFormats = new[] { views + "{1}/{0}.aspx", views + "{1}/{0}.ascx", views + "Shared/{0}.aspx", views + "Shared/{0}.ascx" };
            ViewLocationCache = DefaultViewLocationCache.Null;
        }

        public override ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            return controllerContext.RouteData.DataTokens["module"] == _module ? base.FindView(controllerContext, viewName, masterName, useCache) : new ViewEngineResult(new string[0]);
        }

        public override ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            return controllerContext.RouteData.DataTokens["module"] == _module ? base.FindPartialView(controllerContext, partialViewName, useCache) : new ViewEngineResult(new string[0]);
        }
    }
}
