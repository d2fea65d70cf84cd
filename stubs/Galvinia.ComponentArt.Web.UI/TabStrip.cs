// Stand-in for the bought UI control suite: the tab strip and the multi-page it switches, with only
// the members that the project calls.
//
// Tab i shows page view i of the MultiPage named by MultiPageId (counting only the PageView children
// of the MultiPage, in order). The strip renders a div of links and a small inline script that, on a
// click, marks the link and shows the matching page view, hiding the others; nothing is posted back.
// The selected tab's page view is the one shown first.
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Galvinia.ComponentArt.Web.UI
{
    /// <summary>
    /// A row of tabs. Tabs are added in code (Tabs) or written as TabStripTab child elements.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    public class TabStrip : WebControl
    {
        private const string Script =
            "if(!window.GalviniaTabStrip_Select){window.GalviniaTabStrip_Select=function(strip,index,multiPage){" +
            "var a=document.getElementById(strip).getElementsByTagName('a');" +
            "for(var i=0;i<a.length;i++)a[i].className=a[i].getAttribute('data-tab')==index?'Tab SelectedTab':'Tab';" +
            "var m=document.getElementById(multiPage);" +
            "if(m)for(var n=m.firstChild;n;n=n.nextSibling)if(n.nodeType==1&&n.getAttribute('data-pageview')!=null)" +
            "n.style.display=n.getAttribute('data-pageview')==index?'':'none';" +
            "return false;};}";

        private readonly List<TabStripTab> _tabs = new List<TabStripTab>();

        public TabStrip() : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>The tabs, in order; tab i goes with page view i.</summary>
        public List<TabStripTab> Tabs
        {
            get { return _tabs; }
        }

        /// <summary>The tab shown first; when unset, hidden or not among Tabs, the first visible tab.</summary>
        public TabStripTab SelectedTab { get; set; }

        /// <summary>The ID of the MultiPage whose page views the tabs switch.</summary>
        public string MultiPageId { get; set; }

        /// <summary>When true, a strip wider than its box scrolls sideways instead of wrapping.</summary>
        public bool ScrollingEnabled { get; set; }

        /// <summary>TabStripTab child elements become tabs; anything else between them is dropped.</summary>
        protected override void AddParsedSubObject(object obj)
        {
            var tab = obj as TabStripTab;
            if (tab != null)
            {
                _tabs.Add(tab);
            }
        }

        private int SelectedIndex
        {
            get
            {
                int index = SelectedTab == null ? -1 : _tabs.IndexOf(SelectedTab);
                if (index >= 0 && _tabs[index].Visible)
                {
                    return index;
                }
                index = _tabs.FindIndex(t => t.Visible);
                return index < 0 ? 0 : index;
            }
        }

        private MultiPage FindMultiPage()
        {
            if (string.IsNullOrEmpty(MultiPageId))
            {
                return null;
            }
            Control container = NamingContainer ?? Page;
            return (container == null ? null : container.FindControl(MultiPageId) as MultiPage)
                ?? (Page == null ? null : Page.FindControl(MultiPageId) as MultiPage);
        }

        /// <summary>Tells the MultiPage which page view to show first.</summary>
        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            MultiPage multiPage = FindMultiPage();
            if (multiPage != null)
            {
                multiPage.SelectedIndex = SelectedIndex;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (ScrollingEnabled)
            {
                writer.AddStyleAttribute("overflow-x", "auto");
                writer.AddStyleAttribute("white-space", "nowrap");
            }
            base.AddAttributesToRender(writer);
            if (string.IsNullOrEmpty(CssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "TabStrip");
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            MultiPage multiPage = FindMultiPage();
            string multiPageId = multiPage == null ? "" : multiPage.ClientID;
            int selected = SelectedIndex;

            for (int i = 0; i < _tabs.Count; i++)
            {
                TabStripTab tab = _tabs[i];
                if (!tab.Visible)
                {
                    continue;
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, i == selected ? "Tab SelectedTab" : "Tab");
                writer.AddAttribute("data-tab", i.ToString());
                if (!string.IsNullOrEmpty(tab.ToolTip))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, tab.ToolTip);
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
                    string.Format("return GalviniaTabStrip_Select('{0}',{1},'{2}');", ClientID, i, multiPageId));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write(HttpUtility.HtmlEncode(tab.Text));
                writer.RenderEndTag();
                writer.WriteLine();
            }

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.Write(Script);
            writer.RenderEndTag();
        }
    }

    /// <summary>
    /// One tab of a TabStrip. It is rendered by its strip, never by itself.
    /// </summary>
    public class TabStripTab : Control
    {
        /// <summary>The tab's caption.</summary>
        public string Text { get; set; }

        /// <summary>Shown when the pointer rests on the tab.</summary>
        public string ToolTip { get; set; }
    }

    /// <summary>
    /// Holds page views, of which one is shown at a time.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    public class MultiPage : WebControl
    {
        public MultiPage() : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>The page views: the PageView children, in order.</summary>
        public ControlCollection PageViews
        {
            get { return Controls; }
        }

        /// <summary>The position of the page view shown first; set by the TabStrip that names this.</summary>
        internal int SelectedIndex { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int index = 0;
            foreach (Control control in Controls)
            {
                var pageView = control as PageView;
                if (pageView != null)
                {
                    pageView.Index = index;
                    pageView.Shown = index == SelectedIndex;
                    index++;
                }
            }
            base.RenderContents(writer);
        }
    }

    /// <summary>
    /// One page of a MultiPage: a div holding its child controls.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    public class PageView : WebControl
    {
        public PageView() : base(HtmlTextWriterTag.Div)
        {
            Index = -1;
            Shown = true;
        }

        internal int Index { get; set; }

        internal bool Shown { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!Shown)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
            base.AddAttributesToRender(writer);
            if (Index >= 0)
            {
                writer.AddAttribute("data-pageview", Index.ToString());
            }
        }
    }
}
