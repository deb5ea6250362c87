/*
 * Signature for handlers of the ProcessAce event, which receive each access rule being evaluated.
 */
using System;
using System.Runtime.InteropServices;

namespace AdsiPermissionTests
{
    [Guid("71D23049-4EAB-47ca-8F97-356CF0A3D1FA")]
    public delegate void ProcessAceEventHandler(object sender, ProcessAceEventArgs e);
}
