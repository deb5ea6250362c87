/*
 * Calls the running service's target, download and content transfer endpoints over WCF. It checks
 * the heartbeat's token status and versions, file downloads from the template hive, refusal of
 * paths outside the hive and of bad tokens, and removal of a job folder. A separate class starts
 * its own service to check that start opens all three endpoints and stop closes them.
 */
using System;
using System.IO;
using System.ServiceModel;
using Service.Types;
using Xunit;

namespace PC.SharePoint.Service.Tests
{
    public class ServiceTests : IClassFixture<RunningService>
    {
        private readonly RunningService service;
        public ServiceTests(RunningService service) { this.service = service; }

        [Theory]
        [InlineData("OEM-A", "OEM-A", TokenStatus.ValidToken)]
        [InlineData("OEM-A", "OEM-B", TokenStatus.InvalidToken)]
        public void Heartbeat_ReportsTokenStatusAndConfiguredVersions(string oem, string encrypted, TokenStatus expected)
        {
            // A token whose encrypted text equals the OEM is valid; a different text makes it
            // invalid.
            var response = service.Client<ITargetService>("TargetService", false).Heartbeat(service.Token(oem, encrypted));
            Assert.Equal(expected, response.TokenStatus);
            Assert.Equal(int.Parse(service.Setting("Version")), response.ServiceVersion);
            Assert.Equal(int.Parse(service.Setting("MaxVersion")), response.ServiceMaxVersion);
        }

        [Theory]
        [InlineData(@"1033\XML\webtemp.xml", true)]
        [InlineData(@"1033\XML\MISSING.XML", false)]
        public void Download_ReturnsFileUnderTemplate(string setupPath, bool found)
        {
            var response = service.Client<IDownloadService>("DownloadService", true).Download(new DownloadRequest(service.Token("OEM", "OEM"), setupPath));
            var bytes = new MemoryStream();
            // The stream is read to the end before Found is checked; for a missing file it must be
            // empty.
            response.FileStream.CopyTo(bytes);
            Assert.Equal(found, response.Found);
            // Backslashes in the requested path become slashes, so the same file is found on the
            // service's file system.
            string file = Path.Combine(service.Bin, "Common Files/Microsoft Shared/web server extensions/16/TEMPLATE", setupPath.Replace('\\', '/'));
            Assert.Equal(found ? File.ReadAllBytes(file) : new byte[0], bytes.ToArray());
        }

        [Fact]
        public void Download_PathOutsideTemplate_Faults()
        {
            var client = service.Client<IDownloadService>("DownloadService", true);
            // The relative path climbs out of the template folder toward the service's config
            // file; the fault must carry the import fault contract.
            Assert.Throws<FaultException<ImportFaultContract>>(() => client.Download(new DownloadRequest(service.Token("OEM", "OEM"), @"..\..\..\..\..\PC.SharePoint.Service.exe.config")));
        }

        [Fact]
        public void InvalidToken_FaultIsNoImportFault()
        {
            var bad = service.Token("OEM", "OTHER");
            // Assert.Throws wants this exact type, so a fault carrying the import fault contract
            // would fail these checks.
            Assert.Throws<FaultException>(() => service.Client<IDownloadService>("DownloadService", true).Download(new DownloadRequest(bad, @"1033\XML\webtemp.xml")));
            Assert.Throws<FaultException>(() => service.Client<IContentTransferService>("ContentTransferService", true).Import(new ImportRequest(bad, "http://portal.local/", new CopyOptions(), new MemoryStream(new byte[1]), null, 0, 1, 1)));
        }

        [Fact]
        public void Cleanup_RemovesJobFolder()
        {
            var jobId = Guid.NewGuid();
            // The job folder lies under the configured temp path in the service's folder and is
            // named by the job GUID.
            string folder = Path.Combine(service.Bin, service.Setting("TempPath"), jobId.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "part"), "x");
            service.Client<IContentTransferService>("ContentTransferService", true).Cleanup(new CleanupRequest(service.Token("OEM", "OEM"), jobId));
            Assert.False(Directory.Exists(folder));
        }
    }

    public class ServiceLifetimeTests
    {
        [Fact]
        public void StartOpensThreeEndpoints_StopClosesThem()
        {
            // Not a class fixture: this test owns its service and stops it itself.
            using (var service = new RunningService())
            {
                Assert.All(service.Ports, p => Assert.True(RunningService.Listening(p)));
                Assert.True(service.Stop());
                // The log line shows that the download endpoint went through the service's stop
                // handling.
                Assert.Contains("Download Service stopped", service.Output);
                Assert.All(service.Ports, p => Assert.False(RunningService.Listening(p)));
            }
        }
    }
}
