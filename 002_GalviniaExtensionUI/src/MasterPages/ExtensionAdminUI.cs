/*
 * Admin master page that checks the license on every load. If LicenseControl.Test reports an error
 * message and the page has a system prefix control, the message is shown there with error styling.
 * HandleError logs the exception from an asynchronous postback error, using the exception's
 * message as the log text.
 */
using System;
using System.Web.UI;
using EPiServer.UI.Admin.MasterPages;
using Galvinia.Extension.Common;
using Galvinia.Extension.License;

namespace Galvinia.Extension.UI.MasterPages
{
    public class ExtensionAdminUI : EPiServerUI
    {
        /// <summary>
        /// DefaultLogger
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(ExtensionUI));
     
        #region Events
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"></see> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string errorMessage = string.Empty;
            // The error message comes back through the out parameter; an empty result means
            // nothing is shown.
            LicenseControl.Test(out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage) && this.SystemPrefixControl != null)
            {
                this.SystemPrefixControl.Visible = true;
                this.SystemPrefixControl.Message = errorMessage;
                this.SystemPrefixControl.MessageStyle = EPiServer.UI.WebControls.SystemPrefix.MessageType.Error;
            }
        }

        protected void HandleError(object sender, AsyncPostBackErrorEventArgs e)
        {
            // Only logs the error; the event arguments are left unchanged.
            logger.Error(e.Exception.Message, e.Exception);
        }
        #endregion
    }
}
