namespace EPiServer.DemoSite.Wizard.Controls
{
    partial class EPiServerMailEditorUserControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EPiServerMailEditorUserControl));
            this.InstallerLoginGroupBox = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.EditorFromAddressTextBox = new System.Windows.Forms.TextBox();
            this.WebSiteUrlTextBox = new System.Windows.Forms.TextBox();
            this.MailServerCramMD5Button = new System.Windows.Forms.RadioButton();
            this.MailServerAccountTextBox = new System.Windows.Forms.TextBox();
            this.MailServerAuthLoginRadioButton = new System.Windows.Forms.RadioButton();
            this.MailServerNoneRadioButton = new System.Windows.Forms.RadioButton();
            this.MailServerPasswordTextBox = new System.Windows.Forms.TextBox();
            this.MailServerPasswordLabel = new System.Windows.Forms.Label();
            this.MailServerAccountLabel = new System.Windows.Forms.Label();
            this.SQLServerGroupBox = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.MailServerAddressLabel = new System.Windows.Forms.Label();
            this.MailServerAddressTextBox = new System.Windows.Forms.TextBox();
            this.SQLServerPortLabel = new System.Windows.Forms.Label();
            this.MailServerPortTextBox = new System.Windows.Forms.TextBox();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.DefaultMailGroupBox = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.MailingFromNameTextBox = new System.Windows.Forms.TextBox();
            this.MailingFromEmailTextBox = new System.Windows.Forms.TextBox();
            this.InstallerLoginGroupBox.SuspendLayout();
            this.SQLServerGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.DefaultMailGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // InstallerLoginGroupBox
            // 
            resources.ApplyResources(this.InstallerLoginGroupBox, "InstallerLoginGroupBox");
            this.InstallerLoginGroupBox.Controls.Add(this.label3);
            this.InstallerLoginGroupBox.Controls.Add(this.label2);
            this.InstallerLoginGroupBox.Controls.Add(this.EditorFromAddressTextBox);
            this.InstallerLoginGroupBox.Controls.Add(this.WebSiteUrlTextBox);
            this.InstallerLoginGroupBox.Name = "InstallerLoginGroupBox";
            this.InstallerLoginGroupBox.TabStop = false;
            this.InstallerLoginGroupBox.Enter += new System.EventHandler(this.InstallerLoginGroupBox_Enter);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // editorFromAddressTextBox
            // 
            resources.ApplyResources(this.EditorFromAddressTextBox, "EditorFromAddressTextBox");
            this.EditorFromAddressTextBox.Name = "EditorFromAddressTextBox";
            this.EditorFromAddressTextBox.TextChanged += new System.EventHandler(this.EditorFromAddressTextBox_TextChanged);
            // 
            // webSiteUrlTextBox
            // 
            resources.ApplyResources(this.WebSiteUrlTextBox, "WebSiteUrlTextBox");
            this.WebSiteUrlTextBox.Name = "WebSiteUrlTextBox";
            this.WebSiteUrlTextBox.TextChanged += new System.EventHandler(this.WebSiteUrlTextBox_TextChanged);
            // 
            // mailServerCramMD5Button
            // 
            resources.ApplyResources(this.MailServerCramMD5Button, "MailServerCramMD5Button");
            this.MailServerCramMD5Button.Name = "MailServerCramMD5Button";
            this.MailServerCramMD5Button.TabStop = true;
            this.MailServerCramMD5Button.UseVisualStyleBackColor = true;
            this.MailServerCramMD5Button.CheckedChanged += new System.EventHandler(this.MailServerCramMD5Button_CheckedChanged);
            // 
            // mailServerAccountTextBox
            // 
            resources.ApplyResources(this.MailServerAccountTextBox, "MailServerAccountTextBox");
            this.MailServerAccountTextBox.Name = "MailServerAccountTextBox";
            // 
            // mailServerAuthLoginRadioButton
            // 
            resources.ApplyResources(this.MailServerAuthLoginRadioButton, "MailServerAuthLoginRadioButton");
            this.MailServerAuthLoginRadioButton.Name = "MailServerAuthLoginRadioButton";
            this.MailServerAuthLoginRadioButton.TabStop = true;
            this.MailServerAuthLoginRadioButton.UseVisualStyleBackColor = true;
            this.MailServerAuthLoginRadioButton.CheckedChanged += new System.EventHandler(this.MailServerAuthLoginRadioButton_CheckedChanged);
            // 
            // mailServerNoneRadioButton
            // 
            resources.ApplyResources(this.MailServerNoneRadioButton, "MailServerNoneRadioButton");
            this.MailServerNoneRadioButton.Checked = true;
            this.MailServerNoneRadioButton.Name = "MailServerNoneRadioButton";
            this.MailServerNoneRadioButton.TabStop = true;
            this.MailServerNoneRadioButton.UseVisualStyleBackColor = true;
            this.MailServerNoneRadioButton.CheckedChanged += new System.EventHandler(this.MailServerNoneRadioButton_CheckedChanged);
            // 
            // mailServerPasswordTextBox
            // 
            resources.ApplyResources(this.MailServerPasswordTextBox, "MailServerPasswordTextBox");
            this.MailServerPasswordTextBox.Name = "MailServerPasswordTextBox";
            this.MailServerPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // mailServerPasswordLabel
            // 
            resources.ApplyResources(this.MailServerPasswordLabel, "MailServerPasswordLabel");
            this.MailServerPasswordLabel.Name = "MailServerPasswordLabel";
            // 
            // mailServerAccountLabel
            // 
            resources.ApplyResources(this.MailServerAccountLabel, "MailServerAccountLabel");
            this.MailServerAccountLabel.Name = "MailServerAccountLabel";
            this.MailServerAccountLabel.Click += new System.EventHandler(this.MailServerAccountLabel_Click);
            // 
            // SQLServerGroupBox
            // 
            resources.ApplyResources(this.SQLServerGroupBox, "SQLServerGroupBox");
            this.SQLServerGroupBox.Controls.Add(this.MailServerNoneRadioButton);
            this.SQLServerGroupBox.Controls.Add(this.label1);
            this.SQLServerGroupBox.Controls.Add(this.MailServerAuthLoginRadioButton);
            this.SQLServerGroupBox.Controls.Add(this.MailServerCramMD5Button);
            this.SQLServerGroupBox.Controls.Add(this.MailServerAccountTextBox);
            this.SQLServerGroupBox.Controls.Add(this.MailServerPasswordLabel);
            this.SQLServerGroupBox.Controls.Add(this.MailServerPasswordTextBox);
            this.SQLServerGroupBox.Controls.Add(this.MailServerAddressLabel);
            this.SQLServerGroupBox.Controls.Add(this.MailServerAccountLabel);
            this.SQLServerGroupBox.Controls.Add(this.MailServerAddressTextBox);
            this.SQLServerGroupBox.Controls.Add(this.SQLServerPortLabel);
            this.SQLServerGroupBox.Controls.Add(this.MailServerPortTextBox);
            this.SQLServerGroupBox.Name = "SQLServerGroupBox";
            this.SQLServerGroupBox.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // mailServerAddressLabel
            // 
            resources.ApplyResources(this.MailServerAddressLabel, "MailServerAddressLabel");
            this.MailServerAddressLabel.Name = "MailServerAddressLabel";
            // 
            // mailServerAddressTextBox
            // 
            resources.ApplyResources(this.MailServerAddressTextBox, "MailServerAddressTextBox");
            this.MailServerAddressTextBox.Name = "MailServerAddressTextBox";
            this.MailServerAddressTextBox.TextChanged += new System.EventHandler(this.MailServerAddressTextBox_TextChanged);
            // 
            // SQLServerPortLabel
            // 
            resources.ApplyResources(this.SQLServerPortLabel, "SQLServerPortLabel");
            this.SQLServerPortLabel.Name = "SQLServerPortLabel";
            // 
            // mailServerPortTextBox
            // 
            resources.ApplyResources(this.MailServerPortTextBox, "MailServerPortTextBox");
            this.MailServerPortTextBox.Name = "MailServerPortTextBox";
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // DefaultMailGroupBox
            // 
            resources.ApplyResources(this.DefaultMailGroupBox, "DefaultMailGroupBox");
            this.DefaultMailGroupBox.Controls.Add(this.label6);
            this.DefaultMailGroupBox.Controls.Add(this.label7);
            this.DefaultMailGroupBox.Controls.Add(this.MailingFromNameTextBox);
            this.DefaultMailGroupBox.Controls.Add(this.MailingFromEmailTextBox);
            this.DefaultMailGroupBox.Name = "DefaultMailGroupBox";
            this.DefaultMailGroupBox.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // mailingFromNameTextBox
            // 
            resources.ApplyResources(this.MailingFromNameTextBox, "MailingFromNameTextBox");
            this.MailingFromNameTextBox.Name = "MailingFromNameTextBox";
            this.MailingFromNameTextBox.TextChanged += new System.EventHandler(this.MailingFromNameTextBox_TextChanged);
            // 
            // mailingFromEmailTextBox
            // 
            resources.ApplyResources(this.MailingFromEmailTextBox, "MailingFromEmailTextBox");
            this.MailingFromEmailTextBox.Name = "MailingFromEmailTextBox";
            this.MailingFromEmailTextBox.TextChanged += new System.EventHandler(this.MailingFromEmailTextBox_TextChanged);
            // 
            // EPiServerMailEditorUserControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.DefaultMailGroupBox);
            this.Controls.Add(this.SQLServerGroupBox);
            this.Controls.Add(this.InstallerLoginGroupBox);
            this.Name = "EPiServerMailEditorUserControl";
            this.Load += new System.EventHandler(this.SmtpUserControl_Load);
            this.InstallerLoginGroupBox.ResumeLayout(false);
            this.InstallerLoginGroupBox.PerformLayout();
            this.SQLServerGroupBox.ResumeLayout(false);
            this.SQLServerGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.DefaultMailGroupBox.ResumeLayout(false);
            this.DefaultMailGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox InstallerLoginGroupBox;
        private System.Windows.Forms.GroupBox SQLServerGroupBox;
        private System.Windows.Forms.TextBox MailServerPasswordTextBox;
        private System.Windows.Forms.Label MailServerPasswordLabel;
        private System.Windows.Forms.Label MailServerAccountLabel;
        private System.Windows.Forms.RadioButton MailServerNoneRadioButton;
        private System.Windows.Forms.RadioButton MailServerAuthLoginRadioButton;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.Label SQLServerPortLabel;
        private System.Windows.Forms.TextBox MailServerPortTextBox;
        private System.Windows.Forms.TextBox MailServerAccountTextBox;
        private System.Windows.Forms.RadioButton MailServerCramMD5Button;
        private System.Windows.Forms.Label MailServerAddressLabel;
        private System.Windows.Forms.TextBox MailServerAddressTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox WebSiteUrlTextBox;
        private System.Windows.Forms.GroupBox DefaultMailGroupBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox MailingFromNameTextBox;
        private System.Windows.Forms.TextBox MailingFromEmailTextBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox EditorFromAddressTextBox;

    }
}
