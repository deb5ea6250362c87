using System;
using Valnenix.Controls;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Progress of one copied object. The receiver of the update event answers through CopyErrorAction,
    /// which the copy provider hands back to the copy manager.
    /// </summary>
    public class CopyUpdateProgressArgs : SharePointProcessUpdateArgs
    {
        public CopyUpdateProgressArgs(string dirName, string leafName, Guid id, int? uiVersion, StoredProcedureErrors error,
            PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus, CopyErrorActions copyErrorAction,
            AsyncOperationInfo asyncInfo, string[] formatInserts, string[] messages)
            : base(dirName, leafName, copyObjectType, id, copyStatus, asyncInfo, !uiVersion.HasValue)
        {
            this.CopyErrorAction = copyErrorAction;
            this.FormatInserts = formatInserts;
            this.Messages = messages;
        }

        public CopyErrorActions CopyErrorAction { get; set; }

        /// <summary>The values the status's text takes (e.g. the service's error message, the target path).</summary>
        public string[] FormatInserts { get; private set; }

        public string[] Messages { get; private set; }
    }
}
