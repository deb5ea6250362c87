/*
 * Builds deployment export packages for several SharePoint builds and reads back the manifest each
 * one writes. Each test passes the same build as both versions of a TargetInformation and takes a
 * manifest cache from ExportPackageBuilderFactory. It initializes that cache on disk at temp +
 * ".cache" and has the factory create the builder for a list item, a document library or a site.
 * It then calls WriteManifest, which writes and reloads the manifest and returns the one element
 * found by object type. xUnit makes a new instance for each test run, so temp and the three Guids
 * differ every time, and the tests look for those Guids in the manifest's attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Xunit;

namespace Valnenix.PowerControls.Types.SharePoint.Tests.SPDeployment
{
    /// <summary>Packages for each target version: the factory picks the builder and cache, and the
    /// manifest is written through the disk cache. The builds name 2007, 2010, 2013, 2016 and 2019.</summary>
    public class ExportPackageBuilderTests
    {
        /// <summary>
        /// Passed to each builder as its folder; with .cache appended, it is the cache file's path.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Guid web = Guid.NewGuid(), list = Guid.NewGuid(), item = Guid.NewGuid();

        private static XmlElement WriteManifest(ExportPackageBuilderBase builder, string objectType, string element)
        {
            builder.CreateManifest();
            builder.WriteManifestToFile();
            var manifest = new XmlDocument();
            manifest.Load(Directory.GetFiles(builder.GetTemporaryFolder(), "Manifest*.xml")[0]);
            Directory.Delete(builder.GetTemporaryFolder(), true);
            var ns = new XmlNamespaceManager(manifest.NameTable);
            ns.AddNamespace("m", "urn:deployment-manifest-schema");
            return (XmlElement)manifest.SelectSingleNode("/m:SPObjects/m:SPObject[@ObjectType='" + objectType + "']/m:" + element, ns);
        }

        [Theory]
        [InlineData("12.0.0.6219")]
        [InlineData("14.0.7015.1000")]
        [InlineData("15.0.4569.1000")]
        [InlineData("16.0.4351.1000")]
        [InlineData("16.0.10337.12109")]
        public void ListItemPackage(string build)
        {
            var target = new TargetInformation(new Version(build), new Version(build), 0, 1, false, false, false, null, null, false);
            var fields = new XmlDocument();
            // One text field, Title, stored in column nvarchar1; the values dictionary passed to
            // the builder gives that column the value Hello.
            fields.LoadXml("<Fields><Field Type=\"Text\" Name=\"Title\" ColName=\"nvarchar1\" ID=\"" + Guid.NewGuid() + "\"/></Fields>");
            using (IManifestObjectCache cache = ExportPackageBuilderFactory.GetCache(target))
            {
                // The cache is initialized before any builder receives it.
                cache.InitializeCache(true, temp + ".cache");
                var builder = (ExportPackageBuilderBase)ExportPackageBuilderFactory.GetExportItemPackageBuilder(target, temp, "http://localhost", "/", web, list,
                    Guid.NewGuid(), "Lists/Tasks", 1, "1_.000", item, 1, 1, new byte[] { 1, 0 }, "1.0", fields.DocumentElement,
                    new Dictionary<string, string> { { "nvarchar1", "Hello" } }, new List<TargetLinkInfo>(), DateTime.Now, DateTime.Now,
                    ModerationStatusType.Approved, null, cache);
                // Export settings name the ListItem type and the root-objects XML holds a
                // RootObject element; both come back as strings without writing the manifest.
                Assert.Contains("Type=\"ListItem\"", builder.CreateExportSettings());
                Assert.Contains("<RootObject", builder.CreateRootObjects());

                XmlElement listItem = WriteManifest(builder, "SPListItem", "ListItem");
                // The item Guid becomes the list item's DocId, and the first grandchild of
                // ListItem is the schema's field, recognised by its Name Title.
                Assert.Equal(item.ToString(), listItem.GetAttribute("DocId"));
                Assert.Equal("Title", ((XmlElement)listItem.FirstChild.FirstChild).GetAttribute("Name"));
            }
        }

        [Theory]
        [InlineData("12.0.0.6219")]
        [InlineData("14.0.7015.1000")]
        [InlineData("15.0.4569.1000")]
        [InlineData("16.0.4351.1000")]
        [InlineData("16.0.10337.12109")]
        public void DocumentLibraryPackage(string build)
        {
            var target = new TargetInformation(new Version(build), new Version(build), 0, 1, false, false, false, null, null, false);
            using (IManifestObjectCache cache = ExportPackageBuilderFactory.GetCache(target))
            {
                cache.InitializeCache(true, temp + ".cache");
                var builder = (ExportPackageBuilderBase)ExportPackageBuilderFactory.GetExportDocumentLibraryPackageBuilder(target, temp, list, Guid.NewGuid(),
                    Guid.NewGuid(), "Documents", web, "/", "Shared Documents", SharePointListServerTemplate.DocumentLibrary, "http://localhost", null, null,
                    SPBaseType.DocumentLibrary, 0, null, "", DateTime.Now, 1, 0, "", 0, 0, 1, item, null, null, null, null, null, null, null, false, null, null, cache);

                // list is expected as the library's Id, and item, passed among the trailing
                // arguments, as its DocumentTemplateId.
                XmlElement library = WriteManifest(builder, "SPDocumentLibrary", "DocumentLibrary");
                Assert.Equal(list.ToString(), library.GetAttribute("Id"));
                Assert.Equal(item.ToString(), library.GetAttribute("DocumentTemplateId"));
            }
        }

        /// <summary>
        /// Site builder shared by the two site tests; only temp, web and the cache vary, and every
        /// other positional value is fixed.
        /// </summary>
        private IExportSitePackageBuilder Site(TargetInformation target, IManifestObjectCache cache)
        {
            return ExportPackageBuilderFactory.GetExportSitePackageBuilder(target, temp, web, "http://localhost/sites/team", "/sites/team", "projects", "Projects", 7, 1033, "English", 0, null, DateTime.Now,
                1033, 1033, "", 0, false, 1, 0, 25, 0, false, 0, 62, 480, 1020, 0, "", "", 0, false, false, null, null, "STS#0", "Disabled", true, "", null, null, null, false, null,
                null, null, null, null, false, 15, 0, false, null, false, false, false, false, false, true, false, true, true, false, "Automatic", false, false, false, cache);
        }

        /// <summary>A content type that the source marks hidden with the schema's word TRUE.</summary>
        [Theory]
        [InlineData("14.0.7015.1000")]
        [InlineData("15.0.4569.1000")]
        [InlineData("16.0.4351.1000")]
        [InlineData("16.0.10337.12109")]
        public void SitePackage_HiddenContentType(string build)
        {
            // Unlike the other theories, this one runs no 12.0 build.
            var target = new TargetInformation(new Version(build), new Version(build), 0, 1, false, false, false, null, null, false);
            using (IManifestObjectCache cache = ExportPackageBuilderFactory.GetCache(target))
            {
                cache.InitializeCache(true, temp + ".cache");
                IExportSitePackageBuilder site = Site(target, cache);
                site.AddContentType("0x0100AB", "<ContentType ID=\"0x0100AB\" Name=\"Internal\" Hidden=\"TRUE\"/>", web, null, "/sites/team/projects");
                // The manifest must keep Hidden as the exact word TRUE taken from the content
                // type's schema XML.
                Assert.Equal("TRUE", WriteManifest((ExportPackageBuilderBase)site, "SPContentType", "ContentType").GetAttribute("Hidden"));
            }
        }

        /// <summary>Navigation whose last node is a top node while the nodes below the previous one are pending, and a field
        /// template whose schema is empty.</summary>
        [Theory]
        [InlineData("12.0.0.6219")]
        [InlineData("14.0.7015.1000")]
        [InlineData("15.0.4569.1000")]
        [InlineData("16.0.4351.1000")]
        [InlineData("16.0.10337.12109")]
        public void SitePackage_NavigationEndingInTopNode_EmptyFieldTemplate(string build)
        {
            var target = new TargetInformation(new Version(build), new Version(build), 0, 1, false, false, false, null, null, false);
            using (IManifestObjectCache cache = ExportPackageBuilderFactory.GetCache(target))
            {
                cache.InitializeCache(true, temp + ".cache");
                IExportSitePackageBuilder site = Site(target, cache);
                var none = new Dictionary<string, string>();
                // Three nodes in this order: Home, then Plan, then Links with the flag true;
                // AddWebStructure(false) then writes the structure.
                site.AddWebStructureElement(0, 0, 1, DateTime.Now, 1, "Home", null, "/sites/team/projects", 1, false, none);
                site.AddWebStructureElement(1, 0, 2, DateTime.Now, 0, "Plan", null, "/sites/team/projects/Plan.aspx", 0, false, none);
                site.AddWebStructureElement(0, 1, 3, DateTime.Now, 1, "Links", null, "/sites/team/links", 0, true, none);
                site.AddWebStructure(false);
                // A field template with empty schema strings; no assertion reads it, so it passes
                // when writing the manifest does not throw.
                site.AddFieldTemplate(Guid.NewGuid(), "", "", "Custom", "Empty", web, "/sites/team/projects");

                XmlElement structure = WriteManifest((ExportPackageBuilderBase)site, "DeploymentWebStructure", "WebStructure");
                Assert.Equal("1", ((XmlElement)structure.SelectSingleNode("//*[@Id='2']").ParentNode).GetAttribute("Id"));
            }
        }
    }
}
