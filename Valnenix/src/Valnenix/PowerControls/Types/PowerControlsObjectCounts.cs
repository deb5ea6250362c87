/*
 * Totals of objects by kind, summed across objects and stores. AddPowerControlsObject counts one
 * node under its kind, Add merges another set of totals into this one, and
 * CountPowerControlsObjectAndChildren counts a root node and then has that node add its children
 * into the same totals.
 */
namespace Valnenix.PowerControls.Types
{
    /// <summary>Numbers of objects a process will work on.</summary>
    public class PowerControlsObjectCounts
    {
        public int NumberOfSqlTables { get; set; }
        public int NumberOfSqlRows { get; set; }
        public int NumberOfDataStores { get; set; }
        public int NumberOfSites { get; set; }
        public int NumberOfLists { get; set; }
        public int NumberOfHiddenLists { get; set; }
        public int NumberOfFolders { get; set; }
        public int NumberOfHiddenFolders { get; set; }
        public int NumberOfItems { get; set; }
        public int NumberOfHiddenItems { get; set; }

        /// <summary>
        /// All fields are int; in the default unchecked context, a sum past int.MaxValue wraps
        /// around to a negative number.
        /// </summary>
        public void Add(PowerControlsObjectCounts counts)
        {
            // A null argument leaves every total unchanged.
            if (counts == null)
                return;
            NumberOfSqlTables += counts.NumberOfSqlTables;
            NumberOfSqlRows += counts.NumberOfSqlRows;
            NumberOfDataStores += counts.NumberOfDataStores;
            NumberOfSites += counts.NumberOfSites;
            NumberOfLists += counts.NumberOfLists;
            NumberOfHiddenLists += counts.NumberOfHiddenLists;
            NumberOfFolders += counts.NumberOfFolders;
            NumberOfHiddenFolders += counts.NumberOfHiddenFolders;
            NumberOfItems += counts.NumberOfItems;
            NumberOfHiddenItems += counts.NumberOfHiddenItems;
        }

        /// <summary>Counts one object under its kind.</summary>
        public void AddPowerControlsObject(IPowerControlsObject obj)
        {
            // Object types not listed here are not counted; NumberOfSqlTables and NumberOfSqlRows
            // are never raised by this method, only through Add or their setters.
            switch (obj.ObjectType)
            {
                case Enumerations.PowerControlsObjectType.DataStore: NumberOfDataStores++; break;
                case Enumerations.PowerControlsObjectType.Site: NumberOfSites++; break;
                case Enumerations.PowerControlsObjectType.List: NumberOfLists++; break;
                // A hidden container counts as a hidden list.
                case Enumerations.PowerControlsObjectType.HiddenContainer: NumberOfHiddenLists++; break;
                case Enumerations.PowerControlsObjectType.Folder: NumberOfFolders++; break;
                case Enumerations.PowerControlsObjectType.HiddenFolder: NumberOfHiddenFolders++; break;
                case Enumerations.PowerControlsObjectType.Item: NumberOfItems++; break;
                case Enumerations.PowerControlsObjectType.HiddenItem: NumberOfHiddenItems++; break;
            }
        }

        /// <summary>Counts an object and its children of the given kinds, down to maxLevel.</summary>
        public static PowerControlsObjectCounts CountPowerControlsObjectAndChildren(IPowerControlsObject obj, int? maxLevel, bool includeDiscussionFolderAsItem, Enumerations.PowerControlsObjectTypes types)
        {
            var counts = new PowerControlsObjectCounts();
            // The root itself is counted first; for example, a list node adds 1 to NumberOfLists
            // before any children are counted.
            counts.AddPowerControlsObject(obj);
            // The node adds its children into counts at level 0, the root's level; because counts
            // is passed by ref, the method returns whatever instance the variable holds
            // afterwards.
            obj.GetPowerControlsObjectCounts(maxLevel, 0, types, includeDiscussionFolderAsItem, ref counts);
            return counts;
        }
    }
}
