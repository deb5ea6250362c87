/*
 * Carries the copy totals reported at start and an optional new name for the target table.
 */
using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SQL
{
    public class SQLCopyDataOptions : ProcessDataOptions
    {
        public PowerControlsObjectCounts Counts
        {
            get; set;
        }

        public TableName NewTableName
        {
            get; set;
        }

    }
}
