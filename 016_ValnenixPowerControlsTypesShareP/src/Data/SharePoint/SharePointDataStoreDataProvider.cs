/*
 * Builds one content-database provider for each database behind a connection string. A files
 * builder (SPSqlLibConnectionStringBuilder) yields a single provider over those files. Any other
 * builder is reread as a SQL Server connection. Each row of the configuration query in the first
 * Db command file then yields a provider for one database. For each database, CreateProvider opens
 * a connection of its own, reads the build from Versions and picks the first command file that
 * serves the store type and that build. GetContentDatabases sets DataStoreType before any
 * CreateProvider call, because CreateProvider reads it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Valnenix.Controls;
using Valnenix.Data.SharePoint.CommandProviders;
using Valnenix.Data.SqlLib;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types;

namespace Valnenix.Data.SharePoint
{
    /// <summary>
    /// Finds the content databases behind a connection: a SQL Server farm (SqlConnectionStringBuilder, the configuration
    /// database lists them) or database files (SPSqlLibConnectionStringBuilder, one database). Each gets a provider that
    /// runs the commands of the command file serving its store type and build version.
    /// </summary>
    public class SharePointDataStoreDataProvider : ISupportAsyncOperationInfo
    {
        /// <summary>Reads the build version of a content database (new SQL; the Versions row with the empty id).</summary>
        internal const string BuildVersionQuery = "SELECT Version FROM Versions WHERE VersionId = @versionId";

        /// <summary>
        /// Each provider that CreateProvider makes gets this same value, so set it before calling
        /// GetContentDatabases.
        /// </summary>
        public AsyncOperationInfo AsyncOperationInfo { get; set; }
        /// <summary>
        /// DisplayName, FullDisplayName and DataStoreType are only filled in by
        /// GetContentDatabases, and each call overwrites them.
        /// </summary>
        public string DisplayName { get; private set; }
        public string FullDisplayName { get; private set; }
        public DataStoreType DataStoreType { get; private set; }
        public DataStoreAccessMode DataStoreAccessMode { get; private set; }

        public ReadOnlyCollection<ISharePointContentDatabaseDataProvider> GetContentDatabases(DbConnectionStringBuilder connectionStringBuilder, CommandFile[] commandFiles, EvaluatorContainer evaluators)
        {
            const string METHOD_NAME = "SharePointDataStoreDataProvider::GetContentDatabases";
            Logger.MethodStart(METHOD_NAME);
            var result = new List<ISharePointContentDatabaseDataProvider>();
            // Every store is opened read-only, whichever kind of connection it is.
            DataStoreAccessMode = DataStoreAccessMode.ReadOnly;
            var files = connectionStringBuilder as SPSqlLibConnectionStringBuilder;
            if (files != null)
            {
                DataStoreType = DataStoreType.DbLib;
                // Only the first file names the store. For "D:\data\wss.mdf" DisplayName is "wss"
                // and FullDisplayName is the whole path. With no files, both are empty.
                string file = files.Files.FirstOrDefault() ?? string.Empty;
                DisplayName = System.IO.Path.GetFileNameWithoutExtension(file);
                FullDisplayName = file;
                // Database files come with no configuration database, so the application and
                // content-database ids are Guid.Empty.
                result.Add(CreateProvider(connectionStringBuilder, commandFiles, evaluators, DisplayName, Guid.Empty, Guid.Empty));
            }
            else
            {
                // Any builder that is not the files builder is taken as SQL Server. For server
                // "SQL01" and catalog "Config", FullDisplayName is "SQL01\Config".
                var sql = new SqlConnectionStringBuilder(connectionStringBuilder.ConnectionString);
                DataStoreType = DataStoreType.Db;
                DisplayName = sql.InitialCatalog;
                FullDisplayName = sql.DataSource + "\\" + sql.InitialCatalog;
                // The query that lists content databases comes from the first Db command file,
                // whatever its version. Without one, nothing is queried.
                CommandFile configFile = commandFiles.FirstOrDefault(f => f.StoreType == DataStoreType.Db);
                if (configFile == null)
                    throw new InvalidOperationException("No command file for SQL Server stores is configured.");
                using (IDbConnection connection = new SqlConnection(sql.ConnectionString))
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = configFile.GetCommandText("SqlSharePointDataStore_GetContentDatabases");
                    connection.Open();
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row copies the configuration connection and swaps the catalog
                            // for the row's Name.
                            var db = new SqlConnectionStringBuilder(sql.ConnectionString) { InitialCatalog = DbConvert.To<string>(reader["Name"]) };
                            // The Server column may be absent or null. Then the database is taken
                            // to be on the configuration database's server.
                            if (reader.GetSchemaTable().Select("ColumnName = 'Server'").Length > 0 && !(reader["Server"] is DBNull))
                                db.DataSource = DbConvert.To<string>(reader["Server"]);
                            // The ApplicationId and Id columns become the provider's application
                            // and content-database ids.
                            result.Add(CreateProvider(db, commandFiles, evaluators, db.InitialCatalog, DbConvert.To<Guid>(reader["ApplicationId"]), DbConvert.To<Guid>(reader["Id"])));
                        }
                    }
                }
            }
            Logger.MethodEnd(METHOD_NAME, result.Count);
            return result.AsReadOnly();
        }

        private ISharePointContentDatabaseDataProvider CreateProvider(DbConnectionStringBuilder builder, CommandFile[] commandFiles, EvaluatorContainer evaluators, string displayName, Guid applicationId, Guid contentDatabaseId)
        {
            Version build;
            using (IDbConnection connection = SharePointContentDatabaseDataProvider.CreateConnection(builder, DataStoreType))
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = BuildVersionQuery;
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@versionId";
                // The Versions row whose VersionId is Guid.Empty holds the database's build.
                parameter.Value = Guid.Empty;
                command.Parameters.Add(parameter);
                connection.Open();
                // The text must parse as a Version such as "15.0.4569.1000". A missing row or
                // other text makes the Version constructor throw.
                build = new Version(Convert.ToString(command.ExecuteScalar()));
            }
            // When several command files serve the same type and build, their order in
            // commandFiles decides which one is used.
            CommandFile file = commandFiles.FirstOrDefault(f => f.Serves(DataStoreType, build));
            if (file == null)
                throw new NotSupportedException(string.Format("No command file serves a {0} store of version {1}.", DataStoreType, build));
            return new SharePointContentDatabaseDataProvider(builder, DataStoreType, file, build, displayName, applicationId, contentDatabaseId, evaluators) { AsyncOperationInfo = AsyncOperationInfo };
        }
    }
}
