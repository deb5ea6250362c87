/*
 * Checks text extraction from streams and the detection of the search library. The class hands the
 * extractor its temp path, and its Main lets the validator run in a fresh AppDomain with and
 * without the engine DLL beside the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Valnenix.ContentExtraction.FileContentExtractor;
using Xunit;

public class ContentExtractorTests : ISearchTempPathProvider
{
    /// <summary>
    /// The temp path without its trailing separator.
    /// </summary>
    public string GetTempPath() => Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);

    /// <summary>
    /// GetPreamble puts the encoding's byte-order mark in front of the text, which lets the
    /// extractor tell UTF-8 from UTF-16.
    /// </summary>
    static string Extract(IContentExtractor extractor, Encoding encoding, string text) =>
        extractor.Extract(new MemoryStream(encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray()), "doc.txt").ReadToEnd();

    [Fact]
    public void ExtractsTheTextOfEachStream()
    {
        using (var extractor = ContentExtractorFactory.Create(this))
        {
            Assert.Equal("Grüße\r\nzwei", Extract(extractor, Encoding.UTF8, "Grüße\r\nzwei"));
            Assert.Equal("second", Extract(extractor, Encoding.Unicode, "second"));
            Assert.Equal("", extractor.Extract(new MemoryStream(), "empty.txt").ReadToEnd());
        }
    }

    /// <summary>
    /// Entry point for ExecuteAssembly: exit code 1 when the validator finds the library, otherwise
    /// 0.
    /// </summary>
    public static int Main() => new SearchLibraryValidator().IsSearchLibraryPresent() ? 1 : 0;

    [Fact]
    public void SearchLibraryIsPresentOnlyWithTheEngineFile()
    {
        var exe = typeof(ContentExtractorTests).Assembly.Location;
        var file = Path.Combine(Path.GetDirectoryName(exe), "dtSearchNetApi4.dll");
        // Each run executes this assembly in a new domain that is unloaded afterwards.
        int Run() { var domain = AppDomain.CreateDomain("validator"); try { return domain.ExecuteAssembly(exe); } finally { AppDomain.Unload(domain); } }
        Assert.Equal(0, Run());
        // An empty file with the engine's name is enough for the validator to report the library
        // as present.
        File.WriteAllBytes(file, new byte[0]);
        try { Assert.Equal(1, Run()); }
        finally { File.Delete(file); }
    }
}
