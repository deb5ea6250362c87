/*
 * Holds the SharePoint-specific search terms and decides, one item at a time, whether a SharePoint
 * item matches them. Text inputs are lowercased once in the constructor and parsed into word
 * groups, with cached copies reused across items. A caller resets the word searches and then runs
 * the Match methods, each of which passes when its criterion is empty. MatchFields checks metadata
 * text, then the document text, then attachments, and an excluded word can reject the item at any
 * stage. Extracted text is scanned in blocks that overlap, so words crossing a block boundary are
 * still found.
 */
using System;
using System.Linq;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using System.Collections.Generic;
using Valnenix.ContentExtraction.FileContentExtractor;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class SharePointSearchCriteria : SearchCriteria
    {
        private string mySearchForItemTypes;
		private string myGeolocationString;
		private object myScopeInformation;
		private bool mySearchInResults;
        private FieldsToSearch myFieldsToSearch;
        private string myCreatedBy;
        private string myModifiedBy;
        /// <summary>
        /// Length of the longest include or exclude word, used as the overlap between text blocks.
        /// A value of -1 means it has not been computed yet.
        /// </summary>
        private int myLengthOfLongestIncExcWord;
        private DateTime? myCreatedOnOrAfter;
        private DateTime? myCreatedOnOrBefore;
        private DateTime? myModifiedOnOrAfter;
        private DateTime? myModifiedOnOrBefore;

        /// <summary>
        /// Parsed word groups built on first use and then reused, so ResetWordSearches resets these
        /// same instances between items.
        /// </summary>
        private List<SearchWordGroup> myCachedCreatedBy;
        private List<SearchWordGroup> myCachedModifiedBy;
        private List<SearchWordGroup> myCachedItemTypes;
        private readonly ISearchTempPathProvider searchTempPathProvider;

        /// <summary>
        /// Every string argument must be non-null because ToLower is called on it. Lowercasing here
        /// also means two criteria whose text differs only in letter case compare equal in Matches.
        /// </summary>
        public SharePointSearchCriteria(
            string searchForWords,
            string excludeWords,
            bool includeSubfolders,
            string createdBy,
            string modifiedBy,
            string searchForItemTypes,
            FieldsToSearch fieldsToSearch,
            DateTime? createdOnOrAfter,
            DateTime? createdOnOrBefore,
            DateTime? modifiedOnOrAfter,
            DateTime? modifiedOnOrBefore,
			string geolocationString,
			object scopeInformation,
			bool searchInResults,
            ISearchTempPathProvider searchTempPathProvider)
            : base(searchForWords.ToLower(), excludeWords.ToLower(), includeSubfolders)
        {
        	myScopeInformation = scopeInformation;
        	mySearchInResults = searchInResults;
            myLengthOfLongestIncExcWord = -1;
            myFieldsToSearch = fieldsToSearch;

            mySearchForItemTypes = searchForItemTypes.ToLower();
            myCreatedBy = createdBy.ToLower();
            myModifiedBy = modifiedBy.ToLower();
            myCreatedOnOrAfter = createdOnOrAfter;
            myCreatedOnOrBefore = createdOnOrBefore;
            myModifiedOnOrAfter = modifiedOnOrAfter;
            myModifiedOnOrBefore = modifiedOnOrBefore;
            myGeolocationString = geolocationString;
            this.searchTempPathProvider = searchTempPathProvider;
        }

        /// <summary>
        /// Parses the item-type text again on every read, while CachedItemTypes keeps one parsed
        /// list for reuse.
        /// </summary>
        public List<SearchWordGroup> ItemTypes
        {
            get
            {
                return SearchWordGroup.GetWordGroupsFromString(mySearchForItemTypes, true);
            }
        }

        public FieldsToSearch SearchInFields
        {
            get
            {
                return myFieldsToSearch;
            }
        }

        public DateTime? ModifiedOnOrBefore
        {
            get { return myModifiedOnOrBefore; }
            set { myModifiedOnOrBefore = value; }
        }

        public DateTime? ModifiedOnOrAfter
        {
            get { return myModifiedOnOrAfter; }
            set { myModifiedOnOrAfter = value; }
        }

        public DateTime? CreatedOnOrBefore
        {
            get { return myCreatedOnOrBefore; }
            set { myCreatedOnOrBefore = value; }
        }

        public DateTime? CreatedOnOrAfter
        {
            get { return myCreatedOnOrAfter; }
            set { myCreatedOnOrAfter = value; }
        }

        public List<SearchWordGroup> ModifiedBy
        {
            get
            {
                return SearchWordGroup.GetWordGroupsFromString(myModifiedBy, false);
            }
        }
        /// <summary>
        /// Built from ModifiedBy on first read and kept for the life of the object, so the same
        /// list is reset and matched for every item.
        /// </summary>
        public List<SearchWordGroup> CachedModifiedBy
        {
            get
            {
                if (myCachedModifiedBy == null)
                {
                    myCachedModifiedBy = ModifiedBy;
                }
                return myCachedModifiedBy;
            }
        }
        public List<SearchWordGroup> CreatedBy
        {
            get
            {
                return SearchWordGroup.GetWordGroupsFromString(myCreatedBy, false);
            }
        }

		public string GeolocationString
		{
			get { return myGeolocationString; }
		}
        public List<SearchWordGroup> CachedCreatedBy
        {
            get
            {
                if (myCachedCreatedBy == null)
                {
                    myCachedCreatedBy = CreatedBy;
                }
                return myCachedCreatedBy;
            }
        }

        public List<SearchWordGroup> CachedItemTypes
        {
            get
            {
                if (myCachedItemTypes == null)
                {
                    myCachedItemTypes = ItemTypes;
                }
                return myCachedItemTypes;
            }
        }

        /// <summary>
        /// Compares every field after the base comparison. The scope object is compared with
        /// object.Equals, so a reference type without an Equals override compares by identity.
        /// </summary>
        public override bool Matches(SearchCriteria searchCriteria)
        {
            SharePointSearchCriteria spCriteria = searchCriteria as SharePointSearchCriteria;
            return (base.Matches(searchCriteria) &&
                    myCreatedBy == spCriteria.myCreatedBy &&
                    myCreatedOnOrAfter == spCriteria.myCreatedOnOrAfter &&
                    myCreatedOnOrBefore == spCriteria.myCreatedOnOrBefore &&
                    myFieldsToSearch == spCriteria.myFieldsToSearch &&
                    myModifiedBy == spCriteria.myModifiedBy &&
                    myModifiedOnOrAfter == spCriteria.myModifiedOnOrAfter &&
                    myModifiedOnOrBefore == spCriteria.myModifiedOnOrBefore &&
                    mySearchForItemTypes == spCriteria.mySearchForItemTypes &&
                    myGeolocationString == spCriteria.myGeolocationString &&
                    object.Equals(myScopeInformation, spCriteria.myScopeInformation) &&
                    mySearchInResults == spCriteria.mySearchInResults);
        }

        /// <summary>
        /// Resets the three cached metadata lists before the base resets its own lists. Reading the
        /// Cached properties here also builds them if they do not exist yet.
        /// </summary>
        public override void ResetWordSearches()
        {
            ResetSearchWordList(CachedCreatedBy);
            ResetSearchWordList(CachedModifiedBy);
            ResetSearchWordList(CachedItemTypes);
            base.ResetWordSearches();
        }

        /// <summary>
        /// Returns true when no word search is needed. Otherwise matched starts true only when
        /// there are no wanted words, and each string value in the item's details is checked: an
        /// excluded word rejects the item at once, and a wanted word sets matched. Errors while
        /// reading the details are swallowed and the current result is kept. With
        /// FieldsToSearch.None the answer rests on metadata alone. Otherwise the document text is
        /// searched, and attachments are searched only with FieldsToSearch.All.
        /// </summary>
        internal bool MatchFields(SharePointItem item)
        {
            string fname = "SharePointSearchCriteria::MatchFields";
            Logger.MethodStart(fname, new object[] { });
            bool matched = !WeNeedToWordSearch;
            if (matched)
            {
                return true;
            }

            matched = CachedWordsWeWantToFind.Count == 0;
            try
            {
                foreach (object obj in item.GetDetails().Values)
                {
                    if (obj is string)
                    {
                        String txt = obj as String;
                        if (SearchWordGroup.GroupMatches(txt,CachedWordsWeDontWantToFind))
                        {
                            return false;
                        }

                        if (SearchWordGroup.GroupMatches(txt,CachedWordsWeWantToFind))
                        {
                            matched = true;
                            if (CachedWordsWeWantToFind.Count == 0)
                            {
                                return matched;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            if (myFieldsToSearch == FieldsToSearch.None)
            {
                return matched;
            }

            // MatchFileData returns true only when the document text settled the result, so
            // attachments are skipped in that case. The result is settled when an excluded word is
            // found, or when a wanted word is found and there are no excluded words.
            if (MatchFileData(item, ref matched))
            {
                return matched;
            }

            if (myFieldsToSearch == FieldsToSearch.All)
            {
               MatchAttachments(item, ref matched);
            }
            Logger.MethodEnd(fname, matched);
            return matched;
        }

        internal bool MatchCreatedDate(SharePointItem item)
        {
            // Compares the date part of tp_Created with the created bounds, following the rules in
            // MatchDate.
            return MatchDate(item, "tp_Created", myCreatedOnOrAfter, myCreatedOnOrBefore);
        }

        internal bool MatchModifiedDate(SharePointItem item)
        {
            return MatchDate(item, "tp_Modified", myModifiedOnOrAfter, myModifiedOnOrBefore);
        }

        /// <summary>
        /// Empty created-by text passes every item. Otherwise the tp_Author value must match a
        /// cached created-by group. A non-string author is passed to GroupMatches as null, and any
        /// exception fails the item.
        /// </summary>
        internal bool MatchCreatedBy(SharePointItem item)
        {
            if (string.IsNullOrEmpty(myCreatedBy))
            {
                return true;
            }

            try
            {
                if (SearchWordGroup.GroupMatches(item.GetFieldValueObject("tp_Author") as string,CachedCreatedBy))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Empty geolocation text passes every item. Otherwise the first column whose name starts
        /// with geography and that has a value in the item data decides the result: its bytes are
        /// turned into a hex string and compared exactly with GeolocationString. An item with no
        /// such column fails.
        /// </summary>
        internal bool MatchGeolocation(SharePointItem item)
        {
			if (string.IsNullOrEmpty(GeolocationString))
			{
				return true;
			}

            foreach (FieldColumn column in item.GetFieldsColumnMappings())
            {
                object geoByteArrayObject;

                if (column.Name.StartsWith("geography") &&
                    item.GetFieldValueFromItemData(column.Name, out geoByteArrayObject))
                {
                    String hexString = StringExtensions.ByteArrayToHexString(geoByteArrayObject as Byte[]);
                    return (GeolocationString == hexString);
                }
            }
			return false;
        }

        /// <summary>
        /// Follows the same rule as MatchCreatedBy, using the tp_Editor field and the cached
        /// modified-by groups.
        /// </summary>
        internal bool MatchModifiedBy(SharePointItem item)
        {
            if (string.IsNullOrEmpty(myModifiedBy))
            {
                return true;
            }

            try
            {
                if (SearchWordGroup.GroupMatches(item.GetFieldValueObject("tp_Editor") as string,CachedModifiedBy))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Empty item-type text passes every item. Otherwise tp_ContentType must be a string that
        /// matches a cached item-type group, and a missing value or an exception fails the item.
        /// </summary>
        internal bool MatchItemTypes(SharePointItem item)
        {
            if (string.IsNullOrEmpty(mySearchForItemTypes))
            {
                return true;
            }

            try
            {
                string contentType = item.GetFieldValueObject("tp_ContentType") as string;
                if ((contentType != null) && (SearchWordGroup.GroupMatches(contentType,CachedItemTypes)))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Opens the item's document stream, using an empty name and the Document type, and
        /// searches its text. Returns true only when that search settled the result. A missing
        /// stream, an undecided search or an exception returns false, which tells MatchFields to
        /// keep looking.
        /// </summary>
        private bool MatchFileData(SharePointItem item, ref bool matched)
        {
            try
            {
                bool fileStreamAvailable;
                using (SharePointStreamReader attachmentStream = new SharePointStreamReader(item, "", SharePointStreamType.Document, out fileStreamAvailable))
                {
                    return fileStreamAvailable?StreamWordSearch(attachmentStream, ref matched):false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the attachments settled the result, with matched holding that result.
        /// Names are checked first: an excluded word in any name rejects the item, and a wanted
        /// word sets matched, returning early when there are no excluded words. Each attachment's
        /// content is then searched in turn until one search settles the result. An item without
        /// attachments returns false and leaves matched unchanged.
        /// </summary>
        internal bool MatchAttachments(SharePointItem item, ref bool matched)
        {
            if (!item.HasAttachment) 
            {
                return false;
            }
			
            string[] attachments = item.GetAttachmentNames();
            foreach (string attachmentName in attachments)
            {
                if (SearchWordGroup.GroupMatches(attachmentName,CachedWordsWeDontWantToFind))
                {
                    matched = false;
                    return true;
                }

                if (SearchWordGroup.GroupMatches(attachmentName,CachedWordsWeWantToFind))
                {
                    matched = true;
                    if (CachedWordsWeDontWantToFind.Count == 0) 
                    {
                        return true;   
                    }
                }
            }

            foreach (string attachmentName in attachments)
            {
                bool fileStreamAvailable;
                using (SharePointStreamReader attachmentStream = new SharePointStreamReader(item, attachmentName, SharePointStreamType.Attachment, out fileStreamAvailable))
                {
                    if (fileStreamAvailable && StreamWordSearch(attachmentStream, ref matched)) return matched;
                }
            }

            return false;
        }

        /// <summary>
        /// Extracts text from the stream's column data, passing the attachment name to Extract.
        /// Both the extractor and the resulting reader are disposed when the search finishes.
        /// </summary>
        private bool StreamWordSearch(SharePointStreamReader attachmentStream, ref bool matched)
        {
            using (IContentExtractor contentExtractor = ContentExtractorFactory.Create(searchTempPathProvider))
            using (var tr = contentExtractor.Extract(attachmentStream.GetColumnStream(), attachmentStream.AttachmentName))
            {
                return PerformStreamSearching(ref matched, tr);
            }
        }

        /// <summary>
        /// Scans the text block by block. Returns true with matched false as soon as an excluded
        /// word appears, or true with matched true when a wanted word appears and there are no
        /// excluded words. Otherwise it returns false after the last block, with matched set if a
        /// wanted word was seen. Once matched is true, wanted words are not searched again.
        /// </summary>
        private bool PerformStreamSearching(ref bool matched, System.IO.TextReader textReader)
        {
            List<SearchWordGroup> wordsWeDontWant = CachedWordsWeDontWantToFind;
            List<SearchWordGroup> wordsWeWant = CachedWordsWeWantToFind;
            string block;
            string last = string.Empty;
            while (TextReaderExtension.TryToReadBlock(textReader, out block))
            {
                if (!string.IsNullOrEmpty(last))
                {
                    //Need to get potential words that span blocks
                    int lengthOfTrailingString = Math.Min(LengthOfLongestIncExcWord, last.Length);
                    // For example, with a longest word of 8 characters and a previous block of
                    // 4096 characters, the last 8 characters of that block go in front of the new
                    // one. A previous block shorter than the longest word is prepended whole.
                    block = last.Substring(last.Length - lengthOfTrailingString) + block;
                }

                if (SearchWordGroup.GroupMatches(block,wordsWeDontWant))
                {
                    matched = false;
                    return true;
                }

                if (!matched && SearchWordGroup.GroupMatches(block,wordsWeWant))
                {
                    matched = true;
                    if (CachedWordsWeDontWantToFind.Count == 0)
                    {
                        return true;
                    }
                }
                // last includes the prefix added above, so the next overlap is taken from the
                // combined text.
                last = block;
            }
            return false;
        }

        /// <summary>
        /// Passes when neither bound is set. Otherwise the field must hold a DateTime, which is
        /// checked against each bound that has a value, with both bounds inclusive. A non-DateTime
        /// value or any exception fails the item.
        /// </summary>
        private bool MatchDate(SharePointItem item, string dateTimeName, DateTime? OnOrAfter, DateTime? OnOrBefore)
        {
            if (!OnOrAfter.HasValue && !OnOrBefore.HasValue)
            {
                return true;
            }

            try
            {
                object dateTimeObj = item.GetFieldValueObject(dateTimeName);
                if (dateTimeObj is DateTime)
                {
                    DateTime dateToCompare = (DateTime)dateTimeObj;
                    // Drops the time of day by round-tripping through the current culture's short
                    // date format. A change at 23:30 is therefore compared as midnight of that day
                    // and still meets an OnOrBefore bound set to midnight of the same day.
                    dateToCompare = DateTime.Parse(dateToCompare.ToShortDateString());
                    bool matched = OnOrAfter == null ? true : dateToCompare >= OnOrAfter;
                    if (matched && OnOrBefore != null)
                    {
                        matched = dateToCompare <= OnOrBefore;
                    }
                    if (matched)
                    {
                        return matched;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Computed on first read from the cached wanted and excluded lists, and kept from then on.
        /// </summary>
        private int LengthOfLongestIncExcWord
        {
            get
            {
                if (myLengthOfLongestIncExcWord == -1)
                {
                    myLengthOfLongestIncExcWord = Math.Max(SearchWordGroup.LongestWord(CachedWordsWeWantToFind),
                                                           SearchWordGroup.LongestWord(CachedWordsWeDontWantToFind));
                }
                return myLengthOfLongestIncExcWord;
            }
        }

        /// <summary>
        /// Display forms of the lowercased inputs, passed through StringOrEmpty.
        /// </summary>
        public string ItemTypeText
        {
            get
            {
                return StringOrEmpty(mySearchForItemTypes);
            }
        }
        public FieldsToSearch SearchIn
        {
            get
            {
                return myFieldsToSearch;
            }
        }
        public string ModifiedByText
        {
            get
            {
                return StringOrEmpty(myModifiedBy);
            }
        }
        public string CreatedByText
        {
            get
            {
                return StringOrEmpty(myCreatedBy);
            }
        }

		public object ScopeInformation
    	{
    		get { return myScopeInformation; }
    	}

		public bool SearchInResults
    	{
    		get { return mySearchInResults; }
    	}
    }
}
