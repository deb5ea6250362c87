/*
 * Round-trip tests for FileCompressor and CompressedString. Each folder test packs a folder into
 * one package file, unpacks it into another folder and works in a new temp root that it deletes at
 * the end. The string test compresses a long repeated text and reads it back.
 */
using System;
using System.IO;
using System.Linq;
using Service.Types;
using Xunit;

namespace PC.SharePoint.Service.Tests
{
    public class CompressionTests
    {
        [Fact]
        public void FileCompressor_DecompressesFolderElsewhere()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), source = Path.Combine(root, "in"), target = Path.Combine(root, "out");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(target);
            // Seed 1 gives the same 300000 bytes on every run. Random bytes barely compress, so
            // the package must carry a large file almost as it is.
            var random = new Random(1);
            var big = new byte[300000];
            random.NextBytes(big);
            File.WriteAllBytes(Path.Combine(source, "Manifest.xml"), new byte[] { 60, 97, 47, 62 });
            File.WriteAllBytes(Path.Combine(source, "00000001.dat"), big);
            try
            {
                FileCompressor.CompressFiles(source, Path.Combine(root, "package"));
                // DecompressFiles takes the target folder first and the package second, the
                // reverse order of CompressFiles.
                FileCompressor.DecompressFiles(target, Path.Combine(root, "package"));
                // Ordinal order fixes the expected sequence, because digits sort before upper-case
                // letters.
                Assert.Equal(new[] { "00000001.dat", "Manifest.xml" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
                foreach (var file in Directory.GetFiles(source))
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(target, Path.GetFileName(file))));
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void FileCompressor_ReplacesLongerFileOfSameName()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), source = Path.Combine(root, "in"), target = Path.Combine(root, "out");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "Manifest.xml"), "<a/>");
            // The target already holds a longer Manifest.xml. Reading back exactly "<a/>" shows
            // the old file is replaced, not written over in place with its tail left behind.
            File.WriteAllText(Path.Combine(target, "Manifest.xml"), "<longer old content/>");
            try
            {
                FileCompressor.CompressFiles(source, Path.Combine(root, "package"));
                FileCompressor.DecompressFiles(target, Path.Combine(root, "package"));
                Assert.Equal("<a/>", File.ReadAllText(Path.Combine(target, "Manifest.xml")));
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void CompressedString_RoundTrips()
        {
            // The line has a non-ASCII character and is repeated 2000 times, so the round trip
            // checks both a long input and characters outside ASCII.
            string text = string.Concat(Enumerable.Repeat("<Field ID='{1}' Name='Ä' />", 2000));
            var compressed = new CompressedString();
            compressed.Compress(text);
            Assert.Equal(text, compressed.Decompress());
        }
    }
}
