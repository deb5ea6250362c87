using System;
using System.Collections.Generic;
using Valnenix.Controls;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>What an export writes (native files, metadata), how, with which column names, and the counts if known.</summary>
    public class ExportDataOptions : ProcessDataOptions
    {
        public ExportTypes ExportTypes { get; set; }
        public ExportFlags ExportFlags { get; set; }
        public Dictionary<string, string> DisplayNameMapping { get; set; }
        public PowerControlsObjectCounts Counts { get; set; }
    }

    /// <summary>The end of an export, with the notes gathered on the way (e.g. items without previous versions).</summary>
    public class ExportProcessCompletedArgs : ProcessCompletedArgs
    {
        public ExportProcessCompletedArgs(Exception error, bool cancelled, object userState, AsyncOperationInfo asyncOperationInfo, string additionalInfo)
            : base(error, cancelled, userState, asyncOperationInfo)
        {
            AdditionalInfo = additionalInfo;
        }

        public string AdditionalInfo { get; private set; }
    }
}
