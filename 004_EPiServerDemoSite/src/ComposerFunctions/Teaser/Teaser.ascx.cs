/*
 * Fills a teaser box with an image, a translated heading and a link from the function's settings,
 * and adds a theme class to its container. OnLoad registers the Teaser stylesheet in debug mode,
 * or the merged minified script and stylesheet otherwise, and then does its setup on the first
 * request only. Outside edit mode, the whole control is hidden when there is no image, no heading
 * and no real link. The theme comes from the function's TeaserTheme setting, or, when that is
 * empty, from the first entry of the TeaserTheme application setting.
 */
using System;
using System.Configuration;
using System.Web.UI.HtmlControls;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;

namespace EPiServer.DemoSite.ComposerFunctions.Teaser
{
    /// <summary>
    /// Controller class that controlls the markup used for displaying the picture and link of a Teaser
    /// </summary>
    public class Teaser : BaseContentFunction
    {
        /// <summary>
        /// Used both as the function setting name and as the appSettings key for themes.
        /// </summary>
        private const string TeaserConfigKey = "TeaserTheme";
        /// <summary>
        /// Placeholder link returned whenever no target page can be resolved; DisplayHeading treats
        /// it as no link.
        /// </summary>
        private const string EmptyLink = "#";

        protected HtmlGenericControl teaserArea;
        protected HtmlImage teaserImage;

        /// <summary>
        /// Gets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        protected string ImageUrl
        {
            get
            {
                PropertyData image = ContentFunctionData.Property["Image"];
                // An empty string when the setting is missing or its text is empty.
                return image != null && !String.IsNullOrEmpty(image.ToString()) ? image.ToString() : String.Empty;
            }
        }

        /// <summary>
        /// Gets the navigate URL.
        /// </summary>
        /// <value>The navigate URL.</value>
        protected string NavigateUrl
        {
            get
            {
                // A setting of any type other than PropertyPageReference makes the cast yield
                // null, and the result is "#".
                var link = ContentFunctionData.Property["Link"] as PropertyPageReference;
                if (link != null && !link.IsNull)
                {
                    PageReference pageReference = link.PageLink;
                    if (PageReference.IsNullOrEmpty(pageReference))
                    {
                        return EmptyLink;
                    }

                    // A missing page and a page the current user may not read both fall back to
                    // "#"; other exceptions propagate.
                    try
                    {
                        PageData page = DataFactory.Instance.GetPage(pageReference);
                        return page.LinkURL;
                    }
                    catch (PageNotFoundException)
                    {
                        return EmptyLink;
                    }
                    catch (AccessDeniedException)
                    {
                        return EmptyLink;
                    }
                }

                return EmptyLink;
            }

        }

        /// <summary>
        /// Gets the teaser heading.
        /// </summary>
        /// <value>The teaser heading.</value>
        protected string Heading
        {
            get
            {
                PropertyData heading = ContentFunctionData.Property["Heading"];
                if (heading != null && !String.IsNullOrEmpty(heading.ToString()))
                {
                    // The heading text is inserted into the translated "/book/bookroomnow" format,
                    // so the result holds more than the raw setting.
                    return String.Format(Translate("/book/bookroomnow"), heading);
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [display heading].
        /// </summary>
        /// <value><c>true</c> if [display heading]; otherwise, <c>false</c>.</value>
        protected bool DisplayHeading
        {
            get
            {
                // Each read of NavigateUrl loads the target page again, so this check may load it
                // twice.
                return !String.IsNullOrEmpty(Heading) || (!String.IsNullOrEmpty(NavigateUrl) && !NavigateUrl.Equals(EmptyLink));
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (MinifiedHelper.Instance.DEBUG_FLAG)
            {
                Page.RegisterCSSFile("ComposerFunctions.Teaser.Styles.Teaser.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/Teaser/Styles/Teaser.css"));
            }
            else
            {
                Page.RegisterStartupClientScriptFile("overlook.composerfunctions.merged.min.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/overlook.composerfunctions.merged.min.js"));
                Page.RegisterCSSFile("overlook.composerfunctions.merged.min.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/overlook.composerfunctions.merged.min.css"));
            }
            // The image, alt text and theme class are set only on the first request.
            if (IsPostBack)
            {
                return;
            }

            // In edit mode an empty teaser still renders, whereas outside edit mode it is hidden.
            if (string.IsNullOrEmpty(ImageUrl) && !DisplayHeading && !IsEditMode)
            {
                Visible = false;
                return;       
            }

            if (string.IsNullOrEmpty(ImageUrl))
            {
                teaserImage.Visible = false;
            }
            else
            {
                teaserImage.Src = ImageUrl;
                // The alt text is the formatted heading, which is empty when no heading is set.
                teaserImage.Alt = Heading;
            }

            var themeProperty = ContentFunctionData.Property[TeaserConfigKey];
            if (themeProperty != null && !string.IsNullOrEmpty(themeProperty.ToString()))
            {
                // A theme set on the function is appended to the existing class, and the
                // configured default is then skipped.
                teaserArea.Attributes["class"] += string.Format(" {0}", themeProperty);
                return;
            }

            if (ConfigurationManager.AppSettings[TeaserConfigKey] != null)
            {
                // Expects entries separated by '|', each made of two parts separated by ';' with
                // the class name second. For "Blue;teaser-blue|Red;teaser-red", the class "
                // teaser-blue" is appended.
                var themes = ConfigurationManager.AppSettings[TeaserConfigKey].Split('|');
                if (themes.Length > 0)
                {
                    var defaultTheme = themes[0].Split(';');
                    // A first entry that does not split into exactly two parts adds no class.
                    if (defaultTheme.Length == 2)
                    {
                        teaserArea.Attributes["class"] += string.Format(" {0}", defaultTheme[1]);
                    }
                }
            }
        }
    }
}
