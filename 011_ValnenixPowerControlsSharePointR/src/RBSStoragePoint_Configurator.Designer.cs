using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStoragePoint
{
    partial class RBSStoragePoint_Configurator
    {
        private IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.directionsLabel = new System.Windows.Forms.Label();
            this.urlLabel = new System.Windows.Forms.Label();
            this.urlTextBox = new System.Windows.Forms.TextBox();
            this.authGroupBox = new System.Windows.Forms.GroupBox();
            this.currentUserRadioButton = new System.Windows.Forms.RadioButton();
            this.windowsAccountRadioButton = new System.Windows.Forms.RadioButton();
            this.formsRadioButton = new System.Windows.Forms.RadioButton();
            this.userLabel = new System.Windows.Forms.Label();
            this.userTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.tempPathLabel = new System.Windows.Forms.Label();
            this.tempPathTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.authGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // directionsLabel
            // 
            this.directionsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.directionsLabel.Location = new System.Drawing.Point(4, 9);
            this.directionsLabel.Name = "directionsLabel";
            this.directionsLabel.Size = new System.Drawing.Size(513, 17);
            this.directionsLabel.TabIndex = 0;
            this.directionsLabel.Text = "Please enter the web application that serves this database's blobs.";
            // 
            // urlLabel
            // 
            this.urlLabel.AutoSize = true;
            this.urlLabel.Location = new System.Drawing.Point(4, 36);
            this.urlLabel.Name = "urlLabel";
            this.urlLabel.TabIndex = 1;
            this.urlLabel.Text = "Web Application URL:";
            // 
            // urlTextBox
            // 
            this.urlTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.urlTextBox.Location = new System.Drawing.Point(125, 33);
            this.urlTextBox.Name = "urlTextBox";
            this.urlTextBox.Size = new System.Drawing.Size(392, 20);
            this.urlTextBox.TabIndex = 2;
            this.urlTextBox.TextChanged += new System.EventHandler(this.settings_Changed);
            // 
            // currentUserRadioButton
            // 
            this.currentUserRadioButton.AutoSize = true;
            this.currentUserRadioButton.Location = new System.Drawing.Point(10, 19);
            this.currentUserRadioButton.Name = "currentUserRadioButton";
            this.currentUserRadioButton.TabIndex = 0;
            this.currentUserRadioButton.Text = "Current Windows user";
            this.currentUserRadioButton.CheckedChanged += new System.EventHandler(this.settings_Changed);
            // 
            // windowsAccountRadioButton
            // 
            this.windowsAccountRadioButton.AutoSize = true;
            this.windowsAccountRadioButton.Location = new System.Drawing.Point(10, 42);
            this.windowsAccountRadioButton.Name = "windowsAccountRadioButton";
            this.windowsAccountRadioButton.TabIndex = 1;
            this.windowsAccountRadioButton.Text = "Windows account";
            this.windowsAccountRadioButton.CheckedChanged += new System.EventHandler(this.settings_Changed);
            // 
            // formsRadioButton
            // 
            this.formsRadioButton.AutoSize = true;
            this.formsRadioButton.Location = new System.Drawing.Point(10, 65);
            this.formsRadioButton.Name = "formsRadioButton";
            this.formsRadioButton.TabIndex = 2;
            this.formsRadioButton.Text = "Forms login";
            this.formsRadioButton.CheckedChanged += new System.EventHandler(this.settings_Changed);
            // 
            // userLabel
            // 
            this.userLabel.AutoSize = true;
            this.userLabel.Location = new System.Drawing.Point(180, 21);
            this.userLabel.Name = "userLabel";
            this.userLabel.TabIndex = 3;
            this.userLabel.Text = "User name:";
            // 
            // userTextBox
            // 
            this.userTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.userTextBox.Location = new System.Drawing.Point(260, 18);
            this.userTextBox.Name = "userTextBox";
            this.userTextBox.Size = new System.Drawing.Size(240, 20);
            this.userTextBox.TabIndex = 4;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(180, 47);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.TabIndex = 5;
            this.passwordLabel.Text = "Password:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.passwordTextBox.Location = new System.Drawing.Point(260, 44);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(240, 20);
            this.passwordTextBox.TabIndex = 6;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // authGroupBox
            // 
            this.authGroupBox.Controls.Add(this.currentUserRadioButton);
            this.authGroupBox.Controls.Add(this.windowsAccountRadioButton);
            this.authGroupBox.Controls.Add(this.formsRadioButton);
            this.authGroupBox.Controls.Add(this.userLabel);
            this.authGroupBox.Controls.Add(this.userTextBox);
            this.authGroupBox.Controls.Add(this.passwordLabel);
            this.authGroupBox.Controls.Add(this.passwordTextBox);
            this.authGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.authGroupBox.Location = new System.Drawing.Point(7, 62);
            this.authGroupBox.Name = "authGroupBox";
            this.authGroupBox.Size = new System.Drawing.Size(510, 92);
            this.authGroupBox.TabIndex = 3;
            this.authGroupBox.TabStop = false;
            this.authGroupBox.Text = "Authentication";
            // 
            // tempPathLabel
            // 
            this.tempPathLabel.AutoSize = true;
            this.tempPathLabel.Location = new System.Drawing.Point(4, 168);
            this.tempPathLabel.Name = "tempPathLabel";
            this.tempPathLabel.TabIndex = 4;
            this.tempPathLabel.Text = "Temporary Folder:";
            // 
            // tempPathTextBox
            // 
            this.tempPathTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.tempPathTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.tempPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tempPathTextBox.Location = new System.Drawing.Point(125, 165);
            this.tempPathTextBox.Name = "tempPathTextBox";
            this.tempPathTextBox.Size = new System.Drawing.Size(362, 20);
            this.tempPathTextBox.TabIndex = 5;
            this.tempPathTextBox.TextChanged += new System.EventHandler(this.settings_Changed);
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(493, 163);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(24, 23);
            this.browseButton.TabIndex = 6;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // RBSStoragePoint_Configurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.tempPathTextBox);
            this.Controls.Add(this.tempPathLabel);
            this.Controls.Add(this.authGroupBox);
            this.Controls.Add(this.urlTextBox);
            this.Controls.Add(this.urlLabel);
            this.Controls.Add(this.directionsLabel);
            this.Name = "RBSStoragePoint_Configurator";
            this.Size = new System.Drawing.Size(525, 250);
            this.authGroupBox.ResumeLayout(false);
            this.authGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label directionsLabel;
        private Label urlLabel;
        private TextBox urlTextBox;
        private GroupBox authGroupBox;
        private RadioButton currentUserRadioButton;
        private RadioButton windowsAccountRadioButton;
        private RadioButton formsRadioButton;
        private Label userLabel;
        private TextBox userTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Label tempPathLabel;
        private TextBox tempPathTextBox;
        private Button browseButton;
        private FolderBrowserDialog folderBrowserDialog1;
        private IRBSConfiguratorInfo configuratorInfo;
    }
}
