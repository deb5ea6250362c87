/*
 * Exposes one file as a single-row, single-column binary result. GetValue reads the whole file on
 * each call. GetBytes reads ranges through one stream that it opens on first use and keeps until
 * Close. GetColumnStream opens a separate stream on every call, and that stream belongs to its
 * caller. CheckColumn guards the column index and the current row before the value accessors read
 * the file.
 */
using System;
using System.Data;
using System.IO;
using Valnenix.Data;

namespace Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem
{
    /// <summary>
    /// A one-row reader whose only column, "Content", is the content of a file. Close deletes the
    /// file when the reader was made with deleteOnClose. Its row is current from the start, as the
    /// host reads the reader a plug-in returns (GetDataReader) without Read; Read returns true once.
    /// </summary>
    public class FileStreamDataReader : IDataReader, IColumnStreamProvider
    {
        /// <summary>
        /// This file's content is the column, and it is also the file that Close deletes when
        /// deleteOnClose is set.
        /// </summary>
        private readonly string path;
        private readonly bool deleteOnClose;
        /// <summary>
        /// Opened by the first GetBytes call and reused by later ones; Close disposes it.
        /// </summary>
        private Valnenix.Shredded.ShreddedStorage.ColumnStream stream;
        /// <summary>
        /// Counts Read calls. Values 0 and 1 both leave the row current, and 2 or more mean past
        /// the end, which CheckColumn rejects.
        /// </summary>
        private int rowsRead;
        /// <summary>
        /// Lets Close run its work once; IsClosed reports it.
        /// </summary>
        private bool closed;

        public FileStreamDataReader(string path, bool deleteOnClose)
        {
            this.path = path;
            this.deleteOnClose = deleteOnClose;
        }

        /// <summary>The content as a stream of its own: the caller owns it, and it stays readable after the reader is closed.</summary>
        public Valnenix.Shredded.ShreddedStorage.ColumnStream GetColumnStream(int columnIndex)
        {
            CheckColumn(columnIndex);
            // Each call opens a new read-only stream. FileShare.Delete lets Close delete the file
            // while this stream is still open.
            return new Valnenix.Shredded.ShreddedStorage.ColumnStream(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete));
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            // The index is checked only when the stream is first opened here; later calls reuse
            // that stream whatever i is.
            Stream s = stream ?? (stream = GetColumnStream(i));
            // Following the IDataReader convention, a null buffer asks for the field length, and
            // the whole file length is returned.
            if (buffer == null)
                return s.Length;
            s.Position = fieldOffset;
            int total = 0, read;
            // Loops because Read may return fewer bytes than asked. It stops at length or at end
            // of file, so asking for 100 bytes at offset 950 of a 1000-byte file returns 50.
            while (total < length && (read = s.Read(buffer, bufferoffset + total, length - total)) > 0)
                total += read;
            return total;
        }

        public object GetValue(int i)
        {
            CheckColumn(i);
            // Loads the entire file into memory on every call; GetBytes reads in ranges instead.
            return File.ReadAllBytes(path);
        }

        private void CheckColumn(int i)
        {
            if (i != 0)
                throw new IndexOutOfRangeException("FileStreamDataReader has one column; index " + i);
            // A rowsRead of 0 passes too, since the row counts as current before any Read.
            if (rowsRead > 1)
                throw new InvalidOperationException("No current row.");
        }

        /// <summary>
        /// Pre-increment: the first call yields 1 and true; every later call yields false and moves
        /// further past the row.
        /// </summary>
        public bool Read() { return ++rowsRead == 1; }
        public bool NextResult() { return false; }
        public int Depth { get { return 0; } }
        public bool IsClosed { get { return closed; } }
        public int RecordsAffected { get { return -1; } }
        public int FieldCount { get { return 1; } }
        public object this[int i] { get { return GetValue(i); } }
        /// <summary>
        /// Lookup by name goes through GetOrdinal, so only "Content", in any letter case, resolves.
        /// </summary>
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public string GetName(int i) { CheckColumn(i); return "Content"; }
        public int GetOrdinal(string name)
        {
            if (string.Equals(name, "Content", StringComparison.OrdinalIgnoreCase)) return 0;
            throw new IndexOutOfRangeException(name);
        }
        public Type GetFieldType(int i) { return typeof(byte[]); }
        public string GetDataTypeName(int i) { return "varbinary"; }
        public bool IsDBNull(int i) { CheckColumn(i); return false; }
        /// <summary>
        /// Fills only slot 0, so values needs at least one element.
        /// </summary>
        public int GetValues(object[] values) { values[0] = GetValue(0); return 1; }
        public DataTable GetSchemaTable()
        {
            DataTable table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            // The lone schema row describes the single column with just name, ordinal and type.
            table.Rows.Add("Content", 0, typeof(byte[]));
            return table;
        }
        public bool GetBoolean(int i) { return (bool)GetValue(i); }
        public byte GetByte(int i) { return (byte)GetValue(i); }
        public char GetChar(int i) { return (char)GetValue(i); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return ((char[])GetValue(i)).Length; }
        public IDataReader GetData(int i) { return (IDataReader)GetValue(i); }
        public DateTime GetDateTime(int i) { return (DateTime)GetValue(i); }
        public decimal GetDecimal(int i) { return (decimal)GetValue(i); }
        public double GetDouble(int i) { return (double)GetValue(i); }
        public float GetFloat(int i) { return (float)GetValue(i); }
        public Guid GetGuid(int i) { return (Guid)GetValue(i); }
        public short GetInt16(int i) { return (short)GetValue(i); }
        public int GetInt32(int i) { return (int)GetValue(i); }
        public long GetInt64(int i) { return (long)GetValue(i); }
        public string GetString(int i) { return (string)GetValue(i); }

        public void Close()
        {
            if (closed)
                return;
            closed = true;
            // Disposes only the GetBytes stream; streams handed out by GetColumnStream stay open
            // for their callers.
            if (stream != null)
                stream.Dispose();
            // Runs after the stream is disposed, so this reader holds no handle on the file when
            // it deletes it.
            if (deleteOnClose && File.Exists(path))
                File.Delete(path);
        }

        public void Dispose()
        {
            // Dispose and Close do the same work, and repeated calls do nothing after the first.
            Close();
        }
    }
}
