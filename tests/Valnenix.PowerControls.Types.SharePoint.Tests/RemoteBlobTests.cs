/*
 * Checks that documents whose content lives in remote blob stores read back after the stores are
 * configured. The stores are a FILESTREAM container and a StorSimple store written into a
 * temporary folder. The tests also check that these documents stay unreadable when configuration
 * is skipped for lack of a licence, and that they count toward the store's FILESTREAM size. Each
 * public test only calls InChild, which starts this assembly under mono with a private static
 * method's name. Main finds that method by reflection and runs it in the child, and a nonzero exit
 * fails the parent test with the child's error text. WithSample gives each body a fresh database
 * and blob folder, and Configure answers the plug-ins' dialogs from a WinForms timer while
 * ConfigureRBSProviders runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Valnenix.Data.SqlLib;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using Xunit;
using static Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon.RBSCommonSupport;

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    /// <summary>
    /// Documents kept in the sample's remote blob stores, their configuration and size. The blob-store plug-ins are
    /// found beside the program (Application.ExecutablePath), which in the test host is the host's own; so each test
    /// runs its body in a child process of this test assembly, an exe with the plug-ins beside it (Main).
    /// </summary>
    public class RemoteBlobTests
    {
        /// <summary>
        /// Entry point of the child process: args[0] names a non-public static method, and every
        /// further argument is passed to it as a string, so each target method takes exactly that
        /// many string parameters. An exception thrown inside the invoked method arrives wrapped in
        /// TargetInvocationException; its inner exception goes to standard error, and exit code 1
        /// tells InChild the body failed.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                typeof(RemoteBlobTests).GetMethod(args[0], BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args.Skip(1).Cast<object>().ToArray());
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException);
                return 1;
            }
        }

        /// <summary>
        /// Builds the arguments for mono as the assembly path, the method name and the extra
        /// arguments, each wrapped in double quotes, e.g. "…/&lt;assembly&gt;"
        /// "ReadEachStorageKind" "14.0.7015.1000".
        /// </summary>
        private static void InChild(string method, params string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(RemoteBlobTests).Assembly.Location)), method }.Concat(args).Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                // Standard error is read to its end before WaitForExit; waiting first could block
                // if the child fills the pipe's buffer and stalls writing to it.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // The child's error output becomes the assertion message, so a failing body's
                // exception text shows in the parent's failure.
                Assert.True(process.ExitCode == 0, error);
            }
        }

        /// <summary>The blob stores' files under folder: the FILESTREAM container (fs) and the StorSimple store (storsimple).</summary>
        private static void MakeBlobStoreFiles(string folder)
        {
            string container = Path.Combine(folder, "fs");
            Directory.CreateDirectory(container);
            File.WriteAllBytes(Path.Combine(container, "filestream.hdr"), new byte[0]);
            // These 15360 bytes are what Q1 Report.docx reads back once configured, and its size
            // is part of the total checked in BlobStoresNeedConfiguration.
            File.WriteAllBytes(Path.Combine(container, "ffffffff-0000-0000-0000-000000000033"), ContentTests.Content("Q1 revenue grew by four percent. ", 15360));
            // The StorSimple blob sits two folder levels below the store root; Configure types
            // only the root, folder/storsimple, into the dialog.
            string pool = Path.Combine(folder, "storsimple", "ffffffff-0000-0000-0000-000000000001", "0034");
            Directory.CreateDirectory(pool);
            File.WriteAllBytes(Path.Combine(pool, "ffffffff-0000-0000-0000-000000000034.ssblob"), ContentTests.Content("Archive of 2023. ", 2048));
        }

        /// <summary>
        /// Minimal UI helper for ConfigureRBSProviders. It agrees to continue with unsupported
        /// providers, supplies no stored configuration data and refuses to save any. It answers the
        /// licence check with Licensed, which in these tests decides between Successful and
        /// Skipped.
        /// </summary>
        private class UIHelper : IRBSConfiguratorUIHelper
        {
            public bool Licensed;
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
        /// Configures the blob stores through the plug-ins' settings dialogs: each panel shown gets its folder (the
        /// FILESTREAM container, the StorSimple store) and Next; the licence is allowed or refused by this test code.
        /// </summary>
        private static RBSConfigurationResult Configure(SharePointDataStore store, string folder, bool licensed)
        {
            // System.Windows.Forms.Timer ticks on this thread's message loop, so it fires while
            // ConfigureRBSProviders shows its dialogs as long as they pump messages. handled keeps
            // a dialog from being filled and advanced twice across ticks.
            var handled = new HashSet<Form>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // Only a visible RBSHandler not seen before is taken, one per tick, so each
                // following panel is answered on a later tick at least 200 ms on.
                Form form = Application.OpenForms.OfType<RBSHandler>().FirstOrDefault(f => f.Visible && !handled.Contains(f));
                if (form == null)
                    return;
                handled.Add(form);
                // Controls.Find searches child controls recursively and returns an empty array
                // when the name is absent, so a panel without that text box is left as it is.
                foreach (Control box in form.Controls.Find("containerPathTextBox", true))
                    box.Text = Path.Combine(folder, "fs");
                foreach (Control box in form.Controls.Find("activeBlobStorePath1TextBox", true))
                    box.Text = Path.Combine(folder, "storsimple");
                ((Button)form.Controls.Find("nextButton", true)[0]).PerformClick();
            };
            timer.Start();
            try
            {
                return store.ConfigureRBSProviders(new UIHelper { Licensed = licensed });
            }
            finally
            {
                // Disposing stops the timer, so no tick reaches a later dialog after configuration
                // returns or throws.
                timer.Dispose();
            }
        }

        private static void WithSample(string build, Action<SharePointDataStore, string> test)
        {
            // A fresh folder and database per call keep the theory cases and the two tests apart;
            // both are deleted even when the body fails.
            string folder = Path.Combine(Path.GetTempPath(), "BlobStores_" + Guid.NewGuid().ToString("N"));
            string file = ContentDatabaseTests.MakeContentDatabase(build);
            try
            {
                MakeBlobStoreFiles(folder);
                using (var store = (SharePointDataStore)ContentDatabaseTests.Open(file))
                    test(store, folder);
            }
            finally
            {
                File.Delete(file);
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData("14.0.7015.1000")]
        [InlineData(ContentTests.SubscriptionEdition)]
        public void ReadsADocumentOfEachStorageKind(string build)
        {
            // Only the build string is passed on to the child.
            InChild(nameof(ReadEachStorageKind), build);
        }

        private static void ReadEachStorageKind(string build)
        {
            WithSample(build, (store, folder) =>
            {
                // With the licence allowed, configuration must succeed before any blob-store
                // document is read.
                Assert.Equal(RBSConfigurationResult.Successful, Configure(store, folder, true));
                Assert.Equal("Welcome aboard, colleagues!", System.Text.Encoding.ASCII.GetString(ContentTests.Document(ContentTests.Item(store, "Shared Documents", "Welcome.txt"))));
                // inline before 2013, from 2013 on shredded with a piece in the FILESTREAM store's table
                Assert.Equal(ContentTests.Content("Budget 2024, final. ", 9120), ContentTests.Document(ContentTests.Item(store, "Shared Documents", "Budget.xlsx")));
                // Q1 Report.docx is served from the file in the FILESTREAM container, and Archive
                // 2023.docx from the StorSimple .ssblob, both written by MakeBlobStoreFiles.
                Assert.Equal(ContentTests.Content("Q1 revenue grew by four percent. ", 15360), ContentTests.Document(ContentTests.Item(store, "Shared Documents", "Q1 Report.docx", true)));
                Assert.Equal(ContentTests.Content("Archive of 2023. ", 2048), ContentTests.Document(ContentTests.Item(store, "Shared Documents", "Archive 2023.docx", true)));
            });
        }

        [Fact]
        public void BlobStoresNeedTheirPluginsConfiguredUnderLicenceAndAreSized()
        {
            InChild(nameof(BlobStoresNeedConfiguration));
        }

        private static void BlobStoresNeedConfiguration()
        {
            WithSample(ContentTests.SubscriptionEdition, (store, folder) =>
            {
                Assert.True(store.HasRbsProviders);
                SharePointItem report = ContentTests.Item(store, "Shared Documents", "Q1 Report.docx", true);
                SharePointItem archive = ContentTests.Item(store, "Shared Documents", "Archive 2023.docx", true);
                // Before configuration, each blob-store document fails with its own store's
                // exception: SqlLibMissingFileStreamFileException for FILESTREAM and ERBSIOError
                // for StorSimple.
                Assert.Throws<SqlLibMissingFileStreamFileException>(() => ContentTests.Document(report));
                Assert.Throws<ERBSIOError>(() => ContentTests.Document(archive));

                // Refusing the licence yields Skipped and leaves both documents as unreadable as
                // before.
                Assert.Equal(RBSConfigurationResult.Skipped, Configure(store, folder, false));
                Assert.Throws<SqlLibMissingFileStreamFileException>(() => ContentTests.Document(report));
                Assert.Throws<ERBSIOError>(() => ContentTests.Document(archive));

                // FILESTREAM pool table (15360 + 928) and StorSimple blobs (2048)
                Assert.Equal(18336UL, store.GetProperties(DataStoreProperties.All).GetValue("TotalFileStreamFileSize"));
            });
        }
    }
}
