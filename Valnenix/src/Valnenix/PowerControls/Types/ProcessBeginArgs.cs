/*
 * Event arguments a process sends as it starts. Each of the two constructors fills one shared
 * ObjectCounts keyed by PowerControlsObjectType: the first for database work (stores, table
 * collections, tables, rows), the second for SharePoint work (stores, sites, lists, folders, items
 * and their hidden kinds). Both keep the AsyncOperationInfo through which the operation reports
 * progress and polls for cancellation.
 */
using System;
using Valnenix.Controls;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types
{
    /// <summary>Sent when a process starts: how many objects of each type it will work on.</summary>
    public class ProcessBeginArgs : EventArgs
    {
        public ProcessBeginArgs(int dataStores, int tableCollections, int tables, int rows, AsyncOperationInfo asyncOperationInfo)
        {
            Counts[PowerControlsObjectType.DataStore] = dataStores;
            Counts[PowerControlsObjectType.TABLECOLLECTION] = tableCollections;
            Counts[PowerControlsObjectType.Table] = tables;
            Counts[PowerControlsObjectType.Row] = rows;
            AsyncOperationInfo = asyncOperationInfo;
        }

        /// <summary>The numbers of SharePoint objects a copy or export will work on.</summary>
        public ProcessBeginArgs(int dataStores, int sites, int lists, int hiddenLists, int folders, int hiddenFolders, int items, int hiddenItems, AsyncOperationInfo asyncOperationInfo)
        {
            Counts[PowerControlsObjectType.DataStore] = dataStores;
            Counts[PowerControlsObjectType.Site] = sites;
            Counts[PowerControlsObjectType.List] = lists;
            // Hidden lists are counted under HiddenContainer, not under a list-specific type.
            Counts[PowerControlsObjectType.HiddenContainer] = hiddenLists;
            Counts[PowerControlsObjectType.Folder] = folders;
            Counts[PowerControlsObjectType.HiddenFolder] = hiddenFolders;
            Counts[PowerControlsObjectType.Item] = items;
            Counts[PowerControlsObjectType.HiddenItem] = hiddenItems;
            AsyncOperationInfo = asyncOperationInfo;
        }

        /// <summary>
        /// The initializer runs before either constructor body, so the constructors can write into
        /// it; each constructor sets only its own object types.
        /// </summary>
        public ObjectCounts Counts { get; } = new ObjectCounts();
        public AsyncOperationInfo AsyncOperationInfo { get; private set; }
    }
}
