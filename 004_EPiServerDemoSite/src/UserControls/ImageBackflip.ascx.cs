using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.DemoSite.Utilities;

namespace EPiServer.DemoSite.UserControls
{
    /// <summary>
    /// User control for flip between images animation effect.
    /// </summary>
    public class ImageBackflip : ControlBase
    {
        /// <summary>
        /// Container filled on the server with up to two images. The jQuery flip script works on
        /// its children.
        /// </summary>
        protected HtmlGenericControl ImageContainer;

        #region Properties

        /// <summary>
        /// Gets or sets the url of the first image. This image is displayed in the centre when control loads
        /// </summary>
        public string FirstImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the url of the second image. This image is displayed after the first image is removed
        /// </summary>
        public string SecondImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the width of the container.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the container.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the speed which the first image is removed. Measured in milliseconds. 1000 = 1 second
        /// </summary>
        public int Speed { get; set; }

        /// <summary>
        /// Indicates if the image should be automatically sized to fit the container
        /// </summary>
        public bool FitImageToContainer { get; set; }

        /// <summary>
        /// Gets or sets the link url if the whole control, including the images, should be a link.
        /// </summary>
        public string LinkUrl { get; set; }
        #endregion

        #region Events

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.RegisterClientScriptFile("jquery.imagebackflip.js", UriSupport.ResolveUrlBySettings(Styles.ScriptRoot + "jquery.imagebackflip.js"));

            // The first image is added before the second, and both are added only when set. The
            // script then sees them in that order, and a missing URL leaves fewer children.
            if (!string.IsNullOrEmpty(FirstImageUrl))
            {
                ImageContainer.Controls.Add(new System.Web.UI.WebControls.Image { ImageUrl = FirstImageUrl });
            }

            if (!string.IsNullOrEmpty(SecondImageUrl))
            {
                ImageContainer.Controls.Add(new System.Web.UI.WebControls.Image { ImageUrl = SecondImageUrl });
            }
        }

        #endregion
    }
}
