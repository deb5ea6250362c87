/*
 * Names the AllDocs columns as string constants and derives two of the values the class lists as
 * computed columns. One is a major.minor version string taken from the packed UIVersion integer.
 * The other is a 0/1 stream flag taken from Type, DocFlags and SetupPath. Each derivation has an
 * overload that takes raw values, plus IDataReader and DataRow overloads. Those overloads read the
 * needed columns by these constant names through DbConvert and pass them to the raw-value
 * overload, so each rule is written in one place.
 */
using System;
using System.Collections.Generic;

using System.Data;
using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class AllDocs
    {
        #region [Fields]

        public const string ID = "Id";

        public const string IS_CURRENT_VERSION = "IsCurrentVersion";

        public const string SITE_ID = "SiteId";

        public const string WEB_ID = "WebId";

        public const string DOC_FLAGS = "DocFlags";

        public const string LEAF_NAME = "LeafName";

        public const string SIZE = "Size";

        public const string LEVEL = "Level";

        public const string SETUP_PATH = "SetupPath";

        public const string SETUP_PATH_USER = "SetupPathUser";

        public const string SETUP_PATH_VERSION = "SetupPathVersion";

        public const string UI_VERSION = "UIVersion";

        public const string DOCLIB_ROW_ID = "DoclibRowID";

        public const string TYPE = "Type";

        public const string DIR_NAME = "DirName";

        public const string META_INFO = "MetaInfo";

        public const string META_INFO_SIZE = "MetaInfoSize";

        public const string DIRTY = "Dirty";

        public const string THICKET_FLAG = "ThicketFlag";

        public const string CHAR_SET = "CharSet";

        public const string PROG_ID = "ProgId";

        public const string PARENT_ID = "ParentId";

        public const string CHECKIN_COMMENT = "CheckinComment";

        public const string WELCOME_PAGE_URL = "WelcomePageUrl";

        public const string LIST_ID = "ListId";

        public const string TIME_CREATED = "TimeCreated";

        public const string TIME_LAST_MODIFIED = "TimeLastModified";

        public const string UI_VERSION_STRING = "UIVersionString";

        public const string HAS_STREAM = "HasStream";

        #endregion

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private AllDocs()
        {
        }

        /// <summary>
        /// This is static readonly rather than const, so other assemblies read the value at run
        /// time instead of compiling it in.
        /// </summary>
        public static readonly int DIR_NAME_MAX_CHARS = 400;

        /// <summary>
        /// Column names the class treats as computed. UIVersionString and HasStream have matching
        /// Compute_ methods below, while the other five appear only as strings here.
        /// </summary>
        public static readonly List<string> ComputedColumns = new List<string>(
            new string[] { 
                "LTCheckoutUserId", 
                UI_VERSION_STRING, 
                HAS_STREAM, 
                "ParentVersionString", 
                "IsCheckoutToLocal", 
                "Extension", 
                "ExtensionForFile" 
            });

        /// <summary>
        /// Splits the packed integer into major = UIVersion / 512 and minor = UIVersion % 512. For
        /// example, 1025 gives "2.1" and 512 gives "1.0".
        /// </summary>
        public static string Compute_UIVersionString(int UIVersion)
        {
            return ((UIVersion / 512)) + "." + ((UIVersion % 512));
        }

        public static string Compute_UIVersionString(IDataReader allDocs)
        {
            return Compute_UIVersionString(DbConvert.To<Int32>(allDocs[UI_VERSION]));
        }

        public static string Compute_UIVersionString(DataRow allDocs)
        {
            return Compute_UIVersionString(DbConvert.To<Int32>(allDocs[UI_VERSION]));
        }

        public static int Compute_HasStream(byte Type, int? DocFlags, string SetupPath)
        {
            int hasStream = 0;
            // Because && binds tighter than ||, the result is 1 when either (Type is 0, DocFlags
            // has bit 256 set and SetupPath is null) or (DocFlags has bit 64 set and SetupPath is
            // not null); otherwise it is 0, including whenever DocFlags is null. Example: Type 1,
            // DocFlags 320 and a SetupPath give 1 through the second branch, while Type 1,
            // DocFlags 256 and no SetupPath give 0.
            if (Type == 0
                && DocFlags.HasValue
                && (DocFlags & 256) == 256
                && SetupPath == null
                || DocFlags.HasValue
                && (DocFlags & 64) == 64
                && SetupPath != null
                )
            {
                hasStream = 1;
            }
            return hasStream;
        }

        public static int Compute_HasStream(IDataReader allDocs)
        {
            byte type = DbConvert.To<byte>(allDocs[TYPE]);
            int? flags = DbConvert.ToNullable<int>(allDocs[DOC_FLAGS]);
            string setupPath = DbConvert.To<string>(allDocs[SETUP_PATH]);
            return Compute_HasStream(type, flags, setupPath);
        }

        public static int Compute_HasStream(DataRow allDocs)
        {
            byte type = DbConvert.To<byte>(allDocs[TYPE]);
            int? flags = DbConvert.ToNullable<int>(allDocs[DOC_FLAGS]);
            string setupPath = DbConvert.To<string>(allDocs[SETUP_PATH]);
            return Compute_HasStream(type, flags, setupPath);
        }

    }
}
