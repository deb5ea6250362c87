/*
 * Runs searches of the sample content database the way a program does. Each search sets
 * store.Scope to the objects to search from, builds SharePointSearchCriteria and calls Search with
 * a results list and a counter of tested items. The class itself is the ISearchTempPathProvider
 * handed to every criteria object, so searches get their temporary folder from GetTempPath.
 * WithStore opens a fresh database per test and deletes its file afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valnenix.ContentExtraction.FileContentExtractor;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Search_classes;
using Xunit;

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    /// <summary>Searches of the sample content database, from the store down and within results, as a program runs them.</summary>
    public class SearchTests : ISearchTempPathProvider
    {
        /// <summary>
        /// Path.GetTempPath ends with a separator, so /tmp/ comes back as /tmp.
        /// </summary>
        public string GetTempPath() => Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);

        private SharePointSearchCriteria Criteria(string words, string excluded = "", bool subfolders = true, string types = "",
            FieldsToSearch fields = FieldsToSearch.ItemData, DateTime? modifiedOnOrAfter = null)
        {
            // Only the words, excluded words, sub-folder flag, content types, fields and
            // modified-on-or-after date vary; every other argument is fixed, and this object is
            // passed as the temp path provider.
            return new SharePointSearchCriteria(words, excluded, subfolders, "", "", types, fields, null, null, modifiedOnOrAfter, null, null, null, false, this);
        }

        /// <summary>The leaf names found searching from scope, in the order of the sorter given.</summary>
        private static List<string> Search(ISearchProvider provider, SharePointSearchCriteria criteria, IComparer<SearchItemInfo> order = null,
            SearchProgressUpdateDelegate progress = null, bool completes = true)
        {
            var results = new SharePointSearchResults();
            int tested = 0;
            // Search returns whether it ran to the end; completes is false only for a search
            // stopped from progress. The tested count is filled in but not returned.
            Assert.Equal(completes, provider.Search(criteria, results, ref tested, progress, null));
            if (order != null)
                results.Sort(order);
            // Without a sorter, names come in the order the provider added results.
            return results.Select(r => ((SharePointItem)r.PowerControlsObject).LeafName).ToList();
        }

        private static void WithStore(Action<SharePointDataStore> test, string build = "14.0.7015.1000")
        {
            string file = ContentDatabaseTests.MakeContentDatabase(build);
            try
            {
                using (var store = (SharePointDataStore)ContentDatabaseTests.Open(file))
                {
                    // This is a static field, so the value holds for the rest of the process, not
                    // only for this store.
                    SharePointDataStore.ourSTR_SHAREPOINT_COLUMN_TITLE = "Title";
                    test(store);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FindsItemsByTheWordsOfTheirFieldsTheirTypeAndDates()
        {
            WithStore(store =>
            {
                // from the store down: words in field values, an excluded word, the title column of a result
                store.Scope = new List<SearchItemInfo> { new SearchItemInfo(store, 0) };
                var results = new SharePointSearchResults();
                int tested = 0;
                // From the store down, seven objects are tested and two items match finance
                // without archive.
                Assert.True(store.Search(Criteria("finance", "archive"), results, ref tested, null, null));
                Assert.Equal(7, tested);
                // Sorted by name so the check does not depend on the provider's order.
                Assert.Equal(new[] { "Budget.xlsx", "Q1 Report.docx" }, results.Select(r => ((SharePointItem)r.PowerControlsObject).LeafName).OrderBy(n => n));
                object title;
                // results[0] is taken in the provider's order, and its Title special column must
                // read Budget.xlsx's title.
                Assert.True(results[0].GetSpecialValue(SearchItemInfo.SearchResultsSpecialColumnID.Title, out title));
                Assert.Equal("Budget 2024 (final)", title);

                // within the results; a list without its sub-folders
                Assert.Equal(new[] { "Q1 Report.docx" }, Search(new SharePointSearcher(results.AsReadOnly()), Criteria("q1")));
                store.Scope = new List<SearchItemInfo> { new SearchItemInfo(ContentTests.List(store, "Shared Documents"), 0) };
                // With sub-folders off, Q1 Report.docx, which matched from the store down, drops
                // out, so it lies in a sub-folder of Shared Documents.
                Assert.Equal(new[] { "Budget.xlsx" }, Search(store, Criteria("finance", subfolders: false)));

                // no words: content type and date, sorted by date, newest first
                store.Scope = new List<SearchItemInfo> { new SearchItemInfo(store, 0) };
                // With no words, only the content type narrows the results, and one item is an
                // announcement.
                Assert.Equal(new[] { "1_.000" }, Search(store, Criteria("", types: "announcement")));
                // Sorted descending by tp_Modified: of the documents modified on or after the
                // given day, Q1 Report.docx is newer than Budget.xlsx.
                using (var sorter = new SearchResultsSorter("tp_Modified", SearchItemInfo.SearchResultsSpecialColumnID.None, SortOrder.Descending, null, "Title"))
                    Assert.Equal(new[] { "Q1 Report.docx", "Budget.xlsx" }, Search(store, Criteria("", types: "document", modifiedOnOrAfter: new DateTime(2024, 3, 1)), sorter));

                // cancelled through the progress report once an item was tested
                store.Scope = new List<SearchItemInfo> { new SearchItemInfo(ContentTests.List(store, "Shared Documents"), 0) };
                // The progress delegate returns true while nothing has been tested and false after
                // the first item. False stops the search, which then reports it did not complete
                // while keeping Budget.xlsx, already found.
                Assert.Equal(new[] { "Budget.xlsx" }, Search(store, Criteria("2024", subfolders: false), progress: (percent, testedSoFar, found) => testedSoFar == 0, completes: false));
            });
        }

        [Fact]
        public void ContentTypesForSearchingAreKeptOnlyFromACallNotCancelled()
        {
            WithStore(store =>
            {
                var operation = new Valnenix.Controls.AsyncOperationInfo();
                operation.Cancel();
                store.AsyncOperationInfo = operation;
                // A cancelled operation makes the call return an empty list. The next call without
                // one returns all three types, so the empty answer was not kept.
                Assert.Empty(store.GetContentTypesForSearching());
                store.AsyncOperationInfo = null;
                Assert.Equal(new[] { "Announcement", "Document", "Item" }, store.GetContentTypesForSearching());
            }, "12.0.0.6421");
        }

        [Fact]
        public void FindsDocumentsAndAttachmentsByTheirText()
        {
            WithStore(store =>
            {
                store.Scope = new List<SearchItemInfo> { new SearchItemInfo(store, 0) };
                // ItemData searches field values only, so a word in Welcome.txt's text is found
                // only with ItemFileData. rollback is found for 2_.000 only with All, not with
                // ItemFileData.
                Assert.Empty(Search(store, Criteria("colleagues")));
                Assert.Equal(new[] { "Welcome.txt" }, Search(store, Criteria("colleagues", fields: FieldsToSearch.ItemFileData)));
                Assert.Empty(Search(store, Criteria("rollback", fields: FieldsToSearch.ItemFileData)));
                Assert.Equal(new[] { "2_.000" }, Search(store, Criteria("rollback", fields: FieldsToSearch.All)));
            });
        }
    }
}
