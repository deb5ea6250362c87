namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
    /// <summary>The v2007 target writes the v2010 manifest classes, so it keeps them in the v2010 cache.</summary>
    internal class ManifestObjectCache : v2010.ManifestObjectCache
    {
    }
}
