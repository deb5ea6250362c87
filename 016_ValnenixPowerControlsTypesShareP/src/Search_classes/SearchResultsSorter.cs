/*
 * Compares two search entries on one column so they can be sorted. The constructor fixes the
 * column, the special-column id and the direction, and flips the direction for the attachment
 * field. Compare reads both values, either as a special value from the entry or as a field from
 * its wrapped item. It then compares them by the left value's type and negates the result when
 * sorting descending. Dispose and the finalizer share one path that clears the kept items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint.Search_classes
{
	/// <summary>
	/// A class used to sort the results of a SharePoint Search based on the requested column and sort direction.
	/// </summary>
	public class SearchResultsSorter : IComparer<SearchItemInfo>, IDisposable
	{
		/// <summary>
		/// The name of the column being sorted by.
		/// May be null if this isn't a normal field.
		/// </summary>
		string myColumnName;

		/// <summary>
		/// The caption of the column being sorted by.
		/// </summary>
		string mySTR_SHAREPOINT_COLUMN_TITLE;

		/// <summary>
		/// The direction being sorted by.
		/// </summary>
		SortOrder mySortDirection;

		/// <summary>
		/// The area for loading items on demand.
		/// </summary>
		SharePointSearchResults mySearchResults;

		/// <summary>
		/// The special column being sorted.
		/// </summary>
		SearchItemInfo.SearchResultsSpecialColumnID mySpecialColumnID;

		/// <summary>
		/// Items that have been loaded into memory only for sorting.
		/// </summary>
		List<SharePointItem> myLoadedItems = new List<SharePointItem>();

		/// <summary>
		/// The maximum number of items to load only for sorting.
		/// </summary>
		const int MAX_LOADED_ITEMS = 1000;

		/// <summary>
		///  Initialize the SearchResultsSorter.
		/// </summary>
		/// <param name="columnName">The name of the column being sorted.</param>
		/// <param name="specialColumnID">A special column.</param>
		/// <param name="sortDirection">The direction to sort.</param>
		/// <param name="searchResults">The search results being sorted.</param>
		public SearchResultsSorter(string columnName, SearchItemInfo.SearchResultsSpecialColumnID specialColumnID, SortOrder sortDirection, SharePointSearchResults searchResults, string resourcesSTR_SHAREPOINT_COLUMN_TITLE)
		{
			mySTR_SHAREPOINT_COLUMN_TITLE = resourcesSTR_SHAREPOINT_COLUMN_TITLE;

			myColumnName = columnName;
			mySpecialColumnID = specialColumnID;
			mySortDirection = sortDirection;
			mySearchResults = searchResults;

			// Only Ascending and Descending are swapped; any other SortOrder is kept as given. For
			// example, Ascending becomes Descending, so Compare negates every result for this
			// field.
			if (myColumnName == "tp_HasAttachment")
			{
				if (mySortDirection == SortOrder.Ascending)
				{
					mySortDirection = SortOrder.Descending;
				}
				else if (mySortDirection == SortOrder.Descending)
				{
					mySortDirection = SortOrder.Ascending;
				}
			}
		}

		/// <summary>
		/// Cleanup unmanaged
		/// </summary>
		~SearchResultsSorter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Dispose.
		/// </summary>
		/// <param name="disposing">True to dispose, false otherwise.</param>
		/// <returns>None.</returns>
		void Dispose(bool disposing)
		{
			// Dispose loaded items
			foreach (SharePointItem loadedItem in myLoadedItems)
			{
				// The disposing flag is not consulted, so the same clearing runs from both
				// Dispose() and the finalizer.
				loadedItem.Clear();
			}

			// Emptying the list makes a second Dispose call do nothing.
			myLoadedItems.Clear();
		}

		/// <summary>
		/// IComparer.Compare function.
		/// Compares the lhs to the rhs and returns a value indicating the result.
		/// </summary>
		/// <param name="lhs">The left-hand side SearchItemInfo.</param>
		/// <param name="rhs">The right-hand side SearchItemInfo.</param>
		/// <returns>Less than zero if lhs is less than rhs.  Zero if lhs equals rhs.  Greater than zero if lhs is greater than rhs.</returns>
		public int Compare(SearchItemInfo lhs, SearchItemInfo rhs)
		{
			string func = "SearchResultsSorter::Compare";
			Logger.MethodStart(func, new object[] { lhs.PowerControlsObject, rhs.PowerControlsObject });

			// Save casted values that are used multiple times
			SharePointItem lhsItem = lhs.PowerControlsObject as SharePointItem;
			// Both entries must wrap a SharePointItem, even for special columns. Otherwise an
			// ArgumentException is thrown, and Array or List sorting reports it as an
			// InvalidOperationException.
			if (lhsItem == null)
			{
				throw new ArgumentException("Left hand side is not a SharePointItem");
			}
			SharePointItem rhsItem = rhs.PowerControlsObject as SharePointItem;
			if (rhsItem == null)
			{
				throw new ArgumentException("Right hand side is not a SharePointItem");
			}

			int result = 0;

			// Get the values being compared
			object lhsValue = null;
			object rhsValue = null;

			// A special column takes priority, and myColumnName is ignored. Its value comes from
			// the SearchItemInfo, while a normal field comes from the item's data. A value missing
			// on either side throws.
			if (mySpecialColumnID != SearchItemInfo.SearchResultsSpecialColumnID.None)
			{
				if (!lhs.GetSpecialValue(mySpecialColumnID, out lhsValue) || !rhs.GetSpecialValue(mySpecialColumnID, out rhsValue))
				{
					throw new ArgumentException("Column missing from lhs or rhs.");
				}
			}
			else if (!lhsItem.GetFieldValueFromItemData(myColumnName, out lhsValue) || !rhsItem.GetFieldValueFromItemData(myColumnName, out rhsValue))
			{
				throw new ArgumentException("Column missing from lhs or rhs.");
			}

			Logger.Write(string.Format("LhsValue '{0}'", lhsValue));
			Logger.Write(string.Format("RhsValue '{0}'", rhsValue));

			// The comparison kind is chosen from the left value alone, so the right value must
			// have the same type for these casts.
			if (lhsValue is DateTime)
			{
				DateTime lhsdt = (DateTime)lhsValue;
				DateTime rhsdt = (DateTime)rhsValue;
				result = lhsdt.CompareTo(rhsdt);
			}
			else if (lhsValue is int)
			{
				// Example: 3 against 5 gives -1.
				int lhsdt = Convert.ToInt32(lhsValue);
				int rhsdt = Convert.ToInt32(rhsValue);
				result = lhsdt.CompareTo(rhsdt);
			}
			else
			{
				// Text compares with the current culture's rules, not by number, so "10" sorts
				// before "9".
				string lhss = lhsValue.ToString();
				string rhss = rhsValue.ToString();
				result = lhss.CompareTo(rhss);
			}

			// Negating reverses the order. For example, -1 for 3 against 5 becomes 1, so 5 comes
			// first.
			if (mySortDirection == SortOrder.Descending)
			{
				result = -result;
			}

			Logger.MethodEnd(func, result);
			return result;
		}

		/// <summary>
		/// Dispose of unmanaged memory.
		/// </summary>
		public void Dispose()
		{
			// SuppressFinalize stops the finalizer from clearing the items a second time after an
			// explicit Dispose.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
