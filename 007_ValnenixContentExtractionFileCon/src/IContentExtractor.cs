/*
 * Contract for turning a named stream into text; implementers must be disposable.
 */
using System;
using System.IO;

namespace Valnenix.ContentExtraction.FileContentExtractor
{
    public interface IContentExtractor : IDisposable
    {
        TextReader Extract(Stream inputStream, string streamName);
    }
}
