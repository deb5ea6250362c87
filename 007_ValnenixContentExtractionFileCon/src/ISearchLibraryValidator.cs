/*
 * Contract for checking whether the search library is available.
 */
namespace Valnenix.ContentExtraction.FileContentExtractor
{
    public interface ISearchLibraryValidator
    {
        bool IsSearchLibraryPresent();
    }
}
