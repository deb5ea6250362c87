/*
 * Properties are read by key: GetKeys lists the names, and GetValue and GetValueType give a key's
 * value and its type.
 */
namespace Valnenix.PowerControls.Types
{
    /// <summary>Properties of an opened store.</summary>
    public interface IPowerControlsDataStoreProperties
    {
        DataStoreType DataStoreType { get; }
        object GetValue(string keyName);
        System.Type GetValueType(string keyName);
        System.Collections.ObjectModel.ReadOnlyCollection<string> GetKeys();
    }
}
