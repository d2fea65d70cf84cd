/*
 * Lists product pages related to an activity context in a composer function. DataBind takes one
 * source: an explicit product page setting, or else the club from the "clubid" query string and
 * then the current page's community category, which replaces the club's results when both exist.
 * The chosen pages are sorted newest-changed first and cut to the configured count. BindProducts
 * keeps only product pages and projects each into a header, thumbnail, body and link. Page_Load
 * binds on the first request only.
 */
namespace EPiServer.DemoSite.ComposerFunctions.RelatedActivities
{
	using System;
	using System.Linq;

	using Galvinia.Extension.Core;

	using EPiServer.Common.Categories;
	using EPiServer.Community.Club;
	using EPiServer.Core;
	using EPiServer.DemoSite.Extensions;
	using EPiServer.DemoSite.Pages;
	using EPiServer.UI;

	public class RelatedActivities : BaseContentFunction
	{
		#region Const

		private const int _defaultNumberOfItem = 2;

		#endregion

		protected System.Web.UI.WebControls.Repeater ItemList;

		#region Properties
		private PageReference RootPage
		{
			get
			{
				var root = this.ContentFunctionData["ActivitiesRootPage"] as PropertyPageReference;
				// An absent or empty setting falls back to the site start page as the search root.
				if (root == null || root.IsNull)
				{
					return PageReference.StartPage;
				}
				return root.PageLink;
			}
		}

		private int NumberOfItem
		{
			get
			{
				int numberOfItem;
				var num = this.ContentFunctionData["ActivitiesNumberOfItem"];
				// Unlike the sibling functions, zero or negative values are kept, and Take then
				// yields no items.
				if (num == null || !int.TryParse(num.ToString(), out numberOfItem))
				{
					numberOfItem = RelatedActivities._defaultNumberOfItem;
				}
				return numberOfItem;
			}
		}

		private PageReference ProductPage
		{
			get
			{
				var productPage = this.ContentFunctionData["ActivitiesProductPage"] as PropertyPageReference;
				// DataBind treats both null and an empty reference as no product page.
				if (productPage == null)
				{
					return null;
				}
				return productPage.PageLink;
			}
		}

		private Club CurrentClub
		{
			get
			{
				int clubid;
				if (int.TryParse(this.Request.QueryString["clubid"], out clubid))
				{
					return ClubHandler.Instance.GetClub(clubid);
				}
				return null;
			}
		}

		private ICategory CurrentCategory
		{
			get
			{
				var property = this.CurrentPage.Property["CommunityCategory"];
				int caid;
				// The category ID must be stored as a string; any other value type yields null.
				if (property == null || property.Value == null || !int.TryParse(property.Value as string, out caid))
				{
					return null;
				}
				return CategoryHandler.Instance.GetCategory(caid);
			}
		}
		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			if (MinifiedHelper.Instance.DEBUG_FLAG)
			{
				Page.RegisterCSSFile("ComposerFunctions.RelatedActivities.Styles.RelatedActivities.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/RelatedActivities/Styles/RelatedActivities.css"));
			}
			else
			{
				Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
				Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
			}
			if (!Page.IsPostBack)
			{
				DataBind();
			}
		}

		public override void DataBind()
		{
			base.DataBind();
			if (!PageReference.IsNullOrEmpty(this.ProductPage))
			{
				try
				{
					// GetPage throws PageNotFoundException for a missing page; an empty list is
					// then bound, so the repeater shows nothing.
					this.BindProducts(new PageDataCollection { DataFactory.Instance.GetPage(this.ProductPage) });
				}
				catch (PageNotFoundException)
				{
					this.BindProducts(new PageDataCollection());
				}
			}
			else
			{
				var products = (System.Collections.Generic.IEnumerable<PageData>)null;
				if (this.CurrentClub != null)
				{
					products = this.CurrentClub.GetRelatedProducts(RootPage);
				}
				// Checked after the club, so category results replace club results; the current
				// page itself is excluded.
				if (this.CurrentCategory != null)
				{
					var pages = from p in DataFactory.Instance.GetPagesByCategories(new[] { this.CurrentCategory.ID.ToString() }, RootPage)
							where p.PageLink.ID != this.CurrentPage.PageLink.ID
							select p;
					products = pages;
				}

				if (products != null)
				{
					// Take runs before BindProducts filters for product pages, so fewer than
					// NumberOfItem may appear; with a count of 2 and one non-product page among
					// the newest two, only one item shows.
					var items = products.OrderByDescending(p => p.Changed).Take(this.NumberOfItem);
					this.BindProducts(items);
				}
			}
		}

		private void BindProducts(System.Collections.Generic.IEnumerable<PageData> products)
		{
			this.ItemList.DataSource = from product in products
									   where product.IsProductPage()
									   select new
									   {
										   // Missing Heading or MainBody values become empty
										   // strings.
										   Header = (product.Property["Heading"] != null && product.Property["Heading"].Value != null) ? product.Property["Heading"].Value.ToString() : string.Empty,
										   Thumbnail = this.GetFirstImage(product["Images"] as EPiServer.SpecializedProperties.LinkItemCollection),
										   Body = (product.Property["MainBody"] != null && product.Property["MainBody"].Value != null) ? product.Property["MainBody"].Value.ToString() : string.Empty,
										   ProductUrl = product.LinkURL
									   };
			this.ItemList.DataBind();
		}

		private string GetFirstImage(EPiServer.SpecializedProperties.LinkItemCollection images)
		{
			if (images != null && images.Count > 0)
			{
				return images[0].GetMappedHref();
			}
			// Placeholder thumbnail used when the page has no Images links.
			return UriSupport.Combine("/Templates/DemoSite/Styles/Images/", "/noThumbnail-medium.png");
		}
	}
}
