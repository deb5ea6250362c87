using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Valnenix.PowerControls.Types
{
    /// <summary>Reports search progress; returns false to stop the search.</summary>
    public delegate bool SearchProgressUpdateDelegate(short percentComplete, int itemsTestedSoFar, int itemsFound);

    /// <summary>A store or item list that can be searched.</summary>
    public interface ISearchProvider
    {
        bool Search(SearchCriteria criteria, ISearchResults searchResults, ref int itemsTestedSoFar, SearchProgressUpdateDelegate progressUpdate, object asyncOperationInfo);
        List<SearchItemInfo> Scope { get; set; }
        ReadOnlyCollection<string> GetContentTypesForSearching();
    }

    /// <summary>Collects the items a search found.</summary>
    public interface ISearchResults
    {
        int Count { get; }
        void AddFoundItem(SearchItemInfo item);
    }

    /// <summary>A group of words that all must be found (in one text or across the texts seen since the last reset).</summary>
    public class SearchWordGroup
    {
        private readonly string[] words;
        private readonly bool[] found;

        public SearchWordGroup(IEnumerable<string> words)
        {
            this.words = words.ToArray();
            found = new bool[this.words.Length];
        }

        /// <summary>Groups are separated by ',' or ';'; the words of a group by blanks, or the group is one phrase when splitWords is false.</summary>
        public static List<SearchWordGroup> GetWordGroupsFromString(string text, bool splitWords)
        {
            return (text ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(g => g.Trim()).Where(g => g.Length > 0)
                .Select(g => new SearchWordGroup(splitWords ? g.Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : new[] { g }))
                .ToList();
        }

        /// <summary>Marks the words of each group found in text; true when some group has all its words found.</summary>
        public static bool GroupMatches(string text, List<SearchWordGroup> groups)
        {
            if (string.IsNullOrEmpty(text) || groups == null)
                return false;
            bool matched = false;
            foreach (SearchWordGroup group in groups)
            {
                for (int i = 0; i < group.words.Length; i++)
                    group.found[i] |= text.IndexOf(group.words[i], StringComparison.OrdinalIgnoreCase) >= 0;
                matched |= group.found.All(f => f);
            }
            return matched;
        }

        public static int LongestWord(List<SearchWordGroup> groups)
        {
            return groups.SelectMany(g => g.words).Select(w => w.Length).DefaultIfEmpty(0).Max();
        }

        public void Reset()
        {
            Array.Clear(found, 0, found.Length);
        }
    }

    /// <summary>The words to find and to exclude, and whether subfolders are searched.</summary>
    public class SearchCriteria
    {
        private readonly string searchForWords;
        private readonly string excludeWords;
        private List<SearchWordGroup> wordsWeWantToFind;
        private List<SearchWordGroup> wordsWeDontWantToFind;

        public SearchCriteria(string searchForWords, string excludeWords, bool includeSubfolders)
        {
            this.searchForWords = searchForWords ?? string.Empty;
            this.excludeWords = excludeWords ?? string.Empty;
            IncludeSubfolders = includeSubfolders;
        }

        public bool IncludeSubfolders { get; private set; }

        public bool WeNeedToWordSearch
        {
            get { return CachedWordsWeWantToFind.Count > 0 || CachedWordsWeDontWantToFind.Count > 0; }
        }

        public List<SearchWordGroup> CachedWordsWeWantToFind
        {
            get { return wordsWeWantToFind ?? (wordsWeWantToFind = SearchWordGroup.GetWordGroupsFromString(searchForWords, true)); }
        }

        public List<SearchWordGroup> CachedWordsWeDontWantToFind
        {
            get { return wordsWeDontWantToFind ?? (wordsWeDontWantToFind = SearchWordGroup.GetWordGroupsFromString(excludeWords, true)); }
        }

        public virtual bool Matches(SearchCriteria searchCriteria)
        {
            return searchCriteria != null && searchForWords == searchCriteria.searchForWords
                && excludeWords == searchCriteria.excludeWords && IncludeSubfolders == searchCriteria.IncludeSubfolders;
        }

        /// <summary>Forgets the words found so far, before the next item is tested.</summary>
        public virtual void ResetWordSearches()
        {
            ResetSearchWordList(CachedWordsWeWantToFind);
            ResetSearchWordList(CachedWordsWeDontWantToFind);
        }

        protected void ResetSearchWordList(List<SearchWordGroup> groups)
        {
            if (groups != null)
                groups.ForEach(g => g.Reset());
        }

        protected static string StringOrEmpty(string text)
        {
            return text ?? string.Empty;
        }
    }

    /// <summary>One object in a search scope or result, with the values shown for it.</summary>
    public class SearchItemInfo
    {
        public enum SearchResultsSpecialColumnID { None, Location, Title, SourceNumber }

        private string location;
        private string title;

        public SearchItemInfo(IPowerControlsObject powerControlsObject, int sourceNumber)
        {
            PowerControlsObject = powerControlsObject;
            SourceNumber = sourceNumber;
        }

        public IPowerControlsObject PowerControlsObject { get; private set; }
        public int SourceNumber { get; private set; }

        public void SetFieldValues(string location, string title)
        {
            this.location = location;
            this.title = title;
        }

        public bool GetSpecialValue(SearchResultsSpecialColumnID id, out object value)
        {
            value = id == SearchResultsSpecialColumnID.Location ? location : id == SearchResultsSpecialColumnID.Title ? title
                : id == SearchResultsSpecialColumnID.SourceNumber ? (object)SourceNumber : null;
            return value != null;
        }
    }

    /// <summary>Passes search progress to the caller's delegate and stops on cancellation.</summary>
    public class SearchProgressInfo
    {
        private readonly SearchProgressUpdateDelegate update;
        private readonly Valnenix.Controls.AsyncOperationInfo operation;
        private int itemsTested;
        private int itemsFound;

        public SearchProgressInfo(SearchProgressUpdateDelegate update, int itemsTested, int itemsFound, object asyncOperationInfo)
        {
            this.update = update;
            this.itemsTested = itemsTested;
            this.itemsFound = itemsFound;
            operation = asyncOperationInfo as Valnenix.Controls.AsyncOperationInfo;
        }

        public void UpdateValues(int itemsTested, int itemsFound)
        {
            this.itemsTested = itemsTested;
            this.itemsFound = itemsFound;
        }

        /// <summary>False when the operation was cancelled or the delegate asks to stop.</summary>
        public bool UpdateProgress(short percentComplete)
        {
            if (operation != null)
            {
                operation.CheckHold();
                if (operation.Canceled)
                    return false;
            }
            return update == null || update(percentComplete, itemsTested, itemsFound);
        }
    }
}
