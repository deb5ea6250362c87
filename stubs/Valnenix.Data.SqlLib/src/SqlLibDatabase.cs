// Stands in for the connection of the offline database-file engine (Valnenix.Data.SqlLib): it
// opens the SQLite file that stands in for the database files, read-only, and runs command text on it.
// uniqueidentifier values are kept as text, so Guid parameters are passed as text (lower case) to compare with them.
using System.Data;
using Mono.Data.Sqlite;

namespace Valnenix.Data.SqlLib
{
    public static class SqlLibDatabase
    {
        public static IDbConnection CreateConnection(string pathToPrimaryDbFile)
        {
            return new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = pathToPrimaryDbFile, ReadOnly = true, BinaryGUID = false }.ConnectionString);
        }
    }
}
