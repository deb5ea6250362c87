namespace Valnenix.PowerControls.Types
{
    public enum SortDirection
    {
        Unknown,
        Ascending,
        Descending
    }
}
