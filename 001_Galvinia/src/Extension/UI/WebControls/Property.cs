/*
 * A web control that renders one property of a page through the control that
 * PropertyControlClassFactory creates for it. The page is found lazily. PageSource walks up to an
 * ancestor IFunctionSource and loads its ContentFunctionLink. GetCurrentPageData then picks
 * between PageLink, a PageLinkProperty reference, a data-bound item and the current page.
 * InitializeInnerProperty reads the named property and decides whether it may be edited on the
 * page. Settings live in ViewState so they survive postbacks, and the child control is rebuilt
 * when the render type differs from the one it was last created with.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.UI;
using EPiServer.Web;
using EPiServer.Web.PageExtensions;
using EPiServer.Web.PropertyControls;
using EPiServer.Web.WebControls;

using log4net;

using Galvinia.Extension.Core;
using Galvinia.Extension.Common;
using System.Xml.Serialization;

namespace Galvinia.Extension.UI.WebControls
{
    [ToolboxData("<{0}:Property runat=server></{0}:Property>")]
    public class Property : WebControl, INamingContainer, IPageSource, IPageControl
    {
        /// <summary>
        /// ViewState keys; LASTTYPE records the render type the child control was created for.
        /// </summary>
        private const string ISEDITABLE = "_isEditable";
        private const string ISEDITMODE = "_isEditMode";
        private const string LASTTYPE = "_lastType";
        private const string MISSINGMESSAGE = "_displayMissingMessage";
        private const string PROPERTYNAME = "DE_CF_Property";
        private const String VALIDATIONGROUP = "ValidationGroup";
        private static readonly log4net.ILog _log;
        /// <summary>
        /// Render type names indexed by the enum's integer value, filled once in the static
        /// constructor.
        /// </summary>
        private static string[] _renderTypeNames;
        private PageData _currentPage;
        private PageData _dataItem;
        private string _errorMessage;
        private bool _isBound;
        private IPageSource _pageSource;
        private IFunctionSource _functionSource;
        private PropertyData _propertyData;

        /// <summary>
        /// ID of the page found during DataBind, kept in ViewState so GetCurrentPageData can reload
        /// that page on postback; 0 means none.
        /// </summary>
        protected int BoundPageID
        {
            get
            {
                if (this.ViewState["_boundPageLink"] == null)
                {
                    return 0;
                }
                return (int)this.ViewState["_boundPageLink"];
            }
            private set
            {
                this.ViewState["_boundPageLink"] = value;
            }
        }

        [Category("Appearance"), DefaultValue(true), Bindable(true)]
        public bool DisplayMissingMessage
        {
            // An unset value counts as true, so the missing-property message shows unless it is
            // turned off.
            get
            {
                return (this.ViewState[MISSINGMESSAGE] == null || ((bool)this.ViewState[MISSINGMESSAGE]));
            }
            set
            {
                this.ViewState[MISSINGMESSAGE] = value;
            }
        }

        [DefaultValue(true), Category("Appearance"), Bindable(true)]
        public bool Editable
        {
            get
            {
                // Reading resolves the property first, which can lower the stored flag to false
                // when the page or the user does not allow editing.
                InitializeInnerProperty();
                return (this.ViewState[ISEDITABLE] == null || ((bool)this.ViewState[ISEDITABLE]));
            }
            set
            {
                this.ViewState[ISEDITABLE] = value;
            }
        }

        [DefaultValue(false)]
        public bool EditMode
        {
            get
            {
                // An unset value counts as false; when true, GetRenderType returns Edit regardless
                // of the other settings.
                return (this.ViewState[ISEDITMODE] != null && ((bool)this.ViewState[ISEDITMODE]));
            }
            set
            {
                this.ViewState[ISEDITMODE] = value;
            }
        }

        PageData IPageSource.CurrentPage
        {
            get
            {
                // Lets SetupPageSource load the function page first; InitializeInnerProperty may
                // then resolve the page through GetCurrentPageData if it is still null.
                if (this._currentPage == null)
                {
                    this.SetupPageSource();
                }
                this.InitializeInnerProperty();
                return this._currentPage;
            }
        }

        public PropertyData InnerProperty
        {
            get
            {
                this.InitializeInnerProperty();
                return this._propertyData;
            }
            set
            {
                // A property given directly is never editable on the page, and its name is copied
                // so Render's messages use it. Assigning null also drops the cached page so it is
                // resolved again on the next access.
                this.Editable = false;
                this._propertyData = value;
                if (value != null)
                {
                    this.PropertyName = this._propertyData.Name;
                }
                else
                {
                    this._currentPage = null;
                }
            }
        }

        [DefaultValue((string)null), Editor("EPiServer.Web.WebControls.Design.PageReferenceTypeEditor, EPiServer.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public virtual PageReference PageLink
        {
            get
            {
                if (this.ViewState["_pageLink"] != null)
                {
                    return (PageReference)this.ViewState["_pageLink"];
                }
                return PageReference.EmptyReference;
            }
            set
            {
                // Clearing the cached property makes the next access look it up again.
                this._propertyData = null;
                this.ViewState["_pageLink"] = value;
            }
        }

        [DefaultValue((string)null), Editor("EPiServer.Design.TypeEditors.PropertyNameEditor, EPiServer.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public virtual string PageLinkProperty
        {
            get
            {
                return (this.ViewState["_pageLinkProperty"] as string);
            }
            set
            {
                this._propertyData = null;
                this.ViewState["_pageLinkProperty"] = value;
            }
        }

        [Browsable(false)]
        public IPageSource PageSource
        {
            get
            {
                if (this._pageSource == null)
                {
                    this.SetupPageSource();
                }
                return this._pageSource;
            }
            set
            {
                this._pageSource = value;
            }
        }

        [Browsable(false)]
        internal PropertyData PropertyData
        {
            get
            {
                return this._propertyData;
            }
            set
            {
                this._propertyData = value;
            }
        }

        [DefaultValue(""), Editor("EPiServer.Design.TypeEditors.PropertyNameEditor, EPiServer.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"), Bindable(true), Category("Appearance")]
        public string PropertyName
        {
            get
            {
                return (this.ViewState[PROPERTYNAME] as string);
            }
            set
            {
                if (value != null)
                {
                    this.ViewState[PROPERTYNAME] = value;
                }
                else
                {
                    this.ViewState[PROPERTYNAME] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Null when the property cannot be resolved.
        /// </summary>
        public object PropertyValue
        {
            get
            {
                if (this.InnerProperty != null)
                {
                    return this.InnerProperty.Value;
                }
                return null;
            }
        }

        private string RenderTypeString
        {
            get
            {
                return _renderTypeNames[(int)this.GetRenderType()];
            }
        }

        [DefaultValue("")]
        public string ValidationGroup
        {
            get
            {
                return (this.ViewState[VALIDATIONGROUP] as string);
            }
            set
            {
                this.ViewState[VALIDATIONGROUP] = value;
            }
        }

        /// <summary>
        /// Sizes the table from the last value Enum.GetValues returns, which is the largest because
        /// the values come sorted, so every RenderType value has a slot.
        /// </summary>
        static Property()
        {
            _log = LogManager.GetLogger(typeof(Property));
            RenderType[] typeArray = (RenderType[])Enum.GetValues(typeof(RenderType));
            _renderTypeNames = new string[(int)typeArray[typeArray.Length - 1] + 1];
            foreach (RenderType type in typeArray)
            {
                _renderTypeNames[(int)type] = type.ToString();
            }
        }

        public Property()
        {
            this._errorMessage = String.Empty;
            EditMode = false;
            Editable = true;
            PropertyName = string.Empty;
            DisplayMissingMessage = true;
        }

        public Property(PropertyData prop) : this()
        {
            this._propertyData = prop;
        }

        protected override void CreateChildControls()
        {
            if (InnerProperty != null)
            {
                RenderType renderType = GetRenderType();
                // On postback, if the saved render type differs from the current one, the stored
                // child view state belongs to a different kind of control, so it is discarded
                // before the new control is built.
                if (Page.IsPostBack && (ViewState[LASTTYPE] != null) && ((string)ViewState[LASTTYPE] != RenderTypeString))
                 {
                    ClearChildViewState();
                }
                // The factory picks the control for the property type; a null result leaves this
                // control without children.
                IPropertyControl control = PropertyControlClassFactory.Instance.CreatePropertyControl(InnerProperty);
                if (control != null)
                {
                    Controls.Add((Control)control);
                    control.PropertyData = InnerProperty;
                    control.RenderType = renderType;
                    control.ValidationGroup = ValidationGroup;
                    PropertyDataControl pdControl = control as PropertyDataControl;
                    if (pdControl != null)
                    {
                        // Points PropertyDataControl attribute lookups at this control.
                        pdControl.AttributeSourceControl = this;
                    }
                    control.SetupControl();
                }
                // Stored even when no control was created, so the next request can compare render
                // types.
                ViewState[LASTTYPE] = renderType.ToString();
            }
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            bool found = false;
            object container = null;
            // Walks up the binding containers until a data item is a PageData or a page-valued
            // MenuItem; found and container come from the last container checked.
            Control namingContainer = BindingContainer;

            while (namingContainer != null && !QualifiesPageData(container))
            {
                container = DataBinder.GetDataItem(namingContainer, out found);
                namingContainer = namingContainer.BindingContainer;
            }

            // For example, inside a repeater bound to PageData the first binding container's item
            // qualifies, so _dataItem becomes that page and its ID is kept in BoundPageID.
            if (found && (container != null) && QualifiesPageData(container))
            {
                if ((_pageSource == null) && DesignMode)
                {
                    IPageSource pageSource = namingContainer as IPageSource;
                    if (pageSource != null)
                    {
                        _pageSource = pageSource;
                    }
                }
                _dataItem = GetPageData(container);
                BoundPageID = _dataItem.PageLink.ID;
            }

            // If the render type changed since the children were built, they are cleared along
            // with their view state and rebuilt at once.
            if ((ViewState[LASTTYPE] != null) && ((string)ViewState[LASTTYPE] != RenderTypeString))
            {
                Controls.Clear();
                ClearChildViewState();
                ChildControlsCreated = true;
                CreateChildControls();
                TrackViewState();
            }
            EnsureChildControls();

            // Binds each child created above, then marks the control as bound so OnPreRender does
            // not bind it again.
            int i = 0;
            while (i < Controls.Count)
            {
                Controls[i].DataBind();
                i++;
            }

            _isBound = true;
        }

        public void EnsurePropertyControlsCreated()
        {
            EnsureChildControls();
        }

        PageDataCollection IPageSource.GetChildren(PageReference pageLink)
        {
            return DataFactory.Instance.GetChildren(pageLink);
        }

        PageData IPageSource.GetPage(PageReference pageLink)
        {
            return DataFactory.Instance.GetPage(pageLink);
        }

        /// <summary>
        /// Drops the cached property and page and flags the children as not created, so the next
        /// EnsureChildControls resolves the page and property again.
        /// </summary>
        internal void ForceCreateChildControls()
        {
            _propertyData = null;
            _currentPage = null;
            ChildControlsCreated = false;
        }

        private PageData GetCurrentPageData()
        {
            // A PageLink that differs from the page source's current page is loaded directly; one
            // equal to it falls through to the later checks.
            if (!PageReference.IsNullOrEmpty(PageLink))
            {
                if ((PageSource.CurrentPage == null) || (PageLink != PageSource.CurrentPage.PageLink))
                {
                    return PageSource.GetPage(PageLink);
                }
            }

            // PageLinkProperty reads a PageReference from the bound item, or else from the current
            // page, and loads its target. It throws when neither page exists and returns null when
            // TryGetValue fails.
            if (!string.IsNullOrEmpty(PageLinkProperty))
            {
                PageData data = _dataItem ?? PageSource.CurrentPage;
                if (data == null)
                {
                    throw new InvalidOperationException("PageLinkProperty specified when page context is missing.");
                }
                PageReference reference;
                if (data.Property.TryGetValue<PageReference>(PageLinkProperty, out reference))
                {
                    return PageSource.GetPage(reference);
                }
                return null;
            }

            // With no bound item and no saved ID, the page source's current page is used.
            // Otherwise the bound page is used, reloaded by BoundPageID after a postback.
            if ((_dataItem == null) && (BoundPageID <= 0))
            {
                return PageSource.CurrentPage;
            }

            if (_log.IsDebugEnabled)
            {
                _log.Debug("Galvinia.Extension.UI.WebControls.Property: fetching PageData from BindingContainer");
            }

            if (_dataItem == null)
            {
                _dataItem = DataFactory.Instance.GetPage(new PageReference(BoundPageID));
            }
            return _dataItem;
        }


        /// <summary>
        /// Turns a qualifying data item into a page: a PageData is used as is, and a MenuItem is
        /// used when its DataPath parses as a page ID; anything else gives null.
        /// </summary>
        private PageData GetPageData(object dataItem)
        {
            PageData data = dataItem as PageData;
            if (data == null)
            {
                MenuItem item = dataItem as MenuItem;
                int id;
                if ((item != null) && int.TryParse(item.DataPath, out id))
                {
                    data = PageSource.GetPage(new PageReference(id));
                }
            }
            return data;
        }

        /// <summary>
        /// Edit wins when EditMode is set. OnPageEdit needs Editable, an enabled context menu whose
        /// on-page edit control is in edit mode, and no PageLink, so properties of other pages
        /// render as Standard.
        /// </summary>
        private RenderType GetRenderType()
        {
            if (this.EditMode)
            {
                return RenderType.Edit;
            }
            if (this.Editable && (ContextMenu.Current != null) && (ContextMenu.Current.IsMenuEnabled && (ContextMenu.Current.OnPageEditControl != null)) && (ContextMenu.Current.OnPageEditControl.EditMode && PageReference.IsNullOrEmpty(this.PageLink)))
            {
                return RenderType.OnPageEdit;
            }
            return RenderType.Standard;
        }

        private void InitializeInnerProperty()
        {
            // Runs only while no property is resolved and a page source exists; reading PageSource
            // calls SetupPageSource first.
            if ((this.PageSource != null) && (this._propertyData == null))
            {
                if (this._currentPage == null)
                {
                    this._currentPage = this.GetCurrentPageData();
                    if (_currentPage == null)
                    {
                        // With no page resolved nothing more is set up here, and Render shows its
                        // error text instead.
                        return;
                    }
                }
                bool editable = false;
                if (!string.IsNullOrEmpty(this.PropertyName))
                {
                    this._propertyData = this._currentPage.Property[this.PropertyName];
                    if ((this._propertyData != null) && !this._propertyData.IsDynamicProperty)
                    {
                        // The property is editable on the page only if it exists and is not
                        // dynamic, the page is local, PageLink is empty or points at this page,
                        // the browser is reported as "IE", and the user has Edit access.
                        editable = !this._currentPage.PageLink.IsRemote() && ((this._currentPage.PageLink == this.PageLink) || PageReference.IsNullOrEmpty(this.PageLink)) && ((Context != null) && (Context.Request.Browser.Browser == "IE")) && this._currentPage.ACL.QueryDistinctAccess(AccessLevel.Edit);
                    }
                }
                if (this.ViewState[ISEDITABLE] != null)
                {
                    // A stored value is combined with AND, so an explicit false stays false and a
                    // true is lowered to the computed result.
                    this.ViewState[ISEDITABLE] = editable && (bool)this.ViewState[ISEDITABLE];
                    return;
                }
                this.ViewState[ISEDITABLE] = editable;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // A control with a PageLink that its container never data bound binds itself here,
            // once.
            if (!PageReference.IsNullOrEmpty(this.PageLink) && !this._isBound)
            {
                this.DataBind();
            }
            this.EnsurePropertyControlsCreated();
            base.OnPreRender(e);
        }

        private bool QualifiesPageData(object dataItem)
        {
            if (dataItem is PageData)
            {
                return true;
            }
            MenuItem item = dataItem as MenuItem;
            int id;
            // A MenuItem qualifies only when its Value matches the PageData type's full name,
            // ignoring case, and its DataPath parses as an integer.
            return ((item != null) && (string.Compare(item.Value, typeof(PageData).FullName, StringComparison.InvariantCultureIgnoreCase) == 0) && int.TryParse(item.DataPath, out id));
        }

        protected override void Render(HtmlTextWriter output)
        {
            // Each branch reports the first reason the property could not be resolved; a missing
            // property prints nothing when DisplayMissingMessage is off.
            if (this.InnerProperty != null)
            {
                EnsurePropertyControlsCreated();
                RenderChildren(output);
            }
            else if (string.IsNullOrEmpty(this.PropertyName.Trim()))
            {
                output.WriteLine("[Error: PropertyName is not set");
            }
            else if (this._currentPage == null)
            {
                output.WriteLine("[Error: Property is contained in a page/control/template that does not have a current page");
            }
            else if (this._currentPage.Property[this.PropertyName] == null)
            {
                if (this.DisplayMissingMessage)
                {
                    output.WriteLine("[Error: No property \"{0}\"]", PropertyName);
                }
            }
            else
            {
                output.WriteLine("[Error: Unknown error]");
            }
        }

        private void SetupPageSource()
        {
            // Starts from the parent, so the control itself is never taken as the function source,
            // and stops at the nearest ancestor that implements IFunctionSource.
            if (this._pageSource == null)
            {
                Control parent = this;
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                    if (parent is IFunctionSource)
                    {
                        break;
                    }
                }
                _functionSource = parent as IFunctionSource;
                // Only a function source with a non-empty link sets the page, and this control
                // then serves as its own page source, using DataFactory for GetPage and
                // GetChildren. Without one, PageSource stays null and InitializeInnerProperty does
                // nothing.
                if ((_functionSource != null)&& !PageReference.IsNullOrEmpty(_functionSource.ContentFunctionLink))
                {
                    this._currentPage = DataFactory.Instance.GetPage(_functionSource.ContentFunctionLink);
                    this._pageSource = this;
                }
            }
        }



    }
}
