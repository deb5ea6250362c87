namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    /// <summary>SharePoint product versions; 2007-2016 carry their major build number (callers cast Version.Major).</summary>
    public enum SharePointVersion
    {
        vUnknown = 0,
        v2007 = 12,
        v2010 = 14,
        v2013 = 15,
        v2016 = 16,
        v2019 = 17,
        vSubscriptionEdition = 18
    }
}
