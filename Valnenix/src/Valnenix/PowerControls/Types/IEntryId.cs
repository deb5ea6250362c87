namespace Valnenix.PowerControls.Types
{
    /// <summary>A stored identity from which an object can be opened again.</summary>
    public interface IEntryId<T>
    {
        T OpenEntryId();
    }
}
