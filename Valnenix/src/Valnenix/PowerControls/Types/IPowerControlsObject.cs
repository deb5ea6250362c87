/*
 * A node of the browsable tree. It gives its children filtered by PowerControlsObjectTypes flags,
 * counts them, reports which of the asked-for Operations it allows, walks its items one at a time,
 * and adds its objects into a PowerControlsObjectCounts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types
{
    /// <summary>A node of the browsable object tree (data store, site, list, table, ...).</summary>
    public interface IPowerControlsObject
    {
        IEntryId<IPowerControlsObject> GetEntryId();
        /// <summary>
        /// The DoWorkEventArgs overloads let a call made from a BackgroundWorker pass the worker's
        /// arguments along.
        /// </summary>
        ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args);
        ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types);
        int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args);
        int GetChildCount(PowerControlsObjectTypes types);
        /// <summary>
        /// The three overloads ask about the given operations for a list of other nodes, for one
        /// other node, or for this node alone.
        /// </summary>
        Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects);
        Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject);
        Operations GetOperationsAllowed(Operations operations);
        /// <summary>
        /// The item walk uses three calls, GetFirstItem, GetNextItem and CloseItemGet; each getter
        /// returns its item through the out parameter together with a bool.
        /// </summary>
        bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem);
        bool GetNextItem(out IPowerControlsObject childObject);
        void CloseItemGet();
        /// <summary>
        /// CountPowerControlsObjectAndChildren calls this with currentLevel 0 after it has already
        /// counted the node itself, so this adds only the node's children into counts.
        /// </summary>
        void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts);
        string DisplayName { get; }
        PowerControlsObjectType ObjectType { get; }
        IPowerControlsList List { get; }
        string DisplayPath { get; }
        string Key { get; }
    }
}
