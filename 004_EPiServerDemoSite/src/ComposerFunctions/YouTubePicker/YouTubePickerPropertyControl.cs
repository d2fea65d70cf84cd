/*
 * Edit control for the YouTube picker property. CreateEditControls registers the picker's script
 * and stylesheet and loads the picker user control. ApplyChanges later copies the selected URL
 * from that control back into the property. ApplyChanges depends on CreateEditControls having run
 * first, since it reads the control kept in _pageSelectPropertyLayoutControl.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EPiServer.DemoSite.Extensions;
using EPiServer.Web;
using EPiServer.Web.PropertyControls;

namespace EPiServer.DemoSite.ComposerFunctions.YouTubePicker
{
    public class YouTubePickerPropertyControl : PropertyStringControl
    {
        private Control _pageSelectPropertyLayoutControl;

        public override void CreateEditControls()
        {
            Page.RegisterClientScriptFile("jquery.youtubepicker.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/YouTubePicker/jquery.youtubepicker.js"));
            Page.RegisterCSSFile("ComposerFunctions.YouTubePicker.Styles.YouTubePicker.css", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/YouTubePicker/Styles/YouTubePicker.css"));
            _pageSelectPropertyLayoutControl = Page.LoadControl(UriSupport.ResolveUrlBySettings("/Templates/DemoSite/ComposerFunctions/YouTubePicker/YouTubePickerPropertyControl.ascx"));
            Controls.Add(_pageSelectPropertyLayoutControl);
        }

        public override void ApplyChanges()
        {
            // If the loaded control has no text input with this id, nothing is saved and the
            // property keeps its previous value.
            HtmlInputText textbox = _pageSelectPropertyLayoutControl.FindControl("youtubePickerSelectedUrl") as HtmlInputText;
            if (textbox != null)
            {
                SetValue(textbox.Value);
            }
        }
    }
}
