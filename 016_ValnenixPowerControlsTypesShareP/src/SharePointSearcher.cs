/*
 * Runs a SharePoint search over a fixed list of items, testing each SharePointItem against
 * SharePointSearchCriteria and adding matches to the results. Search walks the list in order,
 * reports percentage progress before each item and stops when the progress callback declines.
 * MatchItem applies the criteria's checks in a fixed order. Static helpers read an item property
 * by its display name and decide whether two objects refer to the same SharePoint entity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Search_classes;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class SharePointSearcher : ISearchProvider
    {
        private ReadOnlyCollection<SearchItemInfo> myItems;

        /// <summary>
        /// Wraps the given collection in a new read-only wrapper, which the searcher only reads.
        /// </summary>
        public SharePointSearcher(ReadOnlyCollection<SearchItemInfo> itemsToSearch)
        {
            myItems = new ReadOnlyCollection<SearchItemInfo>(itemsToSearch);
        }

        /// <summary>
        /// Resolves the display name to a column name and returns that column's value. Returns an
        /// empty string when no column has that display name.
        /// </summary>
        public static object GetPropertyByDisplayNameForItem(SharePointItem item, string propertyDisplayName)
        {
            string tempFilename;
            if (item.TryGetColumnNameByDisplayName(propertyDisplayName, out tempFilename))
                return item.GetFieldValueObject(tempFilename);
            else
                return "";
        }

        /// <summary>
        /// Objects of different types never match. SharePointObject compares Key alone, while
        /// SPSite, SPList, SPFolder and SPItem cast both sides to their class and compare the site,
        /// web, list and item ids that class carries, plus Key. Unknown and any other type return
        /// false.
        /// </summary>
        public static bool PCObjectsAreTheSame(IPowerControlsObject lhs, IPowerControlsObject rhs)
        {
            if (lhs.ObjectType != rhs.ObjectType)
            {
                return false;
            }
            switch (lhs.ObjectType)
            {
                case PowerControlsObjectType.Unknown:
                    return false;
                case PowerControlsObjectType.SharePointObject:
                    return ((lhs as IPowerControlsDataStore).Key == (rhs as IPowerControlsDataStore).Key);
                case PowerControlsObjectType.SPSite:
                    return ((lhs as SharePointSite).WebId == (rhs as SharePointSite).WebId &&
                            (lhs as SharePointSite).SiteId == (rhs as SharePointSite).SiteId &&
                            (lhs as SharePointSite).Key == (rhs as SharePointSite).Key);
                case PowerControlsObjectType.SPList:
                    {
                        SharePointList listLhs = lhs as SharePointList;
                        SharePointList listRhs = rhs as SharePointList;

                        return (listLhs.SiteId == listRhs.SiteId &&
                                listLhs.WebId == listRhs.WebId &&
                                listLhs.Id == listRhs.Id &&
                                listLhs.Key == listRhs.Key);
                    }
                case PowerControlsObjectType.SPFolder:
                    {
                        SharePointFolder folderLhs = lhs as SharePointFolder;
                        SharePointFolder folderRhs = rhs as SharePointFolder;

                        return (folderLhs.SiteId == folderRhs.SiteId &&
                                folderLhs.WebId == folderRhs.WebId &&
                                folderLhs.ListId == folderRhs.ListId &&
                                folderLhs.Id == folderRhs.Id &&
                                folderLhs.Key == folderRhs.Key);
                    }
                case PowerControlsObjectType.SPItem:
                    {
                        SharePointItem itemLhs = lhs as SharePointItem;
                        SharePointItem itemRhs = rhs as SharePointItem;

                        return (itemLhs.WebId == itemRhs.WebId &&
                                itemLhs.SiteId == itemRhs.SiteId &&
                                itemLhs.ListId == itemRhs.ListId &&
                                itemLhs.Id == itemRhs.Id &&
                                itemLhs.Key == itemRhs.Key);
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Resets the criteria's word state before each item, then runs the checks in order and
        /// stops at the first failure. The content search in MatchFields therefore runs only for
        /// items that pass every metadata check. Any exception counts as no match.
        /// </summary>
        internal static bool MatchItem(SharePointItem item, SharePointSearchCriteria criteria)
        {
            string fname = "SharePointSearcher::MatchItem";
            Logger.MethodStart(fname, new object[] {  });
            try
            {
                criteria.ResetWordSearches();
                bool failed = !criteria.MatchGeolocation(item) ||
					          !criteria.MatchCreatedDate(item) ||
					          !criteria.MatchModifiedDate(item) ||
                              !criteria.MatchCreatedBy(item) ||
                              !criteria.MatchModifiedBy(item) ||
                              !criteria.MatchItemTypes(item) ||
                              !criteria.MatchFields(item);
                Logger.MethodEnd(fname, !failed);
                return !failed;
            }
            catch (Exception ex)
            {
                Logger.MethodEnd(fname, "Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the percentage of items started. For example, index 3 of 8 items gives 300 / 8 =
        /// 37 after integer division. It is called only inside the loop, so the count is at least
        /// one.
        /// </summary>
        private short SearchProgress(int index)
        {
            return (short)((index * 100) / myItems.Count);
        }

	    #region ISearchProvider Members

	    /// <summary>
	    /// Casts the criteria to SharePointSearchCriteria, so any other criteria type throws.
	    /// itemCount is added to rather than reset, and counts only entries that are SharePoint
	    /// items, although other entries still advance the progress index. Returns false when the
	    /// progress callback stops the search, and true after the last item.
	    /// </summary>
	    public bool Search(SearchCriteria criteria, ISearchResults searchResults, ref int itemCount, SearchProgressUpdateDelegate progressUpdate, object asyncOperationInfo)
	    {
	        string fname = "SharePointSearcher::Search";
            Logger.MethodStart(fname, new object[] { });

            var sharePointSearchCriteria = (SharePointSearchCriteria)criteria;

	        SearchProgressInfo myProgress = null;

	        if (progressUpdate != null)
	        {
	            // Progress is tracked only when a callback is given, starting from the result
	            // count already held in searchResults.
	            myProgress = new SearchProgressInfo(progressUpdate, myItems.Count, searchResults.Count,
	                asyncOperationInfo);
	        }

	        int itemIndex = 0;

	        foreach (SearchItemInfo searchItem in myItems)
	        {
	            if ((myProgress != null) && (!myProgress.UpdateProgress(SearchProgress(itemIndex))))
	            {
	                Logger.MethodEnd(fname, " : aborted.");
	                return false;
	            }
	            SharePointItem spItem = searchItem.PowerControlsObject as SharePointItem;
	            if (spItem != null)
	            {
	                itemCount++;
	                if (MatchItem(spItem, sharePointSearchCriteria))
	                {
	                    searchResults.AddFoundItem(searchItem);
	                }
	            }
	            itemIndex++;
	            if (myProgress != null)
	            {
	                // Reports the number of items processed and the running result count after
	                // each item.
	                myProgress.UpdateValues(itemIndex, searchResults.Count);
	            }
	        }
	        Logger.MethodEnd(fname, " : finished.");
	        return true;
	    }

	    public List<SearchItemInfo> Scope
	    {
	        get { throw new Exception("The method or operation is not implemented."); }
	        set { throw new Exception("The method or operation is not implemented."); }
	    }

	    public ReadOnlyCollection<string> GetContentTypesForSearching()
	    {
	        throw new Exception("The method or operation is not implemented.");
	    }

	    #endregion
	}
}
