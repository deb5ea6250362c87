using System;
using System.ComponentModel;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStorSimple
{
	partial class RBSStorSimpleConfigurator
	{
        internal static string BrowseDescriptionFormat = "Select the path to use for Blob Store Path {0}.";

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
            this.blobStorePath1Label = new System.Windows.Forms.Label();
            this.browsePath1Button = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.activeBlobStorePath1TextBox = new System.Windows.Forms.TextBox();
            this.activeBlobStorePath2TextBox = new System.Windows.Forms.TextBox();
            this.blobStorePath2Label = new System.Windows.Forms.Label();
            this.browsePath2Button = new System.Windows.Forms.Button();
            this.activePath1Label = new System.Windows.Forms.Label();
            this.originalBlobStorePath1textBox = new System.Windows.Forms.TextBox();
            this.activePath2Label = new System.Windows.Forms.Label();
            this.originalBlobStorePath2textBox = new System.Windows.Forms.TextBox();
            this.path1GroupBox = new System.Windows.Forms.GroupBox();
            this.path2GroupBox = new System.Windows.Forms.GroupBox();
            this.path1GroupBox.SuspendLayout();
            this.path2GroupBox.SuspendLayout();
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
            this.directionsLabel.Text = "Please review the paths below. ";
            // 
            // blobStorePath1Label
            // 
            this.blobStorePath1Label.AutoSize = true;
            this.blobStorePath1Label.Location = new System.Drawing.Point(6, 22);
            this.blobStorePath1Label.Name = "blobStorePath1Label";
            this.blobStorePath1Label.Size = new System.Drawing.Size(70, 13);
            this.blobStorePath1Label.TabIndex = 0;
            this.blobStorePath1Label.Text = "Original Path:";
            // 
            // browsePath1Button
            // 
            this.browsePath1Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browsePath1Button.Location = new System.Drawing.Point(480, 38);
            this.browsePath1Button.Name = "browsePath1Button";
            this.browsePath1Button.Size = new System.Drawing.Size(24, 23);
            this.browsePath1Button.TabIndex = 4;
            this.browsePath1Button.Text = "...";
            this.browsePath1Button.UseVisualStyleBackColor = true;
            this.browsePath1Button.Click += new System.EventHandler(this.browsePath1Button_Click);
            // 
            // activeBlobStorePath1TextBox
            // 
            this.activeBlobStorePath1TextBox.AllowDrop = true;
            this.activeBlobStorePath1TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.activeBlobStorePath1TextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.activeBlobStorePath1TextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.activeBlobStorePath1TextBox.Location = new System.Drawing.Point(80, 41);
            this.activeBlobStorePath1TextBox.Name = "activeBlobStorePath1TextBox";
            this.activeBlobStorePath1TextBox.Size = new System.Drawing.Size(394, 20);
            this.activeBlobStorePath1TextBox.TabIndex = 3;
            this.activeBlobStorePath1TextBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.activeBlobStorePath1TextBox_DragDrop);
            this.activeBlobStorePath1TextBox.DragOver += new System.Windows.Forms.DragEventHandler(this.activeBlobStorePath1TextBox_DragOver);
            // 
            // activeBlobStorePath2TextBox
            // 
            this.activeBlobStorePath2TextBox.AllowDrop = true;
            this.activeBlobStorePath2TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.activeBlobStorePath2TextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.activeBlobStorePath2TextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.activeBlobStorePath2TextBox.Location = new System.Drawing.Point(80, 41);
            this.activeBlobStorePath2TextBox.Name = "activeBlobStorePath2TextBox";
            this.activeBlobStorePath2TextBox.Size = new System.Drawing.Size(393, 20);
            this.activeBlobStorePath2TextBox.TabIndex = 3;
            this.activeBlobStorePath2TextBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.activeBlobStorePath2TextBox_DragDrop);
            this.activeBlobStorePath2TextBox.DragOver += new System.Windows.Forms.DragEventHandler(this.activeBlobStorePath2TextBox_DragOver);
            // 
            // blobStorePath2Label
            // 
            this.blobStorePath2Label.AutoSize = true;
            this.blobStorePath2Label.Location = new System.Drawing.Point(6, 22);
            this.blobStorePath2Label.Name = "blobStorePath2Label";
            this.blobStorePath2Label.Size = new System.Drawing.Size(70, 13);
            this.blobStorePath2Label.TabIndex = 0;
            this.blobStorePath2Label.Text = "Original Path:";
            // 
            // browsePath2Button
            // 
            this.browsePath2Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browsePath2Button.Location = new System.Drawing.Point(480, 38);
            this.browsePath2Button.Name = "browsePath2Button";
            this.browsePath2Button.Size = new System.Drawing.Size(24, 23);
            this.browsePath2Button.TabIndex = 4;
            this.browsePath2Button.Text = "...";
            this.browsePath2Button.UseVisualStyleBackColor = true;
            this.browsePath2Button.Click += new System.EventHandler(this.browsePath2Button_Click);
            // 
            // activePath1Label
            // 
            this.activePath1Label.AutoSize = true;
            this.activePath1Label.Location = new System.Drawing.Point(10, 44);
            this.activePath1Label.Name = "activePath1Label";
            this.activePath1Label.Size = new System.Drawing.Size(65, 13);
            this.activePath1Label.TabIndex = 2;
            this.activePath1Label.Text = "Active Path:";
            // 
            // originalBlobStorePath1textBox
            // 
            this.originalBlobStorePath1textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.originalBlobStorePath1textBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.originalBlobStorePath1textBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.originalBlobStorePath1textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.originalBlobStorePath1textBox.Location = new System.Drawing.Point(80, 22);
            this.originalBlobStorePath1textBox.Name = "originalBlobStorePath1textBox";
            this.originalBlobStorePath1textBox.ReadOnly = true;
            this.originalBlobStorePath1textBox.Size = new System.Drawing.Size(424, 13);
            this.originalBlobStorePath1textBox.TabIndex = 1;
            // 
            // activePath2Label
            // 
            this.activePath2Label.AutoSize = true;
            this.activePath2Label.Location = new System.Drawing.Point(12, 44);
            this.activePath2Label.Name = "activePath2Label";
            this.activePath2Label.Size = new System.Drawing.Size(65, 13);
            this.activePath2Label.TabIndex = 2;
            this.activePath2Label.Text = "Active Path:";
            // 
            // originalBlobStorePath2textBox
            // 
            this.originalBlobStorePath2textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.originalBlobStorePath2textBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.originalBlobStorePath2textBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.originalBlobStorePath2textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.originalBlobStorePath2textBox.Location = new System.Drawing.Point(80, 22);
            this.originalBlobStorePath2textBox.Name = "originalBlobStorePath2textBox";
            this.originalBlobStorePath2textBox.ReadOnly = true;
            this.originalBlobStorePath2textBox.Size = new System.Drawing.Size(424, 13);
            this.originalBlobStorePath2textBox.TabIndex = 1;
            // 
            // path1GroupBox
            // 
            this.path1GroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.path1GroupBox.Controls.Add(this.blobStorePath1Label);
            this.path1GroupBox.Controls.Add(this.browsePath1Button);
            this.path1GroupBox.Controls.Add(this.activeBlobStorePath1TextBox);
            this.path1GroupBox.Controls.Add(this.originalBlobStorePath1textBox);
            this.path1GroupBox.Controls.Add(this.activePath1Label);
            this.path1GroupBox.Location = new System.Drawing.Point(7, 36);
            this.path1GroupBox.Name = "path1GroupBox";
            this.path1GroupBox.Size = new System.Drawing.Size(510, 77);
            this.path1GroupBox.TabIndex = 1;
            this.path1GroupBox.TabStop = false;
            this.path1GroupBox.Text = "Blob Store Path 1";
            // 
            // path2GroupBox
            // 
            this.path2GroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.path2GroupBox.Controls.Add(this.blobStorePath2Label);
            this.path2GroupBox.Controls.Add(this.activeBlobStorePath2TextBox);
            this.path2GroupBox.Controls.Add(this.originalBlobStorePath2textBox);
            this.path2GroupBox.Controls.Add(this.browsePath2Button);
            this.path2GroupBox.Controls.Add(this.activePath2Label);
            this.path2GroupBox.Location = new System.Drawing.Point(7, 124);
            this.path2GroupBox.Name = "path2GroupBox";
            this.path2GroupBox.Size = new System.Drawing.Size(510, 77);
            this.path2GroupBox.TabIndex = 2;
            this.path2GroupBox.TabStop = false;
            this.path2GroupBox.Text = "Blob Store Path 2";
            // 
            // RBSStorSimpleConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.path2GroupBox);
            this.Controls.Add(this.path1GroupBox);
            this.Controls.Add(this.directionsLabel);
            this.Name = "RBSStorSimpleConfigurator";
            this.Size = new System.Drawing.Size(525, 250);
            this.path1GroupBox.ResumeLayout(false);
            this.path1GroupBox.PerformLayout();
            this.path2GroupBox.ResumeLayout(false);
            this.path2GroupBox.PerformLayout();
            this.ResumeLayout(false);

		}

        private Label directionsLabel;
        private Label blobStorePath1Label;
        private Button browsePath1Button;
        private FolderBrowserDialog folderBrowserDialog1;
        private TextBox activeBlobStorePath1TextBox;
        private TextBox activeBlobStorePath2TextBox;
        private Label blobStorePath2Label;
        private Button browsePath2Button;
        private Label activePath1Label;
        private TextBox originalBlobStorePath1textBox;
        private Label activePath2Label;
        private TextBox originalBlobStorePath2textBox;
        private GroupBox path1GroupBox;
        private GroupBox path2GroupBox;
		private IRBSConfiguratorInfo configuratorInfo;
	}
}
