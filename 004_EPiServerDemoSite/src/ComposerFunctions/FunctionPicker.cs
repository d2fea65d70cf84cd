/*
 * During init, and only in edit mode, reads the FunctionPicker property of the function's data and
 * shows a message: its warning when it has one, otherwise its tooltip as information.
 * HandleEditMessage runs after base.OnInit, so IsEditMode and ContentFunctionData are read once
 * the base initialization is done.
 */
using System;
using Galvinia.Extension.Core;
using Galvinia.Extension.SpecializedProperties;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class FunctionPicker : BaseContentFunction
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            HandleEditMessage();
        }

        private void HandleEditMessage()
        {
            // Outside edit mode, or with no data or property collection, it returns before any
            // message is set.
            if (!IsEditMode || ContentFunctionData == null || ContentFunctionData.Property==null) return;
            var functionPickerProperty = (ContentFunctionData.Property["FunctionPicker"] as FunctionPickerProperty);
            // A missing entry, or one of another property type, also yields no message.
            if (functionPickerProperty == null) return;
            ExtensionGeneric.MessageType messageType;
            var messageText = string.Empty;
            if (functionPickerProperty.HasWarning)
            {
                messageType = ExtensionGeneric.MessageType.Warning;
                // messageText is still empty here, so the message is just the warning wrapped in a
                // div.
                messageText = messageText+"<div>" + functionPickerProperty.EditWarning() + "</div>";
            }
            else
            {
                messageText = functionPickerProperty.EditToolTip();
                messageType = ExtensionGeneric.MessageType.Information;
            }
            SetMessage(messageText, messageType);
        }
    }
}
