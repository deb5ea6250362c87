/*
 * Stores a string as GZip-compressed UTF-16 bytes together with its uncompressed byte count, so
 * both travel as data-contract members. Compress fills the two private fields and Decompress
 * rebuilds the string from them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Text;

namespace Service.Types
{
    /// <summary>
    /// Serializable and compressible string.
    /// </summary>
    [DataContract]
    public class CompressedString
    {
        /// <summary>
        /// The compressed string.
        /// </summary>
        [DataMember]
        private byte[] compressedString;

        /// <summary>
        /// The uncompressed byte size of the string.
        /// </summary>
        [DataMember]
        private int uncompressedSize;

        /// <summary>
        /// Initializes an instane of the CompressedString object.
        /// </summary>
        public CompressedString()
        {
        }

        /// <summary>
        /// Decompresses the string
        /// </summary>
        /// <returns>The uncompressed string.</returns>
        public String Decompress()
        {
            String message = null;

            // With no compressed bytes there is nothing to decode, so null is returned.
            if (compressedString != null)
            {
                using (MemoryStream resultStream = new MemoryStream())
                {
                    resultStream.Write(compressedString, 0, compressedString.Length);
                    // Rewind so the GZip reader starts at the first compressed byte rather than at
                    // the end left by Write.
                    resultStream.Position = 0;

                    // The buffer is sized from the stored byte count, e.g. 6 for "abc" in UTF-16,
                    // so it must match what Compress recorded.
                    byte[] results = new byte[uncompressedSize];
                    using (GZipStream decompressionStream = new GZipStream(resultStream,
                       CompressionMode.Decompress, false))
                    {
                        int offset = 0;
                        int read;
                        // Read may return fewer bytes than asked, so it loops until the buffer is
                        // full or the stream ends; a short stream leaves the remaining bytes zero.
                        while (offset < uncompressedSize &&
                            (read = decompressionStream.Read(results, offset, uncompressedSize - offset)) > 0)
                        {
                            offset += read;
                        }
                    }

                    message = Encoding.Unicode.GetString(results);
                }
            }

            return message;
        }

        /// <summary>
        /// Compresses the message string.
        /// </summary>
        /// <param name="message">The message string.</param>
        public void Compress(String message)
        {
            // A null message makes GetBytes throw; an empty one yields zero bytes and an
            // uncompressedSize of 0.
            byte[] messageToCompress = Encoding.Unicode.GetBytes(message);
            using (MemoryStream originalStream = new MemoryStream())
            {
                // leaveOpen is true so that disposing the GZip stream flushes its final block
                // without closing originalStream, which is read back below.
                using (GZipStream compressionStream = new GZipStream(originalStream,
                    CompressionMode.Compress, true))
                {
                    compressionStream.Write(messageToCompress, 0, messageToCompress.Length);
                }

                compressedString = new byte[originalStream.Length];
                originalStream.Position = 0;
                originalStream.Read(compressedString, 0, compressedString.Length);
                uncompressedSize = messageToCompress.Length;
            }
        }
    }
}
