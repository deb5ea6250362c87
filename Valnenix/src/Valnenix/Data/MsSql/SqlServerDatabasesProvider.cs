using Valnenix.Data.Sql;

namespace Valnenix.Data.MsSql
{
    /// <summary>The databases of a SQL Server, queried through the executor.</summary>
    public class SqlServerDatabasesProvider : IDatabasesProvider
    {
        private readonly IDbExecutor executor;

        public SqlServerDatabasesProvider(IDbExecutor executor)
        {
            this.executor = executor;
        }
    }
}
