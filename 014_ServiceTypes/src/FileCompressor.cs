/*
 * Packs the files that sit directly inside one directory into a single archive, and unpacks such
 * an archive. The archive starts with a 64-bit file count. Each entry then holds a 32-bit header
 * length equal to the UTF-16 name byte count plus 8, the name bytes, the 64-bit original length,
 * the 64-bit compressed size and the Deflate data. CompressFiles writes each size as zero and
 * patches it after the data; DecompressFiles uses it to jump between entries.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Service.Types
{
    /// <summary>
    /// Provides an interface to create and extract .ex_ files.
    /// </summary>
    public class FileCompressor
    {
        /// <summary>
        /// DO NOT USE!
        /// </summary>
        private FileCompressor()
        {
        }

        /// <summary>
        /// Decompresses a ex_ file extracting its contnets into a directory.
        /// </summary>
        /// <param name="outputPath">The file path to the output directory.</param>
        /// <param name="compressedFileName">Compressed cabinet file.</param>
        public static void DecompressFiles(string outputPath, string compressedFileName)
        {
            byte[] buffer = new byte[64 * 1024];
            using (FileStream inputStream = File.OpenRead(compressedFileName))
            {
                using (BinaryReader reader = new BinaryReader(
                    inputStream))
                {
                    long fileCount = reader.ReadInt64();
                    for (int i = 0; i < fileCount; i++)
                    {
                        int headerLength = reader.ReadInt32();
                        // headerLength counts the name bytes plus 8, so subtracting 8 gives the
                        // name length; e.g. "a.txt" is 10 UTF-16 bytes, stored as 18.
                        byte[] nameBytes = reader.ReadBytes(headerLength - 8);
                        long originalLength = reader.ReadInt64();
                        long compressedSize = reader.ReadInt64();
                        String name = Encoding.Unicode.GetString(nameBytes);
                        using (FileStream outputStream =
                            File.Create(
                                GetEntryPath(outputPath, name)))
                        {
                            // A second stream on the same file feeds the Deflate reader, because
                            // DeflateStream reads ahead from its source. inputStream therefore
                            // stays at the start of the entry's data and can be advanced by
                            // exactly compressedSize.
                            using (FileStream compressedInputStream = File.OpenRead(compressedFileName))
                            {
                                compressedInputStream.Position = inputStream.Position;
                                using (DeflateStream deflateInputStream = new DeflateStream(
                                    compressedInputStream,
                                    CompressionMode.Decompress))
                                {
                                    for (long j = 0; j < originalLength; )
                                    {
                                        // Reads at most the bytes still owed for this file, e.g.
                                        // 100,000 bytes take 65,536 and then up to 34,464; a Read
                                        // of 0 ends the entry early.
                                        int readLength = 65536 > (originalLength - j) ? 
                                            (int)(originalLength - j) : 65536;
                                        int bytesRead = deflateInputStream.Read(buffer, 0, readLength);
                                        if (bytesRead == 0)
                                        {
                                            break;
                                        }
                                        outputStream.Write(buffer, 0, bytesRead);
                                        j += bytesRead;
                                    }
                                }
                            }
                        }
                        // Skips the compressed block so that the next pass reads the next header.
                        inputStream.Position += compressedSize;
                    }
                }
            }

        }

        /// <summary>
        /// Resolves the full path of an entry within the output directory.
        /// </summary>
        /// <param name="outputPath">The file path to the output directory.</param>
        /// <param name="name">The entry name stored in the compressed file.</param>
        /// <returns>The full path of the entry.</returns>
        private static string GetEntryPath(string outputPath, string name)
        {
            // A null or empty output path means the current directory; both paths are made
            // absolute so that ".." segments resolve before the comparison.
            string basePath = Path.GetFullPath(String.IsNullOrEmpty(outputPath) ? "." : outputPath);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            // The prefix ends with a separator, so a sibling such as out2 does not pass for out.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            // Example: base C:\out with name "a.txt" gives C:\out\a.txt, which is returned;
            // "..\b.txt" gives C:\b.txt, which throws. The comparison ignores case.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Entry name resolves outside the output directory.");
            }
            return fullPath;
        }

        /// <summary>
        /// Compresses the contents of the directory into a single compressed file.
        /// </summary>
        /// <param name="path">File path to the directory for compression.</param>
        /// <param name="compressedFileName">Compressed cabinet file.</param>
        public static void CompressFiles(string path, string compressedFileName)
        {
            DirectoryInfo info = new DirectoryInfo(path);
            // Only files directly in the directory are taken; subdirectories are not descended.
            FileInfo[] files = info.GetFiles();
            byte[] buffer = new byte[64 * 1024];
            using (FileStream stream = File.Create(compressedFileName))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // The count is written and the file closed before any entry is added; each
                    // later step reopens the archive and seeks to its end.
                    writer.Write((long)files.Length);
                }
            }

            foreach (FileInfo file in files)
            {
                using (FileStream inStream = file.OpenRead())
                {
                    long totalBytes = 0;
                    long headerLocation = 0;
                    using (FileStream outStream = File.OpenWrite(compressedFileName))
                    {
                        outStream.Seek(0, SeekOrigin.End);
                        using (BinaryWriter writer = new BinaryWriter(outStream))
                        {
                            byte[] nameBytes = Encoding.Unicode.GetBytes(file.Name);
                            Int32 headerLength = nameBytes.Length + 8;
                            writer.Write(headerLength);
                            writer.Write(nameBytes, 0, nameBytes.Length);
                            writer.Write(file.Length);
                            // Records where the size placeholder sits, so that it can be patched
                            // once the compressed length is known.
                            headerLocation = outStream.Position;
                            writer.Write(totalBytes);
                        }
                    }

                    using (FileStream outStream = File.OpenWrite(compressedFileName))
                    {
                        outStream.Seek(0, SeekOrigin.End);
                        // Disposing the DeflateStream flushes its final block and closes outStream
                        // before the size is patched.
                        using (DeflateStream compressedStream = new DeflateStream(outStream, CompressionMode.Compress))
                        {
                            // The number of passes comes from file.Length in 64 KB steps: 150,000
                            // bytes take three reads, the last returning 18,928.
                            for (long j = 0; j < file.Length; j += 64 * 1024)
                            {
                                int bytesRead;
                                bytesRead = bytesRead = inStream.Read(buffer, 0, 64 * 1024);
                                compressedStream.Write(buffer, 0, bytesRead);
                                totalBytes += bytesRead;
                            }
                        }
                    }

                    using (FileStream outStream = File.OpenWrite(compressedFileName))
                    {
                        outStream.Seek(headerLocation, SeekOrigin.Begin);
                        using (BinaryWriter writer = new BinaryWriter(outStream))
                        {
                            // After the seek, Position equals headerLocation, so Length minus it
                            // minus the 8 placeholder bytes is the compressed byte count that
                            // follows.
                            writer.Write(outStream.Length - outStream.Position - 8);
                        }
                    }
                }
            }
        }
    }
}
