/*
 * Returns true for the nine DatabaseVersion values listed and false for any other, giving a
 * yes-or-no check on a detected database file version.
 */
using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SQL
{
   public class SupportedSqlLibVersions
   {
      public static bool IsVersionSupported(DatabaseVersion dataBaseVersion)
      {
		 switch(dataBaseVersion)
		 {
			case DatabaseVersion.Sql2005:
			case DatabaseVersion.Sql2008:
			case DatabaseVersion.Sql2009:
			case DatabaseVersion.Sql2012:
			case DatabaseVersion.Sql2014:
			case DatabaseVersion.Sql2016:
			case DatabaseVersion.Sql2017:
			case DatabaseVersion.Sql2019:
			case DatabaseVersion.Sql2022:
				return true;

			default:
				return false;
		 }
      }
   }
}
