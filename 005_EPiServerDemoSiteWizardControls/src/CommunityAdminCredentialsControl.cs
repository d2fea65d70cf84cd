using System;
using System.Windows.Forms;
using EPiServer.DemoSite.Wizard.Properties;
using EPiServer.Install.UI;

namespace EPiServer.DemoSite.Wizard.Controls
{
    /// <summary>
    /// UI logic for the tab in the wizard that gets the necessary information for 
    /// the administrator account.
    /// </summary>
    public partial class CommunityAdminCredentialsControl : UserControl
    {
        #region Fields

        /// <summary>
        /// The username of the administrator account.
        /// </summary>
        public string AdminUserName
        {
            get { return txtAdminUserName.Text; }
            set { txtAdminUserName.Text = value; }
        }

        /// <summary>
        /// The password of the administrator account.
        /// </summary>
        public string AdminUserPassword
        {
            get { return txtAdminUserPassword.Text; }
            set { txtAdminUserPassword.Text = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the tab and translates the UI.
        /// </summary>
        /// <param name="wizard">The related wizard</param>
        public CommunityAdminCredentialsControl(WizardBase wizard)
        {
            InitializeComponent();

            this.gbAdminAccount.Text = Resources.AdminAccountTitle;
            this.lblDatabaseUserName.Text = Resources.AdminAccountUserName + ":";
            this.lblDatabaseUserPassword.Text = Resources.AdminAccountPassword + ":";

            // ValidatingStep is raised for every wizard step, so the handler compares the current
            // page with this control before validating anything.
            wizard.ValidatingStep += Wizard_ValidatingStep;
        }

        #endregion

        /// <summary>
        /// Hooks the parent form's TextChanged so the form title keeps the Resources title format
        /// filled in with this assembly's version.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            // Handle change of the text form the wizard frame's TextChanged event.
            this.ParentForm.TextChanged += delegate
            {
                if (!this.ParentForm.Text.StartsWith(Resources.WizardFrameFormTitleFormat))
                {
                    this.ParentForm.Text = String.Format(Resources.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version);
                }
            };

            base.OnParentChanged(e);
        }

        #region Event handlers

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
                // Clears marks from an earlier attempt. Every check below runs, so all faulty
                // fields are marked at once, and e.Error stays true if any check fails.
                this.errorProvider.Clear();
                if (AdminUserName.Length < 1)
                {
                    e.Error = true;
                    errorProvider.SetError(this.txtAdminUserName, Resources.ValueRequired);
                }

                if (AdminUserPassword.Length < 1)
                {
                    e.Error = true;
                    errorProvider.SetError(this.txtAdminUserPassword, Resources.ValueRequired);
                }

                // Two empty boxes are equal and pass this check; an empty password is caught
                // above. The comparison is ordinal and case-sensitive.
                if (this.txtAdminUserPassword.Text != this.txtAdminUserPasswordValidate.Text)
                {
                    e.Error = true;
                    errorProvider.SetError(this.txtAdminUserPasswordValidate, Resources.PasswordNotSame);
                }
            }
        }
        #endregion
    }
}
