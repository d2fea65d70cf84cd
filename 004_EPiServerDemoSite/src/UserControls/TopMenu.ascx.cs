#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DemoSite.Extensions;
using EPiServer.Filters;

#endregion

namespace EPiServer.DemoSite.UserControls
{
    /// <summary>
    /// Top navigation control that renders the menu root, its visible children and, under each
    /// child, a drop-down of headings and links.
    /// </summary>
    public class TopMenu : ControlBase
    {
        /// <summary>
        /// Read once per control instance from the start page's TopMenuContainer property; null
        /// when that property is unset or not a page reference.
        /// </summary>
        private PageReference prRootMenu = DataFactory.Instance.GetPage(PageReference.StartPage)["TopMenuContainer"] as PageReference;

        protected Repeater Menu;

        #region Page path defined

        private const string ConferencePageFileName = "/Templates/DemoSite/Pages/ConferenceProduct.aspx";
        private const string AccommodationPageFileName = "/Templates/DemoSite/Pages/AccommodationProduct.aspx";

        #endregion

        #region Html ID and key defined

        /// <summary>
        /// The div sub ID
        /// </summary>
        private const string DivSubID = "divSub";

        #endregion

        #region Page type defined

        private const string Container = "container";

        #endregion

        #region Property defined

        /// <summary>
        /// The main menu heading dynamic prop
        /// </summary>
        private const string MainMenuHeadingDynamicProp = "MainMenuHeading";

        /// <summary>
        /// The heading prop name
        /// </summary>
        private const string HeadingProp = "Heading";

        /// <summary>
        /// The main menu sub heading CSS class
        /// </summary>
        private const string MainMenuSubHeadingCssClass = "heading";

        private const string SpecialOfferPage = "SpecialOfferContainer";
        private const string SpecialOfferProp = "SpecialOffer";

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //if we couldn't find top menu root then we don't build the top menu
            if (PageReference.IsNullOrEmpty(prRootMenu))
                return;

            #region Register scripts

            Page.RegisterClientScriptFile("jquery.hoverintent.min.js", UriSupport.ResolveUrlBySettings(Constant.TemplatePath + "Scripts/jquery.hoverintent.min.js"));
            Page.RegisterClientScriptFile("jquery.megadropdownmenu.js", UriSupport.ResolveUrlBySettings(Constant.TemplatePath + "Scripts/jquery.megadropdownmenu.js"));

            #endregion

            List<PageData> ltrFirstLevel = LoadChildren(prRootMenu, false, false);

            // Add Root menu
            ltrFirstLevel.Insert(0, DataFactory.Instance.GetPage(prRootMenu));

            Menu.DataSource = ltrFirstLevel;
            Menu.DataBind();
        }

        #endregion

        #region Menu functions

        /// <summary>
        /// Handles the ItemDataBound event of the Menu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterItemEventArgs"/> instance containing the event data.</param>
        protected void Menu_OnItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator templates carry no page, so DataItem would be null for
            // them.
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return; // Only process item or alternatingItem

            var currentPage = e.Item.DataItem as PageData;
            // The root page is inserted first as the home entry and gets no drop-down.
            if (currentPage.PageLink.Equals(this.prRootMenu))
                return;

            // The divSub element must exist in the item template; otherwise the cast yields null
            // and building the drop-down throws.
            var subMenuContainerControl = (HtmlGenericControl)e.Item.FindControl(DivSubID);

            // 1) Result is second level menu
            var secondLevelPages = LoadChildren(currentPage.PageLink, true, false);
            if (secondLevelPages != null && secondLevelPages.Count > 0)
            {
                // The drop-down stays hidden unless at least one heading was added, so an empty
                // div is never shown.
                if (BuildSecondLevel(subMenuContainerControl, secondLevelPages))
                {
                    subMenuContainerControl.Visible = true;
                }
            }
        }

        /// <summary>
        /// Builds the second level.
        /// </summary>
        /// <param name="subMenuContainerControl">The sub menu container control.</param>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        private bool BuildSecondLevel(HtmlGenericControl subMenuContainerControl, IEnumerable<PageData> items)
        {
            // True once any heading list is added; callers use it to decide whether to show the
            // container.
            bool result = false;

            HtmlGenericControl ul;
            string text;
            HtmlGenericControl li;

            foreach (var item in items)
            {
                // Second-level pages are loaded including hidden ones, so this filter keeps
                // visible pages plus container pages, which act as headings even when hidden.
                if (item.VisibleInMenu || item.PageTypeName.ToLower().Contains(Container))
                {
                    ul = new HtmlGenericControl("ul");

                    // Set class name property
                    text = item[MainMenuHeadingDynamicProp] as string ?? item[HeadingProp] as string ?? item.PageName;
                    li = BuildHyperlinkListItem(text, item.LinkURL, MainMenuSubHeadingCssClass);
                    ul.Controls.Add(li);

                    IEnumerable<PageData> thirdLevelItems;
                    // The property is checked for existence and a value before conversion, because
                    // pages of other types lack SpecialOfferContainer.
                    if (item.Property[SpecialOfferPage] != null && item[SpecialOfferPage] != null && Convert.ToBoolean(item[SpecialOfferPage]))
                    {
                        // Offers are searched from the parent, so they come from the whole
                        // first-level branch rather than only this container.
                        thirdLevelItems = FindSpecialOffer(item.ParentLink);
                    }
                    else
                    {
                        thirdLevelItems = FindNonContainerItems(item.PageLink);
                    }

                    // Count() may enumerate the sequence; the result is a List here, so that is
                    // cheap.
                    if (thirdLevelItems != null && thirdLevelItems.Count() > 0)
                    {
                        BuildThirdLevel(ul, thirdLevelItems);
                    }

                    // Each heading gets its own ul, so a drop-down holds one list per second-level
                    // page.
                    subMenuContainerControl.Controls.Add(ul);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the third level.
        /// </summary>
        /// <param name="ul">The container html element.</param>
        /// <param name="items">The item page list.</param>
        /// <returns></returns>
        private bool BuildThirdLevel(HtmlGenericControl ul, IEnumerable<PageData> items)
        {
            bool result = false;

            HtmlGenericControl li;
            foreach (var item in items)
            {
                li = BuildHyperlinkListItem(item.PageName, item.LinkURL, string.Empty);
                ul.Controls.Add(li);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Load child pages
        /// </summary>
        /// <param name="pageLink">The page link.</param>
        /// <param name="alsoTakeInvisiblePage">if set to <c>true</c> also take invisible page.</param>
        /// <param name="alsoTakeOutOfPublishPeriodPage">if set to <c>true</c> also take out of publish period page.</param>
        /// <returns></returns>
        private List<PageData> LoadChildren(PageReference pageLink, bool alsoTakeInvisiblePage, bool alsoTakeOutOfPublishPeriodPage)
        {
            // Each flag widens the filter: true for hidden pages keeps pages with VisibleInMenu
            // off; true for out-of-period keeps unpublished or expired pages.
            return DataFactory.Instance
                .GetChildren(pageLink)
                .Where(t => t.VisibleInMenu || alsoTakeInvisiblePage == true)
                .Where(t => IsPageInPublishPeriod(t) || alsoTakeOutOfPublishPeriodPage == true)
                .ToList();
        }

        /// <summary>
        /// Determines whether [is page in publish period] [the specified page].
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>
        /// 	<c>true</c> if [is page in publish period] [the specified page]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPageInPublishPeriod(PageData page)
        {
            // Local server time is compared, so the publish window follows the server's clock.
            var now = DateTime.Now;
            // Both ends are inclusive; a page whose StopPublish is exactly now still counts.
            if (page.StartPublish <= now && now <= page.StopPublish)
                return true;

            return false;
        }

        #endregion

        #region UI functions

        /// <summary>
        /// Builds the hyperlink list item.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="url">The URL.</param>
        /// <param name="cssClassName">The CSS class name.</param>
        private HtmlGenericControl BuildHyperlinkListItem(string text, string url, string cssClassName)
        {
            var liElement = new HtmlGenericControl("li");
            // An empty class name adds no class attribute, so third-level items render as plain li
            // elements.
            if (!string.IsNullOrEmpty(cssClassName))
            {
                liElement.Attributes.Add("class", cssClassName);
            }

            liElement.Controls.Add(
                new HtmlAnchor
                {
                    InnerText = text,
                    HRef = url
                }
            );

            return liElement;
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Recursively find non container pages under given root.
        /// </summary>
        /// <param name="rootToFind">The root page.</param>
        /// <returns></returns>
        private List<PageData> FindNonContainerItems(PageReference rootToFind)
        {
            // Hidden children are stepped through and their visible descendants collected, so
            // hidden folders flatten into one link list.
            IEnumerable<PageData> partialResults = new List<PageData>();

            List<PageData> children = LoadChildren(rootToFind, true, false);
            // A page with no eligible children returns an empty list, not null.
            if (children == null || children.Count < 1)
            {
                return partialResults.ToList();
            }

            foreach (var child in children)
            {
                if (!child.VisibleInMenu)
                {
                    // Union drops duplicates that Concat would keep; visible children are appended
                    // in load order.
                    partialResults = partialResults.Union(FindNonContainerItems(child.PageLink));
                }
                else
                {
                    partialResults = partialResults.Concat(new List<PageData>() { child });
                }
            }

            return partialResults.ToList();
        }

        /// <summary>
        /// Finds pages under the given root whose SpecialOffer boolean is true, limited to
        /// conference and accommodation product page types.
        /// </summary>
        private List<PageData> FindSpecialOffer(PageReference rootToFind)
        {
            PropertyCriteriaCollection searchCriteria = new PropertyCriteriaCollection();

            PropertyCriteria searchByCampaign = new PropertyCriteria()
            {
                Condition = CompareCondition.Equal,
                Name = SpecialOfferProp,
                Type = PropertyDataType.Boolean,
                Value = "true",
                IsNull = false,
                Required = true
            };
            // finally we add all our criterias to the criteria collection
            searchCriteria.Add(searchByCampaign);

            // Page types are matched by template file path, so renaming either .aspx file drops
            // its pages from the offers.
            var allowedPagetypes = from pt in PageType.List()
                                   where pt.FileName.Equals(ConferencePageFileName) || pt.FileName.Equals(AccommodationPageFileName)
                                   select pt.ID;

            // We perform the search
            var specialOffers = from p in DataFactory.Instance.FindPagesWithCriteria(rootToFind, searchCriteria)
                                where allowedPagetypes.Contains(p.PageTypeID)
                                select p;

            return specialOffers.ToList();
        }

        #endregion
    }
}
