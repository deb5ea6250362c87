using System;
using System.Diagnostics;

namespace Valnenix.Diagnostics
{
    /// <summary>Writes caught exceptions to the program's log.</summary>
    public static class Trace
    {
        public static void TraceError(Exception ex)
        {
            Logger.Write(ex.ToString(), TraceLevel.Error);
        }
    }
}
