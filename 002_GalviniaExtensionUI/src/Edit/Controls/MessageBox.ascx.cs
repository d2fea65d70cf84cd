using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Galvinia.Extension.UI.Edit.Controls
{
    /// <summary>
    /// User control for displaying a message box
    /// </summary>
    public class MessageBox : System.Web.UI.UserControl
    {
        /// <summary>
        /// Translation keys are this prefix plus Title or Value.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/MessageBox/";

        protected HtmlGenericControl spnTitle;
        protected HtmlGenericControl spnValue;

        /// <summary>
        /// Message box title
        /// </summary>
        public string Title
        {
            // Reads and writes raw HTML, so callers supply markup-ready text.
            get { return spnTitle.InnerHtml; }
            set { spnTitle.InnerHtml = value; }
        }

        /// <summary>
        /// Message box inner HTML value
        /// </summary>
        public string Value
        {
            get { return spnValue.InnerHtml; }
            set { spnValue.InnerHtml = value; }
        }

        /// <summary>
        /// On page load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Runs on every load and fills in the translated defaults only where no text has been
            // set through the properties.
            UpdateUI();
        }

        /// <summary>
        /// Update UI
        /// </summary>
        private void UpdateUI()
        {
            if (String.IsNullOrEmpty(spnTitle.InnerHtml))
                spnTitle.InnerHtml = TranslateText("Title");
            if (String.IsNullOrEmpty(spnValue.InnerHtml))
                spnValue.InnerHtml = TranslateText("Value");
        }

        /// <summary>
        /// Translate message
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }


        /// <summary>
        /// Init
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Wires Page_Load before base.OnInit so the handler is in place before the Load event
            // fires.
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
    }
}
