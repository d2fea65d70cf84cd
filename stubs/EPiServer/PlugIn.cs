// Stand-in for the CMS's plug-in attributes and descriptors (EPiServer.PlugIn) and the page
// context menu (EPiServer.Web.PageExtensions): plain, found by the plug-in lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Security;

namespace EPiServer.PlugIn
{
    [Flags]
    public enum PlugInArea
    {
        None = 0,
        EditPanel = 1,
        AdminMenu = 2,
        ActionWindow = 4,
        SidSettingsArea = 8,
        ReportMenu = 16,
        DynamicContent = 32,
        AdminConfigMenu = 64,
        EditTree = 128,
        PageEditGenericTab = 256
    }

    public abstract class PlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string LanguagePath { get; set; }
        public int SortIndex { get; set; }

        /// <summary>Whether the plug-in is loaded only with a licence (there is none: such plug-ins are never loaded).</summary>
        public bool RequireLicenseForLoad { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : PlugInAttribute
    {
        public PlugInArea Area { get; set; }
        public string Url { get; set; }
        public string Category { get; set; }
        public AccessLevel RequiredAccess { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PageDefinitionTypePlugInAttribute : PlugInAttribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : PlugInAttribute
    {
        public int IntervalLength { get; set; }
        public ScheduledIntervalType IntervalType { get; set; }
    }

    public enum ScheduledIntervalType { None, Minutes, Hours, Days, Weeks, Months }

    /// <summary>A plug-in class and its plug-in attributes.</summary>
    public class PlugInDescriptor
    {
        public PlugInDescriptor(Type plugInType)
        {
            PlugInType = plugInType;
        }

        public Type PlugInType { get; private set; }

        /// <summary>A number for the plug-in, the same in every run: made from its type's name.</summary>
        public int ID { get { return PlugInType.FullName.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)) & 0x7FFFFFFF; } }
        public string TypeName { get { return PlugInType.FullName; } }

        /// <summary>Whether the plug-in is switched on: the stand-in switches none off.</summary>
        public bool Enabled { get { return true; } }
        public string AssemblyName { get { return PlugInType.Assembly.GetName().Name; } }

        public PlugInAttribute GetAttribute(Type attributeType)
        {
            return PlugInType.GetCustomAttributes(attributeType, false).OfType<PlugInAttribute>().FirstOrDefault();
        }

        public static PlugInDescriptor Load(Type plugInType)
        {
            return new PlugInDescriptor(plugInType);
        }

        public static PlugInDescriptor Load(string typeName, string assemblyName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            return type == null ? null : new PlugInDescriptor(type);
        }

        public static implicit operator PlugInDescriptor(Type plugInType)
        {
            return new PlugInDescriptor(plugInType);
        }
    }
}

namespace EPiServer.PlugIn
{
    /// <summary>A plug-in class that lists the plug-ins it stands for itself.</summary>
    public interface ICustomPlugInLoader
    {
        PlugInDescriptor[] List();
    }

    /// <summary>A plug-in control that loads its data when its tab is first shown.</summary>
    public interface ICustomPlugInDataLoader
    {
        void Data_Load(object sender, EventArgs e);
    }

    public class PlugInException : Exception
    {
        public PlugInException(string message) : base(message) { }
    }
}

namespace EPiServer.Web.PageExtensions
{
    public enum RightClickMode { Default, Edit, View }

    public class RightClickMenuItem
    {
        public string Caption { get; set; }
        public string ClientSideFunction { get; set; }
        public string ToolTip { get; set; }
        public string ImagePath { get; set; }
        public RightClickMode Mode { get; set; }
    }

    /// <summary>Menu items in order, each under a name.</summary>
    public class RightClickMenuItemCollection : System.Collections.Specialized.NameObjectCollectionBase
    {
        public RightClickMenuItem this[int index] { get { return (RightClickMenuItem)BaseGet(index); } }
        public RightClickMenuItem this[string name] { get { return (RightClickMenuItem)BaseGet(name); } }
        public bool Contains(string name) { return BaseGet(name) != null; }
        public void Add(string name, RightClickMenuItem item) { BaseAdd(name, item); }
        public void Remove(string name) { BaseRemove(name); }
        public void Clear() { BaseClear(); }
    }

    public class RightClickMenu
    {
        public RightClickMenu() { Items = new RightClickMenuItemCollection(); }
        public RightClickMenuItemCollection Items { get; set; }
        public void Add(string name, RightClickMenuItem item) { Items.Add(name, item); }
    }

    /// <summary>The right-click menu of a page.</summary>
    public class ContextMenu
    {
        public ContextMenu() { Menu = new RightClickMenu(); }

        /// <summary>The menu of the page being requested, when it has one.</summary>
        public static ContextMenu Current
        {
            get
            {
                var page = System.Web.HttpContext.Current == null ? null : System.Web.HttpContext.Current.Handler as PageBase;
                return page == null ? null : page.ContextMenu;
            }
        }

        public bool IsMenuEnabled { get; set; }
        public OnPageEditControl OnPageEditControl { get; set; }
        public RightClickMenu Menu { get; private set; }

        public RightClickMenuItem CreateMenuItem(string caption, string clientSideFunction, string toolTip, string openWindow, string imagePath, RightClickMode mode)
        {
            return new RightClickMenuItem { Caption = caption, ClientSideFunction = clientSideFunction, ToolTip = toolTip, ImagePath = imagePath, Mode = mode };
        }
    }
}
