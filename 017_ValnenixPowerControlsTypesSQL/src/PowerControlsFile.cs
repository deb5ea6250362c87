/*
 * A tree node that stands for a single path string, used unchanged as its display name, display
 * path and key. Its operation queries work as a set: the list overload intersects the answers for
 * each object, and the no-object overload reports only sorting. Disposing it only sets a flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Resources;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
	public class PowerControlsFile : IPowerControlsObject, IDisposable
	{
		private bool disposedValue;

		/// <summary>
		/// Stored exactly as given, with no null check, so DisplayName, DisplayPath and Key all
		/// return the same value, null included.
		/// </summary>
		private string path;
		public PowerControlsFile(string path)
		{
			this.path = path;
		}
		public string DisplayName => path;

		public PowerControlsObjectType ObjectType => PowerControlsObjectType.Psm;

		public IPowerControlsList List => throw new NotImplementedException();

		public string DisplayPath => path;

		public string Key => path;

		public IEntryId<IPowerControlsObject> GetEntryId()
		{
			throw new NotImplementedException();
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			throw new NotImplementedException();
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
		{
			throw new NotImplementedException();
		}

		public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			throw new NotImplementedException();
		}

		public int GetChildCount(PowerControlsObjectTypes types)
		{
			throw new NotImplementedException();
		}

		public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
		{
			// Starting from All makes the bitwise AND an intersection. An empty list therefore
			// returns All, while any element drops the result to None, because the per-object
			// overload returns None unconditionally. For example, with two objects the result is
			// All & None & None = None. A null list throws when the foreach starts.
			Operations allowed = Operations.All;

			foreach (var pcObject in pcObjects)
			{
				allowed &= GetOperationsAllowed(operations, pcObject);
			}

			return allowed;
		}

		public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
		{
			return Operations.None;
		}

		public Operations GetOperationsAllowed(Operations operations)
		{
			// With no object given, the requested operations are ignored and Sort is the only flag
			// reported.
			return Operations.Sort;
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

		/// <summary>
		/// Only flips the flag, so repeated calls do nothing further. No resources are released
		/// here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
