/*
 * Binds the menu to the start page's MenuList links, converted to page data; the markup calls
 * GetSelectedCss per item to mark the current page.
 */
using System;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.SpecializedProperties;
using EPiServer.DemoSite.Pages;

namespace EPiServer.Templates.DemoSite.Mobile.UserControls
{
    public partial class MainMenu : UserControlBase
    {
        protected override void OnLoad(EventArgs e)
        {
            PageData startPage = DataFactory.Instance.GetPage(PageReference.StartPage);
            // The cast throws if MenuList holds another type; a null list leaves the menu unbound.
            LinkItemCollection data = (LinkItemCollection)startPage["MenuList"];
            if (data != null)
                Menu.DataSource = data.ToPageDataCollection();

            base.OnLoad(e);
        }

        public string GetSelectedCss(PageData pd)
        {
            // Matching compares page references, so only the item for the page being viewed gets
            // the class.
            if (pd.PageLink == CurrentPage.PageLink)
                return "selected";

            return string.Empty;
        }
    }
}
