/*
 * Builds SQL Server version and database providers from a connection string. Each call wraps a new
 * connection provider in a connection manager and an executor, so no two providers share an
 * executor.
 */
using Valnenix.Data.MsSql;
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
   public class SqlServerProvidersFactory : IProvidersFactory
   {
      public IDbVersionInformationProvider CreateVersionInformationProvider(string connectionString)
	  {
         return new SqlServerVersionInformationProvider(CreateExecutor(connectionString));
	  }

      public IDatabasesProvider CreateDatabasesProvider(string connectionString)
	  {
         return new SqlServerDatabasesProvider(CreateExecutor(connectionString));
	  }

	  private IDbExecutor CreateExecutor(string connectionString)
	  {
         return new DbExecutor(new OpenCloseConnectionManager(new SqlServerConnectionProvider(connectionString)));
	  }
   }
}
