using System;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types
{
    /// <summary>Sent while a process runs: the type of object worked on and the rows done so far.</summary>
    public class ProcessUpdateArgs : EventArgs
    {
        public ProcessUpdateArgs(PowerControlsObjectType objectType, AsyncOperationInfo asyncOperationInfo, CopyRowCounts rowCounts)
        {
            ObjectType = objectType;
            AsyncOperationInfo = asyncOperationInfo;
            RowCounts = rowCounts;
        }

        public PowerControlsObjectType ObjectType { get; private set; }
        public PowerControlsObjectType PowerControlsObjectType { get { return ObjectType; } }
        public AsyncOperationInfo AsyncOperationInfo { get; private set; }
        public CopyRowCounts RowCounts { get; private set; }
    }
}
