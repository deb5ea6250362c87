/*
 * Holds the SiteMap column names ApplicationId, DatabaseId and Path as string constants; the
 * private constructor prevents instances.
 */
using System;

using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class SiteMap
    {
        public const string APPLICATION_ID = "ApplicationId";

        public const string DATABASE_ID = "DatabaseId";

        public const string PATH = "Path";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private SiteMap()
        {
        }
    }
}
