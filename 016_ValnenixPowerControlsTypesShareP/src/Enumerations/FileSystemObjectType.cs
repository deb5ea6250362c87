namespace Valnenix.PowerControls.Types.SharePoint.Enumerations
{
    /// <summary>What an AllDocs row is (its Type column).</summary>
    public enum FileSystemObjectType
    {
        File = 0,
        Folder = 1,
        Web = 2
    }
}
