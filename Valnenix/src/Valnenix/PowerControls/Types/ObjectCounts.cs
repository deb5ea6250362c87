/*
 * Keeps a count per object type in a dictionary, reading an absent type as 0.
 */
using System.Collections.Generic;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types
{
    /// <summary>Object numbers per object type; a type never set counts 0.</summary>
    public class ObjectCounts
    {
        private readonly Dictionary<PowerControlsObjectType, long> counts = new Dictionary<PowerControlsObjectType, long>();

        public long this[PowerControlsObjectType type]
        {
            // A type never set, or removed by Reset, reads as 0 without adding an entry.
            get { long n; return counts.TryGetValue(type, out n) ? n : 0; }
            // Overwrites any earlier count; it does not add to it.
            set { counts[type] = value; }
        }

        public void Reset()
        {
            counts.Clear();
        }
    }
}
