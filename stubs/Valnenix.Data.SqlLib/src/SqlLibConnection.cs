// Stands in for the connection, command and data reader of the offline database-file engine (Valnenix.Data.SqlLib),
// which run command text on the SQLite file that stands in for the database files.
// - SQLite has no schemas: a table of another schema than dbo is kept under the name "schema.table", and a two-part
//   name [schema].[table] after FROM or JOIN names that table ([dbo].[table] names table).
// - The readers hand out a column's content as a stream (IColumnStreamProvider); the caller owns the stream, which
//   stays readable after the reader is closed. A column name the result lacks raises ArgumentOutOfRangeException.
// - A FILESTREAM column (its declared type contains FILESTREAM) holds the name of its file in the database's
//   FILESTREAM container, the folder given among the database's files or the folder of the filestream.hdr given;
//   its value is that file's content. A file that is not there raises SqlLibMissingFileStreamFileException.
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Valnenix.Shredded.ShreddedStorage;

namespace Valnenix.Data.SqlLib
{
    /// <summary>
    /// Wraps a read-only SQLite connection that reads GUIDs stored as text. Each command it creates
    /// keeps a link back to it and rewrites its command text whenever that text is set. Both
    /// ExecuteReader overloads hand their reader the connection's container folder, so a FILESTREAM
    /// column is read from a file there, while other columns' values come straight from SQLite.
    /// Setting ConnectionString later replaces the read-only settings that the constructor built.
    /// </summary>
    public class SqlLibConnection : IDbConnection
    {
        private readonly SqliteConnection inner;

        public SqlLibConnection(string pathToPrimaryDbFile, string fileStreamContainer)
        {
            inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = pathToPrimaryDbFile, ReadOnly = true, BinaryGUID = false }.ConnectionString);
            FileStreamContainer = fileStreamContainer;
        }

        public string FileStreamContainer { get; private set; }
        public string ConnectionString { get { return inner.ConnectionString; } set { inner.ConnectionString = value; } }
        public int ConnectionTimeout { get { return inner.ConnectionTimeout; } }
        public string Database { get { return inner.Database; } }
        public ConnectionState State { get { return inner.State; } }
        public IDbTransaction BeginTransaction() { return inner.BeginTransaction(); }
        public IDbTransaction BeginTransaction(IsolationLevel il) { return inner.BeginTransaction(il); }
        public void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
        public void Close() { inner.Close(); }
        public IDbCommand CreateCommand() { return new SqlLibCommand(this, inner.CreateCommand()); }
        public void Open() { inner.Open(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SqlLibCommand : IDbCommand
    {
        private static readonly Regex TwoPartName = new Regex(@"\b(FROM|JOIN)(\s+)\[([^\]]+)\]\.\[([^\]]+)\]", RegexOptions.IgnoreCase);
        private readonly SqlLibConnection connection;
        private readonly SqliteCommand inner;

        internal SqlLibCommand(SqlLibConnection connection, SqliteCommand inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        public string CommandText
        {
            get { return inner.CommandText; }
            set
            {
                inner.CommandText = value == null ? null : TwoPartName.Replace(value, m => m.Groups[1].Value + m.Groups[2].Value + "[" +
                    (string.Equals(m.Groups[3].Value, "dbo", StringComparison.OrdinalIgnoreCase) ? "" : m.Groups[3].Value + ".") + m.Groups[4].Value + "]");
            }
        }

        public int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public IDbConnection Connection { get { return connection; } set { throw new NotSupportedException(); } }
        public IDataParameterCollection Parameters { get { return inner.Parameters; } }
        public IDbTransaction Transaction { get { return inner.Transaction; } set { inner.Transaction = (SqliteTransaction)value; } }
        public UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        public void Cancel() { inner.Cancel(); }
        public IDbDataParameter CreateParameter() { return inner.CreateParameter(); }
        public int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public IDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public IDataReader ExecuteReader(CommandBehavior behavior) { return new SqlLibDataReader(inner.ExecuteReader(behavior), connection.FileStreamContainer); }

        public object ExecuteScalar() { return inner.ExecuteScalar(); }

        public void Prepare() { inner.Prepare(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SqlLibDataReader : IDataReader, IColumnStreamProvider
    {
        private readonly IDataReader inner;
        private readonly string container;

        internal SqlLibDataReader(IDataReader inner, string container)
        {
            this.inner = inner;
            this.container = container;
        }

        private bool IsFileStream(int i)
        {
            return inner.GetDataTypeName(i).IndexOf("FILESTREAM", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The file of a FILESTREAM value in the container.</summary>
        private string FileStreamFile(int i)
        {
            string name = inner.GetString(i);
            string path = container == null ? null : Path.Combine(container, name.Replace('\\', Path.DirectorySeparatorChar));
            if (path == null || !File.Exists(path))
                throw new SqlLibMissingFileStreamFileException(name);
            return path;
        }

        public ColumnStream GetColumnStream(int columnIndex)
        {
            if (IsFileStream(columnIndex))
                return new ColumnStream(new FileStream(FileStreamFile(columnIndex), FileMode.Open, FileAccess.Read, FileShare.Read));
            return new ColumnStream((byte[])GetValue(columnIndex));
        }

        public object GetValue(int i)
        {
            return !inner.IsDBNull(i) && IsFileStream(i) ? File.ReadAllBytes(FileStreamFile(i)) : inner.GetValue(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            if (!IsFileStream(i))
                return inner.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
            byte[] content = (byte[])GetValue(i);
            if (buffer == null)
                return content.Length;
            int count = (int)Math.Max(0, Math.Min(length, content.Length - fieldOffset));
            Array.Copy(content, fieldOffset, buffer, bufferoffset, count);
            return count;
        }

        /// <summary>A column the result does not have raises ArgumentOutOfRangeException, as the engine's reader does.</summary>
        public int GetOrdinal(string name)
        {
            int ordinal = -1;
            for (int i = 0; i < inner.FieldCount && ordinal < 0; i++)
                if (string.Equals(inner.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    ordinal = i;
            if (ordinal < 0)
                throw new ArgumentOutOfRangeException("name", name, "The result has no column of this name.");
            return ordinal;
        }

        public Type GetFieldType(int i) { return IsFileStream(i) ? typeof(byte[]) : inner.GetFieldType(i); }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public int Depth { get { return inner.Depth; } }
        public bool IsClosed { get { return inner.IsClosed; } }
        public int RecordsAffected { get { return inner.RecordsAffected; } }
        public int FieldCount { get { return inner.FieldCount; } }
        public void Close() { inner.Close(); }
        public DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
        public bool NextResult() { return inner.NextResult(); }
        public bool Read() { return inner.Read(); }
        public bool GetBoolean(int i) { return inner.GetBoolean(i); }
        public byte GetByte(int i) { return inner.GetByte(i); }
        public char GetChar(int i) { return inner.GetChar(i); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return inner.GetChars(i, fieldoffset, buffer, bufferoffset, length); }
        public IDataReader GetData(int i) { return inner.GetData(i); }
        public string GetDataTypeName(int i) { return inner.GetDataTypeName(i); }
        public DateTime GetDateTime(int i) { return inner.GetDateTime(i); }
        public decimal GetDecimal(int i) { return inner.GetDecimal(i); }
        public double GetDouble(int i) { return inner.GetDouble(i); }
        public float GetFloat(int i) { return inner.GetFloat(i); }
        public Guid GetGuid(int i) { return inner.GetGuid(i); }
        public short GetInt16(int i) { return inner.GetInt16(i); }
        public int GetInt32(int i) { return inner.GetInt32(i); }
        public long GetInt64(int i) { return inner.GetInt64(i); }
        public string GetName(int i) { return inner.GetName(i); }
        public string GetString(int i) { return inner.GetString(i); }
        public bool IsDBNull(int i) { return inner.IsDBNull(i); }
        public void Dispose() { inner.Dispose(); }
    }
}
