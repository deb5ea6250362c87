/*
 * Builds a new, unopened SqlConnection from the stored connection string on every call; nothing is
 * cached, so each caller opens and disposes what it gets.
 */
using System.Data;
using System.Data.SqlClient;
using Valnenix.Data.Sql;

namespace Valnenix.Data.MsSql
{
    /// <summary>A new, unopened SQL Server connection for each call.</summary>
    public class SqlServerConnectionProvider : IDbConnectionProvider
    {
        private readonly string connectionString;

        public SqlServerConnectionProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public IDbConnection GetConnection()
        {
            return new SqlConnection(connectionString);
        }
    }
}
