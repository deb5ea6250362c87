/*
 * Supplies the map from token name to replacement text used by StringExpander.
 */
using System.Collections.Generic;

namespace Valnenix.Config.ConfigLoader.Types {
    public interface IBrandTokenProvider {
        IDictionary<string, string> GetBrandTokens ();
    }
}
