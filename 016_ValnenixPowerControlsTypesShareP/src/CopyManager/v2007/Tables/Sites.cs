using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class Sites
    {
        public const string OWNER_ID = "OwnerId";

        public const string HASH_KEY = "HashKey";

        public const string HOST_HEADER = "HostHeader";

        public const string ROOT_WEB_ID = "RootWebId";
        
        public const string SECONDARY_CONTACT_ID = "SecondaryContactID";
        
        /// <summary>
        /// Row Ordinal of User IsActive Field. 
        /// Used when content db is sent to web service.
        /// </summary>
        public const string USER_IS_ACTIVE_FIELD_ROW_ORDINAL = "UserIsActiveFieldRowOrdinal";

        /// <summary>
        /// Column name
        /// </summary>
        public const string USER_IS_ACTIVE_FIELD_COLUMN_NAME = "UserIsActiveFieldColumnName";

        /// <summary>
        /// Domain group map cache version
        /// </summary>
        public const string DOMAIN_GROUP_MAP_CACHE_VERSION = "DomainGroupMapCacheVersion";

        /// <summary>
        /// Domain group map cache data
        /// </summary>
        public const string DOMAIN_GROUP_MAP_CACHE = "DomainGroupMapCache";

        public const string USER_INFO_LIST_ID = "UserInfoListId";

        public const string BIT_FLAGS = "BitFlags";
        
        private Sites()
        {
        }
    }
}
