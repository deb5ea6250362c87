/*
 * Carries the details of one SharePoint object through a process update: its directory and leaf
 * names, ID, processing status and whether it is the current version. The object type and the
 * asynchronous operation go to the ProcessUpdateArgs base. All values are set at construction, and
 * only IsCurrentVersion can be changed afterwards.
 */
using System;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class SharePointProcessUpdateArgs : ProcessUpdateArgs
    {
        string _dirName;
        string _leafName;
        SharePointProcessStatus _processStatus;
        Guid _id;
        bool _isCurrentVersion;

        /// <summary>
        /// Passes a null CopyRowCounts to the base, so these arguments never carry row counts of
        /// their own.
        /// </summary>
        public SharePointProcessUpdateArgs(string dirName,
                                           string leafName,
										   PowerControlsObjectType powerControlsObjectType,
                                           Guid id,
                                           SharePointProcessStatus processStatus,
                                           AsyncOperationInfo asyncInfo,
										   bool isCurrentVersion) 
            : base(powerControlsObjectType, asyncInfo, (CopyRowCounts)null)
        {
            _dirName = dirName;
            _leafName = leafName;
            _id = id;
            _processStatus = processStatus;
			_isCurrentVersion = isCurrentVersion;
        }

        public string DirName
        {
            get
            {
                return _dirName;
            }
        }

        public string LeafName
        {
            get
            {
                return _leafName;
            }
        }
        public Guid ID
        {
            get
            {
                return _id;
            }
        }

        public SharePointProcessStatus ProcessStatus
        {
            get
            {
                return _processStatus;
            }
        }

    	/// <summary>
    	/// The only writable property, so code that receives an instance can change the version
    	/// flag after construction.
    	/// </summary>
    	public bool IsCurrentVersion
    	{
    		get { return _isCurrentVersion; }
			set { _isCurrentVersion = value; }
    	}
    }
}
