/*
 * Lets code outside this assembly obtain the internal extractor through its interface.
 */
namespace Valnenix.ContentExtraction.FileContentExtractor
{
	public class ContentExtractorFactory
	{
		public static IContentExtractor Create(ISearchTempPathProvider searchTempPathProvider)
		{
			return new ContentExtractor(searchTempPathProvider);
		}
	}
}
