/*
 * Exposes the trimmed value of the SeparatorCssClass property as a protected string and registers
 * the site's main stylesheet on load.
 */
using System;
using System.Web;
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class HorizontalLine : BaseContentFunction
    {
        private const string classProperty = "SeparatorCssClass";

        protected string SeparatorCssClass
        {
            get
            {
                // ContentFunctionData is read without a null check, so it must be set before this
                // getter runs. A missing or empty value gives an empty string; "  sep " becomes
                // "sep".
                var property = ContentFunctionData.Property[classProperty];
                if (property != null && !string.IsNullOrEmpty(property.ToString()))
                {
                    return property.ToString().Trim();
                }
                return string.Empty;
            }
        }

        #region PageEvents
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after base.OnLoad and registers main.css under that key with a URL resolved
            // through site settings.
            Page.RegisterCSSFile("main.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Styles/main.css"));
        }
        #endregion        
    }
}
