using System.ComponentModel;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSFileStream
{
    partial class RBSFileStreamConfigurator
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
            this.containerPathLabel = new System.Windows.Forms.Label();
            this.containerPathTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // directionsLabel
            // 
            this.directionsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.directionsLabel.Location = new System.Drawing.Point(4, 9);
            this.directionsLabel.Name = "directionsLabel";
            this.directionsLabel.Size = new System.Drawing.Size(513, 30);
            this.directionsLabel.TabIndex = 0;
            this.directionsLabel.Text = "This database keeps its documents in a FILESTREAM data container. Please enter the container's folder.";
            // 
            // containerPathLabel
            // 
            this.containerPathLabel.AutoSize = true;
            this.containerPathLabel.Location = new System.Drawing.Point(4, 52);
            this.containerPathLabel.Name = "containerPathLabel";
            this.containerPathLabel.Size = new System.Drawing.Size(80, 13);
            this.containerPathLabel.TabIndex = 1;
            this.containerPathLabel.Text = "Container Path:";
            // 
            // containerPathTextBox
            // 
            this.containerPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.containerPathTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.containerPathTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.containerPathTextBox.Location = new System.Drawing.Point(90, 49);
            this.containerPathTextBox.Name = "containerPathTextBox";
            this.containerPathTextBox.Size = new System.Drawing.Size(397, 20);
            this.containerPathTextBox.TabIndex = 2;
            this.containerPathTextBox.TextChanged += new System.EventHandler(this.containerPathTextBox_TextChanged);
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(493, 47);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(24, 23);
            this.browseButton.TabIndex = 3;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // RBSFileStreamConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.containerPathTextBox);
            this.Controls.Add(this.containerPathLabel);
            this.Controls.Add(this.directionsLabel);
            this.Name = "RBSFileStreamConfigurator";
            this.Size = new System.Drawing.Size(525, 250);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label directionsLabel;
        private Label containerPathLabel;
        private TextBox containerPathTextBox;
        private Button browseButton;
        private FolderBrowserDialog folderBrowserDialog1;
        private IRBSConfiguratorInfo configuratorInfo;
    }
}
