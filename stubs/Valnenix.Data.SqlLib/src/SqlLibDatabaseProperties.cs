// Stands in for the file engine's database properties and log-replay mode. The stand-in opens one SQLite
// file in place of the database files, so the file counts and sizes describe the files it was given.
using System;
using Valnenix.Data;

namespace Valnenix.Data.SqlLib
{
    public enum SqlLibLogPlayMode
    {
        None,
        MaximumAvailable
    }

    public class SqlLibDatabaseProperties : DatabaseProperties
    {
        public int DatabaseFileCount { get; set; }
        public Guid DatabaseGuid { get; set; }
        public int LogFileCount { get; set; }
        public int FileStreamFileCount { get; set; }
        public long TotalDatabaseFileSize { get; set; }
        public long TotalLogFileSize { get; set; }
        public long TotalFileStreamFileSize { get; set; }
    }
}
