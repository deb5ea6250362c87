/*
 * Holds two SiteVersions column names as string constants; no instances can be created.
 */
using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class SiteVersions
    {
        public const string VERSION_ID = "VersionId";

        public const string VERSION = "Version";

        private SiteVersions()
        {
        }
    }
}
