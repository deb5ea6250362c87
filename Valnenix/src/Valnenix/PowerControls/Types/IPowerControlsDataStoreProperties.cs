namespace Valnenix.PowerControls.Types
{
    /// <summary>Properties of an opened store.</summary>
    public interface IPowerControlsDataStoreProperties
    {
        DataStoreType DataStoreType { get; }
    }
}
