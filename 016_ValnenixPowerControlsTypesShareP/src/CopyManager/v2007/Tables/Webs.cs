/*
 * Defines, as public constants, the column names of a Webs table together with the bit values
 * stored in its CalendarViewOptions and Flags columns. The private constructor means the class has
 * no instances, so every member is read through the type name. The trailing comments give each
 * column's SQL type, which callers must respect when reading or writing values by these names.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class Webs
    {
        /// <summary>
        /// Private so that only the constants are used; no code outside this class can create an
        /// instance.
        /// </summary>
        private Webs()
        {
            // Make this class uninstantiable. All constants are static.
        }


        #region Column names for Webs

        /// <summary>
        /// The column name strings must match the table exactly, because they are plain text used
        /// as keys and nothing here checks them.
        /// </summary>
        public const string PRODUCT_VERSION = "ProductVersion";       // smallint   
        public const string TEMPLATE_VERSION = "TemplateVersion";      // int   
        public const string FIRST_UNIQUE_ANCESTOR_WEB_ID = "FirstUniqueAncestorWebId"; //uniqueidentifier  

        // MOSS 2007 names with different format from Web (WSS 3.0 style) names...
        public const string LANGUAGE = "Language";     // nvarchar(3)  
        /// <summary>
        /// These four columns are grouped apart because their names are formatted differently from
        /// the matching web properties, so they cannot be mapped by reusing the same string.
        /// </summary>
        public const string COLLATION = "Collation";    // nvarchar(3)  
        public const string CALENDAR_TYPE = "CalendarType"; // smallint   
        public const string TIME24 = "Time24";       // bit    

        // Same property names in both Web and Sites...
        public const string AUTHOR = "Author";       // nvarchar(255)  
        public const string TITLE = "Title";        // nvarchar(255)  
        public const string DESCRIPTION = "Description";  // ntext    
        public const string WEB_TEMPLATE = "WebTemplate";  // nvarchar(128)  
        public const string LOCALE = "Locale";       // smallint   
        public const string TIME_ZONE = "TimeZone";     // int    
        public const string ADJUST_HIJRI_DAYS = "AdjustHijriDays"; // int    
        public const string CALENDARE_VIEW_OPTIONS = "CalendarViewOptions"; // tinyint   
        public const string WORK_DAYS = "WorkDays";     // tinyint    
        public const string WORK_DAY_START_HOUR = "WorkDayStartHour"; // tinyint   
        public const string WORK_DAY_END_HOUR = "WorkDayEndHour";  // tinyint   
        public const string PROVISION_CONFIG = "ProvisionConfig"; // tinyint    
        public const string FLAGS = "Flags";        // int    

        // Not in import/export for Sites, but in import/export for Web
        public const string ALTERNATE_CSS_URL = "AlternateCSSUrl"; // nvarchar(255)  
        public const string CUSTOMIZED_CSS = "CustomizedCss";  // bit    
        public const string CUSTOM_JS_URL = "CustomJSUrl";   // nvarchar(256) 
        public const string ALTERNATE_HEADER_URL = "AlternateHeaderUrl"; // nvarchar(255)  
        public const string SECURITY_PROVIDER = "SecurityProvider"; // bit    
        public const string MASTER_URL = "MasterUrl";    // nvarchar(256) 
        public const string CUSTOM_MASTER_URL = "CustomMasterUrl"; // nvarchar(256) 
        public const string SITE_LOGO_URL = "SiteLogoUrl";   // nvarchar(512)  
        public const string SITE_LOGO_DESCRIPTION = "SiteLogoDescription"; // nvarchar(512) 
        public const string TIME_CREATED = "TimeCreated";   // datetime   
        public const string TIME_LAST_MODIFIED = "TimeLastModified"; // datetime   
        public const string ALT_CALENDAR_TYPE = "AltCalendarType"; // tinyint  
        public const string META_INFO = "MetaInfo";      // ntext(16)  
        public const string SCOPE_ID = "ScopeId"; // uniqueidentifier  
        public const string SITE_ID = "SiteId"; // uniqueidentifier  
        public const string PARENT_WEB_ID = "ParentWebId"; // uniqueidentifier  
        public const string NAV_PARENT_WEB_ID = "NavParentWebId"; // uniqueidentifier  
        public const string FULL_URL = "FullUrl";     // nvarchar(256)  
        public const string DEF_THEME = "DefTheme";     // nvarchar(32)  
        public const string REQUEST_ACCESS_EMAIL = "RequestAccessEmail"; // nvarchar(255)  
        public const string CLIENT_TAG = "ClientTag";    // nvarchar(32)  
        public const string ALLOW_MUI = "AllowMUI";     // bit    
        public const string UI_VERSION = "UIVersion";   // bit    

        #endregion


        #region Values for Webs.CalendarViewOptions
        /// <summary>
        /// CalendarViewOptions packs several settings into one byte: the low three bits (mask 7)
        /// hold the first day of the week, 8 or 16 selects how the first week of the year is
        /// chosen, and 32 turns week numbers on. For example, 32 | 8 | 1 = 41 means week numbers
        /// on, first full week, and first-day value 1. A value of 0 in a field means that bit is
        /// simply absent.
        /// </summary>
        public const byte CVO_SHOW_WEEK_NUMBERS_OFF = (byte)0;
        public const byte CVO_SHOW_WEEK_NUMBERS_ON = (byte)32;
        public const byte CVO_START_JAN_1 = (byte)0;
        public const byte CVO_FIRST_FULL_WEEK = (byte)8;
        public const byte CVO_FIRST_4_DAY_WEEK = (byte)16;
        /// <summary>
        /// Mask the byte with this value to read the first-day-of-week field, for example 41 &amp;
        /// 7 = 1.
        /// </summary>
        public const byte CVO_FIRST_DAY_OF_WEEK_BITS = (byte)7;
        #endregion

        #region Values for Webs.Flags

        /// <summary>
        /// Each Flags constant is a single bit of an int, so flags are combined with | and tested
        /// with &amp;.
        /// </summary>
        public const int FLAGS_USER_PRESENCE_INFO_ON = (1 << 0);
        /// <summary>
        /// Constants written as (0 &lt;&lt; 0) equal 0 and describe the state where no bit is set;
        /// testing them with &amp; is always false, so check the matching non-zero bit instead.
        /// </summary>
        public const int FLAGS_ALLOW_RSS_FEEDS_ON = (0 << 0);
        /// <summary>
        /// The sense is inverted here: setting bit 3 turns RSS feeds off, and a clear bit means
        /// they are allowed.
        /// </summary>
        public const int FLAGS_ALLOW_RSS_FEEDS_OFF = (1 << 3);
        public const int FLAGS_ENABLE_QUICK_LAUNCH_OFF = (0 << 0);
        public const int FLAGS_ENABLE_QUICK_LAUNCH_ON = (1 << 5);
        public const int FLAGS_ENABLE_TREE_VIEW_OFF = (0 << 0);
        public const int FLAGS_ENABLE_TREE_VIEW_ON = (1 << 6);
        /// <summary>
        /// Web part indexing uses two bits. With neither bit 11 nor bit 12 set, the value is this 0
        /// default; bit 11 alone means always index, and bit 12 alone means never index.
        /// </summary>
        public const int FLAGS_DO_NOT_INDEX_WEB_PARTS = (0 << 0);
        public const int FLAGS_PARSER_ENABLED_ON = (1 << 7);
        public const int FLAGS_PROVISIONED_ON = (1 << 8);
        public const int FLAGS_CACHE_ALL_SCHEMA_ON = (1 << 9);
        public const int FLAGS_ALWAYS_INDEX_ALL_WEB_PARTS = (1 << 11);
        public const int FLAGS_NEVER_INDEX_ANY_WEB_PARTS = (1 << 12);
        public const int FLAGS_UI_VERSION_CONFIGURATION_ON = (1 << 15);
        public const int FLAGS_ALLOW_OFFLINE_CLIENTS_ON = (0 << 0);
        /// <summary>
        /// Also inverted: bit 19 set means offline clients are not allowed.
        /// </summary>
        public const int FLAGS_ALLOW_OFFLINE_CLIENTS_OFF = (1 << 19);
        public const int FLAGS_ENABLE_MINIMAL_DOWNLOAD = (1 << 20);
        #endregion
    }
}
