/*
 * Confirmation dialog whose title, value and message texts live in three span elements and whose
 * checkbox result is remembered in ViewState. On every load, any of the three texts that is still
 * empty is filled from translations under the ConfirmDialog key prefix. Clicking OK stores the
 * checkbox state in Status. Once Status is true, OnShowClientClick returns an empty script, so a
 * button that uses it no longer opens the dialog and its click goes straight through. Otherwise it
 * returns a call to the client-side "<ClientID>_Wrapper.ShowDialog", whose result decides whether
 * the click continues.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Galvinia.Extension.Common;
using EPiServer.Web;

namespace Galvinia.Extension.UI.Admin.Controls
{
    public class ConfirmDialog : System.Web.UI.UserControl
    {
        #region Localization
        static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionManager/ConfirmDialog/";
        #endregion

        #region Controls

        protected HtmlGenericControl spnTitle;
        protected HtmlGenericControl spnValue;
        protected HtmlGenericControl spnMessage;
        protected HtmlInputCheckBox chkPrompt;
        protected Button btnOK;
        protected Button btnCancel;
        protected Galvinia.ComponentArt.Web.UI.Dialog oDialog;

        #endregion
        
        private Button showButton;

        #region Properties

        public Button OKButton
        {
            get { return btnOK; }
        }

        public Button CancelButton
        {
            get { return btnCancel; }
        }

        public Button ShowButton
        {
            get { return showButton; }
            set { showButton = value; }
        }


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

        public string ConfirmMessage
        {
            get { return spnMessage.InnerHtml; }
            set { spnMessage.InnerHtml = value; }
        }

        public string OnShowClientClick
        {
            get { return GetOnShowClientClick(); }

        }

        /// <summary>
        /// Stored as a bool but read back through string conversion and TryParse, so a missing
        /// entry becomes an empty string that fails to parse and yields false.
        /// </summary>
        public bool Status
        {
            get
            {
                bool status = false;
                bool.TryParse(Convert.ToString(ViewState["Galvinia::ExtensionManager::ConfirmDialog::Status"]), out status);

                return status;
            }
            set { ViewState["Galvinia::ExtensionManager::ConfirmDialog::Status"] = value; }
        }
        #endregion

        #region Eventhandlers
        protected void Page_Load(object sender, EventArgs e)
        {
                // Runs on every load; texts that the host set through Title, Value or
                // ConfirmMessage are kept, the others get the translated defaults.
                UpdateUI();
        }

        protected void btnOK_Click(object sender, EventArgs e)
        {
            // The checkbox value, not the OK click itself, sets Status, so confirming with the box
            // unchecked keeps the dialog appearing.
            Status = chkPrompt.Checked;
        }

        #endregion

        #region Methods

        private void UpdateUI()
        {
            if (String.IsNullOrEmpty(Title))
                spnTitle.InnerHtml = TranslateText("Title");
            if (String.IsNullOrEmpty(Value))
                spnValue.InnerHtml = TranslateText("Value");
            if (String.IsNullOrEmpty(ConfirmMessage))
                spnMessage.InnerHtml= TranslateText("ConfirmMessage");
        }

        private string GetOnShowClientClick()
        {
            if (Status == true) 
            {
                return "";
            }
            
            // The ClientID prefix ties the call to this instance's client wrapper, so several
            // dialogs on one page don't clash.
            return "return " + this.ClientID + "_Wrapper.ShowDialog();";
        }

        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        #endregion

        #region Webform Designer generated code
        /// <summary>
        /// Wires Page_Load and the OK click handler before base.OnInit, so both handlers are
        /// attached in time for this request's Load and postback events.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        }
        #endregion


    }
}
