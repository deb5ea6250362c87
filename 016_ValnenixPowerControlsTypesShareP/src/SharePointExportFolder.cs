/*
 * Wraps an export path as an IPowerControlsObject so it can be passed where that interface is
 * expected, while exposing nothing but the path. DisplayName and DisplayPath both return the
 * constructor's path, and List returns null. Every other interface member throws
 * NotSupportedException, including ObjectType, Key, child access, counts, operations and item
 * enumeration. Callers may read the path but must not browse or query this object.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
	public class SharePointExportFolder : IPowerControlsObject
	{
		/// <summary>
		/// The constructor always overwrites this field, so it holds whatever was passed in, null
		/// included.
		/// </summary>
		string _filePath = string.Empty;
		public SharePointExportFolder(string filePath)
		{
			_filePath = filePath;
		}

		#region IPowerControlsObject Members

		/// <summary>
		/// Members are implemented explicitly, so they are reachable only through an
		/// IPowerControlsObject reference. Only the public List property is visible on the class
		/// itself.
		/// </summary>
		IEntryId<IPowerControlsObject> IPowerControlsObject.GetEntryId()
		{
			throw new NotSupportedException();
		}

		ReadOnlyCollection<IPowerControlsObject> IPowerControlsObject.GetChildren(Valnenix.PowerControls.Types.Enumerations.PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			throw new NotSupportedException();
		}

		ReadOnlyCollection<IPowerControlsObject> IPowerControlsObject.GetChildren(Valnenix.PowerControls.Types.Enumerations.PowerControlsObjectTypes types)
		{
			throw new NotSupportedException();
		}

		int IPowerControlsObject.GetChildCount(Valnenix.PowerControls.Types.Enumerations.PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			throw new NotSupportedException();
		}

		int IPowerControlsObject.GetChildCount(Valnenix.PowerControls.Types.Enumerations.PowerControlsObjectTypes types)
		{
			throw new NotSupportedException();
		}

		Valnenix.PowerControls.Types.Enumerations.Operations IPowerControlsObject.GetOperationsAllowed(Valnenix.PowerControls.Types.Enumerations.Operations operations, IList<IPowerControlsObject> pcObjects)
		{
			throw new NotSupportedException();
		}

		Valnenix.PowerControls.Types.Enumerations.Operations IPowerControlsObject.GetOperationsAllowed(Valnenix.PowerControls.Types.Enumerations.Operations operations, IPowerControlsObject pcObject)
		{
			throw new NotSupportedException();
		}

		Types.Enumerations.Operations IPowerControlsObject.GetOperationsAllowed(Valnenix.PowerControls.Types.Enumerations.Operations operations)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Item enumeration can never start, because GetFirstItem, GetNextItem and CloseItemGet all
		/// throw before any out value is assigned.
		/// </summary>
		bool IPowerControlsObject.GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
		{
			throw new NotSupportedException();
		}

		bool IPowerControlsObject.GetNextItem(out IPowerControlsObject childObject)
		{
			throw new NotSupportedException();
		}

		void IPowerControlsObject.CloseItemGet()
		{
			throw new NotSupportedException();
		}

		void IPowerControlsObject.GetPowerControlsObjectCounts(int? maxLevel, int currentLevel,
															   PowerControlsObjectTypes types,
															   bool includeDiscussionFolderAsItem,
															   ref PowerControlsObjectCounts counts)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Display name and display path return the same string, so the object shows identically
		/// wherever either is used.
		/// </summary>
		string IPowerControlsObject.DisplayName
		{
			get { return _filePath; }
		}

		Valnenix.PowerControls.Types.Enumerations.PowerControlsObjectType IPowerControlsObject.ObjectType
		{
			get { throw new NotSupportedException(); }
		}

		public IPowerControlsList List
		{
			get { return null; }
		}

		string IPowerControlsObject.DisplayPath
		{
			get { return _filePath; }
		}

		string IPowerControlsObject.Key
		{
			get { throw new NotSupportedException(); }
		}
		#endregion
	}
}
