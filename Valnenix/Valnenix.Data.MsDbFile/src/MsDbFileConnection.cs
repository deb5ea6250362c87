/*
 * Runs all work on a database file through one engine connection. The data source provider reads
 * the file path from the builder, the connection provider maps that path to a connection kept in a
 * process-wide table, and the manager opens it on first use and runs each action on it under a
 * lock.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using Valnenix.Data.Sql;
using Valnenix.Data.SqlLib;

namespace Valnenix.Data.MsDbFile
{
    /// <summary>The primary database file named by the connection string builder the caller registers ("Data Source").</summary>
    public class MsDbFileDataSourceProvider : IDbDataSourceProvider
    {
        private readonly DbConnectionStringBuilder connectionStringBuilder;

        public MsDbFileDataSourceProvider(DbConnectionStringBuilder connectionStringBuilder)
        {
            this.connectionStringBuilder = connectionStringBuilder;
        }

        public string GetDataSource()
        {
            // The builder's indexer throws when no Data Source key is set.
            return (string)connectionStringBuilder["Data Source"];
        }
    }

    /// <summary>One engine connection per database file, kept for the life of the program.</summary>
    public class PersistentDbConnectionProvider : IDbConnectionProvider
    {
        /// <summary>
        /// Static, so all instances share it; keyed by the path string as given.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IDbConnection> Connections = new ConcurrentDictionary<string, IDbConnection>();
        private readonly IDbDataSourceProvider dataSourceProvider;

        public PersistentDbConnectionProvider(IDbDataSourceProvider dataSourceProvider)
        {
            this.dataSourceProvider = dataSourceProvider;
        }

        public IDbConnection GetConnection()
        {
            return Connections.GetOrAdd(dataSourceProvider.GetDataSource(), SqlLibDatabase.CreateConnection);
        }
    }

    /// <summary>Opens the kept connection on first use and leaves it open.</summary>
    public class PersistentConnectionManager : IDbConnectionManager
    {
        private readonly IDbConnectionProvider connectionProvider;

        public PersistentConnectionManager(IDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public void Execute(Action<IDbConnection> action)
        {
            IDbConnection connection = connectionProvider.GetConnection();
            // Locking the shared connection serializes actions on one file across managers; nested
            // Execute calls on the same thread still work, as C# locks are reentrant.
            lock (connection)
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                action(connection);
            }
        }
    }

    public interface IMsDbFileGetSqlLibVersionAdaptor
    {
    }

    public class MsDbFileGetSqlLibVersionAdaptor : IMsDbFileGetSqlLibVersionAdaptor
    {
    }
}
