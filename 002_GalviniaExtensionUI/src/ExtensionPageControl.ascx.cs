/*
 * A user control that shows an extension page in an iframe and carries two strings, the property
 * value and a dirty flag, in hidden fields. On the first request each string comes from view
 * state. On postback each is read straight from the posted form field, so values changed by client
 * script are picked up. Init registers client handlers for page load and document clicks.
 * PreRender points the frame at ExtensionPageUrl and writes the property value into its hidden
 * field.
 */
using System;
using System.Web.UI.WebControls;
using EPiServer.ClientScript;
using EPiServer.UI.WebControls;
using EPiServer.ClientScript.Events;

namespace Galvinia.Extension.UI
{
    public class ExtensionPageControl : System.Web.UI.UserControl
    {
        protected SystemIFrame ExtensionPageFrame;
        protected HiddenField ExtensionPagePropertyValueTransporter;
        protected HiddenField ExtensionPageDirty;

        private string _ExtensionPageUrl = string.Empty;

        /// <summary>
        /// The setter writes view state and also the hidden field when it exists. The getter reads
        /// the posted field on postback, which is null if the field was not posted, and otherwise
        /// returns the stored value or an empty string.
        /// </summary>
        public string IsPageDirty
        {
            get
            {
                if (IsPostBack)
                    return Page.Request[ExtensionPageDirty.UniqueID];
                return (string)ViewState["IsPageDirty"] ?? string.Empty;
            }
            set
            {                
                ViewState["IsPageDirty"] = value;
                if (ExtensionPageDirty != null)
                {
                    ExtensionPageDirty.Value = value;
                }
            }
        }

        public string PropertyValue
        {
            get
            {
                if (IsPostBack)
                    return Page.Request[ExtensionPagePropertyValueTransporter.UniqueID];

                return (string)ViewState["ExtensionPropertyValue"] ?? string.Empty;
            }
            set
            {
                ViewState["ExtensionPropertyValue"] = value;
                if (ExtensionPagePropertyValueTransporter != null)
                {
                    ExtensionPagePropertyValueTransporter.Value = value;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // The handler is attached before base.OnInit raises Init, so it runs during this same
            // Init.
            Init += new EventHandler(ExtensionPageControl_Init);
            base.OnInit(e);

        }

        protected void ExtensionPageControl_Init(object sender, EventArgs e)
        {
            // Both scripts check that ExtensionPageFrameHelper and the member they call exist, so
            // on a page without that helper a load or click does nothing.
            var customEvent = new CustomEvent(EventType.OnLoad, "function(event){if(typeof(ExtensionPageFrameHelper)!='undefined'&&ExtensionPageFrameHelper.OnLoad)ExtensionPageFrameHelper.OnLoad(event);}");
            ScriptManager.Current.AddEventListener(Page, customEvent);

            ScriptManager.Current.AddEventListener("document", EventType.OnClick, "function(event){if(typeof(ExtensionPageFrameHelper)!='undefined'&&ExtensionPageFrameHelper.SetTrigger){ExtensionPageFrameHelper.SetTrigger(event);}}");
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            ExtensionPageFrame.SourceFile = ExtensionPageUrl;
            // On postback PropertyValue returns the posted field, so writing it here puts the
            // value the client sent back into the rendered hidden field.
            ExtensionPagePropertyValueTransporter.Value = PropertyValue;
        }

        public string ExtensionPageFrameClientId
        {
            get
            {
                return ExtensionPageFrame.ClientID;
            }
        }

        public string ExtensionPageUrl
        {
            get
            {
                return _ExtensionPageUrl;
            }
            set
            {
                _ExtensionPageUrl = value;
            }
        }
    }
}
