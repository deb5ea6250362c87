/*
 * Carries one log message to listeners of the LogStatement event; the text is set at construction
 * and is read-only afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace AdsiPermissionTests
{
    [Guid("FFC83A9A-50C4-477b-ADD2-593CCD4C558A")]
    public class LogStatementEventArgs : EventArgs
    {
        private string textToLog;


        public LogStatementEventArgs(string textToLog)
            : base()
        {
            this.textToLog = textToLog;
        }


        public string TextToLog
        {
            get
            {
                return textToLog;
            }
        }
    }
}
