/*
 * Turns a server text box into a TinyMCE editor. Page_Load adds the editor library include and a
 * mode-specific tinyMCE.init script. It then gives the text box the CSS class that the init
 * script's editor_selector matches, so each mode's init applies to every text area carrying its
 * class. Mode defaults to Simple, the enum's first member.
 */
using System;

namespace EPiServer.DemoSite.UserControls
{
    public partial class TinyMCE : UserControlBase
    {
        public string TinyMceID
        {
            get
            {
                return tinyMceTextArea.ClientID;
            }
        }

        public TextEditorMode Mode { get; set; }

        public enum TextEditorMode
        {
            Simple,
            Full
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string initKey = "TinyMCEInclude";
            string initScript = "<script type=\"text/javascript\" src=\"/Templates/DemoSite/Scripts/tiny_mce/tiny_mce.js\"></script>";

            // The library include is keyed, so several editors on one page emit it once. The
            // strings carry their own script tags because RegisterStartupScript is called without
            // adding tags.
            if (!Page.ClientScript.IsStartupScriptRegistered(initKey))
            {
                Page.ClientScript.RegisterStartupScript(GetType(), initKey, initScript);
            }

            // The init script is keyed per mode, so editors sharing a mode share one init call,
            // while Simple and Full editors each get their own.
            if (!Page.ClientScript.IsStartupScriptRegistered(GetInitKey()))
            {
                Page.ClientScript.RegisterStartupScript(GetType(), GetInitKey(), GetInitScript());    
            }

            tinyMceTextArea.CssClass = GetEditorClass();
        }

        /// <summary>
        /// Any value other than Full falls back to the Simple key; the class and script methods
        /// below use the same fallback.
        /// </summary>
        private string GetInitKey()
        {
            string simpleKey = "TinyMCESimple";
            string fullKey = "TinyMCEFull";

            switch (Mode)
            {
                case TextEditorMode.Simple:
                    return simpleKey;
                case TextEditorMode.Full:
                    return fullKey;
                default:
                    return simpleKey;
            }
        }

        private string GetEditorClass()
        {
            return GetEditorClass(this.Mode);
        }

        private string GetEditorClass(TextEditorMode mode)
        {
            string simpleKey = "SimpleTextEditor";
            string fullKey = "FullTextEditor";

            switch (mode)
            {
                case TextEditorMode.Simple:
                    return simpleKey;
                case TextEditorMode.Full:
                    return fullKey;
                default:
                    return simpleKey;
            }
        }

        /// <summary>
        /// Braces are doubled because the templates pass through string.Format, whose {0} takes the
        /// editor class, e.g. SimpleTextEditor. The Full template uses the advanced theme with a
        /// top toolbar, the listed plugins and two button rows, with relative_urls turned off.
        /// </summary>
        private string GetInitScript()
        {
            string simpleScript = @"<script language='javascript' type='text/javascript'>
                tinyMCE.init({{
                    mode : 'textareas',
                    theme : 'simple',
                    editor_selector : '{0}'
                }});
                </script>";

            string fullScript = 
                @"<script language='javascript' type='text/javascript'>
                tinyMCE.init({{
                    mode : 'textareas',
                    theme : 'advanced',
                    elements: 'absurls',
                    theme_advanced_toolbar_location : 'top',
                    relative_urls: false,
                    plugins : 'layer,table,advhr,advimage,emotions,iespell,inlinepopups,insertdatetime,media,contextmenu,paste,directionality,fullscreen,noneditable,visualchars,nonbreaking,xhtmlxtras,template,advlist',
                    theme_advanced_buttons1 : 'bold,italic,underline,strikethrough,separator,justifyleft,justifycenter,justifyright,justifyfull,separator,formatselect,separator,bullist,numlist,outdent,indent',
                    theme_advanced_buttons2 : 'undo,redo,separator,link,unlink,anchor,image,cleanup,code,separator,hr,removeformat,visualaid,separator,sub,sup,separator,charmap',
                    theme_advanced_buttons3 : '',
                    editor_selector : '{0}'
                }});
                </script>";

            switch (Mode)
            {
                case TextEditorMode.Simple:
                    return string.Format(simpleScript, GetEditorClass(TextEditorMode.Simple));
                case TextEditorMode.Full:
                    return string.Format(fullScript, GetEditorClass(TextEditorMode.Full));
                default:
                    return string.Format(simpleScript, GetEditorClass(TextEditorMode.Simple));
            }
        }
    }
}
