using System;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.PlugIn;
using EPiServer.UI.WebControls;
using Galvinia.Extension.PlugIns;

namespace Galvinia.Extension.UI.WebControls
{
    #region TabStrip.cs
    /// <summary>
    /// Tab strip whose Tab children pair in order with the WebControl or HtmlControl children of a
    /// target control; plug-in tabs are added on init.
    /// </summary>
    public class TabStrip : WebControl, INamingContainer
    {
        public const string TabObjectActiveClass = "epitabobjectactive";
        public const string TabObjectInactiveClass = "epitabobjectinactive";
        private int _tabCount = 0;
        private string _targetID;
        private Control _targetControl;
        private Tab _activeTab;
        private string _activeBody;
        private bool _clearSelection;

        /// <summary>
        /// Gets the "active" tab as a WebControl that can be cast to the correct type.
        /// </summary>
        public Tab ActiveTab
        {
            get { return _activeTab; }
        }

        /// <summary>
        /// Returns the index of the selected tab, from 0..n
        /// </summary>
        public int SelectedTab
        {
            get
            {
                // Index of selected tab are saved in ViewState
                if (ViewState["SelectedTab"] != null)
                    return (int)ViewState["SelectedTab"];

                // With nothing in ViewState the first tab is selected.
                return 0;
            }
            private set
            {
                ViewState["SelectedTab"] = value;
            }
        }

        /// <summary>
        /// Gets the name of the selected tab. The names are stored in the CommandArgument property
        /// of the underlying Tab. This value can be used as a querystring parameter in navigation
        /// to remember what tab the user clicked. The SelectedTabQueryString has to be initialized for this.
        /// </summary>
        public string SelectedTabName
        {
            get { return GetTabNameFromIndex(SelectedTab); }
            // An unknown name falls back to index 0.
            private set { SelectedTab = GetTabIndexFromName(value); }
        }

        /// <summary>
        /// Sets the the active tab of the tab strip
        /// </summary>
        /// <param name="selectedTab"></param>
        public void SetSelectedTab(int selectedTab)
        {
            SelectedTab = selectedTab;
            ActivateSelectedTab();
        }

        /// <summary>
        /// Sets the name of the active tab of the tab strip
        /// </summary>
        /// <param name="selectedTabName"></param>
        public void SetSelectedTab(string selectedTabName)
        {
            SelectedTabName = selectedTabName;
            ActivateSelectedTab();
        }

        private bool _generatesPostBack = true;

        /// <summary>
        /// Gets or sets a value indicating whether the changing of tabs should
        /// result in postback.
        /// </summary>
        public bool GeneratesPostBack
        {
            get { return _generatesPostBack; }
            set { _generatesPostBack = value; }
        }

        /// <summary>
        /// The ID for the tab strip's target object |i.e. the control on which to set the CSS class to signify which tab is active. <br />
        /// The TargetControl object is preferred over the TargetID due to its more stable implementation.
        /// <p>Only controls implementing the <see cref="HtmlControl" /> or <see cref="WebControl" /> objects as well as <see cref="LiteralControl" />s are allowed.</p>
        /// </summary>
        public string TargetID
        {
            get { return _targetID; }
            set { _targetID = value; }
        }

        /// <summary>
        /// Should be set to true if no tab should be selected (for example if selecting other tabstrip).
        /// </summary>
        public bool ClearSelection
        {
            get { return _clearSelection; }
            set
            {
                _clearSelection = value;
                if (value)
                {
                    // Clearing sets the stored index to -1, which matches no tab, so no selection survives.
                    SelectedTab = -1;
                }
            }
        }

        /// <summary>
        /// The object which receives CSS classes to highlight which tab is being displayed.
        /// The TargetControl object is preferred over the TargetID due to its more stable implementation.
        /// <p>Only controls implementing the <see cref="HtmlControl" /> or <see cref="WebControl"/> objects as well as <see cref="LiteralControl" />s are allowed.</p>
        /// </summary>
        public Control TargetControl
        {
            get { return _targetControl; }
            set { _targetControl = value; }
        }

        protected override void Render(HtmlTextWriter output)
        {
            EnsureChildControls();
            output.AddAttribute(HtmlTextWriterAttribute.Class, "epitabbackground");
            output.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderChildren(output);
            output.RenderEndTag();

            // The client-side script object is emitted only when tabs switch without a postback.
            if (!_generatesPostBack && _activeTab != null)
                output.Write("<script type='text/javascript'>var o{0} = new EPi.Tab.Control(\"" + _activeTab.ClientID + "\",\"" + _activeBody + "\",\"" + _activeTab.UniqueID + "\");</script>", ClientID);
        }

        /// <summary>
        /// Tab click event, tiggered when a user clicks on a tab.
        /// </summary>
        public event EventHandler TabClicked;

        protected void OnTabClicked(EventArgs e)
        {
            if (TabClicked != null)
            {
                TabClicked(this, e);
            }
        }

        /// <summary>
        /// Finds the specified target.
        /// </summary>
        /// <returns></returns>
        private Control FindTarget()
        {
            Control target;
            if (_targetControl != null)
            {
                target = _targetControl;
                _targetID = _targetControl.ID;
            }
            else if (_targetID != null)
            {
                // Searches the page first, then the parent's naming container; throws when both
                // miss or no target is set.
                target = Page.FindControl(_targetID);
                if (target == null)
                {
                    target = Parent.FindControl(_targetID);
                    if (target == null)
                    {
                        throw new ArgumentNullException("TargetID", string.Format("Control \"{0}\" cannot be found", _targetID));
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("TargetID");
            }
            return target;
        }

        /// <summary>
        /// Activates the selected tab.
        /// </summary>
        protected virtual void ActivateSelectedTab()
        {
            // Walks tabs and target bodies together: each Tab consumes the next body control, and
            // literals and other controls in the target are skipped.
            Control target = FindTarget();
            // enumerate each control listed on the tab 
            var targetEnum = target.Controls.GetEnumerator();
            var tabEnum = this.Controls.GetEnumerator();

            int tabIndex = 0;
            bool stillLooking = false;
            while (tabEnum.MoveNext())
            {
                if (!(tabEnum.Current is Tab))
                    continue;

                // we need to match up the controls. we do this by first trying to find which
                // control in the tab list was selected and is therefore this tab's partner.
                // if we are at the correct index then "stillLooking"
                // will be true, and we can set the state for both tabs

                while (targetEnum.MoveNext())
                {
                    if (targetEnum.Current is WebControl || targetEnum.Current is HtmlControl)
                    {
                        if (tabIndex == SelectedTab)
                            stillLooking = true;

                        // Hidden tabs are passed over, so selection moves to the next visible one;
                        // when the strip itself is hidden, the indexed tab is configured anyway.
                        bool doConfigure = (stillLooking && (((Control)(tabEnum.Current)).Visible || !Visible));

                        ConfigureTab((Tab)tabEnum.Current, (Control)targetEnum.Current, doConfigure);

                        if (doConfigure)
                        {
                            stillLooking = false;
                        }
                        // A tab with no remaining body is left unconfigured.
                        tabIndex++;
                        break;
                    }
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ActivateSelectedTab();

        }

        /// <summary>
        /// configures the tab
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="body"></param>
        /// <param name="isSelected"></param>
        protected void ConfigureTab(Tab tab, Control body, bool isSelected)
        {
            WebControl webBody = body as WebControl;
            HtmlControl htmlBody = body as HtmlControl;

            // if we are the selected tab. show us
            if (isSelected)
            {
                _activeTab = tab;
                _activeBody = body.ClientID;
                tab.Visible = true;
            }

            // Tabs the user cannot access get no click handler but are still styled.
            bool hasAccess = tab.HasAccess;

            if (tab.Enabled)
            {
                string script;

                if (_generatesPostBack)
                {
                    script = Page.ClientScript.GetPostBackEventReference(tab, "TabClicked") + ";return false;";

                    // Load and Hide on first load of tab or display, we have already loaded the tab
                    if ((!Page.IsPostBack && isSelected != false) || (isSelected && !body.Visible))
                    {
                        if (body.Controls.Count > 0 && body.Controls[0] is ICustomPlugInDataLoader)
                        {
                            ((ICustomPlugInDataLoader)body.Controls[0]).Data_Load(this, new EventArgs());
                        }
                    }
                    body.Visible = isSelected;
                }
                else
                {
                    script = string.Format("EPi.Tab.Click(this, \"{0}\" ,\"{2}\" , {1}); return false;", body.ClientID, "o" + ClientID, tab.UniqueID);
                }

                if (hasAccess)
                {
                    tab.Attributes.Add("onclick", script);
                }
            }

            if (htmlBody != null)
            {
                htmlBody.Attributes.Add("class", isSelected ? (TabObjectActiveClass) : (TabObjectInactiveClass));
            }
            else
            {
                // Targets are assumed to be Web or HTML controls; a LiteralControl reaching here
                // would fail.
                webBody.CssClass = isSelected ? (TabObjectActiveClass) : (TabObjectInactiveClass);
            }
            tab.Active = isSelected;
        }

        public void Tab_Clicked(Object sender, EventArgs e)
        {
            if (!ClearSelection)
            {
                // We don't want to save sticky tabstrips and tabstrips with GeneratesPostback = false
                SelectedTab = ((Tab)sender).Sticky || GeneratesPostBack ? ((Tab)sender).Index : 0;
                ActivateSelectedTab();
                OnTabClicked(EventArgs.Empty);
            }
        }

        #region PlugIn members

        /// <summary>
        /// Gets or sets the supported area that supplied by Ext Plugin 
        /// Or what plugin tabstrip support
        /// The value should be one of all plugin catagories which specified in <see cref="ExtensionPlugInArea"/>
        /// </summary>
        public ExtensionPlugInArea SupportedPlugInArea
        {
            get
            {
                if (ViewState["_plugIn"] != null)
                    return (ExtensionPlugInArea)ViewState["_plugIn"];
                return ExtensionPlugInArea.None;
            }
            set
            {
                ViewState["_plugIn"] = value;
            }
        }

        /// <summary>
        /// Name (ID) of the querystring parameter used to track the selected tabs,
        /// i.e. "tab". This property has to be set to enable deeplinking. 
        /// Name of control instead of number activates the relative tab.
        /// Name could be read from property
        /// </summary>
        public string SelectedTabQueryString
        {
            get { return ViewState["_selectedTabQueryString"] as string; }
            set { ViewState["_selectedTabQueryString"] = value; }
        }

        /// <summary>
        /// Loads the tab strip
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Plug-ins are added before indexing so their tabs get indices after the declared
            // ones; this needs the target resolvable at init.
            LoadPlugIns();

            // set indices on tabs so they can be linked..
            foreach (Control c in Controls)
            {
                Tab t = c as Tab;
                if (t != null)
                {
                    t.TabClicked += Tab_Clicked;
                    t.Index = _tabCount++;
                }
            }

            if (SelectedTabQueryString != null && Page.Request.QueryString[SelectedTabQueryString] != null)
            {
                // Tracking ViewState now keeps the query-string selection as a change that
                // persists.
                TrackViewState();
                // A numeric value is used as an index; any other value as a tab ID, then as its
                // case-insensitive text.
                if (Regex.IsMatch(Page.Request.QueryString[SelectedTabQueryString], "^[0-9]+$"))
                    SelectedTab = int.Parse(Page.Request.QueryString[SelectedTabQueryString]);
                else
                    SelectedTab = GetTabIndexFromName(Page.Request.QueryString[SelectedTabQueryString]);
            }
            base.OnInit(e);
        }

        private int GetTabIndexFromName(string name)
        {
            foreach (Control c in Controls)
            {
                Tab t = c as Tab;
                if (t != null && t.ID == name)
                {
                    return t.Index;
                }
            }
            name = name.ToLower();
            foreach (Control c in Controls)
            {
                Tab t = c as Tab;
                if (t != null && t.Text.ToLower() == name)
                {
                    return t.Index;
                }
            }
            // No match selects the first tab.
            return 0;
        }

        private string GetTabNameFromIndex(int index)
        {
            foreach (Control c in Controls)
            {
                Tab t = c as Tab;
                if (t != null && t.Index == index)
                {
                    return t.ID;
                }
            }

            // An index with no tab gives an empty name.
            return string.Empty;
        }

        /// <summary>
        /// Loads the plugin and adds the neccessary tabs
        /// </summary>
        private void LoadPlugIns()
        {
            int Count = 0;
            Control target = FindTarget();

            ExtensionGuiPlugInAttribute plugInAttribute = new ExtensionGuiPlugInAttribute();
            plugInAttribute.Area = SupportedPlugInArea;

            Type plugInType = typeof(ExtensionGuiPlugInAttribute);

            PlugInDescriptor[] types = PlugInManager.LoadExtensionPluginByArea(SupportedPlugInArea);

            foreach (PlugInDescriptor t in types)
            {
                if (t.PlugInType.IsSubclassOf(typeof(UserControl)))
                {
                    plugInAttribute = t.GetAttribute(plugInType) as ExtensionGuiPlugInAttribute;
                    Count++;

                    Tab p = new Tab();
                    p.Text = plugInAttribute.DisplayName;
                    p.ToolTip = plugInAttribute.Description;
                    p.GeneratesPostBack = GeneratesPostBack;
                    p.Sticky = true;

                    // Tab, panel and control IDs share the plug-in ID and a running count, e.g.
                    // the second plug-in gives "PT_x_2", "PV_x_2" and "PC_x_2".
                    p.ID = "PT_" + t.ID + "_" + Count.ToString();
                    p.RequiredAccess = ((GuiPlugInAttribute)t.GetAttribute(typeof(GuiPlugInAttribute))).RequiredAccess;
                    p.PlugInID = t.ID;
                    Controls.Add(p);

                    Panel pan = new Panel();
                    pan.ID = "PV_" + t.ID + "_" + Count.ToString();
                    Control c = Page.LoadControl(((GuiPlugInAttribute)t.GetAttribute(typeof(GuiPlugInAttribute))).Url);
                    c.ID = "PC_" + t.ID + "_" + Count.ToString();
                    pan.Controls.Add(c);
                    pan.Enabled = true;
                    target.Controls.Add(pan);
                }
                else
                {
                    // Any non-UserControl plug-in in the area aborts loading the whole strip.
                    throw new PlugInException("Only UserControls are supported on a tabstrip");
                }
            }
        }

        protected override void AddParsedSubObject(Object obj)
        {
            // Literal markup between tags is dropped so only Tab objects become children.
            if (obj is LiteralControl)
            {
                return;
            }
            base.AddParsedSubObject(obj);
        }

        #endregion
    }
    #endregion
}
