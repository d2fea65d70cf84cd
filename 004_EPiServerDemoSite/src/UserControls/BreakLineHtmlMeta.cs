using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace EPiServer.DemoSite.UserControls
{
    // This helper class is handling outputing <meta> string with a line break. The default output does not contain
    // line break in between several <meta> elements
    public class BreakLineHtmlMeta: HtmlMeta
    {
        /// <summary>
        /// A line break is written before each meta tag, so several tags render on separate lines.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine();
            base.Render(writer);
        }
    }
}
