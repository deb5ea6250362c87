/*
 * Supplies the folder path for search temporary files, fetched lazily from the injected
 * application temp-path provider, created on disk when absent and then cached.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
    using System.IO;

    using Valnenix.ContentExtraction.FileContentExtractor;

    public class SearchTempPathProvider : ISearchTempPathProvider
    {
        readonly IAppTempPathProvider _appTempPathProvider;

        string _searchPath;

        public SearchTempPathProvider(IAppTempPathProvider appTempPathProvider)
        {
            _appTempPathProvider = appTempPathProvider;
        }

        public string GetTempPath()
        {
            // A null or empty path from the provider leaves the cache unset, so the provider is
            // asked again on the next call.
            if (string.IsNullOrEmpty(_searchPath))
            {
                _searchPath = _appTempPathProvider.GetPcTempSearchPath();
                CreateTempPathOnDisk();
            }
            return _searchPath;
        }

        void CreateTempPathOnDisk()
        {
            if (!Directory.Exists(_searchPath))
            {
                Directory.CreateDirectory(_searchPath);
            }
        }
    }
}
