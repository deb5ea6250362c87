/*
 * Kinds of data store; Undefined is 0, the default value.
 */
namespace Valnenix.PowerControls.Types
{
    public enum DataStoreType
    {
        Undefined,
        Db,
        DbLib,
        SharePoint,
        SharePoint2010SPS,
        EBSSharepoint
    }
}
