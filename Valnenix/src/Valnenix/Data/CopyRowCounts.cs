/*
 * Holds an immutable pair of counts, rows copied and rows that failed; the one-argument
 * constructor sets failed to 0.
 */
namespace Valnenix.Data
{
    /// <summary>Rows copied and rows failed so far.</summary>
    public class CopyRowCounts
    {
        public CopyRowCounts(int copied) : this(copied, 0) { }

        public CopyRowCounts(int copied, int failed)
        {
            Copied = copied;
            Failed = failed;
        }

        public int Copied { get; private set; }
        public int Failed { get; private set; }
    }
}
