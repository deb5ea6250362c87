/*
 * Reports the SQL Server product version through an executor. A raw version such as '15.0.2000.5'
 * is looked up by its first four characters, '15.0', which gives 'SQL Server 2019'. An unknown
 * version falls back to 'SQL Server ' plus the raw string. Each public method runs its own query.
 */
using Valnenix.Data.MsSql;
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
   public class SqlServerVersionInformationProvider : IDbVersionInformationProvider
   {
      IDbExecutor _executor;


      public SqlServerVersionInformationProvider(IDbExecutor executor)
	  {
		 _executor = executor;
	  }


	  public string GetServerVersion()
	  {
		 string serverVersion = QueryServerVersion();
         SqlServerInfo info = null;

         if (SupportedSqlVersions.TryGetServerInfo(serverVersion, out info))
         {
			return info.ServerVersionName;
         }

		 return "SQL Server " + serverVersion;
	  }

	  public bool IsSupported()
	  {
		 return SupportedSqlVersions.IsVersionSupported(QueryServerVersion());
	  }

	  private string QueryServerVersion()
	  {
		 return _executor.ExecuteScalar<string>("SELECT SERVERPROPERTY('productversion')");
	  }
   }
}
