// Stand-in for the CMS's edit and admin UI pieces (EPiServer.UI, EPiServer.UI.WebControls,
// EPiServer.UI.Admin.MasterPages, EPiServer.UI.Edit, EPiServer.ClientScript and its events): plain
// controls that render HTML, post back and read their posted values; client events are written
// as small scripts at the end of the form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.ClientScript;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.UI.WebControls;

namespace EPiServer.ClientScript
{
    public enum EventType { Load, OnLoad, OnPageLoad, PreInit, PostRender, Click, OnClick, CooperativeOnly }

    /// <summary>A client event: the script to run when the event happens on its target.</summary>
    public abstract class ClientScriptEvent
    {
        protected ClientScriptEvent(EventType eventType) { EventType = eventType; }

        public EventType EventType { get; private set; }

        /// <summary>A function expression taking the DOM event.</summary>
        public abstract string GetFunction();
    }

    /// <summary>Collects the client events of the request and writes them as one start-up script.</summary>
    public class ScriptManager
    {
        private readonly List<string> _scripts = new List<string>();

        public static ScriptManager Current
        {
            get
            {
                var items = HttpContext.Current.Items;
                var manager = items[typeof(ScriptManager)] as ScriptManager;
                if (manager == null)
                {
                    items[typeof(ScriptManager)] = manager = new ScriptManager();
                    var page = HttpContext.Current.Handler as Page;
                    if (page != null)
                    {
                        page.PreRenderComplete += (sender, e) => manager.Register(page);
                    }
                }
                return manager;
            }
        }

        public void AddEventListener(Control target, ClientScriptEvent clientEvent)
        {
            string element = target is Page ? "window" : "document.getElementById('" + target.ClientID + "')";
            Add(element, clientEvent.EventType, clientEvent.GetFunction());
        }

        public void AddEventListener(Control target, EventType eventType, string function)
        {
            AddEventListener(target, new Events.CustomEvent(eventType, function));
        }

        /// <summary>Listens on the element with the id, or on "document" / "window".</summary>
        public void AddEventListener(string target, EventType eventType, string function)
        {
            Add(target == "document" || target == "window" ? target : "document.getElementById('" + target + "')", eventType, function);
        }

        /// <summary>The function is looked up when the event happens, so it may be defined later in the page.</summary>
        private void Add(string element, EventType eventType, string function)
        {
            string handler = "function(e){var f=" + function + ";if(typeof f==='function')return f.call(this,e);}";
            _scripts.Add(eventType == EventType.Click || eventType == EventType.OnClick
                ? "(function(){var o=" + element + ";if(o)o.addEventListener('click'," + handler + ");})();"
                : "(function(){var h=" + handler + ";if(document.readyState==='complete')h.call(window);else window.addEventListener('load',h);})();");
        }

        private void Register(Page page)
        {
            if (_scripts.Count > 0)
            {
                page.ClientScript.RegisterStartupScript(typeof(ScriptManager), "events", string.Join("\n", _scripts), true);
            }
        }
    }
}

namespace EPiServer.ClientScript.Events
{
    /// <summary>Runs a function: a function expression, or the name of one.</summary>
    public class CustomEvent : ClientScriptEvent
    {
        private readonly string _function;

        public CustomEvent(EventType eventType, string function) : base(eventType) { _function = function; }

        public override string GetFunction() { return _function; }
    }

    public class SetFocusEvent : ClientScriptEvent
    {
        private readonly Control _control;

        public SetFocusEvent(EventType eventType, Control control) : base(eventType) { _control = control; }

        public override string GetFunction()
        {
            return "function(){var c=document.getElementById('" + _control.ClientID + "');if(c)c.focus();}";
        }
    }

    /// <summary>Asks the user; a refusal stops the click.</summary>
    public class ConfirmEvent : ClientScriptEvent
    {
        private readonly string _message;

        public ConfirmEvent(EventType eventType, string message) : base(eventType) { _message = message; }

        public override string GetFunction()
        {
            return "function(e){if(!confirm('" + _message + "')){e.preventDefault();e.stopImmediatePropagation();}}";
        }
    }

    /// <summary>Shows a message, given as a script string literal.</summary>
    public class AlertEvent : ClientScriptEvent
    {
        private readonly string _message;

        public AlertEvent(EventType eventType, string message) : base(eventType) { _message = message; }

        public override string GetFunction() { return "function(){alert(" + _message + ");}"; }
    }

    /// <summary>Turns the page's leave check off (for a button that saves).</summary>
    public class DisablePageLeaveEvent : ClientScriptEvent
    {
        public DisablePageLeaveEvent(EventType eventType) : base(eventType) { }

        public override string GetFunction() { return "function(){if(window.EPiPageLeave)EPiPageLeave.enabled=false;}"; }
    }
}

namespace EPiServer.UI.ClientScript.Events
{
    /// <summary>Shows a page in a window of the edit screen (Main: the top window).</summary>
    public class ChangePageEvent : ClientScriptEvent
    {
        public enum UIFrame { Main, Current }

        private readonly PageReference _pageLink;
        private readonly UIFrame _frame;

        public ChangePageEvent(EventType eventType, PageReference pageLink, UIFrame frame) : base(eventType)
        {
            _pageLink = pageLink;
            _frame = frame;
        }

        public override string GetFunction()
        {
            string url = DataFactory.Instance.GetPage(_pageLink).LinkURL;
            return "function(){(" + (_frame == UIFrame.Main ? "window.top" : "window") + ").location.href='" + HttpUtility.JavaScriptStringEncode(url) + "';}";
        }
    }

    /// <summary>Tells the window that holds this one about a change, as a message.</summary>
    public class CommandEvent : ClientScriptEvent
    {
        public enum CommandType { UpdateCreatedPageLink }

        private readonly CommandType _command;
        private readonly string _value;

        public CommandEvent(EventType eventType, CommandType command, string target, string value) : base(eventType)
        {
            _command = command;
            _value = value;
        }

        public override string GetFunction()
        {
            return "function(){if(window.parent!==window)window.parent.postMessage('" + _command + ":" + HttpUtility.JavaScriptStringEncode(_value) + "','*');}";
        }
    }
}

namespace EPiServer.UI
{
    /// <summary>The heading, description and message of an edit or admin screen.</summary>
    public class SystemMessageContainer : Control
    {
        public string Heading { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public SystemPrefix.MessageType MessageStyle { get; set; }
        public string HelpFile { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Heading))
            {
                writer.Write("<h1 class=\"epi-systemheading\">{0}{1}</h1>", HttpUtility.HtmlEncode(Text(PageBase.PageKey(Page, Heading))),
                    string.IsNullOrEmpty(Name) ? string.Empty : " " + HttpUtility.HtmlEncode(Name));
            }
            if (!string.IsNullOrEmpty(HelpFile))
            {
                writer.Write("<a class=\"epi-help\" href=\"{0}\" target=\"_blank\">?</a>", HttpUtility.HtmlAttributeEncode(HelpFile));
            }
            if (!string.IsNullOrEmpty(Description))
            {
                writer.Write("<p class=\"epi-systemdescription\">{0}</p>", Text(Description));
            }
            new SystemPrefix { Message = Message, MessageStyle = MessageStyle }.RenderControl(writer);
        }

        private static string Text(string key)
        {
            return key.StartsWith("/") ? LanguageManager.Instance.Translate(key) : key;
        }
    }
}

namespace EPiServer.UI.WebControls
{
    /// <summary>A message bar: information, warning or error.</summary>
    public class SystemPrefix : Control
    {
        public enum MessageType { Information, Warning, Error }

        public string Message { get; set; }
        public MessageType MessageStyle { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Message))
            {
                writer.Write("<div class=\"epi-systemprefix epi-{0}\">{1}</div>", MessageStyle.ToString().ToLowerInvariant(), Message);
            }
        }
    }

    /// <summary>A button that posts back (raising Click and Command), after asking ConfirmMessage when set.</summary>
    public class ToolButton : Button
    {
        public string ConfirmMessage
        {
            get { return (string)ViewState["ConfirmMessage"]; }
            set { ViewState["ConfirmMessage"] = value; }
        }

        /// <summary>False: the button only runs OnClientClick.</summary>
        public bool GeneratesPostBack
        {
            get { return (bool?)ViewState["GeneratesPostBack"] ?? true; }
            set { ViewState["GeneratesPostBack"] = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string clientClick = OnClientClick;
            if (!string.IsNullOrEmpty(ConfirmMessage))
            {
                OnClientClick = "if(!confirm('" + HttpUtility.JavaScriptStringEncode(ConfirmMessage) + "'))return false;" + clientClick;
            }
            if (GeneratesPostBack)
            {
                base.Render(writer);
            }
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, OnClientClick);
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
                if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
                if (!Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
            OnClientClick = clientClick;
        }
    }

    /// <summary>A tab of a TabStrip: a link that posts back and raises TabClicked.</summary>
    public class Tab : WebControl, IPostBackEventHandler
    {
        public Tab() : base(HtmlTextWriterTag.A) { }

        public event EventHandler TabClicked;

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public bool Sticky { get; set; }
        public int PlugInID { get; set; }
        public int Index { get; set; }
        public bool Active { get; set; }
        public AccessLevel RequiredAccess { get; set; }

        public bool GeneratesPostBack
        {
            get { return (bool?)ViewState["GeneratesPostBack"] ?? true; }
            set { ViewState["GeneratesPostBack"] = value; }
        }

        /// <summary>Whether the user has RequiredAccess to the current page.</summary>
        public bool HasAccess
        {
            get
            {
                var page = Page as PageBase;
                PageData current = RequiredAccess == AccessLevel.NoAccess || page == null ? null : page.CurrentPage;
                return current == null || current.ACL.QueryDistinctAccess(RequiredAccess);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, Active ? "epitab epitabactive" : "epitab");
            if (Enabled && HasAccess)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Href, GeneratesPostBack && Attributes["onclick"] == null ? Page.ClientScript.GetPostBackClientHyperlink(this, string.Empty) : "#");
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Text);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            TabClicked?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Tabs over the panels of the TargetID control: the n-th tab shows the n-th Web or HTML
    /// control child of the target. With GeneratesPostBack the other panels are not rendered; without,
    /// they are hidden and the tabs switch in the browser.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    public class TabStrip : WebControl, INamingContainer, IPostBackDataHandler
    {
        public TabStrip() : base(HtmlTextWriterTag.Div) { }

        public string TargetID { get; set; }

        public bool GeneratesPostBack
        {
            get { return (bool?)ViewState["GeneratesPostBack"] ?? true; }
            set { ViewState["GeneratesPostBack"] = value; }
        }

        public int SelectedTab
        {
            get { return (int?)ViewState["SelectedTab"] ?? 0; }
            set { ViewState["SelectedTab"] = value; }
        }

        public void SetSelectedTab(int selectedTab)
        {
            SelectedTab = selectedTab;
        }

        private IEnumerable<Tab> Tabs { get { return Controls.OfType<Tab>(); } }

        protected override void AddedControl(Control control, int index)
        {
            base.AddedControl(control, index);
            var tab = control as Tab;
            if (tab != null)
            {
                tab.Index = Tabs.Count() - 1;
                tab.TabClicked += (sender, e) => SelectedTab = ((Tab)sender).Index;
            }
        }

        protected override void AddParsedSubObject(object obj)
        {
            if (obj is Tab)
            {
                base.AddParsedSubObject(obj);
            }
        }

        private List<Control> Panels()
        {
            Control target = NamingContainer.FindControl(TargetID) ?? Page.FindControl(TargetID);
            if (target == null)
            {
                throw new InvalidOperationException("The tab strip's target \"" + TargetID + "\" cannot be found.");
            }
            return target.Controls.Cast<Control>().Where(c => c is WebControl || c is HtmlControl).ToList();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            List<Control> panels = Panels();
            var tabs = Tabs.ToList();
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].Active = tabs[i].Index == SelectedTab;
                if (i >= panels.Count)
                {
                    continue;
                }
                if (GeneratesPostBack)
                {
                    panels[i].Visible = tabs[i].Active;
                }
                else
                {
                    var web = panels[i] as WebControl;
                    if (web != null) web.Style["display"] = tabs[i].Active ? string.Empty : "none";
                    else ((HtmlControl)panels[i]).Style["display"] = tabs[i].Active ? string.Empty : "none";
                    tabs[i].Attributes["onclick"] = string.Format("return EPiTabSelect('{0}',{1},[{2}]);", ClientID, i,
                        string.Join(",", panels.Select(p => "'" + p.ClientID + "'")));
                }
            }
            if (!GeneratesPostBack)
            {
                Page.RegisterRequiresPostBack(this);
                Page.ClientScript.RegisterClientScriptBlock(typeof(TabStrip), "select",
                    "function EPiTabSelect(strip,index,panels){document.getElementById(strip+'_selected').value=index;" +
                    "var tabs=document.getElementById(strip).getElementsByTagName('a');for(var i=0;i<panels.length;i++){" +
                    "var p=document.getElementById(panels[i]);if(p)p.style.display=i==index?'':'none';" +
                    "if(tabs[i])tabs[i].className=i==index?'epitab epitabactive':'epitab';}return false;}", true);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            if (!GeneratesPostBack)
            {
                writer.Write("<input type=\"hidden\" id=\"{0}_selected\" name=\"{1}\" value=\"{2}\" />", ClientID, UniqueID, SelectedTab);
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int selected;
            if (int.TryParse(postCollection[postDataKey], out selected))
            {
                SelectedTab = selected;
            }
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>
    /// The entries of an access list as a grid: one row per user or group with a check box per
    /// access level in AccessLevelValues, a box to select the row and an empty row to add a name.
    /// On postback PostedAcl holds the rows that were changed, selected or added.
    /// </summary>
    public class MembershipAccessLevel : WebControl, IPostBackDataHandler
    {
        private AccessControlList _posted;
        private NameValueCollection _postCollection;

        public MembershipAccessLevel() : base(HtmlTextWriterTag.Table) { }

        public AccessLevel[] AccessLevelValues { get; set; } =
            { AccessLevel.Read, AccessLevel.Create, AccessLevel.Edit, AccessLevel.Delete, AccessLevel.Publish, AccessLevel.Administer };

        public AccessControlList RenderAcl { get; set; }

        public AccessControlList PostedAcl { get { return _posted ?? (_posted = ReadPosted()); } }

        /// <summary>Writes the posted rows into the list: the shown levels are replaced, others kept; an entry left with no access is removed.</summary>
        public void ApplyChangesTo(AccessControlList acl)
        {
            AccessLevel shown = AccessLevelValues.Aggregate(AccessLevel.NoAccess, (all, level) => all | level);
            foreach (AccessControlEntry entry in PostedAcl.Values)
            {
                AccessControlEntry old;
                AccessLevel access = entry.Access | (acl.TryGetValue(entry.Name, out old) ? old.Access & ~shown : AccessLevel.NoAccess);
                acl.Remove(entry.Name);
                if (access != AccessLevel.NoAccess)
                {
                    acl.Add(new AccessControlEntry(entry.Name, access, entry.EntityType));
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var entries = RenderAcl == null ? new List<AccessControlEntry>() : RenderAcl.Values.ToList();
            writer.Write("<tr><th><input type=\"hidden\" name=\"{0}\" value=\"{1}\" /></th>", UniqueID, entries.Count);
            foreach (AccessLevel level in AccessLevelValues)
            {
                writer.Write("<th>{0}</th>", HttpUtility.HtmlEncode(LanguageManager.Instance.TranslateFallback("/admin/security/" + level.ToString().ToLowerInvariant(), level.ToString())));
            }
            writer.Write("<th>{0}</th></tr>", HttpUtility.HtmlEncode(LanguageManager.Instance.TranslateFallback("/admin/security/mark", "Select")));
            for (int i = 0; i <= entries.Count; i++)
            {
                string row = UniqueID + "$" + i + "$";
                writer.Write("<tr><td>");
                if (i < entries.Count)
                {
                    AccessControlEntry entry = entries[i];
                    writer.Write("{0}<input type=\"hidden\" name=\"{1}n\" value=\"{2}\" /><input type=\"hidden\" name=\"{1}t\" value=\"{3}\" /><input type=\"hidden\" name=\"{1}o\" value=\"{4}\" />",
                        HttpUtility.HtmlEncode(entry.Name), row, HttpUtility.HtmlAttributeEncode(entry.Name), (int)entry.EntityType, (int)entry.Access);
                }
                else
                {
                    writer.Write("<input type=\"text\" name=\"{0}n\" /><select name=\"{0}t\"><option value=\"{1}\">{2}</option><option value=\"{3}\">{4}</option></select><input type=\"hidden\" name=\"{0}o\" value=\"0\" />",
                        row, (int)SecurityEntityType.Role, SecurityEntityType.Role, (int)SecurityEntityType.User, SecurityEntityType.User);
                }
                writer.Write("</td>");
                foreach (AccessLevel level in AccessLevelValues)
                {
                    bool on = i < entries.Count && (entries[i].Access & level) == level;
                    writer.Write("<td><input type=\"checkbox\" name=\"{0}a\" value=\"{1}\"{2} /></td>", row, (int)level, on ? " checked=\"checked\"" : string.Empty);
                }
                writer.Write("<td><input type=\"checkbox\" name=\"{0}s\" value=\"true\" /></td></tr>", row);
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            _postCollection = postCollection;
            _posted = null;
            return false;
        }

        /// <summary>The posted rows, read when first asked for (AccessLevelValues may be set after the post is loaded).</summary>
        private AccessControlList ReadPosted()
        {
            var posted = new AccessControlList();
            NameValueCollection postCollection = _postCollection ?? new NameValueCollection();
            int count;
            if (!int.TryParse(postCollection[UniqueID], out count))
            {
                return posted;
            }
            for (int i = 0; i <= count; i++)
            {
                string row = UniqueID + "$" + i + "$";
                string name = (postCollection[row + "n"] ?? string.Empty).Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                var access = (postCollection[row + "a"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Aggregate(AccessLevel.NoAccess, (all, value) => all | (AccessLevel)int.Parse(value));
                int type, original;
                int.TryParse(postCollection[row + "t"], out type);
                int.TryParse(postCollection[row + "o"], out original);
                AccessLevel shown = AccessLevelValues.Aggregate(AccessLevel.NoAccess, (all, level) => all | level);
                if (i == count || postCollection[row + "s"] == "true" || ((AccessLevel)original & shown) != access)
                {
                    posted.Add(new AccessControlEntry(name, access, (SecurityEntityType)type));
                }
            }
            return posted;
        }

        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>When shown, reloads the named frame of the window that holds this one.</summary>
    public class RefreshFrame : Control
    {
        public string FrameName { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(FrameName))
            {
                writer.Write("<script type=\"text/javascript\">(function(){{var f=window.parent&&window.parent.frames['{0}'];if(f)f.location.reload();}})();</script>",
                    HttpUtility.JavaScriptStringEncode(FrameName));
            }
        }
    }

    /// <summary>An inline frame showing SourceFile.</summary>
    public class SystemIFrame : WebControl
    {
        public SystemIFrame() : base(HtmlTextWriterTag.Iframe) { }

        public string SourceFile { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(SourceFile ?? "about:blank"));
            writer.AddAttribute("frameborder", "0");
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>A grid view that sorts its data source itself when a column header is clicked.</summary>
    public class SortedGridView : GridView
    {
        public SortedGridView() { AllowSorting = true; }

        private string SortKey
        {
            get { return (string)ViewState["SortKey"]; }
            set { ViewState["SortKey"] = value; }
        }

        private bool Descending
        {
            get { return (bool?)ViewState["Descending"] ?? false; }
            set { ViewState["Descending"] = value; }
        }

        /// <summary>
        /// The sort happens in memory in this stub: OnSorting records the key, flips Descending
        /// when the same header is clicked again, and rebinds, and PerformDataBinding orders the
        /// rows with DataBinder.Eval on SortKey. Because base.OnSorting is not called, handlers of
        /// the Sorting event never run, unlike ASP.NET's GridView, which raises Sorting and throws
        /// when nothing handles it and no data source control is bound.
        /// </summary>
        protected override void OnSorting(GridViewSortEventArgs e)
        {
            Descending = SortKey == e.SortExpression && !Descending;
            SortKey = e.SortExpression;
            if (DataSource != null)
            {
                DataBind();
            }
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            if (data != null && !string.IsNullOrEmpty(SortKey))
            {
                var items = data.Cast<object>();
                data = (Descending ? items.OrderByDescending(o => DataBinder.Eval(o, SortKey)) : items.OrderBy(o => DataBinder.Eval(o, SortKey))).ToList();
            }
            base.PerformDataBinding(data);
        }
    }
}

namespace EPiServer.UI.Admin.MasterPages
{
    /// <summary>The master page of the edit and admin screens.</summary>
    public class EPiServerUI : MasterPage
    {
        /// <summary>The message bar placed on the master page, if any.</summary>
        public SystemPrefix SystemPrefixControl { get { return Find(this); } }

        private static SystemPrefix Find(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                SystemPrefix found = child as SystemPrefix ?? Find(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

namespace EPiServer.UI.Edit
{
    /// <summary>The page that edits a page's properties; CompareToLanguageSelection names a language to show beside.</summary>
    public partial class EditPanel : SystemPageBase
    {
        public LanguageList CompareToLanguageSelection { get; } = new LanguageList();
    }

    public class LanguageList : DropDownList
    {
        public string SelectedLanguage { get { return SelectedValue; } }
    }
}

namespace EPiServer.Web.WebControls
{
    /// <summary>A text input whose posted text the derived control reads into its value.</summary>
    public abstract class InputValueControl : WebControl, IPostBackDataHandler
    {
        protected InputValueControl() : base(HtmlTextWriterTag.Input) { }

        /// <summary>The value as text, and the posted text read back.</summary>
        protected abstract string ValueText { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, ValueText);
            base.AddAttributesToRender(writer);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            ValueText = (postCollection[postDataKey] ?? string.Empty).Trim();
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>A date and time; DateTime.MinValue when empty.</summary>
    public class InputDate : InputValueControl
    {
        public DateTime Value
        {
            get { return (DateTime?)ViewState["Value"] ?? DateTime.MinValue; }
            set { ViewState["Value"] = value; }
        }

        protected override string ValueText
        {
            get { return Value == DateTime.MinValue ? string.Empty : Value.ToString("yyyy-MM-dd HH:mm"); }
            set { DateTime date; Value = DateTime.TryParse(value, out date) ? date : DateTime.MinValue; }
        }
    }

    /// <summary>A time span, written as days.hours:minutes:seconds.</summary>
    public class InputTimeSpan : InputValueControl
    {
        public TimeSpan Value
        {
            get { return (TimeSpan?)ViewState["Value"] ?? TimeSpan.Zero; }
            set { ViewState["Value"] = value; }
        }

        protected override string ValueText
        {
            get { return Value == TimeSpan.Zero ? string.Empty : Value.ToString(); }
            set { TimeSpan span; Value = TimeSpan.TryParse(value, out span) ? span : TimeSpan.Zero; }
        }
    }

    /// <summary>A page, written as its id.</summary>
    public class InputPageReference : InputValueControl
    {
        public PageReference PageLink
        {
            get { return (PageReference)ViewState["PageLink"] ?? PageReference.EmptyReference; }
            set { ViewState["PageLink"] = value; }
        }

        protected override string ValueText
        {
            get { return PageReference.IsNullOrEmpty(PageLink) ? string.Empty : PageLink.ToString(); }
            set { PageReference link; PageLink = PageReference.TryParse(value, out link) ? link : PageReference.EmptyReference; }
        }
    }

    /// <summary>The window a link opens in (empty: the same one).</summary>
    public class InputFrame : InputValueControl
    {
        public string CurrentFrame
        {
            get { return (string)ViewState["CurrentFrame"] ?? string.Empty; }
            set { ViewState["CurrentFrame"] = value; }
        }

        protected override string ValueText
        {
            get { return CurrentFrame; }
            set { CurrentFrame = value; }
        }
    }

    /// <summary>A choice of the order children are listed in.</summary>
    public class InputSortOrder : WebControl, IPostBackDataHandler
    {
        public InputSortOrder() : base(HtmlTextWriterTag.Select) { }

        public Filters.FilterSortOrder SortOrder
        {
            get { return (Filters.FilterSortOrder?)ViewState["SortOrder"] ?? Filters.FilterSortOrder.None; }
            set { ViewState["SortOrder"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (Filters.FilterSortOrder order in Enum.GetValues(typeof(Filters.FilterSortOrder)))
            {
                writer.Write("<option value=\"{0}\"{1}>{2}</option>", (int)order, order == SortOrder ? " selected=\"selected\"" : string.Empty,
                    HttpUtility.HtmlEncode(LanguageManager.Instance.TranslateFallback("/enums/episerver/filters/filtersortorder/" + order.ToString().ToLowerInvariant(), order.ToString())));
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int order;
            if (int.TryParse(postCollection[postDataKey], out order) && Enum.IsDefined(typeof(Filters.FilterSortOrder), order))
            {
                SortOrder = (Filters.FilterSortOrder)order;
            }
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>The text of a language key (Text), HTML-encoded.</summary>
    public class Translate : Control
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(LanguageManager.Instance.Translate(Text));
        }
    }

    /// <summary>The container of a property's template: the property is its data item.</summary>
    public class PropertyTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public PropertyTemplateContainer(PropertyData property) { PropertyData = property; }

        public PropertyData PropertyData { get; private set; }
        public object DataItem { get { return PropertyData; } }
        public int DataItemIndex { get { return 0; } }
        public int DisplayIndex { get { return 0; } }
    }

    /// <summary>A validator that is always invalid, with its message: added to a page to report an error found in code.</summary>
    public class StaticValidator : IValidator
    {
        public StaticValidator(string errorMessage) { ErrorMessage = errorMessage; }

        public string ErrorMessage { get; set; }
        public bool IsValid { get { return false; } set { } }
        public void Validate() { }
    }
}
