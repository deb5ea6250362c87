namespace Valnenix.PowerControls.Types.SharePoint.Properties
{
    /// <summary>Texts of this assembly.</summary>
    internal static class Resources
    {
        /// <summary>{0} leaf name, {1} directory.</summary>
        internal static string STR_NO_PREVIOUS_VERSIONS_INFO
        {
            get { return "No previous versions of '{0}' in '{1}'."; }
        }
    }
}
