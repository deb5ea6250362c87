namespace Valnenix.Data
{
    /// <summary>How a database is named to the user.</summary>
    public interface IDbDisplayProperties
    {
        string DisplayName { get; }
        string FullDisplayName { get; }
    }
}
