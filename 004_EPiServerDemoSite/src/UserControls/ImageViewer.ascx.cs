using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.Web;
using System.Linq;
using EPiServer.SpecializedProperties;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.UserControls
{
    /// <summary>
    /// A user control for displaying multiple images with zoom function.
    /// </summary>
    public class ImageViewer : ControlBase
    {
        protected HtmlGenericControl ImageContainer;
        protected Repeater ImageThumbnailCollection;
        protected HtmlGenericControl DetailsButtonContainer;
        protected HtmlGenericControl BookButtonContainer;

        #region Properties
        /// <summary>
        /// Indicator of displaying the full image.
        /// </summary>
        public bool DisplayFullImage { get; set; }

        /// <summary>
        /// Gets or sets a collection of full image url for display.
        /// </summary>
        public List<string> ImageUrlCollection { get; set; }

        /// <summary>
        /// Indicator of showing the Zoom button.
        /// </summary>
        public bool ShowZoomButton { get; set; }

        /// <summary>
        /// Indicator of showing the Details button.
        /// </summary>
        public bool ShowDetailsButton { get; set; }

        /// <summary>
        /// Indicator of showing the Book Now button.
        /// </summary>
        public bool ShowBookButton { get; set; }

	    private string _detailsButtonLabel;

	    /// <summary>
        /// Label for the "more information" link.
        /// </summary>
        public string DetailsButtonLabel
        {
            get 
			{
				// An unset or empty label falls back to the translated text, so assigning an empty
				// string restores the default.
				if (string.IsNullOrEmpty(_detailsButtonLabel))
				{
					_detailsButtonLabel = Translate("/book/details");
				}
                return _detailsButtonLabel;
            }
            set { _detailsButtonLabel = value; }
        }

        /// <summary>
        /// Initiate the ImageViewer user control.
        /// </summary>
        public ImageViewer()
        {
            // All three buttons are shown by default, and full image display is off until a page
            // turns it on.
            ShowZoomButton = true;
            ShowDetailsButton = true;
            ShowBookButton = true;
            DisplayFullImage = false;
        }

	    private string _bookingButtonLabel;

        /// <summary>
        /// Label for the "book now" button.
        /// </summary>
        public string BookingButtonLabel
        {
            get 
			{
				if (string.IsNullOrEmpty(_bookingButtonLabel))
				{
					_bookingButtonLabel = Translate("/book/booknow");
				}
                return _bookingButtonLabel;
            }
            set { _bookingButtonLabel = value; }
        }

        /// <summary>
        /// The URL to the product details page.
        /// </summary>
        public string ProductDetailsLinkUrl { get; set; }

        /// <summary>
        /// The URL to the booking page.
        /// </summary>
        public string BookingPageLinkUrl { get; set; }

        /// <summary>
        /// Gets the default image url.
        /// </summary>
        /// <returns>The first available image url in the collection.</returns>
        public string DefaultImageUrl
        {
            get
            {
                // The first non-empty URL, so null or empty entries at the front are skipped. With
                // no list, or no usable entry, the result is an empty string.
                return ImageUrlCollection != null ?
                    ImageUrlCollection.FirstOrDefault(i => !string.IsNullOrEmpty(i)) ?? string.Empty
                    : string.Empty;
            }
        }

        public LinkItemCollection Images
        {
            get; 
            set;
        }
        #endregion

        #region Private Properties

        private static string NoThumbnailImage
        {
            get
            {
                UrlBuilder urlBuilder = new UrlBuilder(UriSupport.Combine(Styles.Images, "/noThumbnail-medium.png"));
                return urlBuilder.Uri.ToString();
            }
        }

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.RegisterCSSFile("ImageViewer.css", UriSupport.ResolveUrlBySettings(Styles.StyleRoot + "ImageViewer.css"));

            // Binding runs only on the first request. On postbacks the repeater and visibility are
            // restored from view state.
            if (IsPostBack)
                return;

            // The placeholder image is added only when a button is shown, so the buttons always
            // have an image beside them. With no buttons and no images, the container is hidden.
            if (ShowDetailsButton || ShowBookButton)
            {
                if (ImageUrlCollection == null || ImageUrlCollection.Count == 0)
                {
                    ImageUrlCollection = new List<string> { NoThumbnailImage };
                }
            }

            if (string.IsNullOrEmpty(DefaultImageUrl))
            {
                ImageContainer.Visible = false;
            }
            else
            {
                ImageThumbnailCollection.DataSource = ImageUrlCollection;
                ImageThumbnailCollection.DataBind();

                // A single image needs no thumbnail strip.
                if (ImageUrlCollection.Count <= 1)
                {
                    ImageThumbnailCollection.Visible = false;
                }
            }

            DetailsButtonContainer.Visible = ShowDetailsButton;
            BookButtonContainer.Visible = ShowBookButton;
        }

    }
}
