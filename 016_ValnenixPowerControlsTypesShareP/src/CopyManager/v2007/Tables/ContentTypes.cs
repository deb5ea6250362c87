namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    /// <summary>
    /// Table ContentTypes0ClassCurrentVersion
    /// Table ContentTypes0ClassWhereNextIsNull
    /// Table ContentTypes0ClassMaxNextForCurrentVersion
    /// </summary>
    public class ContentTypes
    {
        /// <summary>
        /// Reserved for internal usage.
        /// </summary>
        public const string SCOPE = "Scope";

        /// <summary>
        /// Set to 1 if feature with CT is activated, and 0 otherwise.
        /// </summary>
        public const string IS_FROM_FEATURE = "IsFromFeature";

        /// <summary>
        /// Identifies a folder on the tree, 
        /// containing content type resources.
        /// </summary>
        public const string RESOURCE_DIR = "ResourceDir";

        /// <summary>
        /// Xml definition of the content type
        /// </summary>
        public const string DEFINITION = "Definition";

        /// <summary>
        /// A sun of lengthes of all the less specific parts: CTs that this
        /// content type derived from.
        /// </summary>
        public const string NEXT_CHILD_BYTE = "NextChildByte";

        /// <summary>
        /// A unique identifier of a content type
        /// </summary>
        public const string CONTENT_TYPE_ID = "ContentTypeId";

        private ContentTypes()
        {
        }
    }

    public class ContentTypeUsage
    {
        public const string CLASS = "Class";

        public const string CONTENT_TYPE_ID = "ContentTypeId";

        public const string LIST_ID = "ListId";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private ContentTypeUsage() { }
    }
}
