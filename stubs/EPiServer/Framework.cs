// Stand-in for the CMS's start-up (EPiServer.Framework.*, EPiServer.Global, the plug-in lookup and
// the service locator): at application start the initialization engine finds every initializable
// module in the loaded and bin assemblies, orders them by their dependencies and initializes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.PlugIn;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }
}

namespace EPiServer.Framework.Initialization
{
    public enum HostType { Undefined, WebApplication, Service, TopShelf, Installer, TestFramework }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
        void Preload(string[] parameters);
    }

    /// <summary>Runs the initializable modules of the application's assemblies, each after those it depends on.</summary>
    public class InitializationEngine
    {
        private List<IInitializableModule> _modules;

        public InitializationEngine(HostType hostType)
        {
            HostType = hostType;
        }

        public HostType HostType { get; private set; }

        public IList<IInitializableModule> Modules { get { return _modules; } }

        public void Initialize()
        {
            // This stub runs every concrete class that implements IInitializableModule, whether or
            // not it has an attribute. EPiServer's engine runs only classes marked with
            // InitializableModule or ModuleDependency.
            _modules = OrderByDependencies(PlugInLocator.FindTypes(t => typeof(IInitializableModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                .Select(t => (IInitializableModule)Activator.CreateInstance(t, true)).ToList();
            foreach (var module in _modules)
            {
                module.Initialize(this);
            }
        }

        public void Uninitialize()
        {
            if (_modules == null)
            {
                return;
            }
            foreach (var module in Enumerable.Reverse(_modules))
            {
                module.Uninitialize(this);
            }
        }

        /// <summary>Each type after the types it names in its ModuleDependency attributes; otherwise in name order.</summary>
        internal static List<Type> OrderByDependencies(IEnumerable<Type> types)
        {
            var all = types.OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            var ordered = new List<Type>();
            var visiting = new HashSet<Type>();
            Action<Type> visit = null;
            visit = type =>
            {
                if (ordered.Contains(type) || !visiting.Add(type))
                {
                    return;
                }
                foreach (var dependency in type.GetCustomAttributes(typeof(ModuleDependencyAttribute), true).Cast<ModuleDependencyAttribute>().SelectMany(a => a.Dependencies))
                {
                    if (all.Contains(dependency))
                    {
                        visit(dependency);
                    }
                }
                ordered.Add(type);
            };
            all.ForEach(visit);
            return ordered;
        }
    }
}

namespace EPiServer.Web
{
    /// <summary>The CMS's own start-up module: it registers the site's file system and the property types of the plug-in assemblies.</summary>
    public class InitializationModule : IInitializableModule
    {
        private static readonly object _sync = new object();
        private static bool _firstRequestSeen;

        /// <summary>Raised once, at the start of the application's first request.</summary>
        public static event EventHandler FirstBeginRequest;

        internal static void OnBeginRequest(object sender)
        {
            EventHandler handler;
            lock (_sync)
            {
                handler = _firstRequestSeen ? null : FirstBeginRequest;
                _firstRequestSeen = true;
            }
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        public void Initialize(InitializationEngine context)
        {
            if (System.Web.Hosting.HostingEnvironment.IsHosted)
            {
                System.Web.Hosting.HostingEnvironment.RegisterVirtualPathProvider(new Hosting.VirtualPathUnifiedProvider());
            }
            foreach (Type type in PlugInLocator.FindTypes(t => typeof(PropertyData).IsAssignableFrom(t) && t.IsDefined(typeof(PageDefinitionTypePlugInAttribute), false)
                && !((PageDefinitionTypePlugInAttribute)t.GetCustomAttributes(typeof(PageDefinitionTypePlugInAttribute), false)[0]).RequireLicenseForLoad))
            {
                if (PageDefinitionType.Load(type.FullName, type.Assembly.GetName().Name) == null)
                {
                    var propertyType = (PropertyData)Activator.CreateInstance(type);
                    new PageDefinitionType(-1, propertyType.Type, type.Name, type.FullName, type.Assembly.GetName().Name).Save();
                }
            }
        }

        public void Uninitialize(InitializationEngine context) { }

        public void Preload(string[] parameters) { }
    }
}

namespace EPiServer.PlugIn
{
    /// <summary>Finds types in the application's assemblies: those loaded and those in its bin folder.</summary>
    public static class PlugInLocator
    {
        public static IEnumerable<Type> FindTypes(Func<Type, bool> match)
        {
            return Assemblies().SelectMany(Types).Where(match).ToList();
        }

        public static PlugInDescriptor[] FindPlugInTypes(Type attributeType)
        {
            // A plug-in that needs a licence is never loaded: there is no licence.
            return FindTypes(t => t.IsDefined(attributeType, false) && !t.GetCustomAttributes(typeof(PlugInAttribute), false).Cast<PlugInAttribute>().Any(a => a.RequireLicenseForLoad))
                .Select(t => new PlugInDescriptor(t)).ToArray();
        }

        /// <summary>In the web application, its bin assemblies (ASP.NET loads them); elsewhere the loaded ones.</summary>
        private static IEnumerable<Assembly> Assemblies()
        {
            if (System.Web.Hosting.HostingEnvironment.IsHosted)
            {
                return System.Web.Compilation.BuildManager.GetReferencedAssemblies().Cast<Assembly>().ToList();
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

namespace EPiServer
{
    /// <summary>The application class that the site's Global derives from: it starts the initialization engine once.</summary>
    public class Global : HttpApplication
    {
        private static readonly object _sync = new object();
        private static InitializationEngine _engine;

        public static Web.UrlRewriteProvider UrlRewriteProvider { get; } = new Web.UrlRewriteProvider();

        protected void Application_Start(object sender, EventArgs e)
        {
            StartEngine();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            lock (_sync)
            {
                if (_engine != null)
                {
                    _engine.Uninitialize();
                    _engine = null;
                }
            }
        }

        public override void Init()
        {
            base.Init();
            StartEngine();
            new Web.UrlRewriteModuleBase().Init(this);
            BeginRequest += (sender, e) => Web.InitializationModule.OnBeginRequest(sender);
            Error += (sender, e) => NotFound(((HttpApplication)sender).Context);
        }

        /// <summary>A request for a page that does not exist is answered 404 Not Found.</summary>
        private static void NotFound(HttpContext context)
        {
            Exception error = context.Server.GetLastError();
            if (error is HttpUnhandledException && error.InnerException != null)
            {
                error = error.InnerException;
            }
            if (error is Core.PageNotFoundException)
            {
                context.ClearError();
                context.Response.Clear();
                context.Response.StatusCode = 404;
                context.Response.Write(HttpUtility.HtmlEncode(error.Message));
            }
        }

        private static void StartEngine()
        {
            lock (_sync)
            {
                if (_engine == null)
                {
                    _engine = new InitializationEngine(HostType.WebApplication);
                    _engine.Initialize();
                }
            }
        }
    }
}
