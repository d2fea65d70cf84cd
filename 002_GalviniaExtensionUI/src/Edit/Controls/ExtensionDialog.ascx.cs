/*
 * Code-behind for a dialog control whose inner frame points at a blank page and whose title and
 * checkbox are bound on the first request only. Title text comes from translation keys under a
 * fixed prefix, so TranslateText("Edit") looks up that prefix followed by Edit.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer;

namespace Galvinia.Extension.UI.Edit.Controls
{
    public class ExtensionDialog : UserControl
    {
        protected CheckBox chkSaveAsGlobalFunction;
        protected Galvinia.ComponentArt.Web.UI.Dialog oDialog;
        protected HtmlGenericControl ExtensionDialogInnerFrame;
        protected HtmlGenericControl SpanTitle;

        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/PropertiesDialog/";

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // This is set in PreRender, so the source is written on postbacks as well and
            // overrides any earlier value from the same request.
            this.ExtensionDialogInnerFrame.Attributes["src"] = UriSupport.ResolveUrlBySettings("~/galvinia/plugin/extension/ui/blank.htm");
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                this.chkSaveAsGlobalFunction.DataBind();
                this.SpanTitle.InnerHtml = TranslateText("Edit");
            }
        }
        
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
    }
}
