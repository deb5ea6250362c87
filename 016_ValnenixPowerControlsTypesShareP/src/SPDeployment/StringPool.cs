using System.Collections.Generic;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    /// <summary>
    /// Provides several strings to reuse in <see cref="CAML.FieldRef"/> instances, to reduce memory usage of caml.
    /// </summary>
    public class StringPool
    {
        /// <summary>
        /// Holds the strings to reuse
        /// </summary>
        readonly Dictionary<string, string> contents = new Dictionary<string, string>();

        /// <summary>
        /// Adds a string to the internal pool.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <returns>The item.</returns>
        public string Add(string item)
        {
            if (item == null)
                return null;

            string result;
            if (!contents.TryGetValue(item, out result))
            {
                contents.Add(item, item);
                result = item;
            }

            return result;
        }
    }
}
