/*
 * Checks that an MSALLogger set to Warning writes Critical and Warning records to Trace with the
 * tags [Error] and [Warning], and writes nothing for an Informational record.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.IdentityModel.Abstractions;
using MSAL;
using Xunit;

public class MSALLoggerTests
{
    [Theory]
    [InlineData(EventLogLevel.Critical, "[Error] record")]
    [InlineData(EventLogLevel.Warning, "[Warning] record")]
    [InlineData(EventLogLevel.Informational, "")]
    public void LogWritesEnabledRecordsAtTheMappedLevel(EventLogLevel level, string expected)
    {
        var logger = new MSALLogger(EventLogLevel.Warning);
        var text = new StringWriter();
        var listener = new TextWriterTraceListener(text);
        Trace.Listeners.Add(listener);
        // The listener is removed in finally, so a failing Log call can't leave it attached to the
        // process-wide Trace.Listeners while other tests run.
        try { logger.Log(new LogEntry { EventLogLevel = level, Message = "record" }); }
        finally { Trace.Listeners.Remove(listener); }
        listener.Flush();
        // The regex drops the two space-free tokens that open the output, so "x y [Warning]
        // record" compares as "[Warning] record". Trim removes the line break.
        Assert.Equal(expected, Regex.Replace(text.ToString(), @"^\S+ \S+ ", "").Trim());
    }
}
