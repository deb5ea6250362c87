// Stands in for the engine's error for a FILESTREAM value whose file is missing from the database's file-stream folder.
using System;

namespace Valnenix.Data.SqlLib
{
    public class SqlLibMissingFileStreamFileException : Exception
    {
        public SqlLibMissingFileStreamFileException(string fileName) : base("File-stream file not found: " + fileName) { FileName = fileName; }

        public string FileName { get; }
    }
}
