/*
 * Extracts text from a stream by running a conversion job and returns a reader over the result.
 * The constructor builds one temporary-file handler from the provider's temp path. Every Extract
 * call shares that handler, and only Dispose releases it.
 */
using System;
using System.IO;
using DtSearch.Wrapper;
using Valnenix.Diagnostics.AOP.Aspects;

namespace Valnenix.ContentExtraction.FileContentExtractor
{
    internal class ContentExtractor : IContentExtractor
    {
        private readonly ExtractedTextStream _temporaryFileHandler;

        public ContentExtractor(ISearchTempPathProvider searchTempPathProvider)
        {
            _temporaryFileHandler = ExtractedTextStream.Create(searchTempPathProvider.GetTempPath());
        }

        [HandleException(typeof(ApplicationException))]
        public TextReader Extract(Stream inputStream, string streamName)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }

            TextReader result;
            // The reader is taken before the job is disposed. The using block disposes the job
            // even if Execute throws.
            using (var job = new ManagedConvertJob(inputStream, _temporaryFileHandler, streamName))
            {
                job.Execute();
                result = job.GetTextReader();
            }

            return result;
        }

        public void Dispose()
        {
            _temporaryFileHandler.Dispose();
        }
    }
}
