// Stands in for the connection of the offline database-file engine (Valnenix.Data.SqlLib): it
// opens the SQLite file that stands in for the database files, read-only, and runs command text on it
// (SqlLibConnection). uniqueidentifier values are kept as text, so Guid parameters are passed as text (lower case)
// to compare with them.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Valnenix.Data.SqlLib
{
    public static class SqlLibDatabase
    {
        public static IDbConnection CreateConnection(string pathToPrimaryDbFile)
        {
            return new SqlLibConnection(pathToPrimaryDbFile, null);
        }

        /// <summary>
        /// A connection to the database of the given files: the first data file is the primary one; a folder, or the
        /// folder of a .hdr file, is the FILESTREAM container; .ldf files are logs.
        /// </summary>
        public static IDbConnection CreateConnection(IList<string> files)
        {
            Func<string, bool> isHeader = f => ".hdr".Equals(Path.GetExtension(f), StringComparison.OrdinalIgnoreCase);
            string container = files.FirstOrDefault(Directory.Exists) ?? files.Where(isHeader).Select(Path.GetDirectoryName).FirstOrDefault();
            string primary = files.First(f => !Directory.Exists(f) && !isHeader(f) && !".ldf".Equals(Path.GetExtension(f), StringComparison.OrdinalIgnoreCase));
            return new SqlLibConnection(primary, container);
        }
    }
}
