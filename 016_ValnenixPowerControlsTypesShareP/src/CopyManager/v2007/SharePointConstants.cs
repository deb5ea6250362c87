/*
 * Gathers the fixed numbers and folder names that the 2007 copy code shares, as const and static
 * members read through the class name. The private constructor means no instance is ever made, and
 * a nested class re-exports two AllUserData column names.
 */
using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    class SharePointConstants
    {
        internal const int UPDATE_DOC_FLAGS_STANDARD = 2097153;
        /// <summary>
        /// 65536 bytes, that is 64 KiB per chunk.
        /// </summary>
        internal const int CHUNK_SIZE = 65536;
        /// <summary>
        /// Computed once when the type initializes; Guid.ToByteArray always returns 16 bytes, so
        /// this holds 16.
        /// </summary>
        internal static int GUID_LENGTH = Guid.Empty.ToByteArray().Length;
        internal static int ADMIN_USER_ID = 1073741823;
        internal const int UI_VERSION_BASE = 512;

        /// <summary>
        /// Const strings are copied into calling code at compile time, unlike the static fields
        /// below, which are read at run time.
        /// </summary>
        internal const string TITLE_BAR = "TitleBar";
        internal const string FULL_PAGE = "FullPage";
        internal static string ATTACHMENTS_FOLDER_NAME = "Attachments";

        internal static string MEETING_WORKSPACE_HIDDEN_FOLDER_NAME = "1";

        internal static string LISTS_FOLDER_NAME = "Lists";
        internal static string CATALOGS_FOLDER_NAME = "_catalogs";
        internal static string FORMS_FOLDER_NAME = "Forms";
        internal static string TASK_FOLDER_NAME = "Task";
        internal static string CONTACT_FOLDER_NAME = "Contact";
        internal static string ANNOUNCEMENT_FOLDER_NAME = "Announcement";
        internal static string EVENT_FOLDER_NAME = "Event";
        internal static string ITEM_FOLDER_NAME = "Item";
        internal static string LINK_FOLDER_NAME = "Link";
        internal static string ISSUE_FOLDER_NAME = "Issue";
        internal static string DATA_CONNECTION_FOLDER_NAME = "Data Connection";
        internal static string DOCUMENT_FOLDER_NAME = "Document";
        internal static string FORM_FOLDER_NAME = "Form";
        internal static string PICTURE_FOLDER_NAME = "Picture";
        internal static string TRANSLATION_DOC_FOLDER_NAME = "TranslationDoc";
        internal static string DISCUSSION_FOLDER_NAME = "Discussion";
        internal static string MESSAGE_FOLDER_NAME = "Message";
        internal static string SLIDE_LIBRARY_FOLDER_NAME = "SlideLibrary";
        internal static string FAR_EAST_CONTACT_FOLDER_NAME = "Far East Contact";
        internal const string CONTENT_TYPE_SITE_FOLDER = "_cts";

        private SharePointConstants()
        {
        }

        /// <summary>AllUserData column names.</summary>
        internal static class AllUserDataColumns
        {
            /// <summary>
            /// A const can only alias another const, so Tables.AllUserData.TP_AUTHOR must itself be
            /// a compile-time constant.
            /// </summary>
            internal const string TP_AUTHOR = Tables.AllUserData.TP_AUTHOR;
            internal const string TP_EDITOR = Tables.AllUserData.TP_EDITOR;
        }
    }
}
