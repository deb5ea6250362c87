// Stands in for the exceptions of the offline database-file engine (Valnenix.Data.SqlLib).
using System;

namespace Valnenix.Data.SqlLib
{
    /// <summary>The private key file of an encrypted database is missing or cannot be used.</summary>
    public class SqlLibPrivateKeyFileException : Exception
    {
        public SqlLibPrivateKeyFileException(string message) : base(message) { }
    }

    /// <summary>The given files belong to different databases.</summary>
    public class SqlLibDbGuidMismatchException : Exception
    {
        public SqlLibDbGuidMismatchException(string message) : base(message) { }
    }

    /// <summary>A given file is not a database file.</summary>
    public class SqlLibInvalidDatabaseFileException : Exception
    {
        public SqlLibInvalidDatabaseFileException(string message) : base(message) { }
    }

    /// <summary>Files the database needs are not among the given files.</summary>
    public class SqlLibMissingDatabaseFilesException : Exception
    {
        public SqlLibMissingDatabaseFilesException(string message) : base(message) { }
    }
}
