// Stands in for the column type converter of the offline database-file engine (Valnenix.Data.SqlLib).
using System;
using System.Collections.Generic;

namespace Valnenix.Data.SqlLib
{
    /// <summary>The CLR type of a column from its SQL Server type name.</summary>
    public interface ISqlLibColumnTypeConverter
    {
        Type Convert(string sqlType, bool isFileStream);
    }

    /// <summary>Maps SQL Server type names to CLR types; FILESTREAM columns are unsupported binary, unknown types unsupported.</summary>
    public class SqlLibColumnTypeConverterTreatFileStreamAsUnsupported : ISqlLibColumnTypeConverter
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "BIGINT", typeof(long) }, { "INT", typeof(int) }, { "SMALLINT", typeof(short) }, { "TINYINT", typeof(byte) },
            { "BIT", typeof(bool) }, { "DECIMAL", typeof(decimal) }, { "NUMERIC", typeof(decimal) }, { "MONEY", typeof(decimal) },
            { "SMALLMONEY", typeof(decimal) }, { "FLOAT", typeof(double) }, { "REAL", typeof(float) },
            { "DATE", typeof(DateTime) }, { "DATETIME", typeof(DateTime) }, { "DATETIME2", typeof(DateTime) }, { "SMALLDATETIME", typeof(DateTime) },
            { "DATETIMEOFFSET", typeof(DateTimeOffset) }, { "TIME", typeof(TimeSpan) }, { "UNIQUEIDENTIFIER", typeof(Guid) },
            { "CHAR", typeof(string) }, { "VARCHAR", typeof(string) }, { "NCHAR", typeof(string) }, { "NVARCHAR", typeof(string) },
            { "TEXT", typeof(string) }, { "NTEXT", typeof(string) }, { "XML", typeof(string) },
            { "BINARY", typeof(byte[]) }, { "VARBINARY", typeof(byte[]) }, { "IMAGE", typeof(byte[]) }, { "TIMESTAMP", typeof(byte[]) }
        };

        public Type Convert(string sqlType, bool isFileStream)
        {
            Type type;
            if (isFileStream)
                return typeof(UnsupportedBinarySqlType);
            return Types.TryGetValue(sqlType, out type) ? type : typeof(UnsupportedSqlType);
        }
    }
}
