/*
 * Holds AllLists column names, all beginning with tp_, as string constants in a class that cannot
 * be instantiated.
 */
using Valnenix.Data;


namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class AllLists
    {
        /// <summary>
        /// ROOT_FOLDER and TP_ROOT_FOLDER hold the same string, "tp_RootFolder", so either one
        /// works as the key, and both must change together if the column name changes.
        /// </summary>
        public const string ROOT_FOLDER = "tp_RootFolder";

        public const string TP_ID = "tp_ID";

        public const string TP_TITLE = "tp_Title";

        public const string TP_VERSION = "tp_Version";

        public const string TP_BASE_TYPE = "tp_BaseType";

        public const string TP_FEATURE_ID = "tp_FeatureId";

        public const string TP_SERVER_TEMPLATE = "tp_ServerTemplate";

        public const string TP_TEMPLATE = "tp_Template";

        public const string TP_IMAGE_URL = "tp_ImageUrl";

        public const string TP_READ_SECURITY = "tp_ReadSecurity";

        public const string TP_WRITE_SECURITY = "tp_WriteSecurity";

        public const string TP_DESCRIPTION = "tp_Description";

        public const string TP_MAX_MAJOR_VERSION_COUNT = "tp_MaxMajorVersionCount";

        public const string TP_MAX_MAJOR_WITH_MINOR_VERSION_COUNT = "tp_MaxMajorWithMinorVersionCount";

        public const string TP_FIELDS = "tp_Fields";

        public const string TP_DIRECTION = "tp_Direction";

        public const string TP_FLAGS = "tp_Flags";

        /// <summary>
        /// TP_FLAGS2 is a separate column key from TP_FLAGS, not an alias for it.
        /// </summary>
        public const string TP_FLAGS2 = "tp_Flags2";

        public const string TP_THUMBNAIL_SIZE = "tp_ThumbnailSize";

        public const string TP_WEB_IMAGE_HEIGHT = "tp_WebImageHeight";

        public const string TP_WEB_IMAGE_WIDTH = "tp_WebImageWidth";

        public const string TP_EVENT_SINK_ASSEMBLY = "tp_EventSinkAssembly";

        public const string TP_EVENT_SINK_CLASS = "tp_EventSinkClass";

        public const string TP_EVENT_SINK_DATA = "tp_EventSinkData";

        public const string TP_CONTENT_TYPES = "tp_ContentTypes";

        public const string TP_CREATED = "tp_Created";

        public const string TP_ROOT_FOLDER = "tp_RootFolder";

        /// <summary>
        /// This private constructor is the only one declared, so no instance can be created and the
        /// class is used only through its constants.
        /// </summary>
        private AllLists()
        {
        }
    }
}
