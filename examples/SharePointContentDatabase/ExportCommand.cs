// export <file> <target folder> [FILESTREAM container folder]: exports the lists of the content database's first site
// with their folders into the target folder: native files and metadata files (.txt) of the current and the earlier
// versions (earlier ones in a "<name>_Revisions" folder). It prints the export's begin, each object that failed, and
// the totals SharePointProcessManagerInfo counted.
using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

static class ExportCommand
{
    public static int Run(string[] args)
    {
        // ContentCommand.Open receives the database file and, when a fourth argument is given, the
        // FILESTREAM container folder. A null store is checked inside the using, so Dispose is
        // only called on a store that actually opened.
        using (SharePointDataStore store = ContentCommand.Open(args[1], args.Length > 3 ? args[3] : null))
        {
            if (store == null)
                return 1;
            // Single() throws unless the file holds exactly one content database, and First()
            // throws if it has no site. Only the lists of that first site are exported.
            IPowerControlsObject site = store.GetChildren(PowerControlsObjectTypes.Content).Single().GetChildren(PowerControlsObjectTypes.Site).First();
            // The lists are collected into a list because ProcessData receives them all as one
            // source.
            List<IPowerControlsObject> lists = site.GetChildren(PowerControlsObjectTypes.List).ToList();

            IProcessProvider export = SharePointProcessManagerProviderFactory.CreateSharePointProcessManagerProvider(ProcessTypeAndVersion.ExportSharePoint2007);
            var info = new SharePointProcessManagerInfo();
            export.BeginEvent += (sender, e) =>
            {
                // The initial totals are read from info after OnProcessBegin has taken the begin
                // event.
                info.OnProcessBegin(e);
                Console.WriteLine("Exporting {0} lists, {1} folders, {2} items to {3}", info.InitialNumberOfLists, info.InitialNumberOfFolders, info.InitialNumberOfItems, args[2]);
            };
            export.UpdateEvent += (sender, e) =>
            {
                info.OnProcessUpdate(e);
                var update = (SharePointProcessUpdateArgs)e;
                // Updates for CopyBegin and CopyCompletedSuccessfully are not printed, so only the
                // remaining statuses, such as failures, reach the console.
                if (update.ProcessStatus != SharePointProcessStatus.CopyBegin && update.ProcessStatus != SharePointProcessStatus.CopyCompletedSuccessfully)
                    Console.WriteLine("  {0}/{1}: {2}", update.DirName, update.LeafName, update.ProcessStatus);
            };
            export.CompletedEvent += (sender, e) => info.OnProcessCompleted(e);
            // The flags add subfolders, current versions and earlier versions to the export. The
            // mapping's keys are internal column names (tp_...) and its values are the names given
            // for them.
            export.ProcessData(lists, new SharePointExportFolder(args[2]), new ExportDataOptions
            {
                ExportTypes = ExportTypes.All,
                ExportFlags = ExportFlags.ExportSubFolders | ExportFlags.ExportCurrentVersion | ExportFlags.ExportPreviousVersions,
                DisplayNameMapping = new Dictionary<string, string> { { "tp_HasAttachment", "Attachments" }, { "tp_LeafName", "Name" }, { "tp_ContentType", "Content Type" },
                    { "tp_UIVersionString", "Version" }, { "tp_Modified", "Modified" }, { "tp_Created", "Created" }, { "tp_Author", "Created By" },
                    { "tp_Editor", "Modified By" }, { "tp_DirName", "Path" } }
            });
            // ItemFailures.Values.Sum() adds up the failure counts stored under each key.
            Console.WriteLine("Exported {0} lists, {1} folders, {2} items, {3} earlier versions; failed: {4} items{5}", info.CopiedNumberOfLists, info.CopiedNumberOfFolders,
                info.CopiedNumberOfItems, info.CopiedNumberOfRevisions, info.ItemFailures.Values.Sum(), info.CompletedException == null ? "" : "; " + info.CompletedException.Message);
            // The exit code is 1 only when the export completed with an exception. Item failures
            // alone still return 0.
            return info.CompletedException == null ? 0 : 1;
        }
    }
}
