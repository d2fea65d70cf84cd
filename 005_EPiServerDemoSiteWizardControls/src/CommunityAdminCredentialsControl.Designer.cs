namespace EPiServer.DemoSite.Wizard.Controls
{
    partial class CommunityAdminCredentialsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gbAdminAccount = new System.Windows.Forms.GroupBox();
            this.lblDatabaseUserPasswordValidate = new System.Windows.Forms.Label();
            this.txtAdminUserPasswordValidate = new System.Windows.Forms.TextBox();
            this.lblDatabaseUserName = new System.Windows.Forms.Label();
            this.lblDatabaseUserPassword = new System.Windows.Forms.Label();
            this.txtAdminUserName = new System.Windows.Forms.TextBox();
            this.txtAdminUserPassword = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.gbAdminAccount.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // gbAdminAccount
            // 
            this.gbAdminAccount.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAdminAccount.Controls.Add(this.lblDatabaseUserPasswordValidate);
            this.gbAdminAccount.Controls.Add(this.txtAdminUserPasswordValidate);
            this.gbAdminAccount.Controls.Add(this.lblDatabaseUserName);
            this.gbAdminAccount.Controls.Add(this.lblDatabaseUserPassword);
            this.gbAdminAccount.Controls.Add(this.txtAdminUserName);
            this.gbAdminAccount.Controls.Add(this.txtAdminUserPassword);
            this.gbAdminAccount.Location = new System.Drawing.Point(3, 3);
            this.gbAdminAccount.Name = "gbAdminAccount";
            this.gbAdminAccount.Size = new System.Drawing.Size(432, 135);
            this.gbAdminAccount.TabIndex = 6;
            this.gbAdminAccount.TabStop = false;
            // 
            // lblDatabaseUserPasswordValidate
            // 
            this.lblDatabaseUserPasswordValidate.AutoSize = true;
            this.lblDatabaseUserPasswordValidate.Location = new System.Drawing.Point(20, 86);
            this.lblDatabaseUserPasswordValidate.Name = "lblDatabaseUserPasswordValidate";
            this.lblDatabaseUserPasswordValidate.Size = new System.Drawing.Size(84, 13);
            this.lblDatabaseUserPasswordValidate.TabIndex = 5;
            this.lblDatabaseUserPasswordValidate.Text = "Verify password:";
            // 
            // txtAdminUserPasswordValidate
            // 
            this.txtAdminUserPasswordValidate.Location = new System.Drawing.Point(226, 83);
            this.txtAdminUserPasswordValidate.Name = "txtAdminUserPasswordValidate";
            this.txtAdminUserPasswordValidate.PasswordChar = '*';
            this.txtAdminUserPasswordValidate.Size = new System.Drawing.Size(178, 20);
            this.txtAdminUserPasswordValidate.TabIndex = 4;
            // 
            // lblDatabaseUserName
            // 
            this.lblDatabaseUserName.AutoSize = true;
            this.lblDatabaseUserName.Location = new System.Drawing.Point(20, 34);
            this.lblDatabaseUserName.Name = "lblDatabaseUserName";
            this.lblDatabaseUserName.Size = new System.Drawing.Size(166, 13);
            this.lblDatabaseUserName.TabIndex = 1;
            this.lblDatabaseUserName.Text = "Administration account username:";
            // 
            // lblDatabaseUserPassword
            // 
            this.lblDatabaseUserPassword.AutoSize = true;
            this.lblDatabaseUserPassword.Location = new System.Drawing.Point(20, 60);
            this.lblDatabaseUserPassword.Name = "lblDatabaseUserPassword";
            this.lblDatabaseUserPassword.Size = new System.Drawing.Size(165, 13);
            this.lblDatabaseUserPassword.TabIndex = 3;
            this.lblDatabaseUserPassword.Text = "Administration account password:";
            // 
            // txtAdminUserName
            // 
            this.txtAdminUserName.Location = new System.Drawing.Point(226, 31);
            this.txtAdminUserName.Name = "txtAdminUserName";
            this.txtAdminUserName.Size = new System.Drawing.Size(178, 20);
            this.txtAdminUserName.TabIndex = 0;
            // 
            // txtAdminUserPassword
            // 
            this.txtAdminUserPassword.Location = new System.Drawing.Point(226, 57);
            this.txtAdminUserPassword.Name = "txtAdminUserPassword";
            this.txtAdminUserPassword.PasswordChar = '*';
            this.txtAdminUserPassword.Size = new System.Drawing.Size(178, 20);
            this.txtAdminUserPassword.TabIndex = 2;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // CommunityAdminCredentialsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbAdminAccount);
            this.Name = "CommunityAdminCredentialsControl";
            this.Size = new System.Drawing.Size(447, 150);
            this.gbAdminAccount.ResumeLayout(false);
            this.gbAdminAccount.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbAdminAccount;
        private System.Windows.Forms.Label lblDatabaseUserName;
        private System.Windows.Forms.Label lblDatabaseUserPassword;
        private System.Windows.Forms.TextBox txtAdminUserName;
        private System.Windows.Forms.TextBox txtAdminUserPassword;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Label lblDatabaseUserPasswordValidate;
        private System.Windows.Forms.TextBox txtAdminUserPasswordValidate;
        
    }
}
