/*
 * A user control that edits a DynamicContentPropertyStruct through four drop-down lists: page
 * type, content area of that page type, global function, and the function's position. A caller
 * passes the struct to DataBind(struct), which fills the lists and selects the struct's values. On
 * each later load, OnLoad copies the selections back into that same struct object, which
 * DynamicContentStruct exposes. Picking a page type reloads the content areas and resets the other
 * lists. Picking the "-" page type replaces the struct with a new empty one.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.UI
{
    /// <summary>
    /// Related to Site EPiServer.PageBase
    /// </summary>
    public class ExtensionDynamicContentControl : System.Web.UI.UserControl
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionDynamicContentControl));
        private EPiServer.PageBase _Page;
        private DynamicContentPropertyStruct _DynamicContentStruct;
        private static string TranslateTextPrefix = "Extension/UI/Edit/DynamicProperty/";

        protected DropDownList PageTypeList;
        protected DropDownList ContentAreaList;
        protected DropDownList GlobalFunctionPositionList;
        protected DropDownList GlobalFunctionList;

        public DynamicContentPropertyStruct DynamicContentStruct
        {
            get { return _DynamicContentStruct; }
        }

        protected override void OnLoad(EventArgs e)
        {
            _Page = this.Page as EPiServer.PageBase;
            base.OnLoad(e);
            UpdateStructValues();
        }

        /// <summary>
        /// Returns when no struct is bound or the lists are absent. Index 0 is the "-" placeholder,
        /// so values are written back only when a real page type is chosen.
        /// </summary>
        private void UpdateStructValues()
        {
            if (_DynamicContentStruct == null || PageTypeList == null)
                return;
            if (PageTypeList.SelectedIndex > 0)
            {
                _DynamicContentStruct.PageTypeID = Convert.ToInt32(PageTypeList.SelectedValue);
                // The name comes from the selected item's display text, which SetupData built with
                // TrimPrefix, not from the item's value.
                _DynamicContentStruct.PageTypeName = PageTypeManager.GetExtensionPageTypeName(PageTypeList.SelectedItem.Text);

                // When no content area is picked, the struct keeps its previous ContentAreaID.
                if (ContentAreaList.SelectedIndex > 0)
                {
                    _DynamicContentStruct.ContentAreaID = ContentAreaList.SelectedValue;
                }

                // The "-" item has an empty value that does not parse, so the link falls back to a
                // default ContainerPageLink.
                var containerPageLink = new ContainerPageLink();

                EPiServer.Core.PageReference pageReference;
                if (EPiServer.Core.PageReference.TryParse(GlobalFunctionList.SelectedValue, out pageReference))
                {
                    containerPageLink = new ContainerPageLink(pageReference, pageReference.GetGuid());
                }

                _DynamicContentStruct.GlobalFunctionLink = containerPageLink;
                // The position list holds only the names Top and Bottom, so the selected value is
                // always one of those when it is parsed here.
                _DynamicContentStruct.GlobalFunctionPosition = (ExtensionGeneric.GlobalFunctionPosition)Enum.Parse(typeof(ExtensionGeneric.GlobalFunctionPosition), GlobalFunctionPositionList.SelectedValue);

            }
            else
            {
                _DynamicContentStruct = new DynamicContentPropertyStruct();
            }
        }

        /// <summary>
        /// A null argument only logs a warning and leaves the current struct and lists unchanged.
        /// Otherwise the object itself is kept, so later OnLoad updates write into the caller's
        /// instance.
        /// </summary>
        public virtual void DataBind(DynamicContentPropertyStruct dynamicContentStruct)
        {
            if (dynamicContentStruct == null)
            {
                logger.Warn("No DynamicContentPropertyStruct found.");
                return;
            }
            _DynamicContentStruct = dynamicContentStruct;
            SetupData();
            Refresh();
        }

        /// <summary>
        /// Returns with the lists untouched when there are no page types. The page type and
        /// function lists start with a "-" item whose value is empty. The position list holds only
        /// Top and Bottom, so Top is its first item.
        /// </summary>
        private void SetupData()
        {
            var pageTypes = PageTypeManager.List();

            if (pageTypes.Count == 0)
                return;

            PageTypeList.Items.Clear();
            PageTypeList.Items.Add(new ListItem("-", ""));
            foreach (var pageType in pageTypes)
            {
                PageTypeList.Items.Add(new ListItem(pageType.Name.TrimPrefix(), pageType.ID.ToString()));
            }
            PageTypeList.SelectedIndex = 0;

            GlobalFunctionPositionList.Items.Clear();
            GlobalFunctionPositionList.Items.Add(new ListItem(ExtensionGeneric.GlobalFunctionPosition.Top.ToString(), ExtensionGeneric.GlobalFunctionPosition.Top.ToString()));
            GlobalFunctionPositionList.Items.Add(new ListItem(ExtensionGeneric.GlobalFunctionPosition.Bottom.ToString(), ExtensionGeneric.GlobalFunctionPosition.Bottom.ToString()));

            var functions = Global.ListGlobalFunctions();
            GlobalFunctionList.Items.Clear();
            GlobalFunctionList.Items.Add(new ListItem("-", ""));
            foreach (var function in functions)
            {
                // Each function's value is the numeric ID of its ContentFunctionLink, which is
                // what Refresh matches against GlobalFunctionLink.PageID.
                GlobalFunctionList.Items.Add(new ListItem(function.GlobalFunction.Name, ((EPiServer.Core.PageReference)function.ContentFunctionLink).ID.ToString()));
            }
        }

        /// <summary>
        /// This override without parameters fills and selects the lists only on the first request,
        /// using whatever struct is already bound.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();

            if (!IsPostBack)
            {
                SetupData();
                Refresh();
            }
        }

        /// <summary>
        /// Order matters: the page type must be selected before DataBindContentAreaList reads
        /// PageTypeList.SelectedValue, and only after that reload can the stored content area be
        /// found.
        /// </summary>
        private void Refresh()
        {
            if (_DynamicContentStruct == null) return;

            SelectItemByValue(_DynamicContentStruct.PageTypeID, PageTypeList);
            DataBindContentAreaList();
            
            SelectItemByValue(_DynamicContentStruct.ContentAreaID, ContentAreaList);
            
            SelectItemByValue(_DynamicContentStruct.GlobalFunctionPosition, GlobalFunctionPositionList);
            SelectItemByValue(_DynamicContentStruct.GlobalFunctionLink.PageID, GlobalFunctionList);
        }

        /// <summary>
        /// Marks the first item whose value equals the value's string form and clears every other
        /// item. Example: PageTypeID 5 becomes "5" and selects the item with value "5". When
        /// nothing matches, every item is cleared, which a DropDownList treats as its first item.
        /// </summary>
        private void SelectItemByValue(object value, DropDownList list)
        {
            list.SelectedIndex = 0;
            var searchValue = Convert.ToString(value);
            var found = false;
            foreach (ListItem item in list.Items)
            {
                if (!found && item.Value == searchValue)
                {
                    item.Selected = true;
                    found = true;
                }
                else
                {
                    item.Selected = false;
                }

            }
        }

        /// <summary>
        /// The "-" item is always added. Content areas follow only when the selected page type
        /// parses to a positive ID and the manager returns a list, and each area's ID serves as
        /// both its text and its value.
        /// </summary>
        private void DataBindContentAreaList()
        {
            ContentAreaList.Items.Clear();
            ContentAreaList.Items.Add(new ListItem("-", ""));

            int pageTypeId = 0;
            int.TryParse(PageTypeList.SelectedValue, out pageTypeId);

            if (pageTypeId <= 0)
                return;

            var contentAreas = ContentAreaManager.GetAvailableContentAreasViaProperty(pageTypeId);
            if (contentAreas == null)
                return;

            foreach (var contentArea in contentAreas)
            {
                ContentAreaList.Items.Add(new ListItem(contentArea.ID, contentArea.ID));
            }
        }

        /// <summary>
        /// A postback handler that reloads the content areas for the new page type and resets the
        /// area, position and function lists to their first items.
        /// </summary>
        protected void PageType_Change(object sender, EventArgs args)
        {
            DataBindContentAreaList();
            SelectItemByValue(string.Empty, ContentAreaList);
            SelectItemByValue(string.Empty, GlobalFunctionPositionList);
            SelectItemByValue(string.Empty, GlobalFunctionList);
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Binds a new struct, which rebuilds all lists and selects from its default values.
        /// </summary>
        protected void Reset(object sender, EventArgs args)
        {
            DataBind(new DynamicContentPropertyStruct());
        }
    }
}
