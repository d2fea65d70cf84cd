namespace Galvinia.Extension.UI.Edit
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Galvinia.Extension.Common;
    using static Galvinia.Extension.Common.GlobalSettings;
    using Galvinia.Extension.Controllers;
    using Galvinia.Extension.Core;
    using EPiServer.Configuration;
    using EPiServer.Core;

    /// <summary>
    /// Edit page for editing global functions
    /// </summary>
    public partial class EditGlobalFunction : ExtensionBaseTemplate
    {
        private ContentFunctionData _globalFunction;
        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/GlobalFunctionPropertyEditor/";

        /// <summary>
        /// Initializes the page before it loads
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnInit(EventArgs e)
        {
            // Non-admins get the no-access message and return before base initialisation and
            // before the area handler is attached, so no function is loaded.
            if (DefaultAccessManager.IsExtensionAdmin() == false)
            {
                SetSystemMessage(TranslateText("NoAccess"));
                this.linkContainer.Visible = true;
                this.actionLinks.Visible = false;
                return;
            }

            // The handler is attached before base.OnInit so it is in place when the content areas
            // load during initialisation.
            this.CurrentExtensionPageHandler.LoadContentArea += this.CurrentExtensionPageHandler_LoadContentArea;

            base.OnInit(e);

            // Disable MainArea in editpage (we just want to show the specified function!)
            RuleContentAreaCollection settings = RuleContentAreaManager.XMLRuleContentAreaList();
            // Removing the MainArea rule for this page type keeps the page's own MainArea content
            // from showing; only the injected global function is shown there.
            settings.RemoveRuleContentArea(this.CurrentPage.PageTypeID, "MainArea");

            if (!string.IsNullOrEmpty(Request.QueryString["issaved"]))
            {
                SetSystemMessage(TranslateText("GlobalFunctionSaved"));
                linkContainer.Visible = true;
            }
        }

        /// <summary>
        /// Handles loading area, and injects global function in the MainArea
        /// </summary>
        /// <param name="sender">Current instance</param>
        /// <param name="e">Event arguments</param>
        private void CurrentExtensionPageHandler_LoadContentArea(object sender, ExtensionPageEventArgs e)
        {
            var globalFunction = LoadGlobalFunctionForEditing;
            // The area ID is compared case-insensitively against MAINAREA; other areas are left
            // untouched.
            if (e.ContentArea.ID.ToUpper().Equals("MAINAREA") && globalFunction != null)
            {
                e.ContentAreaData.ContentFunctions.Add(globalFunction);
                Page.Title = string.Format("{0} \"{1}\"", TranslateText("Editing"), globalFunction.GlobalFunction.Name);
            }
        }

        /// <summary>
        /// Translates a text, based upon the key and the setting in web.config
        /// </summary>
        /// <param name="key">Key in lang file to translate</param>
        /// <returns>Translated text</returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// Gets the Global template function that are going to be edited (uses querystring pid and wid for page- and widgetid)
        /// </summary>
        private ContentFunctionData LoadGlobalFunctionForEditing
        {
            get
            {
                // The loaded function is cached in the field, so the query string is read and the
                // script block registered once per request.
                if (_globalFunction == null)
                {
                    string pageIdStr = System.Web.HttpContext.Current.Request.QueryString["pid"];
                    string widgetIdStr = System.Web.HttpContext.Current.Request.QueryString["wid"];

                    if (!string.IsNullOrEmpty(pageIdStr) && !string.IsNullOrEmpty(widgetIdStr))
                    {
                        int pageId = -1;
                        int widgetId = 0;

                        // An unparsable pid or wid leaves it at 0 because TryParse sets it on
                        // failure, so the check below lets it through as 0.
                        int.TryParse(pageIdStr, out pageId);
                        int.TryParse(widgetIdStr, out widgetId);

                        if (widgetId >= 0 && pageId >= 0)
                        {
                            // The IDs are also exposed to client script and stored in hidden
                            // fields so they come back on postback.
                            ClientScript.RegisterClientScriptBlock(typeof(EditGlobalFunction), "EditGlobal", "var ExGlobalFunctionEditing = " + pageId.ToString() + ";var ExGlobalFunctionEditingWid = " + widgetId.ToString() + ";", true);

                            ContentFunctionData data = ContentFunctionData.LoadGlobalFunction(
                                new ContentFunctionReference(pageId),
                                Guid.Empty
                                );

                            _globalFunction = data;
                            fid.Value = pageId.ToString(CultureInfo.InvariantCulture);
                            fwid.Value = widgetId.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }

                return _globalFunction;
            }
        }

        /// <summary>
        /// Gets url to EditGlobalFunction for specified function
        /// </summary>
        /// <returns>Url to edit intance with query strings that will read global function</returns>
        protected string GetEditGlobalUrl()
        {
            string pageId = System.Web.HttpContext.Current.Request.QueryString["pid"];
            string widgetId = System.Web.HttpContext.Current.Request.QueryString["wid"];
            string url = string.Empty;
            
            if (!string.IsNullOrEmpty(pageId) && !string.IsNullOrEmpty(widgetId))
            {
                int globalFunctionId = -1;
                int globalFunctionWidgetId = 0;

                int.TryParse(pageId, out globalFunctionId);
                int.TryParse(widgetId, out globalFunctionWidgetId);

                url = GlobalFunctionManager.GetGlobalBlockEditUrl(globalFunctionId, globalFunctionWidgetId);
            }

            return url;
        }

        /// <summary>
        /// Clears the system message
        /// </summary>
        protected void ClearSystemMessage()
        {
            messageContainer.InnerHtml = string.Empty;
            messageContainer.Attributes.Remove("class");
            messageContainer.Visible = false;
        }

        /// <summary>
        /// Sets a system message that will be rendered.
        /// </summary>
        /// <param name="message">Message to be shown</param>
        protected void SetSystemMessage(string message)
        {
            // The message is HTML-encoded before going into InnerHtml.
            messageContainer.InnerHtml = message.ToHtmlEncoded();
            messageContainer.Attributes.Remove("class");
            messageContainer.Attributes.Add("class", "Ext3-systemMessage");
            messageContainer.Visible = true;
        }
    }
}
