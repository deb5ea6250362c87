// Stands in for ExtractedTextStream of the native text-conversion wrapper: the sink that receives the
// converted text (through WriteText, fwrite-style) and spools it to a temporary file in the given folder.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DtSearch.Wrapper
{
    public sealed class ExtractedTextStream : IDisposable
    {
        private readonly string path;
        private readonly FileStream spool;

        private ExtractedTextStream(string path)
        {
            this.path = path;
            spool = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite);
        }

        public static ExtractedTextStream Create(string tempPath)
        {
            return new ExtractedTextStream(Path.Combine(tempPath, Path.GetRandomFileName()));
        }

        /// <summary>Appends <paramref name="count"/> elements of <paramref name="size"/> bytes of UTF-8 text.</summary>
        public unsafe void WriteText(sbyte* text, uint size, int count)
        {
            var bytes = new byte[size * count];
            if (bytes.Length == 0)
                return;
            Marshal.Copy((IntPtr)text, bytes, 0, bytes.Length);
            spool.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The text spooled so far; the spool is emptied.</summary>
        internal string TakeText()
        {
            var bytes = new byte[spool.Length];
            spool.Position = 0;
            spool.Read(bytes, 0, bytes.Length);
            spool.SetLength(0);
            return Encoding.UTF8.GetString(bytes);
        }

        public void Dispose()
        {
            spool.Dispose();
            File.Delete(path);
        }
    }
}
