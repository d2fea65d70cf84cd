/*
 * Renders a footer list of pages whose root comes from a page property named by PageLinkProperty,
 * and offers a heading for it. The same property name feeds both the heading lookup and
 * epiPageList, which is bound only on the first load.
 */
using System;
using EPiServer.Core;

namespace EPiServer.DemoSite.UserControls
{
    /// <summary>
    /// Control for rendering a page list with children that has been defined 
    /// on a page property  
    /// </summary>
    public partial class FooterPageList : ControlBase
    {
        public string Heading
        {
            // An explicitly set heading wins. Otherwise the referenced page's Heading, or its
            // PageName when Heading is not a string, is cached in _heading. With no property name
            // or no reference, the result is empty and is not cached.
            get
            {
                if (_heading != null)
                    return _heading;

                PageReference pageReference = null;
                if(!string.IsNullOrEmpty(PageLinkProperty))
                {
                    pageReference = CurrentPage[PageLinkProperty] as PageReference;
                }
                if(pageReference != null)
                {
                    PageData headingPage = GetPage(pageReference);
                    return _heading = headingPage["Heading"] as string ?? headingPage.PageName;
                }
                return string.Empty;
            }
            set { _heading = value; }
        }

        public string PageLinkProperty { get; set; }
        private string _heading = null;

        #region Page events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack)
            {
                epiPageList.PageLinkProperty = PageLinkProperty;
                epiPageList.DataBind();
            }
        }

        #endregion

    }
}
