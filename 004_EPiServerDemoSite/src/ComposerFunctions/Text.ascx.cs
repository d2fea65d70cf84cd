/*
 * Shows a heading and a body from the function's settings, hiding each element whose setting is
 * missing or is not a non-empty string.
 */
using System;
using System.Web.UI.HtmlControls;
using Galvinia.Extension.Core;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class Text : BaseContentFunction
    {
        protected HtmlGenericControl Header;
        protected HtmlGenericControl Body;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A value that is not a string is treated like an empty one, so the header is hidden.
            if (ContentFunctionData.Property["Heading"] == null || string.IsNullOrEmpty(ContentFunctionData.Property["Heading"].Value as string))
            {
                Header.Visible = false;
            }

            if (ContentFunctionData.Property["MainBody"] == null || string.IsNullOrEmpty(ContentFunctionData.Property["MainBody"].Value as string))
            {
                Body.Visible = false;
            }
        }
    }
}
