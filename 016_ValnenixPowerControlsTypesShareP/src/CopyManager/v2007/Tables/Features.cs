using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class Features
    {
        #region [Constants]

        ///<summary>
        /// The URL of the root of the master page gallery.
        ///</summary>
        public const string MASTER_PAGE_GALLERY_LOCATION = "_catalogs/masterpage";

        ///<summary>
        /// The URL of the root of the theme gallery.
        ///</summary>
        public const string THEME_LOCATION = "_catalogs/theme";

        ///<summary>
        /// The name of the default master page.
        ///</summary>
        public const string DEFAULT_MASTER = "default.master";

        ///<summary>
        /// The name of the default V4 master page.
        ///</summary>
        public const string DEFAULT_V4 = "v4.master";

        #endregion

        #region [Fields]

        public const string SITE_ID = "SiteId";

        public const string WEB_ID = "WebId";

        public const string FEATURE_ID = "FeatureId";

        public const string PROPERTIES = "Properties";

        public const string TIME_ACTIVATED = "TimeActivated";

        public const string VERSION = "Version";

        #endregion

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private Features() { }

        /// <summary>
        /// The Collect Signatures feature.
        /// </summary>
        internal static Guid COLLECT_SIGNATURES_FEATURE = new Guid("6C09612B-46AF-4B2F-8DFC-59185C962A29");
        /// <summary>
        /// The Approval feature
        /// </summary>
        internal static Guid DISPOSITION_APPROVAL_FEATURE = new Guid("C85E5759-F323-4EFB-B548-443D2216EFB5");
        /// <summary>
        /// The Routing Workflow feature
        /// </summary>
        internal static Guid ROUTING_WORKFLOW_FEATURE = new Guid("02464C6A-9D07-4F30-BA04-E9035CF54392");
        /// <summary>
        /// The ThreeState feature
        /// </summary>
        internal static Guid THREE_STATE_FEATURE = new Guid("FDE5D850-671E-4143-950A-87B473922DC7");
        /// <summary>
        /// The TranslationManagement feature
        /// </summary>
        internal static Guid TRANSLATION_MANAGEMENT_FEATURE = new Guid("C6561405-EA03-40A9-A57F-F25472942A22");
        /// <summary>
        /// The enterprise site collection feature
        /// </summary>
        internal static Guid ENTERPRISE_SITE_COLLECTION_FEATURE = new Guid("8581A8A7-CF16-4770-AC54-260265DDB0B2");
        /// <summary>
        /// The enterprise web feature
        /// </summary>
        internal static Guid ENTERPRISE_SITE_FEATURE = new Guid("0806d127-06e6-447a-980e-2e90b03101b8");
        /// <summary>
        /// The infrastructure (core) publishing feature
        /// </summary>
        internal static Guid PUBLISHING_INFRASTRUCTURE_FEATURE = new Guid("F6924D36-2FA8-4F0B-B16D-06B7250180FA");
        /// <summary>
        /// The publishing feature
        /// </summary>
        internal static Guid PUBLISHING_FEATURE = new Guid("94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb");
        /// <summary>
        /// The PerformancePoint Services feature id
        /// </summary>
        internal static Guid PERFORMANCEPOINT_SERVICES = new Guid("0b07a7f4-8bb8-4ec0-a31b-115732b9584d");

        /// <summary>
        /// The publishing feature
        /// </summary>
        internal static Guid PUBLISHING_FEATURE_2010 = new Guid("22a9ef51-737b-4ff2-9346-694633fe4416");
        /// <summary>
        /// The sites list feature id.
        /// </summary>
        internal static Guid SITES_LIST_2K7 = new Guid("a311bf68-c990-4da3-89b3-88989a3d7721");
        /// <summary>
        /// The report center creation features id.
        /// </summary>
        internal static Guid REPORT_CENTER_CREATION_2K7 = new Guid("8156ee99-ddfb-47bb-8835-7ae42d40d9b9");
        /// <summary>
        /// The publishing resources features id.
        /// </summary>
        internal static Guid PUBLISHING_RESOURCES_2010 = new Guid("aebc918d-b20f-4a11-a1db-9ed84d79c87e");
    }
}
