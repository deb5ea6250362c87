using System;

namespace Valnenix.Data
{
    /// <summary>A database was written by a SQL Server version that cannot be read.</summary>
    public class UnsupportedDatabaseVersionException : Exception
    {
        public UnsupportedDatabaseVersionException(DatabaseVersion version)
            : base("Unsupported database version: " + version)
        {
            Version = version;
        }

        public DatabaseVersion Version { get; private set; }
    }
}
