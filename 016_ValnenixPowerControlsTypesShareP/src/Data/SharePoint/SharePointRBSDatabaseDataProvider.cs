/*
 * Serves the blob-store plug-ins' questions about one content database and one blob store by
 * passing them on to the item provider and the content-database provider. The id of a single blob
 * is optional. Table names come from matching catalogue rows: owners against tables. The
 * FILESTREAM members add a header file to the files builder that the content database is opened
 * from. Members that use Concrete cast the content-database provider to
 * SharePointContentDatabaseDataProvider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using Valnenix.Controls;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.Data.SharePoint
{
    /// <summary>What the blob-store plug-ins read from one content database for one blob store (and blob).</summary>
    public class SharePointRBSDatabaseDataProvider : IRBSDatabaseDataProvider, IRBSDatabaseConfigurationHelper
    {
        /// <summary>
        /// Concrete casts this field, so GetBlobSizes, GetBlobSizesFromRbsInternalBlobs and the
        /// FILESTREAM members throw InvalidCastException for any other implementation.
        /// </summary>
        private readonly ISharePointContentDatabaseDataProvider contentDb;
        private readonly ISharePointItemDataProvider itemDataProvider;

        /// <summary>
        /// Leaves StoreBlobId null for callers that only need the store, not one blob.
        /// </summary>
        public SharePointRBSDatabaseDataProvider(ISharePointContentDatabaseDataProvider contentDb, ISharePointItemDataProvider itemDataProvider, short blobStoreId)
            : this(contentDb, itemDataProvider, null, blobStoreId)
        {
        }

        public SharePointRBSDatabaseDataProvider(ISharePointContentDatabaseDataProvider contentDb, ISharePointItemDataProvider itemDataProvider, byte[] storeBlobId, short blobStoreId)
        {
            this.contentDb = contentDb;
            this.itemDataProvider = itemDataProvider;
            StoreBlobId = storeBlobId;
            BlobStoreId = blobStoreId;
        }

        public AsyncOperationInfo AsyncOperationInfo { get; set; }
        public byte[] StoreBlobId { get; private set; }
        public short BlobStoreId { get; private set; }

        public string DBName
        {
            // Asks the content database for its properties on every read; nothing is cached.
            get { return contentDb.GetProperties().DatabaseProperties.Database; }
        }

        private SharePointContentDatabaseDataProvider Concrete
        {
            get { return (SharePointContentDatabaseDataProvider)contentDb; }
        }

        public IDataReader GetBlobStream(string tableName, int tableNumber, string schemaSuffix)
        {
            // Passes StoreBlobId along, which is null when the first constructor was used.
            return itemDataProvider.GetBlobStream(tableName, tableNumber, schemaSuffix, StoreBlobId);
        }

        /// <summary>
        /// On success the returned row owns the still-open reader, and disposing the row closes it.
        /// With no row, the reader is closed here before the throw.
        /// </summary>
        IRBSBlobStoreRow IRBSDatabaseDataProvider.GetBlobStoresRow()
        {
            IDataReader reader = itemDataProvider.GetBlobStoresRow(BlobStoreId);
            if (reader.Read())
                return new BlobStoreRow(reader);
            reader.Dispose();
            throw new InvalidOperationException("Blob store " + BlobStoreId + " is not in the database.");
        }

        /// <summary>
        /// Returns the reader unread; the caller owns it and must dispose it.
        /// </summary>
        IDataReader IRBSDatabaseConfigurationHelper.GetBlobStoresRow()
        {
            return itemDataProvider.GetBlobStoresRow(BlobStoreId);
        }

        public IDataReader GetOwners()
        {
            return contentDb.GetOwners();
        }

        /// <summary>The user tables of one owner (schema), from the catalogue rows GetOwners/GetTables return.</summary>
        public bool TryGetTableNames(string ownerName, out ReadOnlyCollection<string> tables)
        {
            // First pass: collects the ids of owner rows whose class is 50 and whose name matches,
            // ignoring case. Several rows may match.
            var ownerIds = new HashSet<int>();
            using (IDataReader owners = contentDb.GetOwners())
                while (owners.Read())
                    if (DbConvert.To<byte>(owners["class"]) == 50 && string.Equals(DbConvert.To<string>(owners["name"]), ownerName, StringComparison.OrdinalIgnoreCase))
                        ownerIds.Add(DbConvert.To<int>(owners["id"]));
            // Second pass: keeps tables whose nsid is one of those ids and whose type begins with
            // "U".
            var names = new List<string>();
            using (IDataReader reader = contentDb.GetTables())
                while (reader.Read())
                    if (ownerIds.Contains(DbConvert.To<int>(reader["nsid"])) && DbConvert.To<string>(reader["type"]).StartsWith("U", StringComparison.Ordinal))
                        names.Add(DbConvert.To<string>(reader["name"]));
            tables = names.AsReadOnly();
            // True when the owner was found, even if it has no tables. When false, tables is an
            // empty collection, not null.
            return ownerIds.Count > 0;
        }

        public IDataReader GetBlobSizes(string tableName)
        {
            return Concrete.GetBlobSizes(tableName);
        }

        public IDataReader GetBlobSizesFromRbsInternalBlobs(int blobStoreId)
        {
            return Concrete.GetBlobSizesFromRbsInternalBlobs(blobStoreId);
        }

        /// <summary>
        /// Adds the header file (filestream.hdr) of a FILESTREAM container, given as its folder (as the FILESTREAM
        /// panel asks for it) or as the file, to the files the database is read from; 0 on success.
        /// </summary>
        public uint FileStreamAddHeader(string filePath)
        {
            // Only a store opened from files can take a header file.
            var files = Concrete.ConnectionStringBuilder as SPSqlLibConnectionStringBuilder;
            // A folder gets "filestream.hdr" appended, so "D:\fs" becomes "D:\fs\filestream.hdr".
            // Any other path is taken as the header itself.
            string header = Directory.Exists(filePath) ? Path.Combine(filePath, "filestream.hdr") : filePath;
            // Returns 1 when the store is not file-based or the header does not exist.
            if (files == null || !File.Exists(header))
                return 1;
            // Changes the builder that the content database itself holds, so its later connections
            // read the header too.
            files.AddBackupFiles(new[] { header });
            return 0;
        }

        public bool FileStreamContainerIsInitialised
        {
            get
            {
                var files = Concrete.ConnectionStringBuilder as SPSqlLibConnectionStringBuilder;
                // Counts as initialised as soon as any file ends in ".hdr", in any case.
                return files != null && files.Files.Any(f => f.EndsWith(".hdr", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>0 when the container folder exists, 1 otherwise.</summary>
        public int FileStreamContainerIsValid(string filePath)
        {
            // An existing file also counts as valid, not only a folder.
            return Directory.Exists(filePath) || File.Exists(filePath) ? 0 : 1;
        }

        private sealed class BlobStoreRow : IRBSBlobStoreRow
        {
            private readonly IDataReader reader;

            public BlobStoreRow(IDataReader reader)
            {
                this.reader = reader;
            }

            /// <summary>
            /// Each property reads the reader's current row, so the values are only good while the
            /// reader is open and unmoved.
            /// </summary>
            public string ProviderId { get { return DbConvert.To<string>(reader["blob_store_type"]); } }
            public string BlobStoreLocation { get { return DbConvert.To<string>(reader["blob_store_location"]); } }

            public void Dispose()
            {
                reader.Dispose();
            }
        }
    }
}
