/*
 * Tests parts of the copy manager without any SharePoint farm. A 2007 copy provider is expected to
 * pass begin and progress calls to SharePointProcessManagerInfo and to return the error action
 * that its UpdateEvent handler sets. WriteSourceDataToFile is fed from a reader that serves one
 * small page. MetaInfoUpdater is expected to move a page layout reference from the old master page
 * gallery path to the new one.
 */
using System;
using System.IO;
using System.Text;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Xunit;

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    public class CopyProviderTests
    {
        [Fact]
        public void ProgressOfACopyReachesTheProcessInfoAndTheAnswerComesBack()
        {
            // The provider from the factory is also used as ICopyManagerProviderProgress through a
            // cast.
            IProcessProvider provider = SharePointProcessManagerProviderFactory.CreateSharePointProcessManagerProvider(ProcessTypeAndVersion.CopySharePoint2007);
            var info = new SharePointProcessManagerInfo();
            provider.BeginEvent += (s, e) => info.OnProcessBegin(e);
            // The handler writes its answer into the event args. OnCopyUpdateProgress is expected
            // to return that value to the caller.
            provider.UpdateEvent += (s, e) => { info.OnProcessUpdate(e); ((CopyUpdateProgressArgs)e).CopyErrorAction = CopyErrorActions.Rename; };
            var progress = (ICopyManagerProviderProgress)provider;

            // Of these counts, the 2 in fourth place is the one expected as the initial number of
            // folders.
            progress.OnCopyBegin(0, 1, 0, 2, 0, 3, 0);
            // One folder that copied successfully is expected to raise the copied folder count to
            // 1.
            CopyErrorActions answer = progress.OnCopyUpdateProgress("sites/a/Docs", "Sub", Guid.NewGuid(), PowerControlsObjectType.Folder, SharePointProcessStatus.CopyCompletedSuccessfully);

            Assert.Equal(CopyErrorActions.Rename, answer);
            Assert.Equal(2, info.InitialNumberOfFolders);
            Assert.Equal(1, info.CopiedNumberOfFolders);
        }

        /// <summary>A page's content in one short chunk, as the stream readers give it.</summary>
        private sealed class PageReader : ISharePointDataReader
        {
            private readonly byte[] data;
            public PageReader(string text) { data = Encoding.UTF8.GetBytes(text); }
            public long? Size { get { return data.Length; } }
            public void ReadDataIntoBuffer(long startIndex, int length, byte[] buffer, out int bytesRead)
            {
                // Clamped to the bytes left and to the requested length, and never below zero. For
                // example, the 17-byte page read from 0 with a large length gives 17, and a read
                // from 17 gives 0.
                bytesRead = (int)Math.Max(0, Math.Min(length, data.Length - startIndex));
                Array.Copy(data, startIndex, buffer, 0, bytesRead);
            }
            /// <summary>
            /// Each call returns a new stream positioned at the start.
            /// </summary>
            public Stream GetColumnStream() { return new MemoryStream(data); }
            public void Dispose() { }
        }

        [Fact]
        public void RewrittenPageKeepsOnlyTheBytesRead()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The file is expected to hold exactly the 17 bytes read, with none of the rest of
                // the buffer.
                MasterCopyManager.WriteSourceDataToFile(new PageReader("<html>Home</html>"), file, new MetaInfoUpdater(null, Guid.Empty, Guid.Empty), "Pages", "Home.aspx");
                Assert.Equal("<html>Home</html>", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void PageLayoutWithoutDescriptionMovesToTheTargetMasterPageGallery()
        {
            var updater = new MetaInfoUpdater(null, Guid.Empty, Guid.Empty)
            {
                OldMasterUrlPath = "/sites/demo/_catalogs/masterpage",
                NewMasterUrlPath = "/sites/team/_catalogs/masterpage",
                NonValidPageLayoutMessageDisplayed = true
            };
            // Only the gallery prefix of the PublishingPageLayout value changes. The title line,
            // the page layout file name and the CRLF line endings are expected unchanged.
            Assert.Equal("vti_title:SW|Home\r\nPublishingPageLayout:SW|/sites/team/_catalogs/masterpage/ArticleLeft.aspx\r\n",
                updater.TransformContentInfo("vti_title:SW|Home\r\nPublishingPageLayout:SW|/sites/demo/_catalogs/masterpage/ArticleLeft.aspx\r\n", "Pages", "Home.aspx"));
        }
    }
}
