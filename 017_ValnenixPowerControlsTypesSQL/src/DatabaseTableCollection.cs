/*
 * Represents a "Tables" node in the PowerControls object tree whose children are one object per
 * database table. GetChildren and GetChildCount both ask the table name provider for the current
 * names. GetChildren turns each name into a child through the table factory and passes its own
 * display path and key down. Item-by-item enumeration, entry ids and object counting all throw
 * NotSupportedException, and the node has no list of its own. The operation checks allow only
 * COPY, and only for view-manager objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseTableCollection : IPowerControlsObject
    {
        private IDbTableNameProvider tableNameProvider;
        private IDatabaseTableFactory databaseTableFactory;

        public DatabaseTableCollection(IDbTableNameProvider tableNameProvider, IDatabaseTableFactory databaseTableFactory, string displayPath, string key)
        {
            this.tableNameProvider = tableNameProvider;
            this.databaseTableFactory = databaseTableFactory;
            DisplayPath = displayPath;
            Key = key;
        }

        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            throw new NotSupportedException();
        }

        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            List<IPowerControlsObject> powerControlsObjects = new List<IPowerControlsObject>();

            // Children sit one level below this node, so their path is this node's path plus its
            // name; with DisplayPath "Db" on Windows this gives "Db\Tables".
            string parentDisplayPath = string.Format("{0}{1}{2}", DisplayPath, Path.DirectorySeparatorChar, DisplayName);

            // Tables are returned only when the import-definition flag is set; any other type mask
            // yields an empty list.
            if (types.HasFlag(PowerControlsObjectTypes.IMPORTDEFINITION))
            {
                foreach (TableName tableName in tableNameProvider.GetTableNames())
                {
                    // Every child shares this collection's Key, and the provider is asked afresh
                    // on each call, so the list follows the current set of tables.
                    powerControlsObjects.Add(databaseTableFactory.CreateTable(tableName, parentDisplayPath, Key));
                }
            }

            return powerControlsObjects.AsReadOnly();
        }

        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return GetChildren(types, null);
        }

        public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            int childCount = 0;

            if (types.HasFlag(PowerControlsObjectTypes.IMPORTDEFINITION))
            {
                // The provider is asked again rather than cached, so this count matches
                // GetChildren only if the table names do not change between the two calls.
                childCount += tableNameProvider.GetTableNames().Count;
            }

            return childCount;
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return GetChildCount(types, null);
        }

        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            // Starts from ALL and ANDs in each object's verdict, so an empty list yields ALL and
            // the result keeps only the operations that every object allows.
            Operations operationsAllowed = Operations.ALL;
            foreach (IPowerControlsObject powerControlsObject in pcObjects)
            {
                operationsAllowed &= GetOperationsAllowed(operations, powerControlsObject);
            }

            return operationsAllowed;
        }

        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            // Only view-manager objects may be copied into the table collection; every other
            // object type gets NONE.
            if (pcObject.ObjectType == PowerControlsObjectType.VIEWMANGER)
            {
                return Operations.COPY;
            }

            return Operations.NONE;
        }

        public Operations GetOperationsAllowed(Operations operations)
        {
            return Operations.COPY;
        }

        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            // Item-by-item walking throws here, so this node exposes its tables only through
            // GetChildren.
            throw new NotSupportedException();
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            throw new NotSupportedException();
        }

        public void CloseItemGet()
        {
            throw new NotSupportedException();
        }

        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            throw new NotSupportedException();
        }

        public string DisplayName
        {
            get
            {
                return "Tables";
            }
        }

        public PowerControlsObjectType ObjectType
        {
            get
            {
                return PowerControlsObjectType.TABLECOLLECTION;
            }
        }

        public IPowerControlsList List
        {
            get
            {
                // The collection has no contents list of its own.
                return null;
            }
        }

        public string DisplayPath
        {
            get;
            private set;
        }

        public string Key
        {
            get;
            private set;
        }
    }
}
