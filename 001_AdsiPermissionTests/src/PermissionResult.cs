/*
 * Outcome codes of a permission test; ObjectNotFound is returned for any directory COM exception.
 */
using System;
using System.Runtime.InteropServices;

namespace AdsiPermissionTests
{
    [Guid("73EAC4B6-93FA-44ee-B38F-15A997ED76F1")]
    public enum PermissionResult : int
    {
        None = 0,
        Allow = 1,
        Deny = 2,
        ImplicitDeny = 3,
        ObjectNotFound = 4
    }
}
