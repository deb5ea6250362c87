/*
 * Carries per-item state for copying a KPI item: an optional replacement view Guid, null until
 * set, and a KpiItemCopyFlags set that starts as None. Three string constants are exposed
 * alongside them.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    using System;
    
    internal class KpiItemInfo
    {
        public const String DETAIL_LINK = "DetailLink";
        public const String DATA_SOURCE = "DataSource";
        public const string VIEW_GUID = "ViewGuid";

        private Nullable<Guid> newViewGuid = null;
        KpiItemInfo.KpiItemCopyFlags kpiItemCopyFlags = KpiItemCopyFlags.None;


        public KpiItemInfo()
        {
        }
        
        public Nullable<Guid> NewViewGuid 
        {
            get { return this.newViewGuid; }
            set { this.newViewGuid = value; }
        }

        public KpiItemInfo.KpiItemCopyFlags KpiItemFlags
        {
            get { return this.kpiItemCopyFlags; }
            set { this.kpiItemCopyFlags = value; }
        }

        /// <summary>
        /// Single-bit values meant to be combined with |; test one with (flags &amp; bit) == bit.
        /// For example, 0x0003 holds both ValidDetailsPath and ValidDataSourcePath.
        /// </summary>
        [Flags]
        internal enum KpiItemCopyFlags
        {
            None = 0x0000,
            ValidDetailsPath = 0x0001,
            ValidDataSourcePath = 0x0002,
            DataSourcePathSameOrBelow = 0x0004,
            DetailsPathHttp = 0x0008,
            DataSourcePathHttp = 0x0010,
            ContainsDetailsPath = 0x0020,
        }
    }
}
