/*
 * Renders an image carousel as a composer content function, built from the function's "Images"
 * link collection. OnLoad registers the carousel's own script and stylesheet when the debug flag
 * is set, and the merged bundle otherwise. It then builds the slide list with GetData. In edit
 * mode only the first image is shown, as a static preview. In view mode both repeaters are bound
 * to the same list and the frame is sized by Width and Height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EPiServer.DemoSite.CustomProperties;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using Galvinia.Extension.Core;

namespace EPiServer.DemoSite.ComposerFunctions.Carousel
{
  public partial class Carousel : BaseContentFunction
  {
    private const string WidthProperty = "Width";
    private const string HeightProperty = "Height";
    private const string ImagesProperty = "Images";
    private const int DefaultWidth = 900;
    private const int DefaultHeight = 350;

    /// <summary>
    /// Falls back to 900 when the Width property is absent or its value is null. Any other value
    /// must be an int for the cast to succeed.
    /// </summary>
    protected int Width
    {
      get
      {
        if (ContentFunctionData.Property.Get(WidthProperty) == null || ContentFunctionData.Property.Get(WidthProperty).Value == null)
        {
          return DefaultWidth;
        }

        return (int)ContentFunctionData.Property.Get(WidthProperty).Value;
      }
    }

    /// <summary>
    /// Same rule as Width, with 350 as the fallback.
    /// </summary>
    protected int Height
    {
      get
      {
        if (ContentFunctionData.Property.Get(HeightProperty) == null || ContentFunctionData.Property.Get(HeightProperty).Value == null)
        {
          return DefaultHeight;
        }

        return (int)ContentFunctionData.Property.Get(HeightProperty).Value;
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      if (MinifiedHelper.Instance.DEBUG_FLAG)
      {
        this.Page.RegisterStartupClientScriptFile("jquery.carousel.js",
          UriSupport.ResolveUrlBySettings(
            "/Templates/DemoSite/ComposerFunctions/Carousel/Js/jquery.carousel.js"));

        this.Page.RegisterCSSFile("ComposerFunctions.Carousel.Styles.Carousel.css",
          UriSupport.ResolveUrlBySettings(
            "/Templates/DemoSite/ComposerFunctions/Carousel/Styles/Carousel.css"));
      }
      else
      {
        this.Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js",
              UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
        this.Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css",
          UriSupport.ResolveUrlBySettings(
            "/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
      }

      var data = GetData();

      if (IsEditMode)
      {
        // The preview uses the same Width and Height as the live carousel, so editors see the real
        // footprint. With no images the preview is left as the markup defines it.
        if (data.Count > 0)
        {
          imageDefault.Visible = true;
          imageDefault.Attributes["style"] = string.Format("width:{0}px;height:{1}px;", Width, Height);
          // DataBinder.Eval reads Url and AlternativeText by name, because the list items are
          // anonymous objects.
          imageDefault.Src = DataBinder.Eval(data[0], "Url").ToString();
          imageDefault.Alt = DataBinder.Eval(data[0], "AlternativeText").ToString();
        }
      }
      else
      {
        // With no images, nothing is bound or resized, and the controls keep their markup
        // defaults.
        if (data.Count > 0)
        {
          divMainView.Attributes["style"] = string.Format("width:{0}px;height:{1}px;", Width, Height);
          divWindow.Visible = true;
          divWindow.Attributes["style"] = string.Format("width:{0}px;height:{1}px;", Width, Height);
          imageDefault.Visible = false;
          // Binding the image and paging repeaters to one list keeps their items aligned index for
          // index.
          repeaterImages.DataSource = data;
          repeaterPaging.DataSource = data;
          DataBind();
        }
      }
    }

    /// <summary>
    /// Turns each link in the "Images" collection into an anonymous item with its zero-based
    /// position as Id, its mapped URL and its link text. For example, three links give Ids 0, 1 and
    /// 2. A missing or empty collection gives an empty list.
    /// </summary>
    private List<object> GetData()
    {
      var entries = new List<object>();
      var images = ContentFunctionData[ImagesProperty] as PropertyLinkCollection;
      if (images != null && images.Count() > 0)
      {
        var items = images.ToList();
        for (int i = 0; i < items.Count; i++)
        {
          var url = new UrlBuilder(items[i].Href);
          // change externalURL to internalURL
          PermanentLinkMapStore.ToMapped(url);
          entries.Add(new
            {
              Id = i,
              Url = url.ToString(),
              AlternativeText = items[i].Text
            });
        }
      }

      return entries;
    }
  }
}
