/*
 * Reads one stored item's content, which is either a single stream or a set of pieces keyed by
 * stream id. Initialize must run first. It maps each BSN to a stream id. GetStreams then walks the
 * item's version streams, taking inline content directly and collecting RBS ids for content held
 * externally, and ProcessOneRBSId resolves those ids in parallel. Pieces go into a lock-guarded
 * dictionary that a ShreddedDocument joins into one seekable stream, while a single unpieced
 * stream is kept on its own. GetColumnStream and ReadDataIntoBuffer then serve whichever form was
 * found, and Dispose releases every stream held.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.Shredded.ShreddedStorage;

namespace Valnenix.PowerControls.Types.SharePoint
{
    #region SharePointShreddedRbsFileReader class
    /// <summary>
    /// Class that contains a shredded content from SQL RBS
    /// </summary>
    public abstract class SharePointShreddedRbsFileReader : SharePointFileReader
    {
        #region fields

        /// <summary>
        /// Set only on the explicit Dispose path, so repeated Dispose calls release nothing twice.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Decided in GetStreams from the row count and row type. It then steers every later
        /// branch: storing, reading and returning the stream.
        /// </summary>
        private bool isShredded = false;
        private ShreddedDocument shreddedDocument = null;
        private ColumnStream nonShreddedStream = null;
        /// <summary>
        /// Pieces keyed by stream id, filled by GetStreams and by the parallel ProcessOneRBSId
        /// tasks. Its count is compared with the BSN map to detect a missing piece.
        /// </summary>
        private Dictionary<ulong, ColumnStream> streamIdToContentDict = new Dictionary<ulong, ColumnStream>();
        /// <summary>
        /// Guards every Add to the piece dictionary, because ProcessOneRBSId runs on several
        /// threads at once.
        /// </summary>
        private object lockObject = new object();
        #endregion

        #region Constructors

        /// <summary>
        /// Internal and on an abstract class, so only derived readers in this assembly can create
        /// one.
        /// </summary>
        internal SharePointShreddedRbsFileReader()
            : base()
        {
        }

        ~SharePointShreddedRbsFileReader()
        {
            // Passing false skips all managed cleanup, since Dispose(bool) only releases streams
            // when disposing is true.
            Dispose(false);
        }

        #endregion


        #region Methods
        /// <summary>
        /// Integration function of the SQL RBS content preparation. Prepares the shredded document
        /// </summary>
        /// <param name="siteId">Site id</param>
        /// <param name="itemId">Item id</param>
        /// <param name="level">Level</param>
        /// <param name="dataProvider">SQL data provider to access the content data</param>
        /// <param name="historyVersion">History version id</param>
        /// <param name="partition">Partition id</param>
        /// <param name="use2016FormatVersion">When set to true the 2016 version format is used like va_sps, va_pio and va_pia for example</param>
        internal bool Initialize(Guid siteId, Guid itemId, byte level, ISharePointItemDataProvider dataProvider, int historyVersion, int partition, bool use2016FormatVersion = false)
        {
            // Used only as a prefix for log lines.
            var functionName = "SharePointShreddedRbsFileReader.Initialize()";
            Logger.MethodStart(functionName);

            //Get all shred ids and stream ids and build 2 dictionaries, the 1st shred id to stream id, where all shredded streams are stored in the 2nd dictionary shred id to stream
            var bsnToStreamIdDict = GetBsnToStreamDictionary(siteId, itemId, level, dataProvider, historyVersion, partition);
            // With no BSN rows, nothing is fetched: isShredded stays false and nonShreddedStream
            // stays null, so the method returns false.
            if (bsnToStreamIdDict.Count > 0)
            { // if there are shreds...
                //fetch from SQL the results of the query that breakes the RBS id bsn and siz into 2 sql binary fields and checks if bsn and partition_id from this result set exist in the previously used dictionaries, so all found shreds pairs with the above created dictionary
                var rbsIdStreamIdPairList = GetStreams(siteId, itemId, dataProvider, partition, bsnToStreamIdDict);

                // no performance gain with sequential processing!
                try
                {
                    //paralel processing of all found shreds - for each record the external RBS provider provides the DecompressedStream after Open method is called
                    Parallel.ForEach(rbsIdStreamIdPairList, item => ProcessOneRBSId(dataProvider, bsnToStreamIdDict, item));
                }
                catch (Exception ex)
                {
                    // Parallel.ForEach wraps task failures in an AggregateException, so the first
                    // inner exception is what reaches the caller.
                    Logger.Write(String.Format("{0} - Failed to get all shreds from RBS: {1}", functionName, ex.Message), TraceLevel.Error);
                    throw ex.InnerException;
                }
            }

            // At this point isShredded holds the value GetStreams last assigned, before the
            // parallel fetch began.
            if (isShredded)
            {
                // creates a shredded document based on the task streams and out of it initializes as shredded doc
                shreddedDocument = new ShreddedDocument(streamIdToContentDict);
                // The flag picks which format the document is opened with.
                shreddedDocument.OpenShreddedDoc(use2016FormatVersion);

                // all results that are found have to be in the result, else there is a missing shred in the list
                return streamIdToContentDict.Count == bsnToStreamIdDict.Count;
            }
            else
            {
                // True when the single stream was found either inline or in the blob store.
                return nonShreddedStream != null;
            }
        }
        /// <summary>
        /// Returns the stream to be passed to the SharePointItemDataReader to handle
        /// </summary>
        /// <returns>Returns the property nonShreddedStream or shreddedDocument depending on if the SQL RBS content is shredded or not</returns>
        public override Stream GetColumnStream()
        {
            // The cast lets both branches of the conditional share the Stream type, so callers get
            // one stream whichever storage form was found.
            return !isShredded ? this.nonShreddedStream : (Stream)this.shreddedDocument;
        }

        /// <summary>
        /// For the requested position reads the requested length of data into a buffer and returns the byte number read
        /// </summary>
        /// <param name="startIndex">Position from where to read in the shredded document or the nonShreddedStream</param>
        /// <param name="length">Length of the wanted data</param>
        /// <param name="buffer">Buffer where to read in the data from the object</param>
        /// <param name="bytesRead">Bytes read</param>
        public override void ReadDataIntoBuffer(long startIndex, int length, byte[] buffer, out int bytesRead)
        {
            var functionName = "SharePointShreddedRbsFileReader.ReadDataIntoBuffer";
            Logger.MethodStart(functionName);

            // columnIndex is assigned by GetStreams and ProcessOneRBSId; a value of -1 is taken to
            // mean the reader was never prepared.
            if (columnIndex == -1)
            {
                Logger.Write(String.Format("{0} - Not ready for reading", functionName), TraceLevel.Error);
                throw new InvalidOperationException("Not ready for reading");
            }

            // bytesRead stays 0 when the seek lands anywhere other than startIndex.
            bytesRead = 0;
            long seekResult = 0;
            // Both branches seek to the absolute position and read only if the seek landed exactly
            // there. Read may still return fewer bytes than length near the end of the content.
            if (!isShredded)
            {
                seekResult = nonShreddedStream.Seek(startIndex, SeekOrigin.Begin);
                if (seekResult == startIndex)
                {
                    bytesRead = nonShreddedStream.Read(buffer, 0, length);
                }
            }
            else
            {
                seekResult = shreddedDocument.Seek(startIndex, SeekOrigin.Begin);
                if (seekResult == startIndex)
                {
                    bytesRead = shreddedDocument.Read(buffer, 0, length);
                }
            }
            // Checked after the read attempt. A negative seek result is reported as out of range.
            if (seekResult < 0)
            {
                Logger.Write(functionName + " - Seek resulted in error code " + seekResult.ToString() + " for requested position of " + startIndex.ToString(), TraceLevel.Error);
                throw new ArgumentOutOfRangeException("Seek resulted in error code " + seekResult.ToString() + " for requested position of " + startIndex.ToString());
            }
            // For example, asking for position 100 and landing at 90 reads nothing and throws
            // here.
            if (seekResult != startIndex)
            {
                Logger.Write(functionName + " - Seek result of " + seekResult.ToString() + " did not match requested position of " + startIndex.ToString(), TraceLevel.Error);
                throw new ArgumentException("Seek result of " + seekResult.ToString() + " did not match requested position of " + startIndex.ToString());
            }
        }
        #endregion

        #region Helper

        #region GetBsnToStreamDictionary
        /// <summary>
        /// Runs the SQL query for getting all shred ids and stream ids
        /// </summary>
        /// <param name="siteId">Site id</param>
        /// <param name="itemId">Item id</param>
        /// <param name="level">Level</param>
        /// <param name="dataProvider">SQL data provider to access the content data</param>
        /// <param name="histVersion">History version</param>
        /// <param name="partition">Partition id</param>
        /// <returns>Returns a dictionary of shred id to stream id</returns>
        internal static Dictionary<long, long> GetBsnToStreamDictionary(Guid siteId, Guid itemId, byte level, ISharePointItemDataProvider dataProvider, int histVersion, int partition)
        {
            // Keys are BSNs, values are stream ids, one entry per row of the docs-to-streams
            // query.
            var bsnToStreamMap = new Dictionary<long, long>();
            using (var reader = dataProvider.GetAllDocsToStreams(siteId, itemId, histVersion, level, partition))
            {
                while (reader.Read())
                {
                    var streamId = DbConvert.To<long>(reader["StreamId"]);
                    var bsn = DbConvert.To<long>(reader["BSN"]);
                    // Dictionary.Add throws ArgumentException if the query returns the same BSN
                    // twice.
                    bsnToStreamMap.Add(bsn, streamId);
                }
            }
            return bsnToStreamMap;
        }

        #endregion GetBsnToStreamDictionary

        #region GetStreams

        /// <summary>
        /// Runs the SQL query for getting the RBS id and if shredded the streams from the RBS DB
        /// </summary>
        /// <param name="siteId">Site id</param>
        /// <param name="itemId">Item id</param>
        /// <param name="dataProvider">SQL data provider to access the content data</param>
        /// <param name="partition">Partition id</param>
        /// <param name="bsnToStreamIdDict">Dictionary of shred id to stream id</param>
        /// <returns>Returns a list of tuples of 1st the RBS id and 2nd the shred id</returns>
        internal List<Tuple<byte[], long>> GetStreams(Guid siteId, Guid itemId, ISharePointItemDataProvider dataProvider, int partition, Dictionary<long, long> bsnToStreamIdDict)
        {
            var functionName = "SharePointShreddedRbsFileReader.GetStreams";
            // Capacity is preset to the BSN count, the most RBS ids that can be collected.
            var rbsIdStreamIdPairList = new List<Tuple<byte[], long>>(bsnToStreamIdDict.Count);
            using (var reader = dataProvider.GetVersionStreams(siteId, itemId, partition))
            {
                while (reader.Read())
                {
                    var bsn = DbConvert.To<long>(reader["BSN"]);
                    // Rows whose BSN is not in the map from GetBsnToStreamDictionary are ignored.
                    if (bsnToStreamIdDict.ContainsKey(bsn))
                    {
                        var type = DbConvert.To<byte>(reader["Type"]);
                        // Reassigned on each matching row. One BSN with type 0 counts as a single
                        // unpieced stream; two or more BSNs, or any nonzero type, count as pieces.
                        isShredded = bsnToStreamIdDict.Count != 1 || type != 0;
                        // Stored in the inherited field that ReadDataIntoBuffer checks and that
                        // GetColumnStream calls use here.
                        columnIndex = reader.GetOrdinal("Content");
                        // Non-null Content means the bytes are inline in this row; otherwise the
                        // row's RbsId points to external storage.
                        if (!reader.IsDBNull(columnIndex))
                        {
                            if (isShredded)
                            {
                                var colStream = ((IColumnStreamProvider)reader).GetColumnStream(columnIndex);
                                // Taken even in this sequential loop, because the same dictionary
                                // is also written under this lock by ProcessOneRBSId.
                                lock (lockObject)
                                {
                                    // The BSN is translated to its stream id, which becomes the
                                    // key ShreddedDocument receives.
                                    streamIdToContentDict.Add((ulong)bsnToStreamIdDict[bsn], colStream);
                                }
                                continue;
                            }
                            else
                            {
                                // When several rows match, each assignment replaces the previous
                                // stream.
                                this.nonShreddedStream = ((IColumnStreamProvider)reader).GetColumnStream(columnIndex);
                            }
                        }
                        else
                        {
                            int indexClm = reader.GetOrdinal(@"RbsId");
                            byte[] RbsId = null;
                            if (!reader.IsDBNull(indexClm))
                            {
                                RbsId = DbConvert.To<byte[]>(reader["RbsId"]);
                            }
                            // A null RbsId is only logged. When the content is in pieces, the
                            // missing piece later makes Initialize return false through its count
                            // check.
                            if (RbsId != null)
                            {
                                rbsIdStreamIdPairList.Add(new Tuple<byte[], long>(RbsId, bsn));
                            }
                            else
                            {
                                Logger.Write(String.Format("{0} - Failed to open doc stream, RbsId is null.", functionName), TraceLevel.Error);
                            }
                        }
                    }
                }
            }
            return rbsIdStreamIdPairList;
        }
        #endregion GetStreams


        #region ProcessOneRBSId
        /// <summary>
        /// For the given RBS id, finds and acquires the related BLOB_STORE_ID
        /// </summary>
        /// <param name="dataProvider">SQL data provider to access the content data</param>
        /// <param name="bsnToStreamIdDict">Dictionary of shred id to stream id</param>
        /// <param name="item">Tuple of 1st RBS id and 2nd shred id</param>
        internal void ProcessOneRBSId(ISharePointItemDataProvider dataProvider, Dictionary<long, long> bsnToStreamIdDict, Tuple<byte[], long> item)
        {
            var functionName = "SharePointShreddedRbsFileReader.ProcessOneRBSId";
            try
            {
                // The RBS id is split into an 8-byte store blob id and the 4-byte value after it,
                // so it must be at least 12 bytes long.
                long storeBlobID = SharePointStaticFunctions.ByteArrayToInt64(item.Item1, 0, 8);
                int staticBlobID = SharePointStaticFunctions.ByteArrayToInt32(item.Item1, 8, 4);

                // These stay null, and dataLength stays -1, unless a blob info row is read and
                // decoded; the check below relies on that.
                byte[] storePoolID = null;
                byte[] blobStoreID = null;
                short dataLength = -1;
                using (var reader = dataProvider.GetBlobInfo(storeBlobID, staticBlobID))
                {
                    if (reader.Read())
                    {
                        reader.GetOrdinal("length");
                        SharePointStaticFunctions.DecodeBlobInfo(ref storePoolID, ref blobStoreID, ref dataLength, reader);
                    }
                }

                // If any value was not filled, for example because no blob info row came back, the
                // piece is skipped with a log entry rather than an exception.
                if (storePoolID != null && dataLength != -1 && blobStoreID != null)
                {
                    var dataProviderCasted = dataProvider as ISharePointContentDatabaseDataProvider;

                    bool spansSubqueries = false;
                    // FindBlobStream returns a reader over the blob content and reports the
                    // content column through columnIndex.
                    using (var reader = SharePointStaticFunctions.FindBlobStream(dataProviderCasted, dataProvider, storePoolID, blobStoreID, dataLength, dataProvider.RBSProvider, null, out columnIndex, out spansSubqueries))
                    {
                        // isShredded is read only here; GetStreams fixed it before the parallel
                        // loop started.
                        if (isShredded)
                        {
                            var colStream = ((IColumnStreamProvider)reader).GetColumnStream(columnIndex);
                            lock (lockObject)
                            {
                                // Item2 is the BSN, translated to its stream id for the dictionary
                                // key, as in GetStreams.
                                streamIdToContentDict.Add((ulong)bsnToStreamIdDict[item.Item2], colStream);
                            }
                        }
                        else
                        {
                            this.nonShreddedStream = ((IColumnStreamProvider)reader).GetColumnStream(columnIndex);
                        }
                    }
                }
                else
                {
                    Logger.Write(String.Format("{0} - Failed to open doc stream, store_blob_id, stor_pool_id or blob_store_id is null.", functionName), TraceLevel.Error);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failed to get RBS stream: {1}.", functionName, ex.Message), TraceLevel.Error);
                // A bare throw keeps the original stack. Parallel.ForEach then wraps the exception
                // for Initialize to unwrap.
                throw;
            }
        }
        #endregion ProcessOneRBSId

        #endregion Helper

        #region override methods

        /// <summary>
        /// Only the explicit path (disposing true) releases anything and sets the disposed flag;
        /// the finalizer path does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // close and dispose the managed resources
                    if (this.shreddedDocument != null)
                    {
                        // The document goes first, since it was built over the piece streams
                        // released just after.
                        this.shreddedDocument.Dispose();
                        this.shreddedDocument = null;
                    }

                    // Each piece stream is disposed on its own, then the dictionary is emptied so
                    // no entry is disposed again.
                    foreach (var colEntry in this.streamIdToContentDict)
                    {
                        colEntry.Value.Dispose();
                    }
                    this.streamIdToContentDict.Clear();

                    if (this.nonShreddedStream != null)
                    {
                        this.nonShreddedStream.Dispose();
                        this.nonShreddedStream = null;
                    }

                    // Called only on the explicit path, after this class has released its own
                    // streams.
                    base.Dispose(disposing);

                    this.disposed = true;
                }
            }
        }

        #endregion
    }
    #endregion
}
