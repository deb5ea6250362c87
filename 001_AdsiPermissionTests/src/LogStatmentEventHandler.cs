/*
 * Signature for handlers of the LogStatement event, which receive each logged message.
 */
using System;
using System.Runtime.InteropServices;

namespace AdsiPermissionTests
{
    [Guid("7B78AF68-EA56-4549-A4B7-44DC21DA4349")]
    public delegate void LogStatmentEventHandler(object sender, LogStatementEventArgs e);
}
