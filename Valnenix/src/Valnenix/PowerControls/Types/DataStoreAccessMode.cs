/*
 * How a store is opened; ReadOnly is the only access mode.
 */
namespace Valnenix.PowerControls.Types
{
    public enum DataStoreAccessMode
    {
        ReadOnly
    }
}
