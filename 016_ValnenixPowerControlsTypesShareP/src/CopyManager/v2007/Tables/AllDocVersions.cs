/*
 * String constants for AllDocVersions column names, each prefixed ALL_DOC_VERSIONS_, in a class
 * that cannot be instantiated.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class AllDocVersions
    {
        /// <summary>
        /// Being const, these strings are copied into each calling assembly at compile time, so
        /// changing a value means rebuilding those callers.
        /// </summary>
        public const string ALL_DOC_VERSIONS_UIVERSION = "UIVersion";

        public const string ALL_DOC_VERSIONS_CONTENT = "Content";

        public const string ALL_DOC_VERSIONS_CHECK_IN_COMMENT = "CheckinComment";

        public const string ALL_DOC_VERSIONS_SIZE = "Size";

        public const string ALL_DOC_VERSIONS_DOC_FLAGS = "DocFlags";

        public const string ALL_DOC_VERSIONS_META_INFO_SIZE = "MetaInfoSize";

        public const string ALL_DOC_VERSIONS_META_INFO = "MetaInfo";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private AllDocVersions() { }
    }
}
