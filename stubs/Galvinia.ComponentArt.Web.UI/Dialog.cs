// Stand-in for the bought UI control suite: the dialog, with only the members that the project calls.
//
// It renders a div holding its child controls, hidden and centred in the window. Client script shows
// and hides it through an object named by the dialog's ClientID: ClientID.Show() and ClientID.Close().
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Galvinia.ComponentArt.Web.UI
{
    /// <summary>
    /// A box over the page, hidden until client script shows it. Width and Height size it.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    public class Dialog : WebControl
    {
        private const string Script =
            "if(!window.GalviniaDialog){window.GalviniaDialog=function(id){this.id=id;};" +
            "GalviniaDialog.prototype.Show=function(){document.getElementById(this.id).style.display='block';};" +
            "GalviniaDialog.prototype.Close=function(){document.getElementById(this.id).style.display='none';};}";

        public Dialog() : base(HtmlTextWriterTag.Div)
        {
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "fixed");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Left, "50%");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Top, "50%");
            writer.AddStyleAttribute("transform", "translate(-50%,-50%)");
            writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, "1000");
            writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#fff");
            writer.AddStyleAttribute("border", "1px solid #888");
            base.AddAttributesToRender(writer);
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.Write(Script);
            writer.Write("window['{0}']=new GalviniaDialog('{0}');", ClientID);
            writer.RenderEndTag();
        }
    }
}
