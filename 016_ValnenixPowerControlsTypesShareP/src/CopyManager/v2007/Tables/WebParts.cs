/*
 * Names the WebParts columns as string constants and classifies a WebParts DataRow with two tests.
 * Both tests read tp_Flags, and the second also reads tp_BaseViewID and tp_Type, through
 * DbConvert. Each test calls Logger.MethodStart and Logger.MethodEnd with its own name around the
 * check.
 */
using System.Data;
using Valnenix.Data;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class WebParts
    {
        public const int VIEW_PART_CREATION_YEAR = 1900;

        public const string TP_BASE_VIEW_ID = "tp_BaseViewID";

        public const string TP_CONTENT_TYPE_ID = "tp_ContentTypeId";

        public const string TP_DISPLAY_NAME = "tp_DisplayName";

        public const string TP_PAGE_URL_ID = "tp_PageUrlID";

        public const string TP_FLAGS = "tp_Flags";

        public const string TP_LEVEL = "tp_Level";

        public const string TP_PART_ORDER = "tp_PartOrder";

        public const string TP_SOURCE = "tp_Source";

        public const string TP_TYPE = "tp_Type";

        public const string TP_VIEW = "tp_View";

        public const string TP_CREATION_TIME = "tp_CreationTime";

        public const string TP_WEB_PART_TYPE_ID = "tp_WebPartTypeId";

        public const string TP_ZONE_ID = "tp_ZoneId";

        public const string TP_IS_INCLUDED = "tp_IsIncluded";

        /// <summary>
        /// The value is "tp_FrameState", which differs from the constant name; keys go by the
        /// value.
        /// </summary>
        public const string TP_FRAME_SET = "tp_FrameState";

        public const string TP_ALL_USERS_PROPERTIES = "tp_AllUsersProperties";

        public const string TP_PER_USER_PROPERTIES = "tp_PerUserProperties";

        public const string TP_LIST_ID = "tp_ListId";

        public const string TP_USER_ID = "tp_UserID";

        public const string TP_ID = "tp_ID";

        public const string TP_WEBPART_ID_PROPERTY = "tp_WebPartIdProperty";

        public const string TP_SOLUTION_ID = "tp_SolutionId";

        public const string TP_ASSEMBLY = "tp_Assembly";

        public const string TP_CLASS = "tp_Class";

        public const string TP_PAGE_VERSION = "tp_PageVersion";

        public const string TP_VERSION = "tp_Version";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private WebParts() { }

        public static bool IsWebPart(DataRow webPartsRow)
        {
            string methodName = "WebParts::IsWebPart";
            Logger.MethodStart(methodName);

            bool webpart = false;

            int? flags = DbConvert.ToNullable<int>(webPartsRow[TP_FLAGS]);

            // A null tp_Flags counts as a web part; otherwise bit 0x40000 must be clear. Example:
            // flags 0x40001 give false, and flags 1 give true.
            if (!flags.HasValue || (flags.Value & 0x40000) == 0)
            {
                webpart = true;
            }

            Logger.MethodEnd(methodName);
            return webpart;
        }


        public static bool IsWebPartViewType(DataRow webPartsRow)
        {
            string methodName = "WebParts::IsWebPartViewType";
            Logger.MethodStart(methodName);

            bool webpartView = false;

            byte? baseView = DbConvert.ToNullable<byte>(webPartsRow[TP_BASE_VIEW_ID]);
            byte? type = DbConvert.ToNullable<byte>(webPartsRow[TP_TYPE]);
            int? flags = DbConvert.ToNullable<int>(webPartsRow[TP_FLAGS]);

            // All three checks must pass: tp_Type is present; tp_BaseViewID is present and
            // non-zero, or tp_Type is above 1; and tp_Flags is present with bit 0x40000 clear.
            // Example: type 2, a null base view and flags 0 give true, while type 1 with base view
            // 0 gives false.
            if (type.HasValue)
            {
                if (
                    (baseView.HasValue
                    && baseView.Value != 0)
                    || type.Value > 1
                    )
                {
                    // Unlike IsWebPart, a null tp_Flags gives false here, so a row can pass
                    // IsWebPart and still fail this test.
                    if (flags.HasValue && (flags.Value & 0x40000) == 0)
                    {
                        webpartView = true;
                    }
                }
            }

            Logger.MethodEnd(methodName);
            return webpartView;
        }
    }
}
