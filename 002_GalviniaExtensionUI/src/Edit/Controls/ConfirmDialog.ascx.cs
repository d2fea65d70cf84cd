/*
 * User control for a confirmation dialog with a title, a message, a confirmation checkbox, and OK
 * and Cancel buttons, all exposed to the host through properties. Load is wired up in OnInit. On
 * each load, UpdateUI fills whichever texts are still empty with translated defaults and sets the
 * icon.
 */
using System;
using Galvinia.ComponentArt.Web.UI;
using Galvinia.Extension.UI.WebControls;
using EPiServer;

namespace Galvinia.Extension.UI.Edit.Controls
{
    /// <summary>
    /// User control for displaying a message box
    /// </summary>
    public class ConfirmDialog : System.Web.UI.UserControl
    {
        /// <summary>
        /// Translation keys are this prefix plus a short name, for example
        /// Extension/UI/Edit/ExtensionEdit/ConfirmDialog/Title.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/ConfirmDialog/";

        #region References
        protected System.Web.UI.HtmlControls.HtmlGenericControl spnTitle;
        protected System.Web.UI.HtmlControls.HtmlGenericControl spnValue;
        protected System.Web.UI.WebControls.CheckBox chkPrompt;
        protected System.Web.UI.HtmlControls.HtmlImage imgIcon;
        protected ExtensionToolButton btnOK;
        protected ExtensionToolButton btnCancel;
        protected Dialog oDialog;
        #endregion


        #region Properties
        /// <summary>
        /// Exposes the button itself, so the host can attach handlers to it or change it.
        /// </summary>
        public ExtensionToolButton OKButton
        {
            get { return btnOK; }
        }

        public ExtensionToolButton CancelButton
        {
            get { return btnCancel; }
        }

        /// <summary>
        /// Title and Value read and write InnerHtml, so assigned markup is rendered as is.
        /// </summary>
        public string Title
        {
            get { return spnTitle.InnerHtml; }
            set { spnTitle.InnerHtml = value; }
        }

        public string Value
        {
            get { return spnValue.InnerHtml; }
            set { spnValue.InnerHtml = value; }
        }

        /// <summary>
        /// This text is the label shown next to the confirmation checkbox.
        /// </summary>
        public string ConfirmMessage
        {
            get
            {
                return chkPrompt.Text;
            }
            set
            {
                chkPrompt.Text = value;
            }
        }
        #endregion


        #region Event handler
        /// <summary>
        /// On page load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Runs on every load; text that the host assigned through the properties is kept,
            // the rest gets the translated defaults.
            UpdateUI();
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Update UI
        /// </summary>
        private void UpdateUI()
        {
            // Each default applies only when the current text is empty, so text the host sets
            // before Load takes precedence.
            if (String.IsNullOrEmpty(Title))
                spnTitle.InnerHtml = TranslateText("Title");
            if (String.IsNullOrEmpty(Value))
                spnValue.InnerHtml = TranslateText("Value");
            if (String.IsNullOrEmpty(ConfirmMessage))
                chkPrompt.Text = TranslateText("ConfirmMessage");
            // The icon is set on every load, replacing any earlier value.
            imgIcon.Src = UriSupport.ResolveUrlBySettings("~/Galvinia/Plugin/Extension/UI/Images/Dialog/error.png");
        }

        /// <summary>
        /// Translate message
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            // Prepends the dialog's prefix, so callers pass only the short key.
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        #endregion


        #region Override Methods
        /// <summary>
        /// Init
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // The Load handler is attached before base.OnInit runs.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }
        #endregion
    }
}
