/*
 * Embeds a YouTube video from the function's YouTubeLink setting, sized by the Width and Height
 * settings or by defaults of 425 by 350. The placeholder holding the player is shown only when the
 * link can be turned into an embeddable address.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;
using EPiServer.Core;

namespace EPiServer.DemoSite.ComposerFunctions.YouTubePicker
{
    public class YouTube : BaseContentFunction
    {
        protected PlaceHolder placeHolder;

        /// <summary>
        /// Accepts only strings that contain "youtube". A "/watch?v=" link is rewritten to the
        /// "/v/" form, so youtube.com/watch?v=abc becomes youtube.com/v/abc. A link already in
        /// "/v/" form is kept, and anything else gives null.
        /// </summary>
        protected string YouTubeLink
        {
            get
            {
                PropertyData property = ContentFunctionData.Property.Get("YouTubeLink");
                if (property != null && property.Value != null)
                {
                    string url = property.Value as string;
                    if (url != null && url.Contains("youtube"))
                    {
                        if (url.Contains("/watch?v="))
                        {
                            url = url.Replace("/watch?v=", "/v/");
                            return url;
                        }
                        else if (url.Contains("/v/"))
                        {
                            return url;
                        }
                    }
                }
                return null;
            }
        }
        protected int Width
        {
            get
            {
                if (ContentFunctionData.Property.Get("Width") != null && ContentFunctionData.Property.Get("Width").Value != null)
                {
                    // The stored value must be an int; any other type makes the cast throw.
                    return (int)ContentFunctionData.Property.Get("Width").Value;
                }
                return 425;
            }
        }
        protected int Height
        {
            get
            {
                if (ContentFunctionData.Property.Get("Height") != null && ContentFunctionData.Property.Get("Height").Value != null)
                {
                    return (int)ContentFunctionData.Property.Get("Height").Value;
                }
                return 350;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // An unusable link hides the player instead of embedding an empty address.
            placeHolder.Visible = !string.IsNullOrEmpty(YouTubeLink);
        }
    }
}
