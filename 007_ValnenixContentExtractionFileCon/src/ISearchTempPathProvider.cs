namespace Valnenix.ContentExtraction.FileContentExtractor
{
    /// <summary>
    /// Search temp path provider, use it to define path for temporary files on this machine
    /// </summary>
    public interface ISearchTempPathProvider
    {
        /// <returns>full path without trailing separator char</returns>
        string GetTempPath();
    }
}
