using System;

namespace Valnenix.Data.SharePoint
{
    /// <summary>
    /// The SharePoint version a content database was written by. The 2019 and Subscription Edition values are
    /// named three ways by their callers; those names are aliases with one value.
    /// </summary>
    public enum SharePointDatabaseVersion
    {
        Unknown = 0,
        SP2007,
        SP2010,
        SP2010SP1,
        SP2013,
        SP2016,
        SP2019,
        v16_0_10430_FS = SP2019,
        SPS16_CU = SP2019,
        SP16 = SP2019,
        SPSubscriptionEdition,
        v16_0_13426_SE = SPSubscriptionEdition,
        SPS16_SUB = SPSubscriptionEdition,
        SPSE = SPSubscriptionEdition
    }

    public static class SharePointDatabaseVersions
    {
        /// <summary>The version of a content database from its build number (ranges as VersionResolver's; 2010 SP1 from 14.0.6000).</summary>
        public static SharePointDatabaseVersion FromBuild(Version build)
        {
            if (build.Major == 12) return SharePointDatabaseVersion.SP2007;
            if (build.Major == 14) return build.Minor > 0 || build.Build >= 6000 ? SharePointDatabaseVersion.SP2010SP1 : SharePointDatabaseVersion.SP2010;
            if (build.Major == 15) return SharePointDatabaseVersion.SP2013;
            if (build.Major == 16 && build.Minor == 0 && build.Build < 10000) return SharePointDatabaseVersion.SP2016;
            if (build.Major == 16 && build.Minor == 0 && build.Build < 14000) return SharePointDatabaseVersion.SP2019;
            return build.Major >= 16 ? SharePointDatabaseVersion.SPSubscriptionEdition : SharePointDatabaseVersion.Unknown;
        }
    }
}
