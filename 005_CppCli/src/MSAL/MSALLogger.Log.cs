using System.Diagnostics;
using Microsoft.IdentityModel.Abstractions;
using Valnenix.Diagnostics;

namespace MSAL
{
    // The interface member that the other file of MSALLogger does not hold.
    public partial class MSALLogger
    {
        /// <summary>Writes an enabled identity-library record to the log at the matching trace level.</summary>
        public void Log(LogEntry entry)
        {
            if (!IsEnabled(entry.EventLogLevel))
                return;
            TraceLevel level;
            switch (entry.EventLogLevel)
            {
                case EventLogLevel.Critical:
                case EventLogLevel.Error: level = TraceLevel.Error; break;
                case EventLogLevel.Warning: level = TraceLevel.Warning; break;
                case EventLogLevel.Verbose: level = TraceLevel.Verbose; break;
                default: level = TraceLevel.Info; break;
            }
            Logger.Write(entry.Message, level);
        }
    }
}
