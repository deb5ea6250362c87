namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    /// <summary>Keeps the v2019 manifest objects in a FixedDiskCache and hands out flyweights (the v2016 cache over this version's SPGenericObject).</summary>
    internal class ManifestObjectCache : v2016.ManifestObjectCache<Manifest.SPGenericObject>
    {
    }
}
