/*
 * Flags choosing which store properties to compute; All is 3, both bits.
 */
using System;

namespace Valnenix.PowerControls.Types
{
    [Flags]
    public enum DataStoreProperties
    {
        CalculateSizeOnDisk = 1,
        TotalFileStreamFileSize = 2,
        All = CalculateSizeOnDisk | TotalFileStreamFileSize
    }
}
