/*
 * Shows a product teaser made of two flipping images, a title, a text and a link. Each part comes
 * from the function's own settings, with fallback to a product page that the settings point to.
 * Page_Load reads the ProductPage reference first, because every later getter depends on
 * _productPageRef, and then fills the ImageBackflip and the hyperlink. For the title, text and
 * each image, the function's own setting wins; the product page's matching property is used only
 * when that setting is missing or null. The ProductPage getter reloads the page from DataFactory
 * on every read.
 */
using System;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web.WebControls;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.UserControls;
using System.Web.UI;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class Product : BaseContentFunction
    {
        /// <summary>
        /// Setting names on the function; "Heading", "MainBody" and the image names are also looked
        /// up on the product page.
        /// </summary>
        private const string _productPage = "ProductPage";
        private const string _title = "Title";
        private const string _text = "Text";
        private const string _heading = "Heading";
        private const string _mainBody = "MainBody";
        private const string _image1 = "Image1";
        private const string _image2 = "Image2";
        
        private const string _width = "Width";
        private const string _height = "Height";

        /// <summary>
        /// Set in Page_Load; it is null before then and when the setting is missing.
        /// </summary>
        private PropertyPageReference _productPageRef;
        private PageData _productData;

        protected ImageBackflip FlipImages;
        protected HyperLink Link;

        /// <summary>
        /// Loads the referenced page each time it is read, and a page that is not found yields
        /// null. Without a reference it returns whatever _productData last held, which is null
        /// unless an earlier load happened.
        /// </summary>
        private PageData ProductPage
        {
            get
            {
                if (_productPageRef != null && !_productPageRef.IsNull)
                {
                    try
                    {
                        _productData = DataFactory.Instance.GetPage(_productPageRef.PageLink);
                    }
                    catch (PageNotFoundException)
                    {
                        _productData = null;
                    }
                }

                return _productData;
            }
        }

        /// <summary>
        /// Returns "#" and hides the link when no product is referenced. Otherwise it shows the
        /// link and returns an empty string when the page cannot be found, or the page's LinkURL.
        /// </summary>
        protected string GetLink()
        {
            if (_productPageRef == null || _productPageRef.IsNull)
            {
                this.Link.Visible = false;
                return "#";
            }
            Link.Visible = true;
            if (ProductPage == null) 
            {
                return String.Empty;
            }

            return ProductPage.LinkURL;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A setting of another property type makes this cast throw; a missing setting gives
            // null, which the getters treat as no product.
            _productPageRef = (PropertyPageReference)ContentFunctionData.Property[_productPage];
            // Must follow the line above, since the image and link lookups read _productPageRef.
            InitImages();
            this.Link.NavigateUrl = GetLink();
        }

        private void InitImages()
        {
            FlipImages.FirstImageUrl = GetImage(_image1);
            FlipImages.SecondImageUrl = GetImage(_image2);
            FlipImages.LinkUrl = GetLink();

            if (ContentFunctionData.Property[_width] != null && ContentFunctionData.Property[_width].Value != null)
            { 
                // Convert.ToInt32 accepts numeric values and numeric strings; anything else
                // throws.
                FlipImages.Width = Convert.ToInt32(ContentFunctionData.Property[_width].Value);
            }

            if (ContentFunctionData.Property[_height] != null && ContentFunctionData.Property[_height].Value != null)
            {
                FlipImages.Height = Convert.ToInt32(ContentFunctionData.Property[_height].Value);
            }
        }
        protected string GetTitle()
        {
            if (ContentFunctionData.Property[_title] != null && ContentFunctionData.Property[_title].Value != null)
            {
                // The title is HTML-encoded, whichever source it comes from.
                return ContentFunctionData.Property[_title].Value.ToString().ToHtmlEncoded();
            }

            if (_productPageRef != null && ProductPage != null && ProductPage.Property[_heading] != null && ProductPage.Property[_heading].Value != null)
            {
                return ProductPage.Property[_heading].Value.ToString().ToHtmlEncoded();
            }

            return String.Empty;
        }

        /// <summary>
        /// Unlike GetTitle, this returns the text without encoding, so markup in Text or MainBody
        /// reaches the page as stored.
        /// </summary>
        protected string GetText()
        {
            if (ContentFunctionData.Property[_text] != null && ContentFunctionData.Property[_text].Value != null)
            {
                return ContentFunctionData.Property[_text].Value.ToString();
            }

            if (_productPageRef != null && ProductPage != null && ProductPage.Property[_mainBody] != null && ProductPage.Property[_mainBody].Value != null)
            {
                return ProductPage.Property[_mainBody].Value.ToString();
            }

            return String.Empty;
        }


        /// <summary>
        /// The same property name is tried on the function first and then on the product page; for
        /// example, "Image1" falls back to the product page's own Image1.
        /// </summary>
        protected string GetImage(string imagePropertyName)
        {
            if (ContentFunctionData.Property[imagePropertyName] != null && ContentFunctionData.Property[imagePropertyName].Value != null)
            {
                return ContentFunctionData.Property[imagePropertyName].Value.ToString();
            }

            if (_productPageRef != null && ProductPage != null && ProductPage.Property[imagePropertyName] != null && ProductPage.Property[imagePropertyName].Value != null)
            {
                return ProductPage.Property[imagePropertyName].Value.ToString();
            }

            return String.Empty;
        }
    }
}
