/*
 * Turns the start link into the start page's MobileLogo image pointing at the site URL; without a
 * logo the link keeps its markup settings.
 */
using System;
using EPiServer.Core;
using EPiServer.Configuration;

namespace EPiServer.Templates.DemoSite.Mobile.UserControls
{
    public partial class TopArea : UserControlBase
    {
        protected override void OnLoad(EventArgs e)
        {
            PageData startPage = DataFactory.Instance.GetPage(PageReference.StartPage);

            string src = startPage["MobileLogo"] as string;
            if (!string.IsNullOrEmpty(src))
            {
                StartLink.ImageUrl = src;
                StartLink.NavigateUrl = Settings.Instance.SiteUrl.ToString();
            }

            base.OnLoad(e);
        }
    }
}
