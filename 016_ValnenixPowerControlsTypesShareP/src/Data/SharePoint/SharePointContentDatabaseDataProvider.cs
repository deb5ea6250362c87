/*
 * Serves every content-database provider contract from one class by turning each call into a SQL
 * command taken from a command file. A private builder makes a fresh connection for each call: a
 * SqlLib file connection when the builder lists files, otherwise a SqlConnection. It fills
 * parameters and text slots from alternating name/value arguments and opens the connection before
 * execution. The protected helpers all go through that builder and differ only in how they consume
 * the result: a streaming reader, a table, a scalar, mapped objects, or filtered logins and
 * content type names. The remote blob store plug-in list is built on first access under a lock and
 * kept until ClearCaches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using Valnenix.Controls;
using Valnenix.Data.SharePoint.CommandProviders;
using Valnenix.Data.SqlLib;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using Valnenix.PowerControls.Types;

namespace Valnenix.Data.SharePoint
{
    /// <summary>
    /// One content database. Every provider interface is served by this one class: a method runs the command
    /// "&lt;Interface&gt;_&lt;Method&gt;" (by-id overloads: their own keys) of the command file chosen for the database,
    /// with the method's arguments as parameters (@name); a slot in a command text ("{columns}", "{tableName}") takes
    /// the argument of that name (the item column list, a table name). Readers own their connection and close it when closed.
    /// </summary>
    public partial class SharePointContentDatabaseDataProvider : ISharePointContentDatabaseDataProvider, ISharePointSiteDataProvider,
        ISharePointListDataProvider, ISharePointFolderDataProvider, ISharePointItemDataProvider, ISharePointCopyDataProvider,
        ISharePointPasteDataProvider, IRBSPoolsReaderProvider
    {
        /// <summary>
        /// Only connection settings are kept; every command opens its own connection from them.
        /// </summary>
        private readonly DbConnectionStringBuilder builder;
        private readonly CommandFile commandFile;
        private readonly Version build;
        /// <summary>
        /// This is set even when no stores are found, so a database without blob stores is not
        /// queried again.
        /// </summary>
        private bool rbsChecked;
        private IRBSProviderList rbsProvider;
        private readonly object rbsLock = new object();

        public SharePointContentDatabaseDataProvider(DbConnectionStringBuilder builder, DataStoreType storeType, CommandFile commandFile, Version build, string displayName, Guid applicationId, Guid contentDatabaseId, EvaluatorContainer evaluators)
        {
            this.builder = builder;
            this.commandFile = commandFile;
            this.build = build;
            SharePointDataStoreType = storeType;
            DisplayName = displayName;
            ApplicationId = applicationId;
            ContentDatabaseId = contentDatabaseId;
            Evaluators = evaluators;
        }

        public AsyncOperationInfo AsyncOperationInfo { get; set; }
        public string DisplayName { get; private set; }
        public Guid ApplicationId { get; private set; }
        public Guid ContentDatabaseId { get; private set; }
        public DataStoreType SharePointDataStoreType { get; private set; }
        public EvaluatorContainer Evaluators { get; private set; }

        /// <summary>
        /// A SqlLib builder yields a file-based connection over its Files; any other builder yields
        /// a SqlConnection. The connection is returned unopened.
        /// </summary>
        internal static IDbConnection CreateConnection(DbConnectionStringBuilder builder, DataStoreType storeType)
        {
            var files = builder as SPSqlLibConnectionStringBuilder;
            return files != null ? SqlLibDatabase.CreateConnection(files.Files) : new SqlConnection(builder.ConnectionString);
        }

        private IDbCommand Command(string key, object[] args)
        {
            string text = commandFile.GetCommandText(key);
            IDbConnection connection = CreateConnection(builder, SharePointDataStoreType);
            IDbCommand command = connection.CreateCommand();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // A name starting with "{" is a text slot, so its value must be a string; the
                // value is pasted into the SQL rather than bound.
                if (((string)args[i]).StartsWith("{", StringComparison.Ordinal))
                {
                    text = text.Replace((string)args[i], (string)args[i + 1]);
                    continue;
                }
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@" + args[i];
                // Null becomes DBNull, because a parameter whose Value is null is treated as not
                // supplied.
                parameter.Value = args[i + 1] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            command.CommandText = text;
            connection.Open();
            return command;
        }

        /// <summary>Runs the command of key with name/value pairs as parameters; the reader closes the connection.</summary>
        protected IDataReader Reader(string key, params object[] args)
        {
            IDbCommand command = Command(key, args);
            try
            {
                // CloseConnection hands the connection to the reader, so closing the reader closes
                // the connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If execution fails, no reader owns the connection, so it is disposed here before
                // rethrowing.
                command.Connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The whole result is loaded, then the reader and its connection are closed, so the table
        /// holds no connection.
        /// </summary>
        protected DataTable Table(string key, params object[] args)
        {
            var table = new DataTable();
            using (IDataReader reader = Reader(key, args))
                table.Load(reader);
            return table;
        }

        protected int Count(string key, params object[] args)
        {
            // No rows gives null, which Convert.ToInt32 turns into 0; a DBNull first cell throws
            // InvalidCastException. The connection is disposed either way.
            IDbCommand command = Command(key, args);
            using (command.Connection)
                return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// The caller's member name fills method. Example: from GetSites with T as
        /// ISharePointSiteDataProvider this returns "ISharePointSiteDataProvider_GetSites".
        /// </summary>
        protected static string Key<T>([CallerMemberName] string method = null)
        {
            return typeof(T).Name + "_" + method;
        }

        /// <summary>Rows as objects: each settable property takes the column of its name, or of "tp_" and its name.</summary>
        protected List<T> Rows<T>(string key, params object[] args) where T : new()
        {
            var rows = new List<T>();
            using (IDataReader reader = Reader(key, args))
            {
                // Column names match case-insensitively; duplicate column names make ToDictionary
                // throw ArgumentException.
                var columns = Enumerable.Range(0, reader.FieldCount).ToDictionary(i => reader.GetName(i), i => i, StringComparer.OrdinalIgnoreCase);
                while (reader.Read())
                {
                    var row = new T();
                    foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                    {
                        int i;
                        // The exact name wins over the "tp_" form. A DBNull cell leaves the
                        // property at its default. Nullable types are unwrapped because
                        // Convert.ChangeType cannot target Nullable.
                        if ((columns.TryGetValue(property.Name, out i) || columns.TryGetValue("tp_" + property.Name, out i)) && !reader.IsDBNull(i))
                            property.SetValue(row, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        protected bool TryGetRow<T>(string key, out T row, params object[] args) where T : new()
        {
            // All rows are read and mapped; only the first is kept.
            row = Rows<T>(key, args).FirstOrDefault();
            return row != null;
        }

        /// <summary>The logins (tp_Login) of the users read by key that start with one of the claims prefixes given.</summary>
        protected List<string> CBANames(string key, List<string> userInfoServerFilters, params object[] args)
        {
            var names = new List<string>();
            using (IDataReader reader = Reader(key, args))
                while (reader.Read())
                {
                    string login = DbConvert.To<string>(reader["tp_Login"]);
                    if (login != null && userInfoServerFilters != null && userInfoServerFilters.Any(f => login.StartsWith(f, StringComparison.OrdinalIgnoreCase)))
                        names.Add(login);
                }
            return names;
        }

        /// <summary>
        /// Content type names by id (ContentTypeId, Definition: the ContentTypes table keeps a content type's name only in
        /// the Name attribute of its definition); the ids compare by their bytes.
        /// </summary>
        protected bool ContentTypeNames(string key, out Dictionary<byte[], string> contentTypes, params object[] args)
        {
            // The byte comparer is needed because byte arrays otherwise compare by reference. A
            // repeated id keeps the last definition read, and a definition without a Name
            // attribute maps to null.
            contentTypes = new Dictionary<byte[], string>(new ByteArrayComparer());
            using (IDataReader reader = Reader(key, args))
                while (reader.Read())
                    contentTypes[DbConvert.To<byte[]>(reader["ContentTypeId"])] = (string)System.Xml.Linq.XElement.Parse(DbConvert.To<string>(reader["Definition"])).Attribute("Name");
            // An empty result gives false with an empty dictionary, not null.
            return contentTypes.Count > 0;
        }

        /// <summary>
        /// Two null arrays are equal. The hash folds each byte into 17 with factor 31; for {1,2}
        /// that is (17*31+1)*31+2 = 16370. Overflow wraps.
        /// </summary>
        private sealed class ByteArrayComparer : IEqualityComparer<byte[]>
        {
            public bool Equals(byte[] x, byte[] y) { return x == null ? y == null : y != null && x.SequenceEqual(y); }
            public int GetHashCode(byte[] bytes) { return bytes.Aggregate(17, (h, b) => h * 31 + b); }
        }

        /// <summary>A table name ("schema.table") as the command texts take it: each part in brackets.</summary>
        protected static string TableName(string tableName)
        {
            // Each part is bracketed and any "]" is doubled. Example: "dbo.my]t" becomes
            // "[dbo].[my]]t]", so the pasted name stays one identifier.
            return string.Join(".", tableName.Split('.').Select(part => "[" + part.Replace("]", "]]") + "]"));
        }

        /// <summary>Blob sizes of one blob table (SqlLib stores).</summary>
        public IDataReader GetBlobSizes(string tableName)
        {
            // The table name goes into a text slot because SQL cannot bind an identifier as a
            // parameter.
            return Reader("SqlLibSharePointDataStore_GetBlobSizes", "{tableName}", TableName(tableName));
        }

        public IDataReader GetBlobSizesFromRbsInternalBlobs(int blobStoreId)
        {
            return Reader("SqlLibSharePointDataStore_GetBlobSizes_From_rbs_internal_blobs", "blobStoreId", blobStoreId);
        }

        /// <summary>Forgets what was cached about the database (its blob stores), so it is read again.</summary>
        public void ClearCaches()
        {
            rbsChecked = false;
            rbsProvider = null;
        }

        public DbConnectionStringBuilder ConnectionStringBuilder { get { return builder; } }

        public SharePointDatabaseVersion GetSharePointVersion()
        {
            return SharePointDatabaseVersions.FromBuild(build);
        }

        /// <summary>
        /// A SqlLib builder contributes file statistics; otherwise the statistics start empty.
        /// DataSource comes from a SQL builder or is the first listed file.
        /// </summary>
        public ContentDatabaseProperties GetProperties()
        {
            var files = builder as SPSqlLibConnectionStringBuilder;
            DatabaseProperties properties = files == null ? new DatabaseProperties() : FileProperties(files);
            properties.DataStoreType = SharePointDataStoreType;
            properties.ConnectionString = builder.ConnectionString;
            properties.Database = DisplayName;
            properties.DatabaseVersion = build.ToString();
            var sql = builder as SqlConnectionStringBuilder;
            properties.DataSource = sql != null ? sql.DataSource : files.Files.FirstOrDefault();
            return new ContentDatabaseProperties { SharePointVersionString = build.ToString(), DatabaseProperties = properties };
        }

        /// <summary>
        /// Only files that exist are counted, with extensions compared in lower case. Example:
        /// a.mdf and a.ldf give one database file and one log file.
        /// </summary>
        private static SqlLibDatabaseProperties FileProperties(SPSqlLibConnectionStringBuilder files)
        {
            var p = new SqlLibDatabaseProperties();
            foreach (var file in files.Files.Where(System.IO.File.Exists).Select(f => new System.IO.FileInfo(f)))
            {
                string ext = file.Extension.ToLowerInvariant();
                if (ext == ".ldf") { p.LogFileCount++; p.TotalLogFileSize += file.Length; }
                else if (ext == ".hdr") { p.FileStreamFileCount++; p.TotalFileStreamFileSize += file.Length; }
                else { p.DatabaseFileCount++; p.TotalDatabaseFileSize += file.Length; }
            }
            return p;
        }

        /// <summary>
        /// The blob-store plug-ins, present when the database has remote blob stores (a command file without blob stores,
        /// as 2007's, has none): one plug-in per provider type, found beside the program and given the core
        /// configuration of each of its stores; a provider type without plug-in is unsupported. A plug-in that cannot
        /// take a store's configuration leaves a list whose members all throw that error.
        /// </summary>
        public IRBSProviderList RBSProvider
        {
            get
            {
                // The lock makes concurrent first reads build the list once.
                lock (rbsLock)
                {
                    if (!rbsChecked)
                    {
                        // This is set before the query, so a failed lookup is not retried. An
                        // exception not caught below still leaves later reads returning null.
                        rbsChecked = true;
                        try
                        {
                            // No store row means no remote blob stores, and the result stays null.
                            using (IDataReader reader = ((ISharePointItemDataProvider)this).GetBlobStoresRow(-1))
                                rbsProvider = reader.Read() ? CreateRBSProviderList(reader) : null;
                        }
                        catch (Exception ex) when (ex is DbException || ex is InvalidOperationException)
                        {
                            rbsProvider = null;
                        }
                    }
                    return rbsProvider;
                }
            }
        }

        /// <summary>
        /// The reader is already on its first row, hence the do/while. Example: stores (A,1), (A,2)
        /// and (B,3), with no plug-in for B, add A once, configure it for stores 1 and 2, and
        /// record B once as unsupported.
        /// </summary>
        private IRBSProviderList CreateRBSProviderList(IDataReader stores)
        {
            var list = new RBSProviderList();
            var plugins = new Dictionary<string, IRBSPlugin>();
            try
            {
                do
                {
                    string providerId = DbConvert.To<string>(stores["blob_store_type"]);
                    IRBSPlugin plugin;
                    // A missing plug-in is cached as null too, so each provider type is looked up
                    // and recorded only once.
                    if (!plugins.TryGetValue(providerId, out plugin))
                    {
                        plugins[providerId] = plugin = RBSPluginSystemSupport.GetProviderPlugin(providerId);
                        if (plugin == null)
                            list.AddUnsupportedProvider(providerId);
                        else
                            list.AddSupportedProvider(plugin);
                    }
                    if (plugin != null)
                        plugin.SetCoreConfiguration(System.Xml.Linq.XDocument.Parse(DbConvert.To<string>(stores["core_config"])), DbConvert.To<short>(stores["blob_store_id"]));
                }
                while (stores.Read());
            }
            catch (ERBSException ex)
            {
                // An ERBSException from any store replaces the whole list with the warning
                // handler.
                return new RBSProviderWarningHandler(ex, DisplayName);
            }
            return list;
        }

        public RBSCommonSupport.RBSConfigurationResult ConfigureRBSProvider(IRBSConfiguratorUIHelper rbsConfigurationUIHelper)
        {
            return RBSProvider == null ? RBSCommonSupport.RBSConfigurationResult.NotApplicable
                : RBSProvider.ConfigureProviders(new SharePointRBSDatabaseDataProvider(this, this, -1), rbsConfigurationUIHelper);
        }

        public IDataReader GetReaderForInternalPools()
        {
            return Reader("SqlLibSharePointDataStore_GetRBSInternalPools");
        }

        /// <summary>
        /// There is nothing to release: no connection is kept open between calls.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
