/*
 * Serves a downloaded file through one read-only stream opened in the constructor, used for both
 * positioned buffer reads and the column stream; Dispose closes it and deletes a temporary
 * download.
 */
using System;
using System.IO;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Reads a document or attachment that a web-service item downloaded to a file; a download to
    /// a temporary file is deleted on Dispose.
    /// </summary>
    internal class SharePointWSFileReader : IAttachmentReader
    {
        private readonly string path;
        private readonly bool temporary;
        private readonly FileStream stream;

        internal SharePointWSFileReader(string path, bool temporary, SharePointAttachment attachment)
        {
            this.path = path;
            this.temporary = temporary;
            this.Attachment = attachment;
            this.stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public SharePointAttachment Attachment { get; private set; }

        public long? Size
        {
            get { return this.stream.Length; }
        }

        /// <summary>
        /// Seeks to startIndex and fills the buffer from offset 0; near the end of the file
        /// bytesRead can be below length, and 0 past it.
        /// </summary>
        public void ReadDataIntoBuffer(long startIndex, int length, byte[] buffer, out int bytesRead)
        {
            this.stream.Position = startIndex;
            bytesRead = this.stream.Read(buffer, 0, length);
        }

        public Stream GetColumnStream()
        {
            return this.stream;
        }

        public void Dispose()
        {
            // Closing comes first so the open handle does not block the delete.
            this.stream.Dispose();
            if (this.temporary)
            {
                File.Delete(this.path);
            }
        }
    }
}
