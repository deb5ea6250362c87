// Stands in for the file check of the offline database-file engine (Valnenix.Data.SqlLib), which
// reads the headers of detached .mdf/.ndf/.ldf files. Here a SQLite file stands in for the data
// files: its user_version holds the DatabaseVersion, and it has no database GUID (Guid.Empty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Valnenix.Data.SqlLib
{
    public static class SqlLibFileVerifier
    {
        /// <summary>
        /// Checks the files of one database: each must exist; .ldf files count as logs, folders as
        /// FILESTREAM containers, other files as data files, which must all be database files; the
        /// first data file is the primary one. A key file, when named, must exist.
        /// </summary>
        public static void LoadFiles(List<string> files, bool openForWrite, ref Guid dbGuid, ref DatabaseVersion dbVersion,
            ref int fileCount, ref int logCount, ref int fileStreamCount, ref string pathToPrimaryDbFile, string keyFile, string keyPass)
        {
            if (!string.IsNullOrEmpty(keyFile) && !File.Exists(keyFile))
                throw new SqlLibPrivateKeyFileException("Private key file not found: " + keyFile);
            foreach (string file in files.Where(f => !File.Exists(f) && !Directory.Exists(f)))
                throw new FileNotFoundException("Database file not found.", file);

            fileStreamCount = files.Count(Directory.Exists);
            logCount = files.Count(f => File.Exists(f) && ".ldf".Equals(Path.GetExtension(f), StringComparison.OrdinalIgnoreCase));
            var dataFiles = files.Where(f => File.Exists(f) && !".ldf".Equals(Path.GetExtension(f), StringComparison.OrdinalIgnoreCase)).ToList();
            fileCount = dataFiles.Count;
            if (dataFiles.Count == 0)
                throw new SqlLibMissingDatabaseFilesException("No data file among the given files.");
            foreach (string file in dataFiles.Where(f => !IsDatabaseFile(f)))
                throw new SqlLibInvalidDatabaseFileException("Not a database file: " + file);

            pathToPrimaryDbFile = dataFiles[0];
            using (var connection = SqlLibDatabase.CreateConnection(pathToPrimaryDbFile))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA user_version";
                    dbVersion = (DatabaseVersion)Convert.ToInt32(command.ExecuteScalar());
                }
            }
            if (!Enum.IsDefined(typeof(DatabaseVersion), dbVersion))
                throw new UnsupportedDatabaseVersionException(dbVersion);
        }

        private static bool IsDatabaseFile(string path)
        {
            var header = new byte[16];
            using (var stream = File.OpenRead(path))
                return stream.Read(header, 0, 16) == 16 && Encoding.ASCII.GetString(header) == "SQLite format 3\0";
        }
    }
}
