/*
 * Runs one export of two lists of the sample content database into a new temporary folder and
 * checks the event counts and the files written. It then runs two more exports of the Projects
 * list: one cancelled from its own update handler after the first item, and one aimed below a file
 * so that the list fails. Export wires a fresh SharePointProcessManagerInfo to the provider's
 * begin, update and completed events before calling ProcessData, and returns it after ProcessData
 * returns, so every count is read after the run. The database file and the target folder, which
 * holds the cancelled export's sub-folder, are deleted in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valnenix.Controls;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Xunit;

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    /// <summary>Exports of the sample content database's lists into a folder, through the process provider the factory makes.</summary>
    public class ExportTests
    {
        /// <summary>Exports sources into target with the events counted; returns the counts.</summary>
        private static SharePointProcessManagerInfo Export(object sources, string target, AsyncOperationInfo operation = null, Action<ProcessUpdateArgs> onUpdate = null)
        {
            // A new provider is made on each call, so the handlers and operation set below belong
            // to this export only.
            IProcessProvider provider = SharePointProcessManagerProviderFactory.CreateSharePointProcessManagerProvider(ProcessTypeAndVersion.ExportSharePoint2007);
            ((ISupportAsyncOperationInfo)provider).AsyncOperationInfo = operation;
            var info = new SharePointProcessManagerInfo();
            provider.BeginEvent += (s, e) => info.OnProcessBegin(e);
            // The caller's onUpdate runs after info.OnProcessUpdate has seen the same event.
            provider.UpdateEvent += (s, e) => { info.OnProcessUpdate(e); if (onUpdate != null) onUpdate(e); };
            provider.CompletedEvent += (s, e) => info.OnProcessCompleted(e);
            // Source column names become these labels in the metadata text files, so
            // tp_UIVersionString is written as "Version: 1.0". A column without an entry keeps its
            // own name, as the expected "tp_Editor: Bob Smith" line shows.
            provider.ProcessData(sources, new SharePointExportFolder(target), new ExportDataOptions
            {
                ExportTypes = ExportTypes.All,
                ExportFlags = ExportFlags.ExportCurrentVersion | ExportFlags.ExportPreviousVersions,
                DisplayNameMapping = new Dictionary<string, string> { { "tp_HasAttachment", "Attachments" }, { "tp_Modified", "Modified" }, { "tp_UIVersionString", "Version" } }
            });
            return info;
        }

        private static string[] Lines(string file)
        {
            // Metadata files are read as UTF-16 little-endian (Encoding.Unicode), one string per
            // line.
            return File.ReadAllLines(file, System.Text.Encoding.Unicode);
        }

        [Fact]
        public void ExportsListsWithVersionsAndAttachments()
        {
            string file = ContentDatabaseTests.MakeContentDatabase("14.0.7015.1000");
            string target = Path.Combine(Path.GetTempPath(), "Export_" + Guid.NewGuid().ToString("N"));
            try
            {
                using (IPowerControlsDataStore store = ContentDatabaseTests.Open(file))
                {
                    var lists = new List<IPowerControlsObject> { ContentTests.List(store, "Shared Documents"), ContentTests.List(store, "Projects") };
                    SharePointProcessManagerInfo info = Export(lists, target);
                    Assert.Null(info.CompletedException);
                    Assert.False(info.Canceled);
                    // Trace: two lists (Shared Documents, Projects); four items (Budget.xlsx,
                    // Welcome.txt, 1_.000, 2_.000); three earlier versions (Budget 1.0, Budget
                    // 2.0, 2_.000 1.0). Each of these is begun and copied once.
                    Assert.Equal(new[] { 2, 4, 2, 4, 3, 2, 4, 3 }, new[] { info.InitialNumberOfLists, info.InitialNumberOfItems, info.ListBegin, info.ItemBegin,
                        info.RevisionBegin, info.CopiedNumberOfLists, info.CopiedNumberOfItems, info.CopiedNumberOfRevisions });

                    // native files and metadata of the current and the earlier versions (the folder Reports is not exported)
                    Assert.Equal(new[] { "Projects/1_.000.txt", "Projects/2_.000.txt", "Projects/2_.000_Revisions/2_.000_1.0.txt",
                        "Shared Documents/Budget.xlsx", "Shared Documents/Budget.xlsx.txt", "Shared Documents/Budget.xlsx_Revisions/Budget_1.0.xlsx",
                        "Shared Documents/Budget.xlsx_Revisions/Budget_1.0.xlsx.txt", "Shared Documents/Budget.xlsx_Revisions/Budget_2.0.xlsx",
                        "Shared Documents/Budget.xlsx_Revisions/Budget_2.0.xlsx.txt", "Shared Documents/Welcome.txt", "Shared Documents/Welcome.txt.txt" },
                        Directory.GetFiles(target, "*", SearchOption.AllDirectories).Select(f => f.Substring(target.Length + 1)).OrderBy(f => f, StringComparer.Ordinal));
                    // Documents get their native file plus a .txt of metadata, while list items
                    // get only the .txt. Earlier versions go under <name>_Revisions with the
                    // version put before the extension. The 2.0 revision must hold that version's
                    // own bytes.
                    Assert.Equal(ContentTests.Content("Budget 2024, Q2 added. ", 8960), File.ReadAllBytes(Path.Combine(target, "Shared Documents/Budget.xlsx_Revisions/Budget_2.0.xlsx")));
                    // Assert.Subset takes the superset first, so the listed lines must all appear
                    // in the file, which may hold more.
                    Assert.Subset(new HashSet<string>(Lines(Path.Combine(target, "Projects/2_.000_Revisions/2_.000_1.0.txt"))),
                        new HashSet<string> { "Attachments: True", "Status: Planned", "Title: Migration", "Version: 1.0", "tp_Editor: Bob Smith" });
                    // The current metadata of 2_.000 carries version 2.0, while its 1.0 lives
                    // under _Revisions.
                    Assert.Contains("Version: 2.0", Lines(Path.Combine(target, "Projects/2_.000.txt")));

                    // cancelled once the first item is done
                    var operation = new AsyncOperationInfo();
                    // Cancels on the update that reports an item copied successfully; the export
                    // stops before a second item, so exactly one item is counted and Canceled is
                    // set.
                    info = Export(ContentTests.List(store, "Projects"), Path.Combine(target, "cancelled"), operation,
                        e => { if (((SharePointProcessUpdateArgs)e).ProcessStatus == SharePointProcessStatus.CopyCompletedSuccessfully && e.PowerControlsObjectType == PowerControlsObjectType.Item) operation.Cancel(); });
                    Assert.True(info.Canceled);
                    Assert.Equal(1, info.CopiedNumberOfItems);

                    // a target folder that cannot be written (below a file)
                    info = Export(ContentTests.List(store, "Projects"), file);
                    // file is the database file, so the target folder would sit below a file. No
                    // list is copied and no item is begun, so both counts are zero, and the single
                    // failure lands in ListFailures.
                    Assert.Equal(0, info.CopiedNumberOfLists + info.ItemBegin);
                    Assert.Equal(1, info.ListFailures.Values.Sum());
                }
            }
            finally
            {
                File.Delete(file);
                // The target may not exist if an export failed early; the recursive delete also
                // removes the cancelled sub-folder.
                if (Directory.Exists(target))
                    Directory.Delete(target, true);
            }
        }
    }
}
