// Stands in for ManagedConvertJob of the native text-conversion wrapper, which runs the native engine's
// file conversion. This stand-in converts text input only: it decodes the stream (encoding from its byte
// order mark, else UTF-8) and writes the text to the ExtractedTextStream.
using System;
using System.IO;
using System.Text;

namespace DtSearch.Wrapper
{
    public sealed class ManagedConvertJob : IDisposable
    {
        private readonly Stream input;
        private readonly ExtractedTextStream output;
        private string text;

        public ManagedConvertJob(Stream input, ExtractedTextStream output, string name)
        {
            this.input = input;
            this.output = output;
        }

        public unsafe void Execute()
        {
            var bytes = Encoding.UTF8.GetBytes(new StreamReader(input, Encoding.UTF8, true).ReadToEnd());
            fixed (byte* p = bytes)
            {
                output.WriteText((sbyte*)p, 1U, bytes.Length);
            }
            text = output.TakeText();
        }

        /// <summary>A reader over the converted text; it stays valid after the job is disposed.</summary>
        public TextReader GetTextReader()
        {
            return new StringReader(text ?? "");
        }

        public void Dispose()
        {
            text = null;
        }
    }
}
