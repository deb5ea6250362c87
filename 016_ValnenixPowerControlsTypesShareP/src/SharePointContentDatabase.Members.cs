/*
 * Gives a content database its place in the browse tree: it reports itself as a Database, has only
 * site collections as children, offers Paste and, for at most one object, Properties, and sums
 * counts down through its sites. GetFirstItem starts an enumeration kept in itemEnumerator,
 * GetNextItem advances it and CloseItemGet drops it. So the calls come in that order, and each
 * instance runs one walk at a time.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.Enumerations;

    /// <summary>The tree members of a content database; its children are the site collections it holds.</summary>
    public partial class SharePointContentDatabase
    {
        /// <summary>
        /// Null before GetFirstItem and after CloseItemGet; GetNextItem then returns false with a
        /// null child.
        /// </summary>
        private IEnumerator<IPowerControlsObject> itemEnumerator;

        /// <summary>The store that lists this database; it builds the sites of the database's version.</summary>
        internal SharePointDataStore Store { get; set; }

        public PowerControlsObjectType ObjectType
        {
            get { return PowerControlsObjectType.Database; }
        }

        /// <summary>None: a content database is reopened through its data store, not on its own.</summary>
        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            return null;
        }

        public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            // Only the Site flag counts: types Web alone gives 0 without loading children, while
            // Site|Web loads them with the full flags passed through.
            return (types & PowerControlsObjectTypes.Site) != 0 ? GetChildren(types, args).Count : 0;
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return GetChildCount(types, null);
        }

        /// <summary>Properties (of one database) and Paste (into it) are the operations a content database offers.</summary>
        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            // Paste passes whenever it is asked for; Properties passes only when the list exists
            // and holds at most one object, so Paste|Properties asked with two objects or a null
            // list gives Paste alone.
            Operations allowed = operations & Operations.Paste;
            if (pcObjects != null && pcObjects.Count <= 1)
                allowed |= operations & Operations.Properties;
            return allowed;
        }

        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            // The list always holds one entry here, even a null pcObject, so Properties stays
            // allowed.
            return GetOperationsAllowed(operations, new List<IPowerControlsObject> { pcObject });
        }

        public Operations GetOperationsAllowed(Operations operations)
        {
            // The empty list has count 0, so Properties stays allowed here.
            return GetOperationsAllowed(operations, new List<IPowerControlsObject>());
        }

        /// <summary>Walks the site collections one by one.</summary>
        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            // Calling again replaces any walk in progress with a fresh enumerator.
            itemEnumerator = GetChildren(PowerControlsObjectTypes.Site).GetEnumerator();
            return GetNextItem(out childObject);
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            bool found = itemEnumerator != null && itemEnumerator.MoveNext();
            childObject = found ? itemEnumerator.Current : null;
            return found;
        }

        public void CloseItemGet()
        {
            itemEnumerator = null;
        }

        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            const string METHOD_NAME = "SharePointContentDatabase::GetPowerControlsObjectCounts";
            Logger.MethodStart(METHOD_NAME);
            // The level is raised before the check: with currentLevel 0 and maxLevel 1 nothing is
            // counted, while with maxLevel 2 sites are counted and recurse at level 1; a null
            // maxLevel means no limit.
            ++currentLevel;
            if ((!maxLevel.HasValue || currentLevel < maxLevel.Value) && (types & PowerControlsObjectTypes.Site) == PowerControlsObjectTypes.Site)
            {
                ReadOnlyCollection<IPowerControlsObject> sites = GetChildren(PowerControlsObjectTypes.Site);
                // Counts is passed by ref down the recursion, so every site adds into the same
                // totals.
                counts.NumberOfSites += sites.Count;
                foreach (IPowerControlsObject site in sites)
                    site.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
            }
            Logger.MethodEnd(METHOD_NAME);
        }
    }
}
