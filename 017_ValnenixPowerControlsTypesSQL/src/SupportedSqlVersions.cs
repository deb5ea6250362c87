/*
 * Maps a SQL Server product version string to a display name and a supported flag. A static
 * constructor fills a table keyed by the first four characters of the version. Both public lookups
 * cut the incoming string down to that key before reading the table. IsVersionSupported returns
 * false for versions missing from the table as well as for listed entries marked unsupported.
 */
using System;
using System.Collections.Generic;

using Valnenix.Data.MsSql;

namespace Valnenix.PowerControls.Types.SQL
{
   internal class SupportedSqlVersions
   {
	  /// <summary>
	  /// Filled once in the static constructor and only read afterwards.
	  /// </summary>
	  private static Dictionary<string, SqlServerInfo> supportedSQLServerVersions;

	  static SupportedSqlVersions()
	  {
         supportedSQLServerVersions = new Dictionary<string, SqlServerInfo>();
         FillVersionsDictionary();
	  }

      public static bool IsVersionSupported(string serverVersion)
      {
		 SqlServerInfo info = null;
         bool result = false;

         if (TryGetServerInfo(serverVersion, out info))
         {
            result = info.IsSupported;
         }

         return result;
      }

	  public static bool TryGetServerInfo(string serverVersion, out SqlServerInfo serverInfo)
	  {
         string key = String.Empty;
         // A null or short version yields an empty key, which matches none of the entries, so this
         // reports false with serverInfo left null.
         TryGetKey(serverVersion, out key);
         return supportedSQLServerVersions.TryGetValue(key, out serverInfo);
	  }

	  private static bool TryGetKey(string serverVersion, out string key)
      {
         //// major.minor.build.revision
         //// Major Version       Minor Version
         //// SQL Server 2022     16.xx.xxxx.x
         //// SQL Server 2019     15.xx.xxxx.x
         //// SQL Server 2017     14.xx.xxxx.x
         //// SQL Server 2016     13.xx.xxxx.x
         //// SQL Server 2014     12.xx.xxxx.x
         //// SQL Server 2012     11.xx.xxxx.x
         //// SQL Server 2008 R2  10.50.xxxx.x
         //// SQL Server 2008     10.xx.xxxx.x
         //// SQL Server 2005     9.xx.xxxx.x
         //// SQL Server 2000     8.xx.xxxx.x
         //// SQL Server 7.0      7.xx.xxxx.x
         //// Version parts          Major Version        +Build     +Revision
         //// 9.00.3042.00         = 2005 RTM
         //// 9.00.4035.00         = 2005 SP1
         //// 9.00.5000.xx         = 2005 SP2
         //// 10.00.1431           = SQL2008
         //// 10.50.1600.1         = SQL2008 R2
         //// 11.00.2100.60        = SQL Server 2012
         //// 12.00.4100.1         = SQL Server 2014
         //// 13.00.1601.5         = SQL Server 2016 RTM
         //// 13.00.1705.2         = SQL Server 2016 CTP 3.2
         //// 14.00.1000.169       = SQL Server 2017

         if (serverVersion == null || serverVersion.Length < 4)
         {
            // A null string, or one shorter than four characters, cannot form a key.
            key = string.Empty;
            return false;
         }

         // The first four characters include the minor digit where it matters: '10.50.1600.1'
         // gives '10.5' for 2008 R2 and '10.00.1431' gives '10.0' for 2008, while '9.00.3042.00'
         // keeps its zeros as '9.00'.
         key = serverVersion.Substring(0, 4);
		 return true;
	  }

      private static void FillVersionsDictionary()
	  {
		 // Keys must match the four-character prefix exactly, so single-digit majors are stored
		 // with two decimals; Add throws on a duplicate key, so each prefix appears once.
		 supportedSQLServerVersions.Add("16.0", new SqlServerInfo("SQL Server 2022", isSupported: true));
		 supportedSQLServerVersions.Add("15.0", new SqlServerInfo("SQL Server 2019", isSupported: true));
		 supportedSQLServerVersions.Add("14.0", new SqlServerInfo("SQL Server 2017", isSupported: true));
		 supportedSQLServerVersions.Add("13.0", new SqlServerInfo("SQL Server 2016", isSupported: true));
		 supportedSQLServerVersions.Add("12.0", new SqlServerInfo("SQL Server 2014", isSupported: true));
		 supportedSQLServerVersions.Add("11.0", new SqlServerInfo("SQL Server 2012", isSupported: true));
		 supportedSQLServerVersions.Add("10.5", new SqlServerInfo("SQL Server 2008 R2", isSupported: true));
		 supportedSQLServerVersions.Add("10.0", new SqlServerInfo("SQL Server 2008", isSupported: true));
		 supportedSQLServerVersions.Add("9.00", new SqlServerInfo("SQL Server 2005", isSupported: true));
		 // These versions are recognized for naming but report false from IsVersionSupported.
		 supportedSQLServerVersions.Add("8.00", new SqlServerInfo("SQL Server 2000", isSupported: false));
		 supportedSQLServerVersions.Add("7.00", new SqlServerInfo("SQL Server 7.0", isSupported: false));
	  }
   }
}
