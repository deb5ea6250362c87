/*
 * Calls each operation of the target service over one session channel per test and checks the
 * answers against the farm description and the template hive the service reads. The operations
 * cover target information for sites and webs, list and base type fields, template names, field
 * and content type definitions with feature priority, and meeting instance IDs. They also cover
 * site collection creation and deletion and recycle bin lookup and deletion. One test sends a
 * token with the wrong text to every operation and checks that each one refuses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Service.Types;
using Xunit;

namespace PC.SharePoint.Service.Tests
{
    /// <summary>TargetService operations on the farm of Farm.xml and the stand-in's hive.</summary>
    public class TargetServiceTests : IClassFixture<RunningService>, IDisposable
    {
        /// <summary>
        /// Team is the site collection most tests ask about; Report is a content type ID whose
        /// lineage is checked below.
        /// </summary>
        private const string Team = "http://portal.local/sites/team", Report = "0x0101009B5E3B6E1CF3462F9C4B3D3A10000001";
        private static readonly Guid Alpha = new Guid("5f1c0a01-0000-4000-8000-000000000001"), Beta = new Guid("5f1c0a01-0000-4000-8000-000000000002");
        private readonly RunningService service;
        private readonly ITargetService client;
        private readonly AuthenticationToken token;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test opens its own channel and
        /// closes it in Dispose.
        /// </summary>
        public TargetServiceTests(RunningService service)
        {
            this.service = service;
            client = service.Client<ITargetService>("TargetService", false);
            token = service.Token("OEM", "OEM");
        }
        public void Dispose() { ((IClientChannel)client).Close(); } // ends the session: the service serves a limited number at once

        /// <summary>"1,3" -> the features BaseColumns and SealedColumns of the hive; "" -> none.</summary>
        private static List<Guid> Features(string numbers)
        {
            // Each number is appended as the last hex digit of a fixed GUID prefix, so it must be
            // a single digit: "1,3" gives two GUIDs ending in 1 and 3. An empty string gives null,
            // not an empty list.
            return numbers.Length == 0 ? null : numbers.Split(',').Select(n => new Guid("0c8b1e01-5d2e-4c11-9a55-00000000000" + n)).ToList();
        }

        [Fact]
        public void GetTargetInformation_DescribesSiteWebAndFarm()
        {
            // A page URL under the meeting web resolves to that web's template.
            var info = client.GetTargetInformation(token, new Uri(Team + "/meeting/default.aspx"));
            Assert.Equal(new Version(16, 0), info.SharePointVersion);
            Assert.Equal(new Version(16, 0, 4351, 1000), info.SharePointBuildVersion);
            Assert.Equal(1600, info.SharePointDataBaseVersion);
            Assert.Equal(2, info.WebTemplateId);
            Assert.Equal(15, info.CompatibilityLevel);
            // The order is read-only, read-locked, write-locked; only the write lock is set on
            // this site.
            Assert.Equal(new[] { false, false, true }, new[] { info.siteLockReadOnly, info.siteLockReadLocked, info.siteLockWriteLocked });
            Assert.False(info.BlockEditForRecordsCenter);
            Assert.Equal(CBAState.Yes, info.siteHasClaimsBasedAuthenticationSupport);
            Assert.Equal("http://portal.local/", info.SiteWebApplication.Url);
            Assert.Equal(new[] { "Portal", "My Sites" }, info.WebApplications.Select(a => a.Name));
            // Web application prefixes are compared as name and path type pairs, in order.
            Assert.Equal(new[] { ("sites", ManagedPathType.WildcardInclusion), ("search", ManagedPathType.ExplicitInclusion) }, info.WebApplications[0].Prefixes.Select(p => (p.Name, p.PathType)));
            Assert.Equal(new[] { "BaseColumns", "OverwriteColumns", "SealedColumns" }, info.Features.Values.OrderBy(n => n));
            // The root site collection answers differently from the team site for records center
            // editing.
            Assert.True(client.GetTargetInformation(token, new Uri("http://portal.local/")).BlockEditForRecordsCenter);
            // A site the farm does not have causes a fault rather than empty information.
            Assert.ThrowsAny<FaultException>(() => client.GetTargetInformation(token, new Uri("http://portal.local/sites/none")));
        }

        [Theory]
        [InlineData(null, 107, "Name=\"Priority\" Type=\"Choice\" DisplayName=\"$Resources:,Priority;\"")] // the web template's list (STS ONET.XML)
        [InlineData(null, 101, "Name=\"_CheckinComment\"")] // a global list
        [InlineData("0c8b1e01-5d2e-4c11-9a55-000000000001", 105, "DisplayName=\"$Resources:core,FullName;\"")] // a feature's list
        public void ListFeatureFields_ByUrlAndByLanguage(string feature, int type, string field)
        {
            // A null feature asks for the list template outside any feature.
            Guid? id = feature == null ? (Guid?)null : new Guid(feature);
            var team = new Uri(Team);
            // All four overloads (by site URL or by language 1033, with and without compatibility
            // level 15) must give the same field; each answer is compressed and read with
            // Decompress.
            foreach (var fields in new[] { client.GetListFeatureFields(token, team, 1, id, type), client.GetListFeatureFieldsByVersion(token, team, 1, id, type, 15),
                client.GetListFeatureFieldsByLanguage(token, 1033, 1, id, type), client.GetListFeatureFieldsByLanguageAndVersion(token, 1033, 1, id, type, 15) })
                Assert.Contains(field, fields.Decompress());
        }

        [Fact]
        public void ListBaseTypeFields_ByUrlAndByLanguage()
        {
            var team = new Uri(Team);
            // The fields of base type 1 must include the file leaf name field in all four forms.
            foreach (var fields in new[] { client.GetListBaseTypeFields(token, team, 1), client.GetListBaseTypeFieldsByVersion(token, team, 1, 15),
                client.GetListBaseTypeFieldsByLanguage(token, 1033, 1), client.GetListBaseTypeFieldsByLanguageAndVersion(token, 1033, 1, 15) })
                Assert.Contains("Name=\"FileLeafRef\" Type=\"File\" DisplayName=\"$Resources:,Name;\"", fields.Decompress());
        }

        [Theory]
        [InlineData(1, "STS")] // follows a comment in webtemp.xml
        [InlineData(2, "MPS")]
        [InlineData(99, null)]
        public void GetTemplateNameById(int id, string name)
        {
            // The unknown template id 99 answers null rather than a fault, in both overloads.
            Assert.Equal(name, client.GetTemplateNameById(token, id, 1033));
            Assert.Equal(name, client.GetTemplateNameByIdAndVersion(token, id, 1033, 15));
        }

        [Fact]
        public void GetFields_WithoutFeatures_FirstDefinitionOrNull_ResourcesResolved()
        {
            // Guid.Empty stands for an ID that no field has.
            var ids = new List<Guid> { Alpha, Guid.Empty };
            foreach (var fields in new[] { client.GetFields(token, ids, new Uri(Team)), client.GetFieldsByLanguage(token, ids, 1033) })
            {
                // An unknown ID maps to a null entry, read here with ?. so that its expected name
                // is null.
                Assert.Equal(new[] { "Alpha", null }, ids.Select(i => fields[i]?.Name));
                Assert.Equal(new[] { "Base Columns", "The first column" }, new[] { fields[Alpha].GroupName, fields[Alpha].Description }); // from the hive's core.resx and fields.resx
            }
        }

        [Theory]
        [InlineData("1,2", ContentTypeFeatureFlags.None, "AlphaOverwrite")] // Overwrite wins
        [InlineData("2,3", ContentTypeFeatureFlags.None, "AlphaOverwrite")] // Sealed does not beat an earlier Overwrite
        [InlineData("3,2", ContentTypeFeatureFlags.None, "AlphaOverwrite")] // ... and a later Overwrite beats it
        [InlineData("", ContentTypeFeatureFlags.Site, "AlphaOverwrite")] // the feature activated on the site
        public void GetFields_FeaturePriority(string features, ContentTypeFeatureFlags flags, string alpha)
        {
            // Beta is affected by neither feature order and keeps its base name.
            var fields = client.GetFieldsWithFeatures(token, new List<Guid> { Alpha, Beta }, new Uri(Team), Features(features), flags);
            Assert.Equal(new[] { alpha, "Beta" }, new[] { fields[Alpha].Name, fields[Beta].Name });
            // The overload by language and version must pick the same definition for Alpha.
            Assert.Equal(alpha, client.GetFieldsByLanguageWithFeaturesAndVersion(token, new List<Guid> { Alpha }, new Uri(Team), 1033, 15, Features(features), flags)[Alpha].Name);
        }

        [Theory]
        [InlineData("", "Document")]
        [InlineData("1,2,3", "DocumentOverwrite")] // stops at Overwrite
        [InlineData("1,3", "DocumentSealed")] // else the last
        public void GetContentTypesInformation_LineageAndFeaturePriority(string features, string document)
        {
            var ids = new List<string> { Report };
            // Without features the plain overload is called; otherwise the feature overload is
            // called with no flags.
            var result = features.Length == 0 ? client.GetContentTypesInformation(token, ids, new Uri(Team))
                : client.GetContentTypesInformationWithFeatures(token, ids, new Uri(Team), Features(features), ContentTypeFeatureFlags.None);
            // Keys run from the root content type down to the requested ID, which comes back in
            // lower case.
            Assert.Equal(new[] { "0x01", "0x0101", Report.ToLower() }, result[Report].Keys);
            Assert.Equal(document, result[Report]["0x0101"].Name);
            // In the empty case Features gives null, so the version overload gets a null feature
            // list.
            Assert.Equal(document, client.GetContentTypesInformationWithFeaturesAndVersion(token, ids, new Uri(Team), Features(features), ContentTypeFeatureFlags.None, 15)[Report]["0x0101"].Name);
        }

        [Fact]
        public void GetInstanceIDs_OfMeetingWorkspace()
        {
            Assert.Equal(new[] { 20240305, 20240312 }, client.GetInstanceIDs(token, new Uri(Team + "/meeting")));
        }

        [Theory]
        [InlineData("http://portal.local", "sites/new", "STS#0", "alice", "Alice#2024", CreateSiteAuthenticationType.Forms, CreateSiteCollectionError.Success)]
        [InlineData("http://portal.local", "sites/new2", "STS#0", "alice", "wrong", CreateSiteAuthenticationType.Forms, CreateSiteCollectionError.LoginFailedForOwner)]
        [InlineData("http://portal.local", "sites/new3", "STS#0", @"CONTOSO\alice", "x", CreateSiteAuthenticationType.Windows, CreateSiteCollectionError.LoginFailedForOwner)] // no domain here
        [InlineData("http://portal.local", "sites/team", "STS#0", "bob", "Bob#2024", CreateSiteAuthenticationType.Forms, CreateSiteCollectionError.SiteCollectionAlreadyExists)]
        [InlineData("http://portal.local", "sites/new4", "NONE#0", "bob", "Bob#2024", CreateSiteAuthenticationType.Forms, CreateSiteCollectionError.SiteTemplateNotInstalled)]
        [InlineData("http://my.local", "personal/new", "STS#0", "bob", "Bob#2024", CreateSiteAuthenticationType.Forms, CreateSiteCollectionError.ContentDatabaseCapacityFull)]
        [InlineData("http://none.local", "sites/new", "STS#0", "bob", "Bob#2024", CreateSiteAuthenticationType.Forms, CreateSiteCollectionError.WebApplicationNotFound)]
        public void CreateSiteCollection_ThenDelete(string webApp, string url, string template, string owner, string password, CreateSiteAuthenticationType type, CreateSiteCollectionError expected)
        {
            var response = client.CreateSiteCollectionWithAuthentication(token, new Uri(webApp), url, "New", "", 1033, template, owner, password, type);
            Assert.Equal(expected, response.Result);
            // Only a successful creation has a URL to check.
            if (expected != CreateSiteCollectionError.Success) return;
            Assert.Equal("http://extranet.local/" + url, response.SiteCollectionUrl); // the forms zone's URL
            // The new site answers with template ID 1, the STS template.
            Assert.Equal(1, client.GetTargetInformation(token, new Uri(response.SiteCollectionUrl)).WebTemplateId);
            // Deleting twice: the first call removes the site, the second finds nothing and
            // answers false, which also leaves the farm as it was for the next case.
            Assert.True(client.DeleteSiteCollection(token, response.SiteCollectionUrl));
            Assert.False(client.DeleteSiteCollection(token, response.SiteCollectionUrl));
        }

        [Theory]
        [InlineData("sites/team/Lists/Tasks", "2_.000", SPXSPRecycleBinItemType.ListItem, 1)] // item ...01 in the first stage
        [InlineData("sites/team/Shared Documents/Old/2023", "a.docx", SPXSPRecycleBinItemType.Folder, 2)] // item ...02 in the second stage: a folder holding dirName
        [InlineData("sites/team/Lists/Tasks", "9_.000", SPXSPRecycleBinItemType.ListItem, 0)]
        public void RecycleBin_CheckThenDelete(string dirName, string leafName, SPXSPRecycleBinItemType type, int stage)
        {
            var team = new Uri(Team);
            // Stage 0 means the item is not in the bin; otherwise the expected ID ends in the
            // stage digit.
            string id = stage == 0 ? null : "2b7e1d5a-0000-4000-8000-00000000000" + stage;
            var item = client.CheckRecycleBinForItem(token, team, dirName, leafName, type);
            // Guid.ToString gives the lower-case hyphenated form that the expected string uses.
            Assert.Equal(id, item?.ID.ToString());
            // The service logs the stage it found the item in; the log is polled for up to 5
            // seconds.
            Assert.True(stage == 0 || SpinWait.SpinUntil(() => service.Output.Contains("in site recycle bin stage " + stage + "."), 5000)); // the service's log
            // Deleting answers true only for an item that was found; when none was found, a new
            // GUID is sent and the answer must be false.
            Assert.Equal(id != null, client.DeleteRecycleBinItem(token, team, item?.ID ?? Guid.NewGuid()));
            // After deletion the item must no longer be found.
            Assert.Null(client.CheckRecycleBinForItem(token, team, dirName, leafName, type));
        }

        [Fact]
        public void InvalidToken_RefusedByEveryOperation()
        {
            var bad = service.Token("OEM", "OTHER");
            var team = new Uri(Team);
            var ids = new List<Guid> { Alpha };
            var cts = new List<string> { "0x01" };
            // Each call is wrapped in an action so one loop can check that every operation faults
            // on the bad token.
            foreach (var call in new Action[] { () => client.GetTargetInformation(bad, team), () => client.GetInstanceIDs(bad, team),
                () => client.GetListFeatureFields(bad, team, 1, null, 107), () => client.GetListFeatureFieldsByVersion(bad, team, 1, null, 107, 15),
                () => client.GetListFeatureFieldsByLanguage(bad, 1033, 1, null, 107), () => client.GetListFeatureFieldsByLanguageAndVersion(bad, 1033, 1, null, 107, 15),
                () => client.GetListBaseTypeFields(bad, team, 1), () => client.GetListBaseTypeFieldsByVersion(bad, team, 1, 15),
                () => client.GetListBaseTypeFieldsByLanguage(bad, 1033, 1), () => client.GetListBaseTypeFieldsByLanguageAndVersion(bad, 1033, 1, 15),
                () => client.GetTemplateNameById(bad, 1, 1033), () => client.GetTemplateNameByIdAndVersion(bad, 1, 1033, 15),
                () => client.GetFields(bad, ids, team), () => client.GetFieldsWithFeatures(bad, ids, team, null, ContentTypeFeatureFlags.None),
                () => client.GetFieldsByLanguage(bad, ids, 1033), () => client.GetFieldsByLanguageWithFeatures(bad, ids, team, 1033, null, ContentTypeFeatureFlags.None),
                () => client.GetFieldsByLanguageWithFeaturesAndVersion(bad, ids, team, 1033, 15, null, ContentTypeFeatureFlags.None),
                () => client.GetContentTypesInformation(bad, cts, team), () => client.GetContentTypesInformationWithFeatures(bad, cts, team, null, ContentTypeFeatureFlags.None),
                () => client.GetContentTypesInformationWithFeaturesAndVersion(bad, cts, team, null, ContentTypeFeatureFlags.None, 15),
                () => client.CheckRecycleBinForItem(bad, team, "sites/team/Lists/Tasks", "2_.000", SPXSPRecycleBinItemType.ListItem),
                () => client.DeleteRecycleBinItem(bad, team, Guid.NewGuid()) })
                Assert.ThrowsAny<FaultException>(call);
            // these two catch the refusal and answer failure
            Assert.Equal(CreateSiteCollectionError.Unknown, client.CreateSiteCollection(bad, new Uri("http://portal.local"), "sites/bad", "", "", 1033, "STS#0", "bob", "Bob#2024").Result);
            // The refused deletion must leave the team site in place; the next line checks this
            // with a valid token on the same channel, which must still answer after all the
            // faults.
            Assert.False(client.DeleteSiteCollection(bad, Team));
            Assert.Equal(1, client.GetTargetInformation(token, team).WebTemplateId);
        }
    }
}
