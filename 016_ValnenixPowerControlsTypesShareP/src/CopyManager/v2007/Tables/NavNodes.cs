/*
 * Holds NavNodes column names as string constants in a class that cannot be instantiated.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class NavNodes
    {
        public const string EID = "Eid";

        public const string EID_PARENT = "EidParent";

        public const string ELEMENT_TYPE = "ElementType";

        public const string URL = "Url";

        public const string NAME = "Name";

        /// <summary>
        /// The value spells "NodeMetainfo" with a lower-case i; matching goes by this string, not
        /// by the constant name.
        /// </summary>
        public const string NODE_META_INFO = "NodeMetainfo";

        public const string NON_NAV_PAGE = "NonNavPage";

        public const string NAV_SEQUENCE = "NavSequence";

        public const string DATE_LAST_MODIFIED = "DateLastModified";

        public const string DOC_ID = "DocId";

        public const string RANK_CHILD = "RankChild";

        public const string NUM_CHILDREN = "NumChildren";

        /// <summary>
        /// CHILDOFSEQUENCE and NAMERESOURCE have no underscores, but their values are
        /// "ChildOfSequence" and "NameResource".
        /// </summary>
        public const string CHILDOFSEQUENCE = "ChildOfSequence";

        public const string NAMERESOURCE = "NameResource";

        public const string QUERY_STRING = "QueryString";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private NavNodes() { }
    }
}
