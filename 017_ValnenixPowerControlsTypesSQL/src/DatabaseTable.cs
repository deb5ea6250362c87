/*
 * Represents one database table as a browsable node, identified by its table name, display path
 * and key. The display name is "Schema.Name", and the child count is the table's full row count,
 * taken from the row-count provider rather than from any loaded data. The contents list is built
 * through the factory the first time List is read, kept for later reads, and released by Dispose.
 * As a node it allows only View and Expand, and it never returns child objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseTable : IPowerControlsObject, IDisposable
    {
        /// <summary>
        /// Used only by GetChildCount, which asks it for the table's total row count on every call.
        /// </summary>
        private IDbRowCountProvider rowProvider;
        
        /// <summary>
        /// Called once, from the List getter, to build the contents list for this table.
        /// </summary>
        private IDatabaseTableContentsListFactory listFactory;
        
        /// <summary>
        /// Null until List is first read, and set back to null by Dispose; this object owns the
        /// instance.
        /// </summary>
        private IPowerControlsList list;
        
        public DatabaseTable(IDatabaseTableContentsListFactory listFactory, IDbRowCountProvider rowProvider, TableName tableName, string displayPath, string key)
        {
            this.listFactory = listFactory;
            this.rowProvider = rowProvider;
            this.TableName = tableName;
            this.DisplayPath = displayPath;
            this.Key = key;
        }
        
        public TableName TableName { get; protected set; }
        
        protected bool disposed;

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the list is released only when
        /// disposing is true, so a call with false just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!(this.disposed))
            {
                // The list is cast to IDisposable, so a list type that does not implement it makes
                // this cast throw InvalidCastException.
                if ((disposing && (this.list != null)))
                {
                    ((System.IDisposable)(this.list)).Dispose();
                    this.list = null;
                }
                this.disposed = true;
            }
        }
        
        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a new empty collection on every call, whatever the types or args; table rows are
        /// counted by GetChildCount and read through List, not returned here as children.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, System.ComponentModel.DoWorkEventArgs args)
        {
            System.Collections.Generic.List<IPowerControlsObject> childList;
            childList = new System.Collections.Generic.List<IPowerControlsObject>();
            return childList.AsReadOnly();
        }
        
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return this.GetChildren(types, null);
        }
        
        /// <summary>
        /// Rows count only when the PowerControlsListItemBasic flag is set; args is not used.
        /// </summary>
        public int GetChildCount(PowerControlsObjectTypes types, System.ComponentModel.DoWorkEventArgs args)
        {
            int retVal;
            retVal = 0;

            // For example, if types is PowerControlsListItemBasic combined with other flags and
            // the provider reports 5,000 rows, the result is 5,000; without that flag it is 0.
            // This is the table's full count, not the capped number of rows that List loads.
            if ((types & PowerControlsObjectTypes.PowerControlsListItemBasic) == PowerControlsObjectTypes.PowerControlsListItemBasic)
            {
                retVal += rowProvider.GetRowCountForTable(this.TableName);
            }
            return retVal;
        }
        
        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return GetChildCount(types, null);
        }
        
        public Operations GetOperationsAllowed(Operations operations, System.Collections.Generic.IList<IPowerControlsObject> pcObjects)
        {
            Operations allowedOperations;
            // The result starts as this full set and is narrowed by each object in the list, so an
            // empty list returns it unchanged.
            allowedOperations = Operations.View | Operations.Delete | Operations.Move | Operations.Add | Operations.Edit | Operations.Collapse | Operations.EditPropertiesOnly | Operations.Expand;

            foreach (var pcObject in pcObjects)
            {
                // The per-object overload below always returns None, so any non-empty list ends up
                // with None.
                allowedOperations &= GetOperationsAllowed(operations, pcObject);
            }

            return allowedOperations;
        }

        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            return Operations.None;
        }
        
        /// <summary>
        /// The only operations allowed on the table node itself.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations)
        {
            return Operations.View | Operations.Expand;
        }
        
        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            throw new NotImplementedException();
        }
        
        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            throw new NotImplementedException();
        }
        
        public void CloseItemGet()
        {
            throw new NotImplementedException();
        }
        
        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            throw new NotImplementedException();
        }
        
        public string DisplayName
        {
            // For example, schema "dbo" and name "Orders" give "dbo.Orders".
            get { return $"{this.TableName.Schema}.{this.TableName.Name}"; }
        }
        
        public PowerControlsObjectType ObjectType
        {
            get { return PowerControlsObjectType.DatabaseTable ; }
        }
        
        public IPowerControlsList List
        {
            get
            {
                // Lazy creation: later reads return the same instance until Dispose sets the field
                // back to null.
                if ((this.list == null))
                {
                    this.list = listFactory.CreateTableContentsList(this.TableName);
                }
                return this.list;
            }
        }
        
        public string DisplayPath { get; private set; }
        
        public string Key { get; private set; }
        
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose has already released the list, so no finalizer call is needed.
            System.GC.SuppressFinalize(this);
        }
    }
}
