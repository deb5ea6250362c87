/*
 * Decides whether a table column can go into a CSV export. Computed columns are rejected first.
 * Otherwise the SQL type name is matched against a fixed list of character, numeric, date/time,
 * GUID and XML types.
 */
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL.Export.CSV
{
   public static class ColumnInformationExtensions
   {
      public static bool IsSupported(this ColumnInformation columnInformation)
      {
         if (columnInformation.IsComputed)
         {
            return false;
         }

         // Upper-casing makes the match case-insensitive, so 'nvarchar' and 'NVARCHAR' both pass;
         // a null SqlType would throw here.
         switch (columnInformation.SqlType.ToUpperInvariant())
         {
            case "BIGINT": 
            case "BIT": 
            case "CHAR": 
            case "DATE": 
            case "DATETIME": 
            case "DATETIME2": 
            case "DATETIMEOFFSET": 
            case "DECIMAL": 
            case "FLOAT": 
            case "INT": 
            case "MONEY": 
            case "NCHAR": 
            case "NTEXT": 
            case "NUMERIC": 
            case "NVARCHAR": 
            case "REAL": 
            case "SMALLDATETIME": 
            case "SMALLINT": 
            case "SMALLMONEY": 
            case "TEXT":
            case "TINYINT": 
            case "UNIQUEIDENTIFIER": 
            case "VARCHAR": 
            case "XML":
               return true;

            // These binary and opaque types return false, just as any unlisted name does through
            // default; for example 'varbinary' becomes 'VARBINARY' and lands here.
            case "BINARY":
            case "[DBO].[UNKNOWN]":
            case "UNKNOWN":
            case "IMAGE":
            case "SQL_VARIANT": 
            case "TIMESTAMP": 
            case "VARBINARY":
            default:
               return false;
         }
      }
   }
}
