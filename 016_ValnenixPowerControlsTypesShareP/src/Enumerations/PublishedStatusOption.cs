namespace Valnenix.PowerControls.Types.SharePoint.Enumerations
{
    /// <summary>Which row of a content type the source is asked for (ContentTypes.Class): the published one is 1.</summary>
    public enum PublishedStatusOption
    {
        Published = 1
    }
}
