/*
 * Reads one document version's bytes through an ADO.NET data reader. Initialize2010 fetches the
 * version row and keeps the reader and the ordinal of its content column in shared fields. When
 * the inline Content column is null, it uses the row's RbsId to look up blob details, then
 * replaces the reader with one over the externally stored blob. Initialize2010 must succeed before
 * ReadDataIntoBuffer or GetColumnStream is called. Dispose releases the cached stream and the
 * reader.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Valnenix.Diagnostics;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using System.Diagnostics;
using System.Data;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Abstract class used by the Valnenix on SharePoint project
    /// to read the content of a SharePoint document.
    /// </summary>
    public abstract class SharePointFileReader : IDisposable, ISharePointDataReader
    {
        /// <summary>
        /// Stream of bytes of the version data
        /// </summary>
        private Stream documentContent;

        /// <summary>
        /// Index of the Content column.
        /// </summary>
        protected int columnIndex = -1;

        /// <summary>
        /// Size of the content.
        /// </summary>
        protected long? size = null;

        /// <summary>
        /// Size of the content file.
        /// </summary>
        public virtual long? Size
        {
            // Stays null unless the external-blob path in Initialize2010 read a length, so inline
            // content reports no size here.
            get { return size; }
            private set { size = value; }
        }

        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Replaced during Initialize2010 when content moves from the version row to a blob reader,
        /// and owned (disposed) by this class.
        /// </summary>
        protected IDataReader DataReader;

        /// <summary>
        /// Reads data from the document content
        /// </summary>
        /// <param name="startIndex">Location of data to read.</param>
        /// <param name="length">The amount of data to read.</param>
        /// <param name="buffer">Buffer to write the data to.</param>
        /// <param name="bytesRead">The amount of data read.</param>
        public virtual void ReadDataIntoBuffer(long startIndex, int length, byte[] buffer, out int bytesRead)
        {
            string m = "SharePointFileReader::ReadDataIntoBuffer";
            Logger.MethodStart(m, new object[] { startIndex, length });
            // columnIndex is only set from -1 once Initialize2010 has found a row, so this rejects
            // reads before initialization.
            if (columnIndex == -1)
            {
                Logger.Write(String.Format("{0} - Not ready for reading.", m), TraceLevel.Warning);
                throw new InvalidOperationException("Not ready for reading");
            }
            // GetBytes returns the bytes actually copied, which can be fewer than requested near
            // the end of the data; for example, asking for 4096 bytes at offset 0 of 1000-byte
            // content gives bytesRead 1000.
            bytesRead = (int)DataReader.GetBytes(columnIndex, startIndex, buffer, 0, length);
            Logger.MethodEnd(m);
        }

        /// <summary>
        /// Gets the document stream
        /// </summary>
        /// <returns>Document content</returns>
        public virtual Stream GetColumnStream()
        {
            // The stream is created once and cached, so repeated calls return the same object, and
            // Dispose later closes it.
            if (documentContent == null)
            {
                var columnStreamProvider = DataReader as IColumnStreamProvider;
                // Readers that do not implement IColumnStreamProvider yield null rather than an
                // exception.
                documentContent = columnStreamProvider != null ? columnStreamProvider.GetColumnStream(columnIndex) : null;
            }

            return documentContent;
        }

        #region IDisposable Members

        /// <summary>
        /// Perform application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Cleanup has already run, so the garbage collector is told no finalization is needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the actuall cleanup.
        /// </summary>
        /// <param name="disposing">True when called from within the class</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Managed members are released only on an explicit Dispose, not during
                // finalization.
                if (disposing)
                {
                    if (documentContent != null)
                    {
                        documentContent.Dispose();
                        documentContent = null;
                    }

                    if (DataReader != null)
                    {
                        DataReader.Dispose();
                        DataReader = null;
                    }
                }

                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// The specialized init for 2010
        /// </summary>
        /// <param name="dataProvider">The data pipe</param>
        /// <param name="siteId">The id of the SPSite object</param>
        /// <param name="itemId">The id of the item in question</param>
        /// <param name="outputFilename">The output file if using RBS</param>
        /// <param name="wroteToFile">flags whethet RBS wrote to a file</param>
        /// <returns>Whether an agent data reader is used </returns>
        protected virtual bool Initialize2010(
            ISharePointItemDataProvider dataProvider, Guid siteId, Guid itemId, 
            int internalVersion, string outputFilename, out bool wroteToFile)
        {
            string m = "SharePointFileReader.Initialize2010";
            Logger.MethodStart(m);

            // Stays false on every path except an inline Content value or a successfully opened
            // blob reader.
            bool isReaderReady = false;
            wroteToFile = false;

            // Get the Document Version Content.
            DataReader = dataProvider.GetVersionStream(siteId, itemId, internalVersion);

            // Only the first row is examined; with no row the method returns false and columnIndex
            // remains -1.
            if (DataReader.Read() == true)
            {
                columnIndex = DataReader.GetOrdinal("Content");

                // Non-null inline content means the current reader and column can serve reads
                // directly.
                if (!DataReader.IsDBNull(columnIndex))
                {
                    isReaderReady = true; // meaning data is ready to be read and the reader should not be used by another process
                }
                else
                {
                    // A null Content column means the bytes live in external blob storage,
                    // identified by the RbsId column.
                    int index = DataReader.GetOrdinal("RbsId");
                    byte[] rbsId = null;
                    if (!DataReader.IsDBNull(index))
                    {
                        rbsId = DbConvert.To<byte[]>(DataReader["RbsId"]);
                        // The version reader is closed once RbsId is copied, because DataReader
                        // will be replaced by a blob reader.
                        DataReader.Dispose();
                        DataReader = null;
                    }

                    if (rbsId != null)
                    {
                        // The first 8 bytes of RbsId form the 64-bit store blob id and the next 4
                        // bytes form the 32-bit blob store id.
                        long store_blob_id = SharePointStaticFunctions.ByteArrayToInt64(rbsId, 0, 8);
                        int blob_store_id = SharePointStaticFunctions.ByteArrayToInt32(rbsId, 8, 4);
                        byte[] options = null;
                        byte[] metadata = null;
                        short stor_pool_id = -1;

                        // using directive disposes the data reader

                        using (IDataReader infoReader = dataProvider.GetBlobInfo(store_blob_id, blob_store_id))
                        {
                            if (infoReader.Read())
                            {
                                index = infoReader.GetOrdinal("length");
                                // The blob's length column becomes the value reported by Size.
                                size = infoReader.GetInt64(index);

                                SharePointStaticFunctions.DecodeBlobInfo(ref options, ref metadata, ref stor_pool_id, infoReader);
                            }
                        }

                        // If the info reader returned no row, these stay at their initial null and
                        // -1 values, and the error branch is taken.
                        if (options != null && stor_pool_id != -1 && metadata != null)
                        {
                            using (IDataReader poolInfoReader = dataProvider.GetBlobPoolInfo(stor_pool_id, blob_store_id))
                            {
                                ISharePointContentDatabaseDataProvider contentDataPipe = dataProvider as ISharePointContentDatabaseDataProvider;
                                // FindBlobStream supplies the new reader and, through out
                                // parameters, the column to read and whether the blob was written
                                // to outputFilename; contentDataPipe is null when the provider
                                // lacks that interface.
                                DataReader = SharePointStaticFunctions.FindBlobStream(contentDataPipe, 
                                    dataProvider, options, metadata, stor_pool_id, dataProvider.RBSProvider, outputFilename, out columnIndex, out wroteToFile);
                                
                                // A null result leaves DataReader null and the method reports not
                                // ready.
                                if (DataReader != null)
                                {
                                    isReaderReady = true;
                                }
                            }
                        }
                        else
                        {
                            Logger.Write(String.Format("{0} - Failed to open doc stream, store_blob_id, stor_pool_id or blob_store_id is null.", m), TraceLevel.Error);
                        }
                    }
                    else
                    {
                        Logger.Write(String.Format("{0} - Failed to open doc stream, RbsId is null.", m), TraceLevel.Error);
                    }
                }
            }
            Logger.MethodEnd(m);

            // Callers must check this before reading, since a false result can leave DataReader
            // null or columnIndex unset.
            return isReaderReady;
        }
    }
}
