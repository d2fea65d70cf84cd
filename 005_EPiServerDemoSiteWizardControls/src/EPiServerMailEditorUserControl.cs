/*
 * Collects SMTP server, authentication and sender settings for one wizard step and exposes them as
 * read-only string properties over its text boxes. The constructor subscribes to the wizard's
 * ValidatingStep event, and when this control is the current page the handler checks the fields
 * and flags errors through the ErrorProvider. Radio-button handlers enable the account and
 * password fields only when an authentication mode other than None is checked, and they record the
 * chosen mode in _smtpServerAuthMode.
 */
using System;
using System.Windows.Forms;
using EPiServer.DemoSite.Wizard.Properties;
using System.Text.RegularExpressions;

using EPiServer.Install.UI;

namespace EPiServer.DemoSite.Wizard.Controls
{
    public partial class EPiServerMailEditorUserControl : UserControl
    {
        /// <summary>
        /// Text name of the chosen authentication mode: "None", "AuthLogin" or "CramMD5". It starts
        /// as "None" to match the None radio button, which the designer checks by default.
        /// </summary>
        private string _smtpServerAuthMode;
        
        public string SmtpServerAddress
        {
            get { return this.MailServerAddressTextBox.Text; }
        }

        public string SmtpServerPort
        {
            get { return this.MailServerPortTextBox.Text; }
        }

        public string SmtpServerAuthMode
        {
            get { return this._smtpServerAuthMode; }
        }

        public string SmtpAccount
        {
            get { return this.MailServerAccountTextBox.Text; }
        }

        public string SmtpPassword
        {
            get { return this.MailServerPasswordTextBox.Text; }
        }

        public string WebSiteUrl
        {
            get { return this.WebSiteUrlTextBox.Text; }
        }

        public string MailFromAddress
        {
            get { return this.EditorFromAddressTextBox.Text; }
        }

        public string DefaultFromAddress
        {
            get { return this.MailingFromEmailTextBox.Text; }
        }

        public string DefaultFromName
        {
            get { return this.MailingFromNameTextBox.Text; }
        }

        public EPiServerMailEditorUserControl(WizardBase wizard)
        {
            InitializeComponent();
            // The handler runs for every wizard step, but it does nothing unless this control is
            // the current page.
            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
            _smtpServerAuthMode = "None";
        }

        private void MailServerAuthLoginRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both when a button becomes checked and when it becomes
            // unchecked, so the enabled state is recomputed from the None button each time.
            SetAccountFieldsEnabledState();
            if (MailServerAuthLoginRadioButton.Enabled)
                _smtpServerAuthMode = "AuthLogin";
        }

        private void MailServerCramMD5Button_CheckedChanged(object sender, EventArgs e)
        {
            SetAccountFieldsEnabledState();
            if (MailServerCramMD5Button.Enabled)
                _smtpServerAuthMode = "CramMD5";
        }

        private void MailServerNoneRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetAccountFieldsEnabledState();
            if (MailServerNoneRadioButton.Enabled)
                _smtpServerAuthMode = "None";
        }

        /// <summary>
        /// These handlers are wired in InitializeComponent but have no body. Removing one also
        /// means removing its hookup there.
        /// </summary>
        private void MailServerAddressTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailServerAccountLabel_Click(object sender, EventArgs e)
        {

        }

        private void SmtpUserControl_Load(object sender, EventArgs e)
        {

        }

        private void InstallerLoginGroupBox_Enter(object sender, EventArgs e)
        {

        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void EditorFromAddressTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailingFromEmailTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void WebSiteUrlTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void MailingFromNameTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void SetAccountFieldsEnabledState()
        {
            // The account and password controls are enabled exactly when None is not checked.
            this.MailServerAccountLabel.Enabled = !MailServerNoneRadioButton.Checked;
            this.MailServerAccountTextBox.Enabled = !MailServerNoneRadioButton.Checked;
            this.MailServerPasswordLabel.Enabled = !MailServerNoneRadioButton.Checked;
            this.MailServerPasswordTextBox.Enabled = !MailServerNoneRadioButton.Checked;
        }

        /// <summary>
        /// Validates the tab's input. If any of the required fields does not have
        /// valid content, the error flag of the event is set to true, and an error
        /// message is shown next to the field that does not have valid content.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this == e.CurrentPage)
            {
                // Clearing first keeps errors from an earlier attempt from lingering after the
                // user corrects a field.
                ErrorProvider.Clear();

                if (MailServerAddressTextBox.Text.Length < 1)
                {
                    ErrorProvider.SetError(MailServerAddressTextBox, Resources.ValueRequired);
                    e.Error = true;
                }
                // The pattern accepts dot-separated labels of word characters and hyphens, with an
                // optional trailing dot, such as "mail.host-1.org". An empty address fails here
                // too. SetError then replaces the ValueRequired text, so the InvalidMailServer
                // message is the one shown. The literal "smtp.example.com" is rejected explicitly.
                if (!Regex.IsMatch(MailServerAddressTextBox.Text, @"^((?:[\w\-]+\.)*[\w\-]+\.?)$") || MailServerAddressTextBox.Text.Equals("smtp.example.com"))
                {
                    ErrorProvider.SetError(MailServerAddressTextBox, Resources.InvalidMailServer);
                    e.Error = true;
                }
                if (MailServerPortTextBox.Text.Length < 1)
                {
                    ErrorProvider.SetError(MailServerPortTextBox, Resources.ValueRequired);
                    e.Error = true;
                }
                int portNumber;
                // Accepts 0 through 65535: "25" passes, while "70000" or "abc" fails. Empty text
                // fails TryParse, so this message replaces the ValueRequired one set above.
                if ((!int.TryParse(MailServerPortTextBox.Text, out portNumber)) || portNumber < 0 || portNumber > 65535)
                {
                    ErrorProvider.SetError(MailServerPortTextBox, string.Format(Resources.ValueIsNotAValidPortNumber, MailServerPortTextBox.Text));
                    e.Error = true;
                }

                // Only the presence of the site URL is checked; its format is not.
                if (WebSiteUrlTextBox.Text.Length < 1)
                {
                    ErrorProvider.SetError(WebSiteUrlTextBox, Resources.ValueRequired);
                    e.Error = true;
                }
                if (!Regex.IsMatch(EditorFromAddressTextBox.Text, @"^[^@\s]+@((?:[\w\-]+\.)*[\w\-]+\.?)$"))
                {
                    ErrorProvider.SetError(EditorFromAddressTextBox, Resources.InvalidEmailAddress);
                    e.Error = true;
                }
                if (!Regex.IsMatch(MailingFromEmailTextBox.Text, @"^[^@\s]+@((?:[\w\-]+\.)*[\w\-]+\.?)$"))
                {
                    ErrorProvider.SetError(MailingFromEmailTextBox, Resources.InvalidEmailAddress);
                    e.Error = true;
                }
            }
        }
    }
}
