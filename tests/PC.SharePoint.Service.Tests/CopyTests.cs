/*
 * Copy tests against a running farm. Each test fills a new SQLite file from the sample script,
 * marks it with a chosen build and opens it as a content database through
 * SharePointDataStoreFactory. It then copies a list, chosen items, a library or a sub-site into a
 * farm web reached through its web services, and reads the result back through those services.
 * Copy wires the provider's begin, update and completed events into a SharePointProcessManagerInfo
 * and keeps each update in the updates field, which Statuses filters by object type. Temp files
 * are kept in files and deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Xunit;

namespace PC.SharePoint.Service.Tests
{
    /// <summary>
    /// Copies out of a content database made from the sample script into the farm, as a program runs them: the source opened
    /// from its file through the store factory, the target through the farm's web services, the copy through the process
    /// provider (CopySharePoint2007) with its progress counted by SharePointProcessManagerInfo; read back through the web services.
    /// </summary>
    public class CopyTests : IClassFixture<RunningService>, IDisposable
    {
        /// <summary>
        /// farm comes from the fixture's settings. team is formed by appending "sites/team", so it
        /// is only a valid URL when farm ends with a slash.
        /// </summary>
        private readonly string farm, team;
        /// <summary>
        /// xUnit makes a new instance for each test, so Dispose deletes only the database and
        /// download files of that one test.
        /// </summary>
        private readonly List<string> files = new List<string>();
        /// <summary>
        /// Holds the updates of the most recent Copy only, because Copy clears it before each run.
        /// </summary>
        private readonly List<CopyUpdateProgressArgs> updates = new List<CopyUpdateProgressArgs>();

        public CopyTests(RunningService service)
        {
            farm = service.Setting("FarmWebServicesUrl");
            team = farm + "sites/team";
        }

        public void Dispose() { files.ForEach(File.Delete); }

        /// <summary>The sample content database of a build, opened from its file.</summary>
        private IPowerControlsDataStore Source(string build)
        {
            // A new name on every call, so no two sources ever share a database file.
            string path = Path.Combine(Path.GetTempPath(), "WSS_Content_" + Guid.NewGuid().ToString("N") + ".mdf");
            files.Add(path);
            // not enlisted: the WCF clients of other tests (Mono's net.tcp transaction flow) leave a transaction open on the thread
            using (var connection = new SqliteConnection("Data Source=" + path + ";Enlist=False"))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleContentDatabase.sql"))
                    + "UPDATE Versions SET Version = '" + build + "' WHERE VersionId = '00000000-0000-0000-0000-000000000000';";
                command.ExecuteNonQuery();
            }
            var builder = new SPSqlLibConnectionStringBuilder();
            // The builder gets only this one file, with no log file or FILESTREAM folder beside
            // it.
            builder.AddBackupFiles(new[] { path });
            IPowerControlsDataStore store = new SharePointDataStoreFactory().Open(builder, null);
            store.Key = string.Empty;
            return store;
        }

        private static SharePointSite Demo(IPowerControlsDataStore store)
        {
            // Single throws unless the store has exactly one content item holding exactly one
            // site, so the sample script must keep a single top-level site.
            return (SharePointSite)store.GetChildren(PowerControlsObjectTypes.Content).Single().GetChildren(PowerControlsObjectTypes.Site).Single();
        }

        private static T Child<T>(IPowerControlsObject parent, PowerControlsObjectTypes types, string name) where T : IPowerControlsObject
        {
            // Single throws when no child or several children carry the name, so a missing or
            // renamed sample object fails the test at this lookup.
            return (T)parent.GetChildren(types).Single(c => c.DisplayName == name);
        }

        private static List<SharePointItem> Items(IPowerControlsList list, params int[] rows)
        {
            // Load has to run first. The row numbers are positions in the loaded list.
            list.Load();
            return rows.Select(r => (SharePointItem)list.GetItem(r)).ToList();
        }

        private static SharePointWSSite Site(string url)
        {
            var builder = new SharePointWSConnectionStringBuilder { Url = url };
            // Each call opens a new web-services store, so a read-back after a copy reuses nothing
            // loaded before it.
            return (SharePointWSSite)new SharePointWSDataStore(new SharePointWSDataProvider(builder), builder) { Key = "farm" }.GetChildren(PowerControlsObjectTypes.Site).Single();
        }

        /// <summary>Runs the copy; a question (an object already there) gets the answer given.</summary>
        private SharePointProcessManagerInfo Copy(object source, IPowerControlsObject target, CopyErrorActions answer = CopyErrorActions.Overwrite)
        {
            // Each call gets a new provider and info, and info counts copied objects from the
            // events. The update handler answers a DuplicateObject question by setting
            // CopyErrorAction on the same args object it received.
            IProcessProvider provider = SharePointProcessManagerProviderFactory.CreateSharePointProcessManagerProvider(ProcessTypeAndVersion.CopySharePoint2007);
            var info = new SharePointProcessManagerInfo();
            updates.Clear();
            provider.BeginEvent += (s, e) => info.OnProcessBegin(e);
            provider.CompletedEvent += (s, e) => info.OnProcessCompleted(e);
            provider.UpdateEvent += (s, e) =>
            {
                var update = (CopyUpdateProgressArgs)e;
                updates.Add(update);
                info.OnProcessUpdate(update);
                if (update.ProcessStatus == SharePointProcessStatus.DuplicateObject)
                    update.CopyErrorAction = answer;
            };
            // The tests read info and updates as soon as this returns.
            provider.ProcessData(source, target, new CopyDataOptions());
            return info;
        }

        private IEnumerable<SharePointProcessStatus> Statuses(PowerControlsObjectType type)
        {
            // ToArray takes a copy, so a later Copy that clears updates doesn't change a result
            // already taken.
            return updates.Where(u => u.PowerControlsObjectType == type).Select(u => u.ProcessStatus).ToArray();
        }

        private static List<object[]> Values(IPowerControlsList list, params string[] fields)
        {
            list.Load();
            // Returns one array per loaded row, holding the values of the named fields in the
            // order given.
            return Enumerable.Range(0, list.GetRowCount()).Select(r => fields.Select(f => list.GetValueByDisplayName(r, f)).ToArray()).ToList();
        }

        [Fact]
        public void CustomList_WithItemsOfSeveralFieldTypes_IntoSite()
        {
            using (IPowerControlsDataStore store = Source("12.0.0.6421"))
            {
                var projects = Child<SharePointList>(Demo(store), PowerControlsObjectTypes.List, "Projects");

                // a target web that is not in the farm: the copy ends with the farm's answer (404), nothing is copied
                SharePointWSSite teamSite = Site(team);
                // A web under the team site that the farm doesn't have. It is built directly from
                // the team site's collection URL and id, so nothing looks it up before the copy.
                var gone = new SharePointWSSite(new Uri(team + "/gone"), "", new SharePointWSDataProvider(new SharePointWSConnectionStringBuilder { Url = team + "/gone" }),
                    "farm", teamSite.SiteCollectionUrl, teamSite.SiteCollectionId, "", 8);
                // The failure arrives as the CompletedException carrying the farm's 404 text. No
                // update event fires, so updates stays empty.
                Assert.Contains("(404) Not Found", Copy(projects, gone).CompletedException.Message);
                Assert.Empty(updates);

                SharePointProcessManagerInfo info = Copy(projects, Site(team));
                // The copy moves one list and its two items.
                Assert.Equal(new[] { 1, 2 }, new[] { info.CopiedNumberOfLists, info.CopiedNumberOfItems });
                Assert.Equal(new[] { SharePointProcessStatus.CopyBegin, SharePointProcessStatus.CopyCompletedSuccessfully }, Statuses(PowerControlsObjectType.List));
            }
            // Read back after the source store is disposed, from a new web-services view of the
            // team site.
            SharePointWSList copied = Site(team).GetList("Projects");
            // Notes is kept in the items' second row (row ordinal 1)
            Assert.Equal(new[] { new object[] { "Intranet", "12500.5", "Active", "Alice Jones", "New intranet portal" },
                new object[] { "Migration", "9250", "Done", "Bob Smith", "Move the file shares to the new farm" } }, Values(copied, "Title", "Budget", "Status", "Owner", "Notes"));
            // Due Date is converted to DateTime, so the check doesn't depend on the text format
            // the web service returns.
            Assert.Equal(new DateTime(2024, 6, 30), Convert.ToDateTime(copied.GetValueByDisplayName(0, "Due Date")));
            // The attachment is fetched by URL, built from the list, the item id 2 and the file
            // name.
            Assert.Equal("Move the file shares in three waves; keep a rollback plan.", Download(team + "/Lists/Projects/Attachments/2/Plan.txt"));
        }

        /// <summary>The text of a file of the farm, downloaded through the web-service provider.</summary>
        private string Download(string url)
        {
            // GetTempFileName creates an empty file for DownloadFile to write into. Adding it to
            // files lets Dispose delete it.
            string file = Path.GetTempFileName();
            files.Add(file);
            new SharePointWSDataProvider(new SharePointWSConnectionStringBuilder { Url = farm }).DownloadFile(url, file);
            return File.ReadAllText(file);
        }

        [Fact]
        public void DocumentLibrary_WithFolderAndEarlierVersions()
        {
            // 2007 reads a version by its UI version, 2010 by the internal version of GetAllDocsVersionInfo; 2010's Reports
            // documents are remote blobs, which this source cannot read (no blob-store plug-ins beside the test host): not copied
            var reportsDocuments = new[] { "Q1 Report.docx", "Archive 2023.docx" };
            // Two runs, each with its own target web. Reports lists the documents expected in the
            // Reports folder after the copy, and it is empty for the second build because those
            // documents are not copied.
            foreach (var copy in new[] { new { Build = "12.0.0.6421", Web = farm, Reports = reportsDocuments }, new { Build = "14.0.4762.1000", Web = team + "/meeting", Reports = new string[0] } })
            {
                using (IPowerControlsDataStore store = Source(copy.Build))
                {
                    SharePointProcessManagerInfo info = Copy(Child<SharePointList>(Demo(store), PowerControlsObjectTypes.List, "Shared Documents"), Site(copy.Web));
                    // Counts one list, one folder, and Budget.xlsx and Welcome.txt plus any
                    // Reports documents. That makes 4 items for the first build and 2 for the
                    // second.
                    Assert.Equal(new[] { 1, 1, 2 + copy.Reports.Length }, new[] { info.CopiedNumberOfLists, info.CopiedNumberOfFolders, info.CopiedNumberOfItems });
                }
                SharePointWSList library = Site(copy.Web).GetList("Shared Documents");
                // Reads the LeafName of each loaded item in row order.
                Func<IPowerControlsList, string[]> names = l => { l.Load(); return Enumerable.Range(0, l.GetRowCount()).Select(r => ((SharePointWSItem)l.GetItem(r)).LeafName).ToArray(); };
                Assert.Equal(new[] { "Budget.xlsx", "Welcome.txt" }, names(library));
                // Department's column (nvarchar2) is taken in the farm's library by a field of its own: it gets another
                Assert.Equal(new[] { "Finance", "Sales" }, Values(library, "Department").Select(v => v[0]));
                string web = copy.Web.TrimEnd('/');
                // Downloads the current file and two earlier versions through their _vti_history
                // paths. Each text is reduced to its length and the part before its first period,
                // which checks content and size together.
                Assert.Equal(new[] { "9120 Budget 2024, final", "8704 Budget 2024, first draft", "8960 Budget 2024, Q2 added" },
                    new[] { "", "/_vti_history/512", "/_vti_history/1024" }.Select(v => Download(web + v + "/Shared Documents/Budget.xlsx")).Select(t => t.Length + " " + t.Split('.')[0]));
                // The Reports folder is found by display name and read as a list of its own.
                Assert.Equal(copy.Reports, names((IPowerControlsList)library.GetChildren(PowerControlsObjectTypes.Folder).Single(f => f.DisplayName == "Reports")));
            }
        }

        [Fact]
        public void ChosenItems_IntoExistingList_ThenAgain()
        {
            using (IPowerControlsDataStore store = Source("15.0.4569.1000"))
            {
                var projects = Child<SharePointList>(Demo(store), PowerControlsObjectTypes.List, "Projects");
                SharePointWSList tasks = Site(team).GetList("Tasks");
                // Items 0 and 1 of Projects go into the existing Tasks list, after its two items
                // Plan and Review.
                Assert.Equal(2, Copy(Items(projects, 0, 1).Cast<IPowerControlsObject>().ToList(), tasks).CopiedNumberOfItems);
                Assert.Equal(new[] { "Plan|Open", "Review|Done", "Intranet|Active", "Migration|Done" }, Values(Site(team).GetList("Tasks"), "Title", "Status").Select(v => string.Join("|", v)));

                // the first item again: it is there (same item id), the answer Continue skips it, Rename copies it as a new item
                var again = Items(projects, 0).Cast<IPowerControlsObject>().ToList();
                // The Continue answer skips the duplicate: no item is copied, and the Item updates
                // show begin, the duplicate question, then the not-copied result.
                Assert.Equal(0, Copy(again, tasks, CopyErrorActions.Continue).CopiedNumberOfItems);
                Assert.Equal(new[] { SharePointProcessStatus.CopyBegin, SharePointProcessStatus.DuplicateObject, SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied },
                    Statuses(PowerControlsObjectType.Item));
                Assert.Equal(4, Values(Site(team).GetList("Tasks"), "Title").Count);
                // The Rename answer copies the item as a new one, so Tasks ends with a second
                // Intranet.
                Assert.Equal(1, Copy(again, tasks, CopyErrorActions.Rename).CopiedNumberOfItems);
                Assert.Equal(new[] { "Plan", "Review", "Intranet", "Migration", "Intranet" }, Values(Site(team).GetList("Tasks"), "Title").Select(v => v[0]));
            }
        }

        [Fact]
        public void SubSite_WithListAndItem()
        {
            using (IPowerControlsDataStore store = Source("14.0.4762.1000"))
            {
                // Copies the demo site's Team sub-site, with its one list and one item, under the
                // team site.
                var sub = Child<SharePointSite>(Demo(store), PowerControlsObjectTypes.Site, "Team");
                SharePointProcessManagerInfo info = Copy(sub, Site(team));
                Assert.Equal(new[] { 1, 1, 1 }, new[] { info.CopiedNumberOfSites, info.CopiedNumberOfLists, info.CopiedNumberOfItems });
            }
            Assert.Contains("Team", Site(team).GetChildren(PowerControlsObjectTypes.Site).Select(w => w.DisplayName));
            // Read back from the sub-site's own URL under the team site.
            SharePointWSList announcements = Site(team + "/team").GetList("Announcements");
            Assert.Equal(new[] { new object[] { "Kick-off", "The team meets on Monday." } }, Values(announcements, "Title", "Body"));
        }
    }
}
