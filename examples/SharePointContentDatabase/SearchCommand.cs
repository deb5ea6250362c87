// search <file> <words> [full]: searches the whole content database for items whose field values hold the words (with
// "full" also the text of their documents and attachments, through the content extractor) and prints them sorted by
// title, with where they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Valnenix.ContentExtraction.FileContentExtractor;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Search_classes;

static class SearchCommand
{
    public static int Run(string[] args)
    {
        using (SharePointDataStore store = ContentCommand.Open(args[1], null))
        {
            if (store == null)
                return 1;
            SharePointDataStore.ourSTR_SHAREPOINT_COLUMN_TITLE = "Title";
            store.Scope = new List<SearchItemInfo> { new SearchItemInfo(store, 0) };
            var criteria = new SharePointSearchCriteria(args[2], string.Empty, true, string.Empty, string.Empty, string.Empty,
                args.Length > 3 && args[3] == "full" ? FieldsToSearch.All : FieldsToSearch.ItemData, null, null, null, null, null, null, false,
                new TempFolder());
            var results = new SharePointSearchResults();
            int tested = 0;
            store.Search(criteria, results, ref tested, null, null);
            using (var sorter = new SearchResultsSorter(null, SearchItemInfo.SearchResultsSpecialColumnID.Title, SortOrder.Ascending, results, SharePointDataStore.ourSTR_SHAREPOINT_COLUMN_TITLE))
                results.Sort(sorter);
            Console.WriteLine("{0} of {1} items hold \"{2}\"{3}:", results.Count, tested, args[2], criteria.SearchIn == FieldsToSearch.All ? " (with their documents and attachments)" : "");
            foreach (SearchItemInfo result in results)
            {
                object title, location;
                result.GetSpecialValue(SearchItemInfo.SearchResultsSpecialColumnID.Title, out title);
                result.GetSpecialValue(SearchItemInfo.SearchResultsSpecialColumnID.Location, out location);
                Console.WriteLine("  {0}  ({1})", title, location);
            }
        }
        return 0;
    }

    /// <summary>
    /// Where the content extractor keeps the text it takes out of documents: a folder in the system's temporary folder
    /// (the product's AppTempPathProvider falls back on a brand text, which cannot be read here).
    /// </summary>
    private class TempFolder : ISearchTempPathProvider
    {
        public string GetTempPath()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SharePointContentDatabase")).FullName;
        }
    }
}
