/*
 * Drives the RBS configuration dialog for each plug-in without a person at the screen. A WinForms
 * timer ticks on the same thread while RBSHandler.ConfigureRBSProvider runs the dialog modally.
 * When the dialog has been visible long enough, the timer saves a screenshot, lets the test read
 * or edit controls, and clicks a named button to close it. Helper implements both helper
 * interfaces with fixed answers. Its Licensed and Rows fields are the only inputs a test can vary.
 * A separate test starts the discovery executable under mono and compares its standard output line
 * by line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSFileStream;
using Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStoragePoint;
using Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStorSimple;
using Xunit;
using static Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon.RBSCommonSupport;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RBSPluginSystemTests
{
    /// <summary>
    /// One object serves as both the database helper and the UI helper, so Run passes it twice. The
    /// group box format with arguments 1 and 3 gives the title "(2 of 3)" that PanelOpensInDialog
    /// expects.
    /// </summary>
    class Helper : IRBSDatabaseConfigurationHelper, IRBSConfiguratorUIHelper
    {
        /// <summary>
        /// ValidateLicensing returns this value, so it decides whether a licence check passes.
        /// </summary>
        public bool Licensed;
        /// <summary>
        /// GetBlobStoresRow reads this table through CreateDataReader. Left as is, it has no
        /// columns and no rows.
        /// </summary>
        public DataTable Rows = new DataTable();
        public uint FileStreamAddHeader(string filePath) { return 0; }
        public bool FileStreamContainerIsInitialised { get { return false; } }
        public int FileStreamContainerIsValid(string filePath) { return 0; }
        public IDataReader GetBlobStoresRow() { return Rows.CreateDataReader(); }
        public void FileStream_DisplayInvalidContainer(string filePath, int reason) { }
        public bool ContinueOpeningWithUnsupportedProviders(List<string> providerList) { return true; }
        public string STR_RBS_UI_GROUPBOX { get { return "{0}"; } }
        public string STR_RBS_UI_GROUPBOX_NO_X_OF_Y { get { return "{0} ({1} of {2})"; } }
        public string[] GetConfigurationData(string configId) { return null; }
        public bool SetConfigurationData(string configId, string[] newValue) { return false; }
        public string ButtonNextCaption { get { return "Next >"; } }
        public string ButtonFinishCaption { get { return "Finish"; } }
        public void DisplayHelp(string rbsProviderName) { }
        public bool ValidateLicensing(string rbsProviderName) { return Licensed; }
    }

    /// <summary>
    /// Screenshots are saved here, and the discovery executable is looked up here.
    /// </summary>
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    // Runs the dialog for the plug-in; once it shows, saves a screenshot beside the tests, hands
    // the dialog to act and clicks the named button.
    static RBSConfigurationResult Run(IRBSPlugin plugin, Helper helper, string button, Action<Form> act = null)
    {
        // A WinForms timer raises Tick through the message loop of the modal dialog, so it can
        // reach the form while ConfigureRBSProvider is still blocked.
        Timer timer = new Timer { Interval = 200 };
        int ticks = 0;
        timer.Tick += delegate
        {
            Form form = Application.OpenForms.OfType<RBSHandler>().FirstOrDefault();
            // Because of short-circuit evaluation, ticks only counts ticks on which the form
            // exists and is visible. The capture waits until the third such tick, about 600 ms at
            // 200 ms each.
            if (form == null || !form.Visible || ++ticks < 3) return;
            // Stopped before the click, so a later tick cannot find the dialog again while it
            // closes.
            timer.Stop();
            using (Bitmap bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, form.ClientSize);
                bitmap.Save(Path.Combine(Dir, plugin.UniqueName + ".png"));
            }
            // act runs before the click, so any text it sets is already in place when the button's
            // handler reads the controls. Find searches nested controls, and [0] throws if no
            // control has that name.
            if (act != null) act(form);
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        };
        timer.Start();
        // The call returns only after the clicked button closes the dialog. The finally block
        // disposes the timer even if the call throws.
        try { return RBSHandler.ConfigureRBSProvider(plugin, helper, helper, 1, 3); }
        finally { timer.Dispose(); }
    }

    /// <summary>
    /// Returns the text of the first control with this name at any depth, and throws if none
    /// exists.
    /// </summary>
    static string Text(Form form, string name) { return form.Controls.Find(name, true)[0].Text; }

    [Fact]
    public void ProgramFindsPluginsBesideIt()
    {
        // The arguments are provider names. The test expects one "name: type" line for each, in
        // the order given, and "(none)" for a name no plug-in claims.
        ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(Dir, "RBSPluginDiscovery.exe") + " Filestream StoragePoint StorSimpleBlobStore Unknown")
        { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process process = Process.Start(start))
        {
            Assert.Equal(new[] {
                "Filestream: " + typeof(RBSPlugin_FileStream).FullName,
                "StoragePoint: " + typeof(RBSPlugin_StoragePoint).FullName,
                "StorSimpleBlobStore: " + typeof(RBSPlugin_StorSimple).FullName,
                "Unknown: (none)" }, process.StandardOutput.ReadToEnd().Trim().Split('\n'));
        }
    }

    [Theory]
    [InlineData(typeof(RBSPlugin_FileStream), "containerPathTextBox")]
    [InlineData(typeof(RBSPlugin_StoragePoint), "urlTextBox")]
    [InlineData(typeof(RBSPlugin_StorSimple), "activeBlobStorePath1TextBox")]
    public void PanelOpensInDialog(Type pluginType, string focused)
    {
        // Activator needs a public parameterless constructor on each plug-in type.
        IRBSPlugin plugin = (IRBSPlugin)Activator.CreateInstance(pluginType);
        string title = null, active = null;
        // Clicking cancel is expected to make ConfigureRBSProvider return Cancelled.
        Assert.Equal(RBSConfigurationResult.Cancelled, Run(plugin, new Helper(), "cancelButton", form =>
        {
            // Only the form's direct children are searched, and exactly one GroupBox must be among
            // them.
            title = form.Controls.OfType<GroupBox>().Single().Text;
            active = form.ActiveControl.Name;
        }));
        Assert.Equal(plugin.ProviderName + " (2 of 3)", title);
        // The control that holds focus when the panel first shows differs per plug-in.
        Assert.Equal(focused, active);
    }

    [Theory]
    [InlineData(true, true, true)]
    [InlineData(false, true, false)]
    [InlineData(true, false, false)]
    public void StorSimplePanelChecksFolder(bool folderExists, bool licensed, bool configured)
    {
        Helper helper = new Helper { Licensed = licensed };
        helper.Rows.Columns.Add("blob_store_type");
        helper.Rows.Columns.Add("blob_store_location");
        // One location holds two paths separated by a semicolon, the first quoted because it
        // contains a space. The test expects them split into two original paths, with the quotes
        // removed.
        helper.Rows.Rows.Add("StorSimpleBlobStore", "\"C:\\Store A\";D:\\StoreB");
        // The temp folder exists, and the other path is chosen so that it does not.
        string folder = folderExists ? Path.GetTempPath() : "/no/such/folder";
        RBSPlugin_StorSimple plugin = new RBSPlugin_StorSimple();
        string original1 = null, original2 = null;
        Assert.Equal(RBSConfigurationResult.Next, Run(plugin, helper, "nextButton", form =>
        {
            original1 = Text(form, "originalBlobStorePath1textBox");
            original2 = Text(form, "originalBlobStorePath2textBox");
            // Active paths are set before Next is clicked, so the check on Next sees them. The
            // second path is left empty.
            form.Controls.Find("activeBlobStorePath1TextBox", true)[0].Text = folder;
            form.Controls.Find("activeBlobStorePath2TextBox", true)[0].Text = "";
        }));
        Assert.Equal("C:\\Store A", original1);
        Assert.Equal("D:\\StoreB", original2);
        // Next is returned in all three cases. IsConfigured is expected to be true only when the
        // folder exists and licensing passes.
        Assert.Equal(configured, plugin.IsConfigured(helper));
    }
}
