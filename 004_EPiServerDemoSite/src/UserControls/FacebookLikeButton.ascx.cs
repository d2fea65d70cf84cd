/*
 * Renders a Facebook like button and, outside edit mode, registers Open Graph meta tags describing
 * the current page. OnPreRender gathers title, type, URL, image, site name, description and
 * Facebook admin and app IDs. Product data comes from the parent page when it is a product page,
 * and site-wide values come from start page properties. Each name/value pair goes to
 * RegisterOpenGraphMetaTag, which drops pairs with empty content.
 */
using System;
using System.Collections.Generic;
using EPiServer.Configuration;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.Globalization;

namespace EPiServer.DemoSite.UserControls
{
	using PageBase = EPiServer.DemoSite.Pages.PageBase;
	public class FacebookLikeButton : ControlBase
	{
		public string PageUrl
		{
			// The raw request URL is joined to the site's absolute URL, so query strings stay part
			// of og:url.
			get { return UriSupport.Combine(UriSupport.SiteUrl.AbsoluteUri, Request.RawUrl); }
		}

		public bool IsShowFace { get; set; }

		#region help methods

		protected String GetFacebookFaceCssClass()
		{
			return IsShowFace ? "olh-facebookShowFace" : "olh-facebookHideFace";
		}

		#endregion

		protected string CurrentCulture
		{
			get
			{
				// The culture name has its hyphens changed to underscores, so en-US becomes en_US.
				return ContentLanguage.SpecificCulture.Name.Replace("-", "_");
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (ParentPageBase.IsEditMode)
			{
				return;
			}

			var productPage = ParentPageBase as ProductPageBase;

			var startPage = PageBase.StartPage;

			Uri siteUrl = Settings.Instance.SiteUrl;

			string imageUrl;
			// The first product image is used when one exists; otherwise the default no-thumbnail
			// image is used. Either result is then combined with the site URL for og:image.
			if (productPage != null && productPage.ImageUrlCollection != null && productPage.ImageUrlCollection.Count > 0)
			{
				imageUrl = productPage.ImageUrlCollection[0];
			}
			else
			{
				imageUrl = UriSupport.Combine(Styles.Images, "/noThumbnail-medium.png");
			}

			// Each row holds a property name and its content. Title and description are null on
			// non-product pages, so no tag is emitted for them.
			var openGraphProperties = new string[,]
			{
			    {"og:title", productPage != null ? productPage.Heading : null},
			    {"og:type", startPage.GetPropertyValueString("OG_Type")},
			    {"og:url", PageUrl},
			    {"og:image", UriSupport.Combine(siteUrl.ToString(), imageUrl)},
			    {"og:site_name", Settings.Instance.SiteDisplayName},
			    {"og:description", productPage != null ? productPage.MainBody.ToHtmlEncoded() : null},
			    {"fb:admins", startPage.GetPropertyValueString("FB_Admins")},
			    {"fb:app_id", startPage.GetPropertyValueString("FB_AppId")}
			};

			for (int i = 0; i < openGraphProperties.GetLength(0); i++)
			{
				RegisterOpenGraphMetaTag(openGraphProperties[i, 0], openGraphProperties[i, 1]);
			}
		}

		private void RegisterOpenGraphMetaTag(string propertyName, string content)
		{
			// Empty content means no tag, for example when the start page has no FB_AppId value.
			if (string.IsNullOrEmpty(propertyName) || string.IsNullOrEmpty(content))
			{
				return;
			}

			Page.RegisterMetaTag<BreakLineHtmlMeta>(null, content, new KeyValuePair<string, string>("property", propertyName));
		}
	}
}
