/*
 * Opens a read stream over an attachment or a document of a SharePointItem, exposes that stream to
 * callers, and releases the underlying reader when disposed. The constructor picks the item's
 * reader method from the stream type and reports through openedOkay whether the open worked.
 * GetColumnStream forwards to that reader, so it should be called only while the reader is set:
 * after a successful open and before Dispose, which nulls it.
 */
using System;
using System.IO;
using System.Linq;

namespace Valnenix.PowerControls.Types.SharePoint
{
    // Class used to read a Document or Attachment stream
    public class SharePointStreamReader : IDisposable
    {
        SharePointItem mySharePointItem;
        ISharePointDataReader myReader;

        ulong myFileSize;

        public string AttachmentName { get; private set; }

        public SharePointStreamReader(
            SharePointItem sharePointItem, 
            string attachmentName,
            Enumerations.SharePointStreamType streamType,
            out Boolean openedOkay)
        {
            this.AttachmentName = attachmentName;
            this.mySharePointItem = sharePointItem;
            // Both reader calls require this out argument, but its value is not kept.
            bool wasRBS = false;
            switch (streamType)
            {
                case Enumerations.SharePointStreamType.Attachment:
                    myReader = sharePointItem.GetAttachmentReader(
                        this.AttachmentName,
                        null,   // bytesRequested
                        out openedOkay,
                        out wasRBS);
                    break;
                case Enumerations.SharePointStreamType.Document:
                    myReader = sharePointItem.GetDocStreamReader(
                        null,
                        sharePointItem.IsCurrentVersion,
                        sharePointItem.Level,
                        null,   // bytesRequested
                        out openedOkay,
                        out wasRBS);
                    break;
                default:
                    // An unsupported type throws here, before any reader is opened.
                    throw new ArgumentException("'streamType' is not a supported type.");
            }

            // The file size is recorded only when a reader came back, reported a successful open
            // and knows its Size; otherwise myFileSize stays zero.
            if (myReader != null)
            {
                if (openedOkay)
                {
                    if (myReader.Size.HasValue)
                    { myFileSize = (ulong)myReader.Size.Value; }
                }
            }
        }

        public Stream GetColumnStream()
        {
            return myReader.GetColumnStream();
        }

        #region IDisposable Members

        ~SharePointStreamReader()
        {
            Dispose(false);
        }
        /// <summary>
        /// disposing is true from Dispose() and false from the finalizer, so the reader is released
        /// only on the explicit path, and the disposed flag makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (myReader != null)
                    { myReader.Dispose(); 
                      myReader = null; }
                }

                disposed = true;
            }
        }
  
        private bool disposed;
        /// <summary>
        /// Calls the Dispose function.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
