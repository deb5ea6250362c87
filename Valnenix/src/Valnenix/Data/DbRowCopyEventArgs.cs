using System;

namespace Valnenix.Data
{
    /// <summary>Rows copied or failed in a table copy; a count not given is 0.</summary>
    public class DbRowCopyEventArgs : EventArgs
    {
        public DbRowCopyEventArgs(int? copiedRowCount, int? failedRowCount)
        {
            RowsCount = new CopyRowCounts(copiedRowCount ?? 0, failedRowCount ?? 0);
        }

        public CopyRowCounts RowsCount { get; private set; }
    }
}
