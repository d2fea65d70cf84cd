/*
 * Renders a basic content page. On load it shows the page's "Image" property in the image control
 * and registers the comment list stylesheet before the base load runs. It also exposes a heading
 * that falls back to the page name.
 */
using System;
using System.Web.UI;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite;
using EPiServer.SpecializedProperties;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.Templates.DemoSite.Pages
{
    public class OrdinaryPage : EPiServer.DemoSite.Pages.PageBase
    {
        protected EPiServer.Web.WebControls.Property Property2;
        protected System.Web.UI.HtmlControls.HtmlImage OrdinaryImage;
        protected EPiServer.Web.WebControls.PageList PagesList;
        protected EPiServer.Web.WebControls.Property Property3;
        protected EPiServer.Web.WebControls.Property Property1;

        protected override void OnLoad(EventArgs e)
        {
            // The image control is only touched when the property is set; otherwise it keeps
            // whatever the markup gives it.
            if (CurrentPage["Image"] != null)
            {
                var url = CurrentPage["Image"] as string;
                OrdinaryImage.Src = url;
                OrdinaryImage.Alt = CurrentPage.PageName + " Uploaded Image";
            }
            this.Page.RegisterCSSFile("CommentList.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/CommentList.css"));
            base.OnLoad(e);
        }

        public string Heading
        {
            // Falls back to PageName when "Heading" is unset or is not a string.
            get { return (CurrentPage["Heading"] as string) ?? CurrentPage.PageName; }
        }
    }
}
