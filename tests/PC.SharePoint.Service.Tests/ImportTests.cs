/*
 * Builds SharePoint deployment packages and sends each one to the running service's content
 * transfer endpoint, then reads the result back through the farm's web services. The packages
 * cover a list with items, a library with a folder and a versioned document, lone items and a
 * subsite. Each test compiles the child builders first, merges them into their parent, and lets
 * Send compile the top builder again before sending it. All builders of one test instance share
 * the temporary folder, the manifest object cache, the web, list and root GUIDs and one field
 * schema, so item values keyed by column name line up with the list's fields. The last test checks
 * how a missing target and missing parents are reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Service.Types;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Xunit;

namespace PC.SharePoint.Service.Tests
{
    /// <summary>
    /// Packages built with the deployment-package builders as the copy managers drive them (children compiled, then merged into
    /// their parent in its temporary folder; sent as MasterCopyManager.SendPackage sends them), imported by the farm stand-in,
    /// read back through the farm's web services.
    /// </summary>
    public class ImportTests : IClassFixture<RunningService>, IDisposable
    {
        /// <summary>
        /// temp is a fresh path for each test instance; builders write their package files below
        /// it, and the cache file sits beside it as temp plus ".cache".
        /// </summary>
        private readonly string farm, team, temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly SharePointWSDataProvider provider;
        private readonly TargetInformation target;
        private readonly IManifestObjectCache cache;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own web, list and
        /// root GUIDs, and each builder in that test reuses them.
        /// </summary>
        private readonly Guid web = Guid.NewGuid(), list = Guid.NewGuid(), root = Guid.NewGuid();
        /// <summary>
        /// Six field definitions with {0} to {5} for their IDs. Each ColName (nvarchar1, float1,
        /// datetime1, bit1, int1, nvarchar3) is the key the tests' value dictionaries use, so {
        /// "float1", "12.5" } lands in the Amount field.
        /// </summary>
        private const string FieldsXml = "<Field ID='{0}' Type='Text' Name='Title' DisplayName='Title' ColName='nvarchar1'/><Field ID='{1}' Type='Number' Name='Amount' DisplayName='Amount' ColName='float1'/>"
            + "<Field ID='{2}' Type='DateTime' Name='Due' DisplayName='Due' ColName='datetime1'/><Field ID='{3}' Type='Boolean' Name='Paid' DisplayName='Paid' ColName='bit1'/>"
            + "<Field ID='{4}' Type='User' Name='Owner' DisplayName='Owner' List='UserInfo' ColName='int1'/><Field ID='{5}' Type='Text' Name='Status' DisplayName='Status' ColName='nvarchar3'/>";
        /// <summary>
        /// Fills the six IDs with new GUIDs; the same string becomes the source schema given to
        /// every item builder and the field collection added to every list builder, so both agree
        /// on the IDs.
        /// </summary>
        private readonly string fields = string.Format(FieldsXml, Enumerable.Range(0, 6).Select(i => (object)Guid.NewGuid()).ToArray());
        private readonly XmlElement sourceListFields;

        public ImportTests(RunningService service)
        {
            // team is made by appending "sites/team", so the configured farm URL has to end with a
            // slash.
            farm = service.Setting("FarmWebServicesUrl");
            team = farm + "sites/team";
            provider = new SharePointWSDataProvider(new SharePointWSConnectionStringBuilder { Url = team });
            // The target information and the cache set up here are passed to every builder the
            // tests create.
            target = provider.TargetInformation();
            cache = ExportPackageBuilderFactory.GetCache(target);
            cache.InitializeCache(true, temp + ".cache");
            var doc = new XmlDocument();
            // Wraps the field definitions in a Fields root so they parse as a single element.
            doc.LoadXml("<Fields>" + fields + "</Fields>");
            sourceListFields = doc.DocumentElement;
        }

        public void Dispose() { cache.Dispose(); }

        /// <summary>
        /// Opens the site at url through a fresh data store; Single throws unless the store yields
        /// exactly one site, so a wrong URL fails here.
        /// </summary>
        private static SharePointWSSite Site(string url)
        {
            var builder = new SharePointWSConnectionStringBuilder { Url = url };
            return (SharePointWSSite)new SharePointWSDataStore(new SharePointWSDataProvider(builder), builder) { Key = "farm" }.GetChildren(PowerControlsObjectTypes.Site).Single();
        }

        private static SharePointWSItem FirstItem(IPowerControlsObject container)
        {
            IPowerControlsObject item;
            // Fails the test when the container has no item, instead of casting a null.
            Assert.True(container.GetFirstItem(out item, false));
            return (SharePointWSItem)item;
        }

        /// <summary>
        /// The id also becomes the leaf name with "_.000" appended, so id 1 gives "1_.000". The
        /// author and editor ids 7 match the user added next with id 7, so the item carries its own
        /// user entry. Without docId a new GUID is used, so two calls only share an identity when
        /// the caller passes the same GUID.
        /// </summary>
        private IExportItemPackageBuilder Item(string webUrl, string folder, int id, Dictionary<string, string> values, Guid? docId = null)
        {
            var item = ExportPackageBuilderFactory.GetExportItemPackageBuilder(target, temp, team, webUrl, web, list, root, folder, id, id + "_.000", docId ?? Guid.NewGuid(), 7, 7,
                new byte[] { 1, 0 }, "1.0", sourceListFields, values, new List<TargetLinkInfo>(), DateTime.Now, DateTime.Now, ModerationStatusType.Approved, null, cache);
            item.AddUser("", 7, "Bob", "i:0#.f|formsmembers|bob", "bob@portal.local", 0, false, false, null);
            return item;
        }

        private IExportListPackageBuilder List(string webUrl, string title, string dir, SharePointListServerTemplate template)
        {
            // Document libraries use a different factory method, with one more argument than
            // generic lists. Both get the shared IDs, the title as name and URL part, and dir as
            // the folder the list sits under ("Lists" or the web root).
            var builder = template == SharePointListServerTemplate.DocumentLibrary
                ? ExportPackageBuilderFactory.GetExportDocumentLibraryPackageBuilder(target, temp, list, root, Guid.NewGuid(), title, web, webUrl, title, template, team, null, null,
                    SPBaseType.DocumentLibrary, 0, null, dir, DateTime.Now, 7, 0, "", 1, 1, 1, null, null, null, null, null, null, null, null, false, null, null, cache)
                : ExportPackageBuilderFactory.GetExportListPackageBuilder(target, temp, list, root, Guid.NewGuid(), title, web, webUrl, title, template, team, null, null,
                    SPBaseType.GenericList, 0, null, dir, DateTime.Now, 7, 0, "", 1, 1, 1, null, null, null, null, null, null, null, false, null, null, cache);
            // Adds the test schema and compiles the list before any child is merged into it, the
            // same order the child builders follow.
            builder.AddFieldCollection("15.0.0.0.0." + fields, false);
            builder.CompilePackage();
            return builder;
        }

        private static ImportResult Send(IExportPackageBuilder builder, string url)
        {
            // Compiles again after any merges; for an item sent on its own this is its only
            // compile. The package goes to the service at url with default copy options.
            builder.CompilePackage();
            return builder.SendToContentTransferService(new SharePointWSDataProvider(new SharePointWSConnectionStringBuilder { Url = url }), new CopyOptions());
        }

        /// <summary>The rows of a list (all folders) as the list web service gives them, every field the farm keeps.</summary>
        private List<XmlElement> Rows(string listName)
        {
            var options = new XmlDocument();
            // RecursiveAll makes the query return the rows of every folder, folders included, not
            // just the list's top level.
            options.LoadXml("<QueryOptions><ViewAttributes Scope='RecursiveAll' /></QueryOptions>");
            // Rows are matched by local name, so the response's XML namespace does not matter;
            // they keep the order the service returns.
            return provider.GetFolderCount(listName, null, null, null, null, options.DocumentElement, null).SelectNodes("//*[local-name()='row']").Cast<XmlElement>().ToList();
        }

        private static void AssertImported(ImportResult result)
        {
            Assert.Equal(DeploymentStatus.Completed, result.DeploymentStatus);
            // Compares the error messages with an empty sequence so that a failure shows the
            // messages themselves.
            Assert.Empty(result.FatalErrors.Concat(result.Errors).Select(e => e.ErrorMessage));
            // Every object counted in the package must also have been processed.
            Assert.Equal(result.ObjectsTotal, result.ObjectsProcessed);
        }

        [Fact]
        public void CustomList_ItemsOfSeveralFieldTypes_WithUsersAndAttachment()
        {
            var expenses = List("/sites/team", "Expenses", "Lists", SharePointListServerTemplate.GenericList);
            // A second user, source id 8, travels with the list package although no item refers to
            // it; the site users check below expects it on the farm with ID 4.
            expenses.AddUser("", 8, "Carol", "i:0#.f|formsmembers|carol", "carol@portal.local", 0, false, false, null);
            var first = Item("/sites/team", "Lists/Expenses", 1, new Dictionary<string, string> { { "nvarchar1", "Train" }, { "float1", "12.5" },
                { "datetime1", "2024-03-05T09:00:00" }, { "bit1", "True" }, { "int1", "7;UserInfo" } });
            // AddAttachment returns a local file path; the attachment's content is written there
            // before the item is compiled.
            File.WriteAllText(first.AddAttachment("ticket.txt", "/sites/team/Lists/Expenses/Attachments/1/ticket.txt", 7, 7, null, DateTime.Now, DateTime.Now), "Paris return");
            first.CompilePackage();
            expenses.MergePackage(first);
            // The second item sets only title and amount, so Paid reads back false and Due stays
            // empty.
            var second = Item("/sites/team", "Lists/Expenses", 2, new Dictionary<string, string> { { "nvarchar1", "Hotel" }, { "float1", "80" } });
            second.CompilePackage();
            expenses.MergePackage(second);
            AssertImported(Send(expenses, team));

            SharePointWSList imported = Site(team).GetList("Expenses");
            imported.Load();
            Assert.Equal(2, imported.GetRowCount());
            // Row 0 is the first item: Amount comes back as the string "12.5" and Paid as a
            // boolean.
            Assert.Equal(new object[] { "Train", "12.5", true }, new[] { "Title", "Amount", "Paid" }.Select(f => imported.GetValueByDisplayName(0, f)));
            Assert.Equal(new DateTime(2024, 3, 5, 9, 0, 0), Convert.ToDateTime(imported.GetValueByDisplayName(0, "Due")));
            Assert.Equal(new object[] { "Hotel", "80", false }, new[] { "Title", "Amount", "Paid" }.Select(f => imported.GetValueByDisplayName(1, f)));
            XmlElement train = Rows("Expenses")[0];
            // Each raw value is split once on "1;#" and the last part kept: "1;#1_.000" gives
            // "1_.000", while an Owner value starting "2;#" has no such part and stays whole. So
            // Owner (source "7;UserInfo") and Author (source id 7) both expect the user at farm ID
            // 2.
            Assert.Equal(new[] { "2;#Bob", "2;#Bob", "1", "1_.000", "1" }, new[] { "Owner", "Author", "Paid", "FileLeafRef", "Attachments" }.Select(f => train.GetAttribute("ows_" + f).Split(new[] { "1;#" }, 2, StringSplitOptions.None).Last()));
            // The list's extra user must exist under its login name with farm ID 4.
            Assert.Contains(provider.GetSiteUsers(), u => u.LoginName == "i:0#.f|formsmembers|carol" && u.ID == 4);

            string file = Path.GetTempFileName();
            // Saves the first item's attachment to a temporary file and compares its text.
            FirstItem(imported).SaveAttachment("ticket.txt", file);
            Assert.Equal("Paris return", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void DocumentLibrary_FolderAndDocumentWithEarlierVersion()
        {
            // An empty dir puts the library at the web's root rather than under Lists.
            var library = List("/sites/team", "Archive", "", SharePointListServerTemplate.DocumentLibrary);
            // A folder builder for the folder named by the fifth argument, inside the library,
            // with item id 1.
            var folder = ExportPackageBuilderFactory.GetExportFolderPackageBuilder(target, temp, team, "/sites/team", "Archive", "2024", Guid.NewGuid(), list, web, root, 1, 7, 7,
                new byte[] { 1, 32 }, null, "1.0", sourceListFields, new Dictionary<string, string>(), new List<TargetLinkInfo>(), DateTime.Now, DateTime.Now, ModerationStatusType.Approved, cache, true);
            folder.CompilePackage();
            // The document has item id 2 and lives in the folder built above; "2.0" is its current
            // version.
            var document = ExportPackageBuilderFactory.GetExportDocumentPackageBuilder(target, temp, team, "/sites/team", Guid.NewGuid(), web, list, root, "Archive/2024", 2, "plan.txt",
                "second", 7, 7, new byte[] { 1, 1 }, null, "2.0", false, null, 0, null, sourceListFields, new Dictionary<string, string> { { "nvarchar1", "Plan v2" } },
                new List<TargetLinkInfo>(), DateTime.Now, DateTime.Now, ModerationStatusType.Approved, cache);
            // The current version's content goes to InitialFilePath; AddFileVersion returns the
            // path for the older version's content.
            File.WriteAllText(document.InitialFilePath, "version two");
            File.WriteAllText(document.AddFileVersion("1.0", DateTime.Now, DateTime.Now, 7, 7, "first", null, false, null, 0, null, sourceListFields,
                new Dictionary<string, string> { { "nvarchar1", "Plan v1" } }, ModerationStatusType.Approved), "version one");
            document.CompilePackage();
            // The document goes into the folder and the folder into the library, so the whole tree
            // is sent as one package.
            folder.MergePackage(document);
            library.MergePackage(folder);
            AssertImported(Send(library, team));

            // Single also checks that the library holds exactly one folder.
            var year = (SharePointWSFolder)Site(team).GetList("Archive").GetChildren(PowerControlsObjectTypes.Folder).Single();
            Assert.Equal("2024", year.DisplayName);
            SharePointWSItem plan = FirstItem(year);
            Assert.Equal("plan.txt", plan.LeafName);
            // Title is read from the folder's first row, which is the document.
            Assert.Equal("Plan v2", year.GetValueByDisplayName(0, "Title"));
            // An FSObjType of "0" picks the file row and skips the folder row.
            XmlElement row = Rows("Archive").Single(r => r.GetAttribute("ows_FSObjType") == "0");
            // _UIVersion stores the major version times 512 plus the minor, so 2.0 reads 1024.
            Assert.Equal(new[] { "2.0", "1024", "txt" }, new[] { "_UIVersionString", "_UIVersion", "File_x0020_Type" }.Select(f => row.GetAttribute("ows_" + f)));
            string file = Path.GetTempFileName();
            plan.ExportNativeFile(file);
            Assert.Equal("version two", File.ReadAllText(file));
            File.Delete(file);
            // The older version is fetched from the history path under 512, the same encoding for
            // version 1.0.
            provider.DownloadFile(team + "/_vti_history/512/Archive/2024/plan.txt", file);
            Assert.Equal("version one", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void Items_IntoExistingList_OnePackageEach_ExistingItemIgnored()
        {
            // the target list's folder path as SharePointWSList.RelativeFolderPath gives it: lower case
            Guid later = Guid.NewGuid();
            // No list package is sent: each item is its own package, sent into the Tasks list
            // already on the farm, which holds two rows.
            AssertImported(Send(Item("/sites/team", "lists/tasks", 5, new Dictionary<string, string> { { "nvarchar1", "Imported" }, { "nvarchar3", "Open" } }), team));
            // This item passes its own document GUID so that it can be sent again below with the
            // same identity.
            AssertImported(Send(Item("/sites/team", "lists/tasks", 6, new Dictionary<string, string> { { "nvarchar1", "Later" } }, later), team));

            SharePointWSList tasks = Site(team).GetList("Tasks");
            tasks.Load();
            // The two imported items follow the list's existing rows, in the order they were sent.
            Assert.Equal(new object[] { "Plan", "Review", "Imported", "Later" }, Enumerable.Range(0, tasks.GetRowCount()).Select(r => tasks.GetValueByDisplayName(r, "Title")));
            Assert.Equal("Open", tasks.GetValueByDisplayName(2, "Status"));
            // The item sent as id 6 must keep its GUID (braces, upper case) but be renumbered to
            // farm ID 4, with leaf name "4_.000".
            Assert.Contains(later.ToString("B").ToUpperInvariant() + "|4|4_.000", Rows("Tasks")
                .Select(r => r.GetAttribute("ows_UniqueId") + "|" + r.GetAttribute("ows_ID") + "|" + r.GetAttribute("ows_FileLeafRef").Split('#').Last()));

            // the same item again: CopyOptions' UpdateVersions Ignore leaves the item there as it is
            ImportResult again = Send(Item("/sites/team", "lists/tasks", 6, new Dictionary<string, string> { { "nvarchar1", "Changed" } }, later), team);
            // Sending it again yields exactly one warning and no error.
            Assert.Contains("already exists", again.Warnings.Single().ErrorMessage);
            tasks = Site(team).GetList("Tasks");
            tasks.Load();
            // The row count and the fourth row's title show that nothing changed.
            Assert.Equal(4, tasks.GetRowCount());
            Assert.Equal("Later", tasks.GetValueByDisplayName(3, "Title"));
        }

        [Fact]
        public void SubSite_WithListAndItem()
        {
            // Builds a subsite at "projects" under the team site with template STS#0; most of the
            // other arguments are site settings passed as plain values.
            var site = ExportPackageBuilderFactory.GetExportSitePackageBuilder(target, temp, web, team, "/sites/team", "projects", "Projects", 7, 1033, "English", 0, null, DateTime.Now,
                1033, 1033, "", 0, false, 1, 0, 25, 0, false, 0, 62, 480, 1020, 0, "", "", 0, false, false, null, null, "STS#0", "Disabled", true, "", null, null, null, false, null,
                null, null, null, null, false, 15, 0, false, null, false, false, false, false, false, true, false, true, true, false, "Automatic", false, false, false, cache);
            // The subsite gets a root folder before it is compiled.
            site.AddRootFolder(Guid.NewGuid(), null, DateTime.Now, DateTime.Now);
            site.CompilePackage();
            // The list's web URL is the subsite's, so the list and its item land under it.
            var notes = List("/sites/team/projects", "Notes", "Lists", SharePointListServerTemplate.GenericList);
            var note = Item("/sites/team/projects", "Lists/Notes", 1, new Dictionary<string, string> { { "nvarchar1", "Kick-off" } });
            note.CompilePackage();
            notes.MergePackage(note);
            site.MergePackage(notes);
            // The whole tree is sent to the parent site's URL, not to the new subsite's.
            AssertImported(Send(site, team));

            Assert.Contains("Projects", Site(team).GetChildren(PowerControlsObjectTypes.Site).Select(w => w.DisplayName));
            // The new subsite is opened by its own URL to reach its list.
            SharePointWSList imported = Site(team + "/projects").GetList("Notes");
            imported.Load();
            Assert.Equal("Kick-off", imported.GetValueByDisplayName(0, "Title"));
        }

        [Fact]
        public void Errors_TargetNotInFarm_ParentMissing()
        {
            // Both the item's web and the URL it is sent to name a site the farm does not have, so
            // the import fails with a single fatal error.
            ImportResult result = Send(Item("/sites/none", "Lists/Tasks", 1, new Dictionary<string, string>()), farm + "sites/none");
            Assert.NotEqual(DeploymentStatus.Completed, result.DeploymentStatus);
            Assert.Contains("does not exist", result.FatalErrors.Single().ErrorMessage);

            // a list whose folder and item have no parent: a folder below a folder that is not there, an item of a list that is not there
            var orphans = List("/sites/team", "Orphans", "Lists", SharePointListServerTemplate.GenericList);
            // The folder's parent path, Lists/Tasks/None, is not on the farm.
            var folder = ExportPackageBuilderFactory.GetExportFolderPackageBuilder(target, temp, team, "/sites/team", "Lists/Tasks/None", "Deeper", Guid.NewGuid(), list, web, root, 3, 7, 7,
                new byte[] { 1, 32 }, null, "1.0", sourceListFields, new Dictionary<string, string>(), new List<TargetLinkInfo>(), DateTime.Now, DateTime.Now, ModerationStatusType.Approved, cache, false);
            folder.CompilePackage();
            orphans.MergePackage(folder);
            // The item belongs to a list, Gone, that is not on the farm.
            var orphan = Item("/sites/team", "Lists/Gone", 1, new Dictionary<string, string> { { "nvarchar1", "Lost" } });
            orphan.CompilePackage();
            orphans.MergePackage(orphan);
            result = Send(orphans, team);
            // The import still completes: each orphan is reported as its own error and left out,
            // so two fewer objects are processed than counted.
            Assert.Equal(DeploymentStatus.Completed, result.DeploymentStatus);
            // The object types are sorted before joining, so the check does not depend on
            // reporting order.
            Assert.Equal("Folder ListItem", string.Join(" ", result.Errors.Select(e => e.ObjectType).OrderBy(t => t)));
            Assert.Equal(result.ObjectsTotal - 2, result.ObjectsProcessed);
            Assert.All(result.Errors, e => Assert.Contains("does not exist", e.ErrorMessage));
        }
    }
}
