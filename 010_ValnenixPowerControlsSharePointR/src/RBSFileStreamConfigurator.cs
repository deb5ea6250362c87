/*
 * The FILESTREAM settings panel: asks for the folder of the database's FILESTREAM data container
 * (first filled from a -rbsfilestream command-line path) and, when accepted, checks the licence
 * and the container and then adds the container's header through the database helper.
 */
using System;
using System.Windows.Forms;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSFileStream
{
    public partial class RBSFileStreamConfigurator : UserControl
    {
        internal static string ProviderName = "Filestream";

        public RBSFileStreamConfigurator()
        {
            InitializeComponent();
        }

        public RBSFileStreamConfigurator(IRBSConfiguratorInfo configuratorInfo)
        {
            InitializeComponent();
            if (configuratorInfo == null)
                throw new ArgumentException("configuratorInfo cannot be null.");
            this.configuratorInfo = configuratorInfo;
            foreach (string path in RBSCommonSupport.FileStreamArgs)
            {
                containerPathTextBox.Text = path;
                break;
            }
            configuratorInfo.ValidationSignal(containerPathTextBox.Text.Trim().Length > 0);
            configuratorInfo.ParentControl.Controls.Add(this);
            Dock = DockStyle.Fill;
        }

        public Control InitialFocusedControl
        {
            get { return containerPathTextBox; }
        }

        /// <summary>
        /// After the licence check, an invalid container is reported through the UI helper with
        /// its reason; a valid one gets its header added.
        /// </summary>
        public void ConfiguratorClosing()
        {
            string path = containerPathTextBox.Text.Trim();
            if (!configuratorInfo.ConfiguratorUIHelper.ValidateLicensing(ProviderName))
                return;
            int reason = configuratorInfo.DatabaseConfigurator.FileStreamContainerIsValid(path);
            if (reason != 0)
            {
                configuratorInfo.ConfiguratorUIHelper.FileStream_DisplayInvalidContainer(path, reason);
                return;
            }
            uint added = configuratorInfo.DatabaseConfigurator.FileStreamAddHeader(path);
            Logger.Write(string.Format("RBSFileStreamConfigurator.ConfiguratorClosing - header added to '{0}': {1}", path, added));
        }

        private void containerPathTextBox_TextChanged(object sender, EventArgs e)
        {
            if (configuratorInfo != null)
                configuratorInfo.ValidationSignal(containerPathTextBox.Text.Trim().Length > 0);
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = containerPathTextBox.Text;
            folderBrowserDialog1.ShowNewFolderButton = false;
            if (DialogResult.OK == folderBrowserDialog1.ShowDialog())
                containerPathTextBox.Text = folderBrowserDialog1.SelectedPath;
        }
    }
}
