/*
 * Formats messages with a timestamp and level, drops those above the configured level, and writes
 * the rest as lines to System.Diagnostics.Trace. MethodStart and MethodEnd build "name - Start"
 * and "name - End" lines at Verbose level, Write defaults to Info, and Fail writes at Error. One
 * lock object serializes each write with Flush and Close.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Valnenix.Diagnostics
{
    /// <summary>
    /// Writes the program's diagnostic messages, with their level, to the trace listeners.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Guards both the single WriteLine call and the Flush/Close pair.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>Messages below this level are not written.</summary>
        public static TraceLevel Level = TraceLevel.Verbose;

        public static void MethodStart(string methodName)
        {
            Write(methodName + " - Start", TraceLevel.Verbose);
        }

        public static void MethodStart(string methodName, params object[] parameters)
        {
            // Null entries print as "null"; a null array gives empty parentheses.
            string text = parameters == null ? "" : string.Join(", ", parameters.Select(p => p == null ? "null" : p.ToString()));
            Write(string.Format("{0} - Start ({1})", methodName, text), TraceLevel.Verbose);
        }

        public static void MethodEnd(string methodName)
        {
            Write(methodName + " - End", TraceLevel.Verbose);
        }

        public static void MethodEnd(string methodName, object result)
        {
            // A null result prints as "null".
            Write(string.Format("{0} - End, result: {1}", methodName, result ?? "null"), TraceLevel.Verbose);
        }

        public static void Write(string message)
        {
            Write(message, TraceLevel.Info);
        }

        public static void Write(string message, TraceLevel level)
        {
            // TraceLevel runs from Off (0) through Error, Warning and Info to Verbose (4); with
            // Level set to Info, a Verbose message (4 > 3) is dropped, and Off is never written.
            if (level == TraceLevel.Off || level > Level)
                return;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            lock (syncRoot)
            {
                // Fully qualified because inside this namespace "Trace" means
                // Valnenix.Diagnostics.Trace.
                System.Diagnostics.Trace.WriteLine(line);
            }
        }

        /// <summary>Writes an error; when <paramref name="assert"/> is set the failure is also reported to the trace's Fail.</summary>
        public static void Fail(string message, bool assert = false)
        {
            Write(message, TraceLevel.Error);
            if (assert)
                System.Diagnostics.Trace.TraceError(message);
        }

        public static void Close()
        {
            lock (syncRoot)
            {
                System.Diagnostics.Trace.Flush();
                System.Diagnostics.Trace.Close();
            }
        }
    }
}
