// Stand-in for the CMS's property controls and edit helpers (EPiServer.Web.PropertyControls,
// EPiServer.Web.WebControls, EPiServer.Editor, EPiServer.DynamicContent, EPiServer.Filters, EPiServer.Shell): plain controls
// that show a property's value (XHTML text with its dynamic content items), or a text box to edit it, a page list and a property view.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;

namespace EPiServer.Editor
{
    [Flags]
    public enum EditorToolOption { None = 0, Default = 1, All = 0x7FFFFFFF }
}

namespace EPiServer.Editor.TinyMCE
{
    /// <summary>A plug-in of the rich-text editor that adds no button, only start-up options.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TinyMCEPluginNonVisualAttribute : Attribute
    {
        public string PlugInName { get; set; }
        public string Description { get; set; }
        public bool AlwaysEnabled { get; set; }
        public string EditorInitConfigurationOptions { get; set; }
    }
}

namespace EPiServer.DynamicContent
{
    /// <summary>Content that an editor places in rich text: shown as a control or as markup, its settings kept as State.</summary>
    public interface IDynamicContent
    {
        Control GetControl(PageBase hostPage);
        string Render(PageBase hostPage);
        PropertyDataCollection Properties { get; }
        string State { get; set; }
        bool RendersWithControl { get; }
    }

    /// <summary>
    /// The stand-in's own markup of a dynamic content item in a text property: an empty element that
    /// names the plug-in's type and holds its State, &lt;div data-dynamiccontent="type, assembly" data-state="state"&gt;&lt;/div&gt;.
    /// </summary>
    internal static class DynamicContentMarkup
    {
        internal static readonly System.Text.RegularExpressions.Regex Item = new System.Text.RegularExpressions.Regex("<div data-dynamiccontent=\"([^\"]*)\" data-state=\"([^\"]*)\"></div>");

        /// <summary>The item's plug-in, given its State (an empty State is none).</summary>
        internal static IDynamicContent Create(System.Text.RegularExpressions.Match item)
        {
            var content = (IDynamicContent)Activator.CreateInstance(Type.GetType(System.Web.HttpUtility.HtmlDecode(item.Groups[1].Value), true));
            content.State = item.Groups[2].Value.Length == 0 ? null : System.Web.HttpUtility.HtmlDecode(item.Groups[2].Value);
            return content;
        }

        internal static string Markup(IDynamicContent content)
        {
            Type type = content.GetType();
            return "<div data-dynamiccontent=\"" + System.Web.HttpUtility.HtmlAttributeEncode(type.FullName + ", " + type.Assembly.GetName().Name)
                + "\" data-state=\"" + System.Web.HttpUtility.HtmlAttributeEncode(content.State) + "\"></div>";
        }
    }
}

namespace EPiServer.Filters
{
    public enum CompareCondition { Equal, NotEqual, GreaterThan, LessThan, Contained, StartsWith, EndsWith }
    public enum FilterSortOrder { None, Alphabetical }
}

namespace EPiServer.Web.PropertyControls
{
    /// <summary>
    /// Shows a property: its value when viewed, edit controls in the edit screen. Derived
    /// controls override CreateDefaultControls, CreateEditControls and ApplyEditChanges.
    /// </summary>
    public class PropertyDataControl : CompositeControl, IPropertyControl
    {
        public PropertyData PropertyData { get; set; }
        public PropertyDataCollection Properties { get; set; }
        public RenderType RenderType { get; set; }
        public string ValidationGroup { get; set; }
        public bool IsInlineEdit { get; set; }
        public Control AttributeSourceControl { get; set; }

        /// <summary>The page whose property this is, when shown on a page.</summary>
        public PageData CurrentPage
        {
            get { var page = Page as Web.PageExtensions.ICurrentPage; return page == null ? null : page.CurrentPage; }
        }

        /// <summary>The page the control is shown on, as the source of its current page.</summary>
        public IPageSource PageSource { get { return Page as IPageSource; } }

        /// <summary>Gives the property the value from the edit controls.</summary>
        protected void SetValue(object value)
        {
            PropertyData.Value = value;
        }
        public virtual TableRowLayout RowLayout { get { return TableRowLayout.Default; } }
        public virtual bool DisplayEditUI { get { return PropertyData == null || PropertyData.DisplayEditUI; } }

        public virtual void SetupControl()
        {
            EnsureChildControls();
        }

        public virtual void ApplyChanges()
        {
            EnsureChildControls();
            if (RenderType == RenderType.Edit)
            {
                ApplyEditChanges();
            }
            else if (RenderType == RenderType.OnPageEdit)
            {
                ApplyOnPageEditChanges();
            }
        }

        protected override void CreateChildControls()
        {
            if (PropertyData == null)
            {
                return;
            }
            switch (RenderType)
            {
                case RenderType.Edit:
                    CreateEditControls();
                    break;
                case RenderType.OnPageEdit:
                    CreateOnPageEditControls();
                    break;
                default:
                    CreateDefaultControls();
                    break;
            }
        }

        public virtual void CreateDefaultControls()
        {
            Controls.Add(new LiteralControl(PropertyData.ToWebString()));
        }

        public virtual void CreateEditControls()
        {
        }

        public virtual void CreateOnPageEditControls()
        {
            CreateEditControls();
        }

        public virtual void ApplyEditChanges()
        {
        }

        public virtual void ApplyOnPageEditChanges()
        {
            ApplyEditChanges();
        }

        /// <summary>Gives the target the CSS class and style attributes set on the source control.</summary>
        public void CopyWebAttributes(WebControl target)
        {
            var source = AttributeSourceControl as WebControl;
            if (source != null && target != null)
            {
                target.CssClass = string.Join(" ", new[] { target.CssClass, source.CssClass }.Where(c => !string.IsNullOrEmpty(c)));
                foreach (string key in source.Style.Keys)
                {
                    target.Style[key] = source.Style[key];
                }
            }
        }

        /// <summary>Gives an edit control the style of the source control.</summary>
        public void ApplyControlAttributes(WebControl target)
        {
            CopyWebAttributes(target);
        }

        /// <summary>Shows the message as a failed validation of the edit form (one that validating the page again keeps).</summary>
        public void AddErrorValidator(string message)
        {
            if (Page != null)
            {
                Page.Validators.Add(new WebControls.StaticValidator(message));
            }
        }
    }

    /// <summary>The plain edit control: a text box holding the value's text.</summary>
    public class PropertyTextBoxControl : PropertyDataControl
    {
        private TextBox _textBox;

        public override void CreateEditControls()
        {
            _textBox = new TextBox { ID = "Value", TextMode = PropertyData is PropertyLongString ? TextBoxMode.MultiLine : TextBoxMode.SingleLine };
            ApplyControlAttributes(_textBox);
            Controls.Add(_textBox);
            SetupEditControls();
        }

        /// <summary>Fills the edit controls from the property's value.</summary>
        protected virtual void SetupEditControls()
        {
            _textBox.Text = PropertyData.ToString();
        }

        /// <summary>A required value left empty, or text the property cannot read, is a failed validation.</summary>
        public override void ApplyEditChanges()
        {
            if (PropertyData.IsRequired && string.IsNullOrWhiteSpace(_textBox.Text))
            {
                AddErrorValidator(string.Format(LanguageManager.Instance.Translate("/validation/required"), PropertyData.TranslateDisplayName()));
                return;
            }
            try
            {
                PropertyData.ParseToSelf(_textBox.Text);
            }
            catch (FormatException)
            {
                AddErrorValidator(string.Format(LanguageManager.Instance.Translate("/validation/invalidvalue"), PropertyData.TranslateDisplayName(), _textBox.Text));
            }
        }
    }

    public class PropertyStringControl : PropertyTextBoxControl { }

    public class PropertyLongStringControl : PropertyTextBoxControl { }

    /// <summary>Shows XHTML text; each dynamic content item in it shows through its plug-in (its control when it renders with one, else its markup).</summary>
    public class PropertyXhtmlStringControl : PropertyLongStringControl
    {
        public override void CreateDefaultControls()
        {
            string text = PropertyData.ToWebString();
            int at = 0;
            foreach (System.Text.RegularExpressions.Match item in DynamicContent.DynamicContentMarkup.Item.Matches(text))
            {
                Controls.Add(new LiteralControl(text.Substring(at, item.Index - at)));
                DynamicContent.IDynamicContent content = DynamicContent.DynamicContentMarkup.Create(item);
                Controls.Add(content.RendersWithControl ? content.GetControl(Page as PageBase) : new LiteralControl(content.Render(Page as PageBase)));
                at = item.Index + item.Length;
            }
            Controls.Add(new LiteralControl(text.Substring(at)));
        }
    }
}

namespace EPiServer.Core
{
    /// <summary>Makes the control that shows a property.</summary>
    public class PropertyControlClassFactory
    {
        private static readonly PropertyControlClassFactory _instance = new PropertyControlClassFactory();

        public static PropertyControlClassFactory Instance { get { return _instance; } }

        public IPropertyControl CreatePropertyControl(PropertyData property)
        {
            return property.CreatePropertyControl();
        }
    }
}

namespace EPiServer.Web.WebControls
{
    /// <summary>A control that shows a page's content.</summary>
    public interface IPageControl
    {
    }

    /// <summary>A template's container in a page list: the page shown by the template.</summary>
    public class PageTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public PageTemplateContainer(PageData page, int index) { CurrentPage = page; DataItemIndex = index; }
        public PageData CurrentPage { get; private set; }
        public object DataItem { get { return CurrentPage; } }
        public int DataItemIndex { get; private set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    /// <summary>
    /// Lists pages through its templates: the DataSource's pages, else the published children of
    /// PageLink (or of the page that the current page's PageLinkProperty names), at most MaxCount.
    /// The pages listed are kept in the view state, so the list is rebuilt on a postback.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class PageList : Control, INamingContainer, IPageControl
    {
        public PageReference PageLink { get; set; }
        public string PageLinkProperty { get; set; }
        public int MaxCount { get; set; } = -1;
        public object DataSource { get; set; }

        [TemplateContainer(typeof(PageTemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate HeaderTemplate { get; set; }

        [TemplateContainer(typeof(PageTemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate ItemTemplate { get; set; }

        [TemplateContainer(typeof(PageTemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate FooterTemplate { get; set; }

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
            List<PageData> pages = Pages();
            ViewState["Pages"] = pages.Select(p => p.PageLink.ToString()).ToArray();
            CreateItems(pages, true);
            ChildControlsCreated = true;
        }

        /// <summary>A list that its page did not bind binds itself before it is shown.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (ViewState["Pages"] == null)
            {
                DataBind();
            }
        }

        protected override void CreateChildControls()
        {
            var links = ViewState["Pages"] as string[];
            if (links != null)
            {
                CreateItems(links.Select(l => DataFactory.Instance.GetPage(PageReference.Parse(l))).ToList(), false);
            }
        }

        private List<PageData> Pages()
        {
            var pages = DataSource as IEnumerable<PageData>;
            if (pages == null)
            {
                PageReference root = PageLink;
                var current = Page as Web.PageExtensions.ICurrentPage;
                if (!string.IsNullOrEmpty(PageLinkProperty) && current != null && current.CurrentPage != null)
                {
                    root = current.CurrentPage[PageLinkProperty] as PageReference;
                }
                pages = PageReference.IsNullOrEmpty(root) ? Enumerable.Empty<PageData>()
                    : DataFactory.Instance.GetChildren(root).Where(p => p.CheckPublishedStatus(PagePublishedStatus.Published));
            }
            return (MaxCount > 0 ? pages.Take(MaxCount) : pages).ToList();
        }

        private void CreateItems(List<PageData> pages, bool dataBind)
        {
            Controls.Clear();
            if (dataBind)
            {
                ClearChildViewState();
            }
            if (pages.Count == 0)
            {
                return;
            }
            AddItem(HeaderTemplate, null, -1, dataBind);
            for (int i = 0; i < pages.Count; i++)
            {
                AddItem(ItemTemplate, pages[i], i, dataBind);
            }
            AddItem(FooterTemplate, null, -1, dataBind);
        }

        private void AddItem(ITemplate template, PageData page, int index, bool dataBind)
        {
            if (template == null)
            {
                return;
            }
            var container = new PageTemplateContainer(page, index);
            template.InstantiateIn(container);
            Controls.Add(container);
            if (dataBind)
            {
                container.DataBind();
            }
        }
    }

    /// <summary>Shows a property of the current page (PropertyName) with the property's own control.</summary>
    public class Property : Control, INamingContainer
    {
        private PropertyData _property;

        public Property() { }

        /// <summary>Shows the given property instead of one of the current page.</summary>
        public Property(PropertyData property) { _property = property; }

        public string PropertyName { get; set; }

        /// <summary>Shows the edit controls instead of the value.</summary>
        public bool EditMode { get; set; }

        public bool Enabled { get; set; } = true;

        /// <summary>The property shown.</summary>
        public PropertyData InnerProperty
        {
            get
            {
                var current = Page as Web.PageExtensions.ICurrentPage;
                return _property ?? (current == null || current.CurrentPage == null ? null : current.CurrentPage.Property[PropertyName]);
            }
        }

        public void EnsurePropertyControlsCreated() { EnsureChildControls(); }

        protected override void CreateChildControls()
        {
            PropertyData property = InnerProperty;
            if (property == null)
            {
                return;
            }
            IPropertyControl control = property.CreatePropertyControl();
            control.PropertyData = property;
            control.RenderType = EditMode ? RenderType.Edit : RenderType.Default;
            control.Enabled = Enabled;
            Controls.Add((Control)control);
            control.SetupControl();
        }
    }
}

namespace EPiServer.Web.PageExtensions
{
    public class OnPageEditControl
    {
        public bool EditMode { get; set; }
    }
}

namespace EPiServer.Shell
{
    /// <summary>The edit shell's parts; this stand-in registers no modules.</summary>
    public class ShellContext
    {
        private static readonly ShellContext _instance = new ShellContext();

        public static ShellContext Instance { get { return _instance; } }

        public CompositionContainer Container { get; } = CreateContainer();

        private static CompositionContainer CreateContainer()
        {
            var container = new CompositionContainer();
            container.ComposeExportedValue(new Modules.ModuleTable());
            container.ComposeExportedValue<Gadgets.IGadgetFactory>(new Gadgets.GadgetFactory());
            return container;
        }
    }
}

namespace EPiServer.Shell.Modules
{
    public class ModuleManifest
    {
        public string HelpFile { get; set; }
    }

    public class ShellModule
    {
        public Assembly Assembly { get; set; }
        public ModuleManifest Manifest { get; set; }
    }

    /// <summary>The shell modules of the site, found by their assembly.</summary>
    public class ModuleTable
    {
        private readonly List<ShellModule> _modules = new List<ShellModule>();

        public void Add(ShellModule module) { _modules.Add(module); }

        public bool TryGetModule(Assembly assembly, out ShellModule module)
        {
            module = _modules.FirstOrDefault(m => m.Assembly == assembly);
            return module != null;
        }
    }
}
