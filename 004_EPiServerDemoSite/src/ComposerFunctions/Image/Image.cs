/*
 * On first load only, not on postback, fills the image and link controls from the function's
 * ImageUrl, LinkTo and AltText properties. The image URL comes from an ImagePickerProperty, which
 * decodes its stored text. The image is hidden when the ImageUrl entry is missing, empty, of
 * another type, or decodes to no URL. LinkTo and AltText are applied only when the entry is an
 * ImagePickerProperty.
 */
using System;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;

namespace EPiServer.DemoSite.ComposerFunctions.Image
{
    public class Image : BaseContentFunction
    {
        private const string ImageUrl = @"ImageUrl";
        private const string LinkTo = @"LinkTo";
        private const string AltText = @"AltText";

        protected HyperLink imageLink;
        protected System.Web.UI.WebControls.Image image;

        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
            {
                // Checks that the entry exists and has non-empty text before the type test below.
                if (ContentFunctionData.Property[ImageUrl] != null && ContentFunctionData.Property[ImageUrl].ToString().Length > 0)
                {
                    var imagePickerProperty = ContentFunctionData.Property[ImageUrl] as ImagePickerProperty;
                    if (imagePickerProperty != null)
                    {

                        image.ImageUrl = imagePickerProperty.GetImageUrl();
                        // An empty decoded URL hides the image, but the link and alt text below
                        // are still applied.
                        if (string.IsNullOrEmpty(image.ImageUrl))
                        {
                            image.Visible = false;
                        }

                        // The link target is the raw property text; without one, NavigateUrl is
                        // left unchanged.
                        if (ContentFunctionData.Property[LinkTo] != null && ContentFunctionData.Property[LinkTo].ToString().Length > 0)
                        {
                            imageLink.NavigateUrl = ContentFunctionData.Property[LinkTo].ToString();
                        }

                        // The alt text doubles as the link tooltip; when it is absent, both are
                        // explicitly cleared to empty.
                        if (ContentFunctionData.Property[AltText] != null && ContentFunctionData.Property[AltText].ToString().Length > 0)
                        {
                            image.AlternateText = ContentFunctionData.Property[AltText].ToString();
                            imageLink.ToolTip = ContentFunctionData.Property[AltText].ToString();
                        }
                        else
                        {
                            image.AlternateText = string.Empty;
                            imageLink.ToolTip = string.Empty;
                        }
                    }
                    else
                    {
                        image.Visible = false;
                    }
                }
                else
                {
                    image.Visible = false;
                }
            }
        }
    }
}
