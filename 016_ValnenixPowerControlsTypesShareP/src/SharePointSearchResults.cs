using System.Collections.Generic;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>The items a SharePoint search found, in the order found.</summary>
    public class SharePointSearchResults : List<SearchItemInfo>, ISearchResults
    {
        public void AddFoundItem(SearchItemInfo item)
        {
            Add(item);
        }
    }
}
