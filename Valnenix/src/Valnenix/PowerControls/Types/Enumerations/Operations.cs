/*
 * Bit flags for the operations a node permits, combined with | and tested with &. Each named
 * operation has its own single bit, from 0x1 up to 0x4000000, and None is 0.
 */
using System;

namespace Valnenix.PowerControls.Types.Enumerations
{
    /// <summary>Operations a node allows; upper-case members are the same values spelled as some callers do.</summary>
    [Flags]
    public enum Operations
    {
        None = 0,
        View = 0x1,
        Delete = 0x2,
        Move = 0x4,
        Add = 0x8,
        Edit = 0x10,
        Collapse = 0x20,
        EditPropertiesOnly = 0x40,
        Expand = 0x80,
        Sort = 0x100,
        Copy = 0x200,
        Paste = 0x400,
        Export = 0x800,
        ExportNative = 0x1000,
        Properties = 0x2000,
        Configure = 0x4000,
        CreateFolder = 0x8000,
        NewFolder = 0x10000,
        DeleteItem = 0x20000,
        DeleteList = 0x40000,
        Info = 0x80000,
        AsyncFilter = 0x100000,
        AddItem = 0x200000,
        Download = 0x400000,
        Refresh = 0x800000,
        OperationDelete = 0x1000000,
        OperationProperties = 0x2000000,
        OperationRead = 0x4000000,
        /// <summary>
        /// ~0 sets every bit, including bits no member names, so a test such as (All &amp; Export)
        /// != 0 holds for every operation.
        /// </summary>
        All = ~0,
        NONE = None,
        COPY = Copy,
        ALL = All
    }
}
