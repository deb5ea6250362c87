/*
 * Tests the SharePoint web-services data layer against a running farm described by the fixture's
 * settings. Each test builds a fresh provider or store from the team site URL and checks what
 * comes back: the object tree and its counts, downloads, subweb providers, views, users and
 * groups, transfer-service calls, chunked import and a StoragePoint blob read. The RunningService
 * fixture is shared by every test in the class and supplies the service's settings and bin folder.
 * A second AppDomain with an altered config shows that the transfer service checks the calling
 * program's token key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using Service.Types;
using Valnenix.Controls;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStoragePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Xunit;

namespace PC.SharePoint.Service.Tests
{
    /// <summary>The farm of Farm.xml through its web services and the transfer service, as SharePointWSDataProvider reaches them.</summary>
    public class WebServicesTests : IClassFixture<RunningService>
    {
        private readonly RunningService service;
        private readonly string team;
        public WebServicesTests(RunningService service)
        {
            this.service = service;
            // The FarmWebServicesUrl setting has "sites/team" appended directly, so it has to end
            // with a slash.
            team = service.Setting("FarmWebServicesUrl") + "sites/team";
        }

        /// <summary>
        /// A bare provider is enough for the raw XML and SOAP calls; the object-tree tests need a
        /// store wrapped around one.
        /// </summary>
        private static SharePointWSDataProvider Provider(string url) { return new SharePointWSDataProvider(new SharePointWSConnectionStringBuilder { Url = url }); }

        private static SharePointWSDataStore Store(string url)
        {
            var builder = new SharePointWSConnectionStringBuilder { Url = url };
            // The same builder goes to both the provider and the store, so both use one URL.
            return new SharePointWSDataStore(new SharePointWSDataProvider(builder), builder) { Key = "farm" };
        }

        /// <summary>
        /// Fails the test when the container has no first item, and throws on the cast if that item
        /// is not a SharePointWSItem.
        /// </summary>
        private static SharePointWSItem FirstItem(IPowerControlsObject container)
        {
            IPowerControlsObject item;
            Assert.True(container.GetFirstItem(out item, false));
            return (SharePointWSItem)item;
        }

        [Fact]
        public void OpenWeb_WalksTreeWithCounts()
        {
            using (var store = Store(team + "/"))
            {
                // The store is opened with a trailing slash and reports the URL without it.
                Assert.Equal(team, store.ConnectionString.Url);
                var counts = new PowerControlsObjectCounts();
                store.GetPowerControlsObjectCounts(null, 0, PowerControlsObjectTypes.AllObjectTypes, false, ref counts);
                Assert.Equal(new[] { 2, 3, 1, 1, 7, 1 }, new[] { counts.NumberOfSites, counts.NumberOfLists, counts.NumberOfHiddenLists, counts.NumberOfFolders,
                    counts.NumberOfItems, counts.NumberOfHiddenItems });

                var site = (SharePointWSSite)store.GetChildren(PowerControlsObjectTypes.Site).Single();
                Assert.Equal("Team", site.DisplayName);
                Assert.Equal(new[] { "Weekly" }, site.GetChildren(PowerControlsObjectTypes.Site).Select(w => w.DisplayName));
                Assert.Equal(new[] { "Tasks", "Shared Documents" }, site.GetChildren(PowerControlsObjectTypes.List).Select(l => l.DisplayName));
                // Asking for Subsite children yields the hidden list, while the subweb "Weekly"
                // comes back under Site.
                Assert.Equal(new[] { "Workflow History" }, site.GetChildren(PowerControlsObjectTypes.Subsite).Select(l => l.DisplayName));
                var reports = (SharePointWSFolder)site.GetList("Shared Documents").GetChildren(PowerControlsObjectTypes.Folder).Single();
                Assert.Equal("Reports", reports.DisplayName);
                Assert.Equal("q1.txt", FirstItem(reports).LeafName);
                Assert.Equal("Finance", reports.GetValueByDisplayName(0, "Category"));
                SharePointWSList tasks = site.GetList("Tasks");
                tasks.Load();
                Assert.Equal(new[] { "Open", "Done" }, Enumerable.Range(0, tasks.GetRowCount()).Select(row => tasks.GetValueByDisplayName(row, "Status")));

                Assert.Null(site.GetList("No such list"));
                // A path below the store's web, such as an existing subweb, counts as the same
                // store, but a path that resolves to no web does not.
                Assert.True(store.IsSameStore(team + "/meeting"));
                Assert.False(store.IsSameStore(team + "/none"));
            }
            // Opening a store on a URL that is no web throws in the store's constructor, so this
            // sits outside the using block and its 404 is read from the response.
            var notAWeb = Assert.Throws<WebException>(() => Store(team + "/none"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)notAWeb.Response).StatusCode);
        }

        [Fact]
        public void Item_DownloadsDocumentAndAttachment()
        {
            // One temp file takes both downloads in turn, and the finally block removes it
            // whatever fails.
            string file = Path.GetTempFileName();
            try
            {
                var site = (SharePointWSSite)Store(team).GetChildren(PowerControlsObjectTypes.Site).Single();
                SharePointWSItem readme = FirstItem(site.GetList("Shared Documents"));
                Assert.True(readme.HasStream);
                readme.ExportNativeFile(file);
                Assert.Equal("Team documents live here.", File.ReadAllText(file));

                SharePointWSItem plan = FirstItem(site.GetList("Tasks"));
                Assert.True(plan.HasAttachment);
                Assert.Equal(new[] { "plan.txt" }, plan.GetAttachmentNames());
                plan.SaveAttachment("plan.txt", file);
                Assert.Equal("1. Agree the scope", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GetSiteUrl_AndProviderForSubWeb()
        {
            string siteUrl;
            Guid id;
            var provider = Provider(team);
            // For a subweb URL, GetSiteUrl returns the site collection's URL and a non-empty site
            // id.
            provider.GetSiteUrl(team + "/meeting", out siteUrl, out id);
            Assert.Equal(team, siteUrl);
            Assert.NotEqual(Guid.Empty, id);

            // The returned provider is bound to the subweb, yet GetRootLevelSite still reports the
            // team site collection.
            ISharePointWSDataProvider meeting = provider.GetSiteDataProvider(new Uri(team + "/meeting"));
            Assert.Equal("Weekly", meeting.GetSite().Attributes["Title"].Value);
            Assert.Equal(team, meeting.GetRootLevelSite().Attributes["Url"].Value);
            Assert.Equal(new[] { "Meeting Series" }, meeting.GetLists().ChildNodes.Cast<XmlNode>().Select(l => l.Attributes["Title"].Value));
            // GetSiteCount on the team provider lists the URLs of its subwebs, here only meeting.
            Assert.Equal(new[] { team + "/meeting" }, provider.GetSiteCount().ChildNodes.Cast<XmlNode>().Select(w => w.Attributes["Url"].Value));
        }

        [Fact]
        public void ViewSchema_OfListView()
        {
            var provider = Provider(team);
            var listId = new Guid(provider.GetList("Tasks").Attributes["ID"].Value);
            Guid view = provider.GetViewName("Lists/Tasks", "All Items");
            // local-name() matches ViewFields whatever namespace the schema uses.
            Assert.Equal(new[] { "Title", "Status" }, provider.GetViewSchema(listId, view).SelectNodes("*[local-name()='ViewFields']/*").Cast<XmlNode>().Select(f => f.Attributes["Name"].Value));

            // An unknown view returns Guid.Empty, but an unknown list raises a SOAP fault whose
            // detail holds the errorcode element.
            Assert.Equal(Guid.Empty, provider.GetViewName("Lists/Tasks", "No such view"));
            var missing = Assert.Throws<SoapException>(() => provider.GetViewName("Lists/None", "All Items"));
            Assert.Equal("0x82000006", missing.Detail.ChildNodes.Cast<XmlNode>().Single(n => n.Name == "errorcode").InnerText);
        }

        [Fact]
        public void UsersAndGroups_OfSiteCollection()
        {
            ISharePointWSDataProvider meeting = Provider(team + "/meeting");
            Assert.Equal(new[] { "i:0#.f|formsmembers|alice", "i:0#.f|formsmembers|bob" }, meeting.GetSiteUsers().Select(u => u.LoginName));
            Assert.Equal("bob@portal.local", meeting.GetSiteUsers()[1].Email);
            SharePointWSGroup group = meeting.GetSiteGroups().Single();
            // A tuple compare checks all four group fields in one assert.
            Assert.Equal(("Team Members", 3, 1, true), (group.Name, group.ID, group.OwnerID, group.OwnerIsUser));
        }

        [Fact]
        public void TransferService_TokenFromCallingProgramsConfig()
        {
            var provider = Provider(team + "/meeting");
            Assert.Equal(2, provider.TargetInformation().WebTemplateId);
            Assert.Equal(new[] { 20240305, 20240312 }, provider.GetMeetingInstances());
            HashSet<string> all, site;
            provider.GetFeatures(out all, out site);
            Assert.Equal(3, all.Count);
            Assert.Equal(new[] { "0c8b1e01-5d2e-4c11-9a55-000000000002" }, site);

            // the same call from a program whose config has another key
            string config = Path.GetTempFileName();
            // Copies this test's config file and replaces the AuthenticationTokenKey value with a
            // different 32-byte key in base64.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace(service.Setting("AuthenticationTokenKey"), Convert.ToBase64String(new byte[32])));
            // Same base directory so the assemblies load, but the altered config, so code in that
            // domain signs with the other key.
            AppDomain other = AppDomain.CreateDomain("other key", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // Only plain values cross domains here: the URL goes in, and the exception's type
                // name comes back. If nothing is thrown, "error" stays unset and the assert fails.
                other.SetData("url", team);
                other.DoCallBack(TargetInformationInDomain);
                Assert.Equal(typeof(FaultException).FullName, other.GetData("error"));
            }
            finally
            {
                AppDomain.Unload(other);
                File.Delete(config);
            }
        }

        /// <summary>
        /// Static, so DoCallBack can run it in the other domain without carrying this instance
        /// along.
        /// </summary>
        private static void TargetInformationInDomain()
        {
            try { Provider((string)AppDomain.CurrentDomain.GetData("url")).TargetInformation(); }
            catch (Exception ex) { AppDomain.CurrentDomain.SetData("error", ex.GetType().FullName); }
        }

        [Fact]
        public void Import_SendsPackageInChunks_ReturnsResultOfLastChunk()
        {
            // A unique folder per run, with the package written next to it as folder.cab.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), package = folder + ".cab";
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Manifest.xml"), "<SPObjects xmlns=\"urn:deployment-manifest-schema\" />");
                var content = new byte[1000];
                // The fixed seed keeps the data the same on each run, and random bytes barely
                // compress, which keeps the package large.
                new Random(1).NextBytes(content);
                File.WriteAllBytes(Path.Combine(folder, "00000001.dat"), content);
                FileCompressor.CompressFiles(folder, package);
                // More than 192 bytes means a chunk size of 64 splits the package into at least
                // four chunks.
                Assert.True(new FileInfo(package).Length > 3 * 64);

                ImportResult result = Provider(team).Import(package, new CopyOptions(), 64);
                Assert.NotNull(result.ImportJobId);
                Assert.NotEqual(DeploymentStatus.InProgress, result.DeploymentStatus);
                // No missing-manifest error shows the service rebuilt a package that still
                // contained Manifest.xml.
                Assert.DoesNotContain(result.FatalErrors, e => e.ErrorMessage.Contains("no Manifest.xml"));
            }
            finally
            {
                Directory.Delete(folder, true);
                File.Delete(package);
            }
        }

        [Fact]
        public void StoragePoint_ReadsBlobThroughFarmProxy()
        {
            // The blob file goes into the folder named by StoragePointBlobFolder under the
            // service's bin.
            string blobs = Path.Combine(service.Bin, service.Setting("StoragePointBlobFolder"));
            Directory.CreateDirectory(blobs);
            // The file name is the four id bytes used below, written in hex.
            File.WriteAllText(Path.Combine(blobs, "5A01FF20"), "blob content");
            var plugin = new RBSPlugin_StoragePoint();
            using (var parent = new Panel())
            {
                // Configures the plugin through its own settings panel: fill the URL box, then
                // close the configurator with true.
                plugin.PopulateConfigurationControls(new RBSHost { ParentControl = parent });
                parent.Controls.Find("urlTextBox", true)[0].Text = team;
                plugin.ConfiguratorClosing(true);
            }
            Assert.True(plugin.IsConfigured(null));

            int column;
            bool wroteToFile;
            using (IDataReader reader = plugin.GetDataReader(new RBSHost { StoreBlobId = new byte[] { 0x5A, 0x01, 0xFF, 0x20 } }, null, null, out column, out wroteToFile))
            {
                Assert.True(reader.Read());
                Assert.Equal("blob content", Encoding.UTF8.GetString((byte[])reader.GetValue(column)));
            }
            // An id with no matching blob file raises ERBSIOError.
            Assert.Throws<ERBSIOError>(() => plugin.GetDataReader(new RBSHost { StoreBlobId = new byte[] { 1 } }, null, null, out column, out wroteToFile));
        }

        /// <summary>The host program's side of a plug-in: its settings panel's parent and a licensed UI helper, and one blob's database row.</summary>
        private class RBSHost : IRBSConfiguratorInfo, IRBSConfiguratorUIHelper, IRBSDatabaseDataProvider
        {
            public Control ParentControl { get; set; }
            /// <summary>
            /// A no-op delegate, so validity changes reported by the plugin are ignored.
            /// </summary>
            public RBSCommonSupport.ConfigurationValidityState ValidationSignal { get { return valid => { }; } }
            public string DatabaseConnectionString { get { return null; } }
            public IRBSDatabaseConfigurationHelper DatabaseConfigurator { get { return null; } }
            public IRBSConfiguratorUIHelper ConfiguratorUIHelper { get { return this; } }
            public void FileStream_DisplayInvalidContainer(string filePath, int reason) { }
            public bool ContinueOpeningWithUnsupportedProviders(List<string> providerList) { return true; }
            public string STR_RBS_UI_GROUPBOX { get { return "{0}"; } }
            public string STR_RBS_UI_GROUPBOX_NO_X_OF_Y { get { return "{0}"; } }
            public string[] GetConfigurationData(string configId) { return null; }
            public bool SetConfigurationData(string configId, string[] newValue) { return false; }
            public string ButtonNextCaption { get { return "Next"; } }
            public string ButtonFinishCaption { get { return "Finish"; } }
            public void DisplayHelp(string rbsProviderName) { }
            /// <summary>
            /// Licensing always passes, so configuration is not blocked.
            /// </summary>
            public bool ValidateLicensing(string rbsProviderName) { return true; }
            public AsyncOperationInfo AsyncOperationInfo { get; set; }
            public byte[] StoreBlobId { get; set; }
            public short BlobStoreId { get { return 1; } }
            public string DBName { get { return "WSS_Content"; } }
            /// <summary>
            /// The database members below throw, so the test only passes if the StoragePoint path
            /// never calls them.
            /// </summary>
            public IDataReader GetBlobStream(string tableName, int tableNumber, string schemaSuffix) { throw new NotSupportedException(); }
            public IRBSBlobStoreRow GetBlobStoresRow() { throw new NotSupportedException(); }
            public IDataReader GetOwners() { throw new NotSupportedException(); }
            public bool TryGetTableNames(string ownerName, out ReadOnlyCollection<string> tables) { throw new NotSupportedException(); }
            public IDataReader GetBlobSizes(string tableName) { throw new NotSupportedException(); }
            public IDataReader GetBlobSizesFromRbsInternalBlobs(int blobStoreId) { throw new NotSupportedException(); }
        }
    }
}
