// Stand-in for the CMS's dashboard shell (EPiServer.Shell.*): the attributes that describe a gadget
// (an MVC controller shown on the dashboard), its actions and resources, and the notification a
// gadget gets when it is removed, and the list of gadget kinds. The dashboard itself is part of the host and is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.Shell.Gadgets
{
    /// <summary>Marks an MVC controller as a dashboard gadget.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GadgetAttribute : Attribute
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string ClientScriptInitMethod { get; set; }
        public Type ResourceType { get; set; }
    }

    /// <summary>Shows the action in the gadget's menu, with the text of the key in the resource type.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class GadgetActionAttribute : Attribute
    {
        public string TextResourceKey { get; set; }
        public Type ResourceType { get; set; }
    }

    /// <summary>A kind of gadget that can be added to a dashboard.</summary>
    public class GadgetTemplate
    {
        public string Title { get; set; }
    }

    public class GadgetTemplatesEventArgs : EventArgs
    {
        public GadgetTemplatesEventArgs(IList<GadgetTemplate> templates) { GadgetTemplates = templates; }
        public IList<GadgetTemplate> GadgetTemplates { get; private set; }
    }

    public interface IGadgetFactory
    {
        /// <summary>Raised when the list of gadget kinds is made; handlers may remove kinds from it.</summary>
        event EventHandler<GadgetTemplatesEventArgs> GettingGadgetTemplates;
        IList<GadgetTemplate> GetGadgetTemplates();
    }

    /// <summary>The gadget kinds are the controllers with a Gadget attribute in the application's assemblies.</summary>
    public class GadgetFactory : IGadgetFactory
    {
        public event EventHandler<GadgetTemplatesEventArgs> GettingGadgetTemplates;

        public IList<GadgetTemplate> GetGadgetTemplates()
        {
            var templates = PlugIn.PlugInLocator.FindTypes(t => t.IsDefined(typeof(GadgetAttribute), false))
                .Select(t => new GadgetTemplate { Title = ((GadgetAttribute)t.GetCustomAttributes(typeof(GadgetAttribute), false)[0]).Title ?? t.Name })
                .ToList();
            var handler = GettingGadgetTemplates;
            if (handler != null)
            {
                handler(this, new GadgetTemplatesEventArgs(templates));
            }
            return templates;
        }
    }

    /// <summary>Told when a gadget of the controller is removed from a dashboard.</summary>
    public interface IGadgetNotify
    {
        void OnDeleted(Guid gadgetId);
    }
}

namespace EPiServer.Shell.Web
{
    /// <summary>A style sheet the gadget's view needs on the dashboard.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CssResourceAttribute : Attribute
    {
        public CssResourceAttribute(string path) { Path = path; }
        public string Path { get; private set; }
    }

    /// <summary>A script the gadget's view needs on the dashboard.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ScriptResourceAttribute : Attribute
    {
        public ScriptResourceAttribute(string path) { Path = path; }
        public string Path { get; private set; }
    }
}

namespace EPiServer.Shell.Resources
{
    /// <summary>The shell's own texts, read by resource key.</summary>
    public static class Texts
    {
        public static string Edit { get { return Core.LanguageManager.Instance.TranslateFallback("/shell/edit", "Edit"); } }
    }
}
