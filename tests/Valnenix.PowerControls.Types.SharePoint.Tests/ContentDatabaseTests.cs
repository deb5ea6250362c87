/*
 * Opens SharePoint content databases built from the sample script and checks what the store
 * reports. MakeContentDatabase runs the script into a new SQLite file and stores a chosen build
 * string. Open passes the file through a connection string builder to the store factory. Row finds
 * an item's row by its leaf name. The browse test runs once per build and checks the database and
 * site versions, properties, visible and hidden counts, the site tree, field values, a folder, and
 * a document's revisions. The other tests check a site's list count and that opening fails for an
 * unknown build or a missing file. Every file is deleted in a finally block.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Xunit;

// Mono (6.8) now and then crashes in its type loader while this class and another load their types at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    /// <summary>
    /// Content databases opened from a file made with the example's sample script, through the factory and the
    /// command files the example's App.config maps, as the example's browse command does.
    /// </summary>
    public class ContentDatabaseTests
    {
        internal static string MakeContentDatabase(string build)
        {
            // The file gets a unique GUID name with an .mdf extension.
            string path = Path.Combine(Path.GetTempPath(), "WSS_Content_" + Guid.NewGuid().ToString("N") + ".mdf");
            using (var connection = new SqliteConnection("Data Source=" + path))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // The build string is spliced into the UPDATE unescaped, so it must contain no
                // quote. That stored value decides the version the store reports.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleContentDatabase.sql"))
                    + "UPDATE Versions SET Version = '" + build + "' WHERE VersionId = '00000000-0000-0000-0000-000000000000';";
                command.ExecuteNonQuery();
            }
            return path;
        }

        internal static IPowerControlsDataStore Open(params string[] files)
        {
            var builder = new SPSqlLibConnectionStringBuilder();
            builder.AddBackupFiles(files);
            IPowerControlsDataStore store = new SharePointDataStoreFactory().Open(builder, null);
            store.Key = string.Empty;
            return store;
        }

        internal static int Row(IPowerControlsList items, string leafName)
        {
            // Single throws if no row, or more than one row, has this leaf name. Equals takes the
            // value as an object, so a value that is not a string never matches.
            return Enumerable.Range(0, items.GetRowCount()).Single(r => leafName.Equals(items.GetValue(r, "tp_LeafName")));
        }

        /// <summary>
        /// The two 2010 builds map to different database versions but to the same site version.
        /// </summary>
        [Theory]
        [InlineData("12.0.0.6421", SharePointDatabaseVersion.SP2007, SharePointVersion.v2007)]
        [InlineData("14.0.4762.1000", SharePointDatabaseVersion.SP2010, SharePointVersion.v2010)]
        [InlineData("14.0.7015.1000", SharePointDatabaseVersion.SP2010SP1, SharePointVersion.v2010)]
        [InlineData("15.0.4569.1000", SharePointDatabaseVersion.SP2013, SharePointVersion.v2013)]
        [InlineData("16.0.4351.1000", SharePointDatabaseVersion.SP2016, SharePointVersion.v2016)]
        [InlineData("16.0.10337.12109", SharePointDatabaseVersion.SP2019, SharePointVersion.v2019)]
        [InlineData("16.0.14326.20450", SharePointDatabaseVersion.SPSubscriptionEdition, SharePointVersion.vSubscriptionEdition)]
        public void BrowsesTheSampleContentDatabase(string build, SharePointDatabaseVersion databaseVersion, SharePointVersion siteVersion)
        {
            string file = MakeContentDatabase(build);
            try
            {
                using (var store = (SharePointDataStore)Open(file))
                {
                    Assert.Equal(databaseVersion, store.Version);
                    IPowerControlsDataStoreProperties properties = store.GetProperties();
                    Assert.Equal(build, properties.GetValue("SharePointVersion"));
                    // One file passed to Open gives a count of one.
                    Assert.Equal(1, properties.GetValue("DatabaseFileCount"));

                    PowerControlsObjectCounts all = store.GetChildCounts();
                    // The totals include hidden objects. Of the 4 lists, 1 is hidden, and of the 9
                    // items, 2 are hidden, as the split counts below show.
                    Assert.Equal(new[] { 2, 4, 1, 9 }, new[] { all.NumberOfSites, all.NumberOfLists, all.NumberOfFolders, all.NumberOfItems });
                    var counts = new PowerControlsObjectCounts();
                    // The counts are added into the struct passed by ref, so it starts new so that
                    // only this call is counted.
                    store.GetPowerControlsObjectCounts(null, 0, PowerControlsObjectTypes.AllObjectTypes, false, ref counts);
                    Assert.Equal(new[] { 2, 3, 1, 1, 7, 2 }, new[] { counts.NumberOfSites, counts.NumberOfLists, counts.NumberOfHiddenLists,
                        counts.NumberOfFolders, counts.NumberOfItems, counts.NumberOfHiddenItems });

                    // The tree from the content database: its sites are of the database's version.
                    IPowerControlsObject database = store.GetChildren(PowerControlsObjectTypes.Content).Single();
                    var demo = (SharePointSite)database.GetChildren(PowerControlsObjectTypes.Site).Single();
                    Assert.Equal(siteVersion, demo.SharePointVersion);
                    Assert.Equal("Team", demo.GetChildren(PowerControlsObjectTypes.Site).Single().DisplayName);
                    var lists = demo.GetChildren(PowerControlsObjectTypes.AllLists).Cast<SharePointList>().ToList();
                    Assert.Equal(new[] { "Projects", "Shared Documents", "User Information List" }, lists.Select(l => l.DisplayName));
                    // The third list is a hidden container, the one hidden list in the counts
                    // above.
                    Assert.Equal(PowerControlsObjectType.HiddenContainer, lists[2].ObjectType);

                    // Field values of a list item, one of them (Notes) kept in the item's second row.
                    IPowerControlsList projects = lists[0];
                    projects.Load();
                    // List items are found by a leaf name, as documents are by file name.
                    int row = Row(projects, "2_.000");
                    Assert.Equal("Migration", projects.GetValueByDisplayName(row, "Title"));
                    Assert.Equal(9250.0, projects.GetValueByDisplayName(row, "Budget"));
                    Assert.Equal(new DateTime(2024, 9, 30), projects.GetValueByDisplayName(row, "Due Date"));
                    Assert.Equal("Done", projects.GetValueByDisplayName(row, "Status"));
                    // Plan and Owner come back as integers, while tp_Editor comes back as display
                    // text.
                    Assert.Equal(2, projects.GetValueByDisplayName(row, "Plan"));
                    Assert.Equal(3, projects.GetValueByDisplayName(row, "Owner"));
                    Assert.Equal("Move the file shares to the new farm", projects.GetValueByDisplayName(row, "Notes"));
                    Assert.Equal("Alice Jones", projects.GetValue(row, "tp_Editor"));

                    // A folder, and a document's revisions.
                    var documents = (IPowerControlsList)lists[1];
                    // Reports is the list's single folder, and its items need their own Load.
                    var reports = (SharePointFolder)lists[1].GetChildren(PowerControlsObjectTypes.Folder).Single();
                    reports.Load();
                    Assert.Equal("First quarter", reports.GetValueByDisplayName(Row(reports, "Q1 Report.docx"), "Title"));
                    documents.Load();
                    row = Row(documents, "Budget.xlsx");
                    Assert.Equal("Document", documents.GetValue(row, "tp_ContentType"));
                    var budget = (SharePointItem)documents.GetItem(row);
                    // An item and its list report the same site version as the site.
                    Assert.Equal(new[] { siteVersion, siteVersion }, new[] { budget.SharePointVersion, lists[1].SharePointVersion });
                    Assert.Equal(3, budget.GetRevisionCount());
                    budget.Load();
                    // Each revision is one row, showing its version string and editor. There are
                    // three, from 1.0 to 3.0.
                    Assert.Equal(new[] { "1.0 Alice Jones", "2.0 Bob Smith", "3.0 Alice Jones" },
                        Enumerable.Range(0, budget.GetRowCount()).Select(r => budget.GetValue(r, "tp_UIVersionString") + " " + budget.GetValue(r, "tp_Editor")));
                    // Index 2 is the last of the rows 0 to 2, the 3.0 revision.
                    Assert.Equal(2, budget.CurrentRevisionIndex);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SiteCountsTheListsItsChildrenHold()
        {
            string file = MakeContentDatabase("14.0.4762.1000");
            try
            {
                using (IPowerControlsDataStore store = Open(file))
                {
                    IPowerControlsObject demo = store.GetChildren(PowerControlsObjectTypes.Content).Single().GetChildren(PowerControlsObjectTypes.Site).Single();
                    // The site's list count is expected to be 3, the same three lists, hidden one
                    // included, that AllLists returns in the browse test.
                    Assert.Equal(3, demo.GetChildCount(PowerControlsObjectTypes.AllLists));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OpenRefusesABuildNoCommandFileServesAndAMissingFile()
        {
            string file = MakeContentDatabase("9.0.0.0");
            try
            {
                Assert.Equal("No command file serves a DbLib store of version 9.0.0.0.", Assert.Throws<NotSupportedException>(() => Open(file)).Message);
            }
            finally
            {
                File.Delete(file);
            }
            // This runs after the finally block has deleted the file, so it checks that opening a
            // missing file throws some DbException.
            Assert.ThrowsAny<DbException>(() => Open(file));
        }
    }
}
