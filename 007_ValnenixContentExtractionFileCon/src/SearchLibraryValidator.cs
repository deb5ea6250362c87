/*
 * Reports whether the search library file exists in the entry assembly's directory. It only checks
 * that the file is there and never loads it.
 */
using System.IO;
using System.Reflection;

namespace Valnenix.ContentExtraction.FileContentExtractor
{
    public class SearchLibraryValidator : ISearchLibraryValidator
    {
        public bool IsSearchLibraryPresent()
        {
            var assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var dtSearchLibraryPath = Path.Combine(assemblyPath, "dtSearchNetApi4.dll");
            return File.Exists(dtSearchLibraryPath);
        }
    }
}
