/*
 * A database node whose names come from a display-properties object and whose key comes from a
 * container identity at construction. Asking for children with the TableCollection flag has the
 * table-collection factory build exactly one child named and keyed after this node. GetChildCount
 * uses the same flag test, so the count always matches the length of the list GetChildren returns
 * for the same flags. Every operation query answers None, and disposing only marks a flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Resources;
using System.Collections.ObjectModel;
using Valnenix.Data;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseDataStore : IPowerControlsDataStore, IDisposable, IPowerControlsObject
    {
        #region Variables

        /// <summary>
        /// Read on every DisplayName and FullDisplayName access, so later changes in this object
        /// show through; nothing is cached.
        /// </summary>
        private IDbDisplayProperties displayProperties;

        /// <summary>
        /// Called once per GetChildren request that includes the table-collection flag. This class
        /// keeps no reference to what the factory returns.
        /// </summary>
        private IDatabaseTableCollectionFactory tableFactory;

        protected bool disposed = false;

        #endregion Variables

        #region Constructor

        public DatabaseDataStore(IDbDisplayProperties displayProperties, IDatabaseTableCollectionFactory tableCollectionFactory, IContainerIdentity containerIdentity)
        {
            this.displayProperties = displayProperties;
            this.tableFactory = tableCollectionFactory;
            // The key is computed once here, and containerIdentity must not be null. The public
            // setter can replace the key later, and GetChildren always passes the current value to
            // the factory.
            this.Key = containerIdentity.GetIdentity();
        }

        #endregion Constructor

        #region Methods

        #region IPowerControlsDataStore
        public void Open(DbConnectionStringBuilder connectionStringBuilder)
        {
            throw new NotImplementedException();
        }

        public void Open(DbConnectionStringBuilder connectionStringBuilder, Valnenix.Data.EvaluatorContainer evaluators)
        {
            throw new NotImplementedException();
        }

        public IPowerControlsDataStoreProperties GetProperties()
        {
            throw new NotImplementedException();
        }

        public IPowerControlsDataStoreProperties GetProperties(DataStoreProperties flags)
        {
            throw new NotImplementedException();
        }

        public PowerControlsObjectCounts GetChildCounts()
        {
            throw new NotImplementedException();
        }

        public string FullDisplayName
		{
			get
			{
                return this.displayProperties.FullDisplayName;
			}
		}

        public string Key { get; set; }
        public DataStoreType DataStoreType => throw new NotImplementedException();

        public DataStoreAccessMode DataStoreAccessMode => throw new NotImplementedException();

        /// <summary>
        /// A constant false, not derived from any connection or property.
        /// </summary>
        public bool HasRbsProviders => false;

        #endregion

        #region IPowerControlsObject

        public IEntryId<IPowerControlsObject> GetEntryId()
		{
			throw new NotImplementedException();
		}

		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			// The capacity is 1 because at most one child is ever added.
			List<IPowerControlsObject> childrenToReturn = new List<IPowerControlsObject>(1);
			#region Functional requirements

			// 
			//  If the argument contains the table collection display type
			//  then this service must create a table collection from the given 
			//  factory to return as a result and return.
			//

			#endregion

			if (types.HasFlag(PowerControlsObjectTypes.TableCollection))
			{
				// The child gets this node's DisplayName and current Key. Flags other than
				// TableCollection are ignored, so a request without it returns an empty, non-null
				// list.
				childrenToReturn.Add(this.tableFactory.CreateTableCollection(this.DisplayName, this.Key));
			}

			return childrenToReturn.AsReadOnly();
		}

		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
		{
			// Passes null for args. The two-argument overload never reads args, so both overloads
			// give the same result.
			return GetChildren(types, null);
		}

		public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			int childCount = 0;

			#region Functional requirements

			// 
			//  If the argument has the table display type then this service must increment the count 
			//  because this service has to create the table collection.
			//

			#endregion

			if (types.HasFlag(PowerControlsObjectTypes.TableCollection))
			{
				// The count is 0 or 1, which keeps it equal to the number of items GetChildren
				// would return for these flags.
				childCount = childCount + 1;
			}

			return childCount;
		}

		public int GetChildCount(PowerControlsObjectTypes types)
		{
			// Null args is harmless here, since the counting overload does not use them.
			return GetChildCount(types, null);
		}

        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            // Returns None for any input, even an empty list. The file node returns All for an
            // empty list.
            return Operations.None;
        }

        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            return Operations.None;
        }

        public Operations GetOperationsAllowed(Operations operations)
        {
            return Operations.None;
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
			get
			{
				return this.displayProperties.DisplayName;
			}
		}

		public PowerControlsObjectType ObjectType
		{
			get
			{
				return PowerControlsObjectType.Database;
			}
		}

		/// <summary>
		/// Callers get null for List and an empty string for DisplayPath, not an exception, so both
		/// can be read without a try block.
		/// </summary>
		public IPowerControlsList List { get { return null; } }

		public string DisplayPath { get { return string.Empty; } }

        #endregion IPowerControlsObject

        protected virtual void Dispose(bool disposing)
        {
            // Setting the flag is all that happens here, and later calls return at once.
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
