/*
 * Represents one server database as a tree node whose children, if any, come from an optional
 * IPowerControlsObjectProvider. Child lookups ignore the requested types and the DoWorkEventArgs,
 * while the child count is fixed at one. Every GetOperationsAllowed overload passes on to the
 * single-argument one, which returns Operations.None, and List is always null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{   
    public class SqlDatabaseInstance : IPowerControlsObject
    {
        public SqlDatabaseInstance(string displayName, IPowerControlsObjectProvider pCObjectProvider, string key, string displayPath = null)
        {
            DisplayName = displayName;
            _pCObjectProvider = pCObjectProvider;
            Key = key;
            DisplayPath = displayPath;
        }

        public string DisplayName { get; private set; }

        public PowerControlsObjectType ObjectType
        {
            get { return PowerControlsObjectType.SqlServerDatabases; }
        }

        public string DisplayPath { get; private set; }        

        private IPowerControlsObjectProvider _pCObjectProvider = null;

        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            throw new NotImplementedException();
        }        

        /// <summary>
        /// With no provider this returns an empty read-only list rather than null; otherwise each
        /// call asks the provider for its child nodes again and wraps them read-only.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            if (_pCObjectProvider == null)
            {
                //empty list
                return new List<IPowerControlsObject>().AsReadOnly();
            }

            return _pCObjectProvider.GetChildNodes().AsReadOnly();
        }

        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return GetChildren(types, null);
        }

        /// <summary>
        /// Returns 1 without consulting the provider; with no provider, GetChildren still returns
        /// an empty list.
        /// </summary>
        public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {            
            return 1; //at least one
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            //dummy just one child!
            return 1;
        }

        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            return GetOperationsAllowed(operations);
        }

        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            return GetOperationsAllowed(operations);
        }

        /// <summary>
        /// Allows no operations, whatever is requested or whichever objects the other overloads
        /// receive.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations)
        {
            return Operations.None;
        }

        /// <summary>
        /// Takes the first child node from the provider, or null when there is no provider or no
        /// nodes, and reports whether one was found; includeDiscussionFolderAsItem is not used.
        /// </summary>
        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {            
            //first child, if any
            childObject = _pCObjectProvider == null ? null : _pCObjectProvider.GetChildNodes().AsReadOnly().FirstOrDefault();
            return childObject != null;
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            throw new NotImplementedException();
        }

        public void CloseItemGet()
        {
            throw new NotImplementedException();
        }

        
        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel,PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            throw new NotImplementedException();
        }        

        public string Key
        {
            get; 
            private set;
        }
        
        public IPowerControlsList List
        {
            get { return null; }
        }
    }
}
