/*
 * Holds SharePoint content type ids as static byte arrays and, in one lazily created instance, a
 * string form of most of them. The private constructor passes each array to
 * SharePointStaticFunctions.ConvertByteArrayToString and stores the result in the instance field
 * named after that array with a _STRING suffix. Callers get that instance through GetInstance,
 * which builds it under a lock on the first call and hands back the same object afterwards. The
 * byte arrays can be read without an instance; the string fields need GetInstance first.
 */
using System;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Well known Content Type id
    /// </summary>
    internal class ContentTypeIds
    {
        /// <summary>
        /// The string fields are instance members. Each is assigned once, in the private
        /// constructor, from the static array of the matching name. Their values are whatever the
        /// converter returned when the single instance was built.
        /// </summary>
        internal string FOLDER_CONTENT_TYPE_ID_STRING;
        internal string CONTACT_CONTENT_TYPE_ID_STRING;
        internal string TASK_CONTENT_TYPE_ID_STRING;
		internal string ANNOUNCEMENT_CONTENT_TYPE_ID_STRING;
        internal string CALENDAR_CONTENT_TYPE_ID_STRING;
        internal string ITEM_CONTENT_TYPE_ID_STRING;
		internal string LINK_CONTENT_TYPE_ID_STRING;
        internal string ISSUE_CONTENT_TYPE_ID_STRING;
		/// <summary>
		/// Mixed-case hex digits in the array literals below, such as 0x8A beside 0x8f, do not
		/// change the byte values; only the digits count.
		/// </summary>
		internal string OFFICE_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING;
		internal string UNIVERSAL_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING;
        internal string DOCUMENT_CONTENT_TYPE_ID_STRING;
		internal string FORMS_CONTENT_TYPE_ID_STRING;
		internal string PICTURE_CONTENT_TYPE_ID_STRING;
        internal string WIKI_CONTENT_TYPE_ID_STRING;
		internal string TRANSLATION_MANAGEMENT_CONTENT_TYPE_ID_STRING;
        internal string DISCUSSION_CONTENT_TYPE_ID_STRING;
        internal string MESSAGE_CONTENT_TYPE_ID_STRING;
        internal string BASIC_WEB_PAGE_CONTENT_TYPE_ID_STRING;
        internal string REPORT_CONTENT_TYPE_ID_STRING;
        internal string POST_CONTENT_TYPE_ID_STRING;
        internal string DASHBOARD_CONTENT_TYPE_ID_STRING;
        internal string SLIDE_CONTENT_TYPE_ID_STRING;
        internal string WEB_PART_PAGE_CONTENT_TYPE_ID_STRING;
        internal string DUBLIN_CORE_CONTENT_TYPE_ID_STRING;
		internal string MASTER_PAGE_CONTENT_TYPE_ID_STRING;
        internal string LINK_TO_A_DOCUMENT_CONTENT_TYPE_ID_STRING;
		internal string COMMENT_CONTENT_TYPE_ID_STRING;
		internal string FAR_EAST_CONTACT_CONTENT_TYPE_ID_STRING;
		internal string PERSON_CONTENT_TYPE_ID_STRING;
		internal string SHARE_POINT_GROUP_CONTENT_TYPE_ID_STRING;
		internal string DOMAIN_GROUP_CONTENT_TYPE_ID_STRING;
        internal string PAGE_CONTENT_TYPE_ID_STRING;
        internal string ARTICLE_PAGE_CONTENT_TYPE_ID_STRING;
        internal string CATALOG_ITEM_REUSE_PAGE_CONTENT_TYPE_ID_STRING;
        internal string ENTERPRISE_WIKI_PAGE_CONTENT_TYPE_ID_STRING;
        internal string ERROR_PAGE_CONTENT_TYPE_ID_STRING;
        internal string PROJECT_PAGE_CONTENT_TYPE_ID_STRING;
        internal string REDIRECT_PAGE_CONTENT_TYPE_ID_STRING;
        internal string WELCOME_PAGE_CONTENT_TYPE_ID_STRING;
		internal string PAGE_LAYOUT_CONTENT_TYPE_ID_STRING;
		internal string PUBLISHING_MASTER_PAGE_CONTENT_TYPE_ID_STRING;
		internal string PAGE_OUTPUT_CACHE_CONTENT_TYPE_ID_STRING;
		internal string INDICATOR_USING_EXCEL_CONTENT_TYPE_ID_STRING;
		internal string INDICATOR_USING_SHAREPOINT_LIST_CONTENT_TYPE_ID_STRING;
		internal string INDICATOR_USING_SQL_SERVER_CONTENT_TYPE_ID_STRING;
		internal string INDICATOR_USING_MANUAL_CONTENT_TYPE_ID_STRING;
		internal string INFO_FORM_TEMPLATE_CONTENT_TYPE_ID_STRING;
		internal string REUSABLE_HTML_CONTENT_TYPE_ID_STRING;
		internal string REUSABLE_TEXT_CONTENT_TYPE_ID_STRING;
		internal string WORKFLOW_TASK_CONTENT_TYPE_ID_STRING;
		internal string USER_WORKFLOW_DOCUMENT_CONTENT_TYPE_ID_STRING;

        /// <summary>
        /// Two bytes: the ITEM byte plus 0x20. DISCUSSION_CONTENT_TYPE_ID repeats these two bytes
        /// and appends 0x02, so editing this array without it breaks that shared prefix.
        /// </summary>
        internal static byte[]
              FOLDER_CONTENT_TYPE_ID = {0x01, 0x20};

        internal static byte[]
              CONTACT_CONTENT_TYPE_ID = { 0x01, 0x06 };

        /// <summary>
        /// WORKFLOW_TASK_CONTENT_TYPE_ID starts with these same two bytes and adds 0x01, so the two
        /// arrays must change together to keep that prefix.
        /// </summary>
        internal static byte[]
              TASK_CONTENT_TYPE_ID = { 0x01, 0x08 };

		internal static byte[]
			  ANNOUNCEMENT_CONTENT_TYPE_ID = { 0x01, 0x04 };

        internal static byte[]
              CALENDAR_CONTENT_TYPE_ID = { 0x01, 0x02 };

        /// <summary>
        /// The single byte 0x01 that starts every array in this class except the four INDICATOR
        /// arrays, which start with 0x00 instead.
        /// </summary>
        internal static byte[]
              ITEM_CONTENT_TYPE_ID = { 0x01 };

		internal static byte[]
			  LINK_CONTENT_TYPE_ID = { 0x01, 0x05 };

        internal static byte[]
              ISSUE_CONTENT_TYPE_ID = { 0x01, 0x03 };

		/// <summary>
		/// Nineteen bytes: the two DOCUMENT bytes, a 0x00 byte, then sixteen more.
		/// UNIVERSAL_DATA_CONNECTION_FILE, TRANSLATION_MANAGEMENT, REPORT, DASHBOARD, SLIDE and
		/// INFO_FORM_TEMPLATE have the same shape and differ only in the last sixteen bytes.
		/// </summary>
		internal static byte[]
			  OFFICE_DATA_CONNECTION_FILE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00,
				0x62, 0x9d, 0x00, 0x60, 0x8f, 0x81, 0x4d, 0xd6, 0xac, 0x8A, 0x86, 
				0x90, 0x3a, 0xee, 0x72, 0xAA };

		internal static byte[]
			  UNIVERSAL_DATA_CONNECTION_FILE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 
				0xb4, 0xcb, 0xd4, 0x8e, 0x02, 0x9a, 0x4a, 0xd8, 0xb6, 0x2c, 0xb0, 
				0xe4, 0x18, 0x68, 0xf2, 0xb0 };

		/// <summary>
		/// These two bytes begin every array whose name ends in DOCUMENT, PAGE, FORMS, PICTURE,
		/// WIKI, REPORT, DASHBOARD or SLIDE, as well as the data connection, translation, Dublin
		/// Core, master page and form template arrays.
		/// </summary>
		internal static byte[]
			  DOCUMENT_CONTENT_TYPE_ID = { 0x01, 0x01 };

        internal static byte[]
              POST_CONTENT_TYPE_ID = { 0x01, 0x10 };

		/// <summary>
		/// DOCUMENT plus one byte. USER_WORKFLOW_DOCUMENT, PICTURE, WIKI, BASIC_WEB_PAGE,
		/// DUBLIN_CORE, MASTER_PAGE and LINK_TO_A_DOCUMENT use the same three-byte pattern, each
		/// with its own final byte.
		/// </summary>
		internal static byte[]
			  FORMS_CONTENT_TYPE_ID = { 0x01, 0x01, 0x01 };

		internal static byte[]
			  USER_WORKFLOW_DOCUMENT_CONTENT_TYPE_ID = { 0x01, 0x01, 0x07 };

		internal static byte[]
			  PICTURE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x02 };

        internal static byte[]
              WIKI_CONTENT_TYPE_ID = { 0x01, 0x01, 0x08 };

		internal static byte[]
			  TRANSLATION_MANAGEMENT_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00,
				0xE4, 0xFE, 0x86, 0x12, 0xEC, 0x39, 0x4E, 0x36, 0x90, 0xF1,
                0x02, 0xC0, 0xA1, 0xA0, 0x75, 0x63 };

        /// <summary>
        /// FOLDER's two bytes followed by 0x02; the leading two bytes must stay equal to
        /// FOLDER_CONTENT_TYPE_ID.
        /// </summary>
        internal static byte[]
              DISCUSSION_CONTENT_TYPE_ID = { 0x01, 0x20, 0x02 };

		internal static byte[]
			  MESSAGE_CONTENT_TYPE_ID = { 0x01, 0x07 };

        /// <summary>
        /// Three bytes that WEB_PART_PAGE_CONTENT_TYPE_ID repeats before its own extra 0x01, so
        /// both arrays change together.
        /// </summary>
        internal static byte[]
              BASIC_WEB_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x09 };

        internal static byte[]
              REPORT_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 
				0x58, 0xdd, 0xeb, 0x47, 0x31, 0x2e, 0x49, 0x67, 0xbf, 0xc1, 
                0x57, 0x6b, 0x96, 0xe8, 0xc3, 0xd4 };

        internal static byte[]
              DASHBOARD_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 
				0xa2, 0xe3, 0xc1, 0x17, 0xa0, 0xc5, 0x48, 0x2f, 0xae, 0xe3, 0xd5, 
                0x7c, 0x48, 0xcb, 0x04, 0x2f };

        internal static byte[]
              SLIDE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 
				0xa2, 0x2e, 0x31, 0x5b, 0x1f, 0x3C, 0x42, 0xb4, 0x9a, 0x0e, 0x90, 
				0xd2, 0xf9, 0xab, 0x5a, 0xB1 };

        /// <summary>
        /// BASIC_WEB_PAGE's three bytes plus 0x01, which makes four bytes.
        /// </summary>
        internal static byte[]
              WEB_PART_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x09, 0x01 };

        internal static byte[]
              DUBLIN_CORE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x0b };
		
		internal static byte[]
			  MASTER_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x05 };

        internal static byte[]
              LINK_TO_A_DOCUMENT_CONTENT_TYPE_ID = { 0x01, 0x01, 0x0a };

		internal static byte[]
			  COMMENT_CONTENT_TYPE_ID = { 0x01, 0x11 };

		internal static byte[]
			  FAR_EAST_CONTACT_CONTENT_TYPE_ID = { 0x01, 0x16 };

        /// <summary>
        /// Thirty-six bytes, counted as 3 + 16 + 1 + 16: the DOCUMENT bytes and 0x00, sixteen
        /// bytes, another 0x00, then sixteen more. Seven arrays below begin with all thirty-six of
        /// these bytes, so a change here must be copied into each of them.
        /// </summary>
        internal static byte[]
              PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39 };

        /// <summary>
        /// PAGE's thirty-six bytes, then 0x00 and sixteen bytes, for 36 + 1 + 16 = 53.
        /// CATALOG_ITEM_REUSE_PAGE, ENTERPRISE_WIKI_PAGE, ERROR_PAGE, REDIRECT_PAGE and
        /// WELCOME_PAGE have this same length and differ only in their last sixteen bytes.
        /// </summary>
        internal static byte[]
              ARTICLE_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39, 0x00, 0x24, 0x24, 
                0x57, 0xEF, 0xB8, 0xB2, 0x42, 0x47, 0x81, 0x5D, 0x68, 0x8C, 0x52, 
                0x6C, 0xD4, 0x4D };
        internal static byte[]
              CATALOG_ITEM_REUSE_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39, 0x00, 0xB4, 0x61, 
                0x86, 0x78, 0x9C, 0x31, 0x40, 0xCC, 0x85, 0xBE, 0x61, 0x03, 0x36, 
                0xE8, 0x6B, 0xBB };

        internal static byte[]
              ENTERPRISE_WIKI_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39, 0x00, 0x4C, 0x1F, 
                0x8B, 0x46, 0x08, 0x5B, 0x4D, 0x22, 0xB1, 0xCD, 0xC3, 0xDE, 0x08, 
                0xCF, 0xFB, 0x9C };
        internal static byte[]
              ERROR_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39, 0x00, 0x79, 0x6F, 
                0x54, 0x2F, 0xC5, 0xE4, 0x46, 0x75, 0x8C, 0x69, 0x79, 0x81, 0xE3, 
                0x70, 0x45, 0x8C };

        /// <summary>
        /// The longest array here: all fifty-three ENTERPRISE_WIKI_PAGE bytes, then 0x00 and
        /// sixteen more, giving 53 + 1 + 16 = 70. It holds a copy of the earlier bytes rather than
        /// a reference, so both arrays must be kept equal by hand.
        /// </summary>
        internal static byte[]
              PROJECT_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39, 0x00, 0x4C, 0x1F, 
                0x8B, 0x46, 0x08, 0x5B, 0x4D, 0x22, 0xB1, 0xCD, 0xC3, 0xDE, 0x08, 
                0xCF, 0xFB, 0x9C, 0x00, 0x55, 0xEF, 0x50, 0xAA, 0xFF, 0x2E, 0x4B, 
                0xAD, 0xA4, 0x37, 0xE4, 0xBA, 0xE0, 0x9A, 0x30, 0xF8 };

        internal static byte[]
              REDIRECT_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39, 0x00, 0xFD, 0x0E, 
                0x87, 0x0B, 0xA0, 0x69, 0x48, 0x87, 0x9D, 0xBD, 0x5F, 0x98, 0x13, 
                0xCD, 0x87, 0x99 };

        internal static byte[]
              WELCOME_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0xC5, 0x68, 0xDB, 
				0x52, 0xD9, 0xD0, 0xA1, 0x4D, 0x9B, 0x2F, 0xDC, 0xC9, 0x66, 0x66, 
                0xE9, 0xF2, 0x00, 0x79, 0x48, 0x13, 0x0E, 0xC3, 0xDB, 0x06, 0x45, 
                0x84, 0xE2, 0x19, 0x95, 0x42, 0x37, 0xAF, 0x39, 0x00, 0x64, 0xDE, 
                0xA0, 0xF5, 0x0F, 0xC8, 0xC1, 0x47, 0xB0, 0xB6, 0xEA, 0x06, 0x36, 
                0xC4, 0xA7, 0xD4 };

        /// <summary>
        /// Thirty-six bytes with the same 3 + 16 + 1 + 16 layout as PAGE_CONTENT_TYPE_ID, but with
        /// different bytes after the shared DOCUMENT prefix and 0x00.
        /// PUBLISHING_MATER_PAGE_CONTENT_TYPE_ID below has this shape too.
        /// </summary>
        internal static byte[]
              PAGE_LAYOUT_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0x07, 0xff, 0x3E, 
				0x05, 0x7F, 0xA8, 0xAB, 0x4A, 0xA4, 0x2F, 0xCB, 0x67, 0xB4, 0x53, 
                0xFF, 0xC1, 0x00, 0xE2, 0x14, 0xEE, 0xE7, 0x41, 0x18, 0x1F, 0x4E, 
                0x9F, 0x7A, 0xCC, 0x43, 0x27, 0x8E, 0xE8, 0x11 };

        /// <summary>
        /// The array name is spelled MATER, but the string field it fills is spelled MASTER. A
        /// rename of either must also update the constructor line that pairs them.
        /// </summary>
        internal static byte[]
              PUBLISHING_MATER_PAGE_CONTENT_TYPE_ID = { 0x01, 0x01, 0x00, 0x0F, 0x1C, 0x8B, 
				0x9E, 0x0E, 0xB4, 0xBE, 0x48, 0x9F, 0x09, 0x80, 0x7B, 0x2C, 0x53, 
                0x28, 0x8F, 0x00, 0x54, 0xAD, 0x6E, 0xF4, 0x8B, 0x9F, 0x7B, 0x45, 
                0xA1, 0x42, 0xF8, 0x17, 0x3F, 0x17, 0x1B, 0xD1 };

        /// <summary>
        /// Eighteen bytes: the ITEM byte, 0x00, then sixteen bytes. REUSABLE_HTML and REUSABLE_TEXT
        /// have the same shape.
        /// </summary>
        internal static byte[]
              PAGE_OUTPUT_CACHE_CONTENT_TYPE_ID = { 0x01, 0x00, 0x87, 0xd8, 0x9d, 
				0x27, 0x98, 0x34, 0xc9, 0x4e, 0x98, 0xe5, 0xe1, 0xb4, 0xa9, 0x13, 
                0xc6, 0x7e };

		/// <summary>
		/// The four INDICATOR arrays begin with 0x00 rather than the ITEM byte and are identical
		/// except for the final byte. That byte is 0x03 here, 0x02 for SHAREPOINT_LIST, 0x04 for
		/// SQL_SERVER and 0x01 for MANUAL.
		/// </summary>
		internal static byte[]
			  INDICATOR_USING_EXCEL_CONTENT_TYPE_ID = { 0x00, 0xA7, 0x47, 0x0E, 
				0xAD, 0xF4, 0x19, 0x4E, 0x2E, 0x9E, 0xD1, 0x03, 0x1B, 0x61, 0xDA, 
                0x08, 0x84, 0x03 };

        internal static byte[]
              INDICATOR_USING_SHAREPOINT_LIST_CONTENT_TYPE_ID = { 0x00, 0xA7, 0x47, 0x0E, 
				0xAD, 0xF4, 0x19, 0x4E, 0x2E, 0x9E, 0xD1, 0x03, 0x1B, 0x61, 0xDA, 
                0x08, 0x84, 0x02 };

		internal static byte[]
			  INDICATOR_USING_SQL_SERVER_CONTENT_TYPE_ID = { 0x00, 0xA7, 0x47, 0x0E, 
				0xAD, 0xF4, 0x19, 0x4E, 0x2E, 0x9E, 0xD1, 0x03, 0x1B, 0x61, 0xDA, 
                0x08, 0x84, 0x04 };

        internal static byte[]
              INDICATOR_USING_MANUAL_CONTENT_TYPE_ID = { 0x00, 0xA7, 0x47, 0x0E, 0xAD,
				0xF4, 0x19, 0x4E, 0x2E, 0x9E, 0xD1, 0x03, 0x1B, 0x61, 0xDA, 0x08, 
                0x84, 0x01 };

		/// <summary>
		/// PERSON, SHARE_POINT_GROUP and DOMAIN_GROUP are each the ITEM byte followed by one byte,
		/// taking the consecutive values 0x0A, 0x0B and 0x0C.
		/// </summary>
		internal static byte[]
			  PERSON_CONTENT_TYPE_ID = { 0x01, 0x0A };

		internal static byte[]
			  SHARE_POINT_GROUP_CONTENT_TYPE_ID = { 0x01, 0x0B };

		internal static byte[]
			  DOMAIN_GROUP_CONTENT_TYPE_ID = { 0x01, 0x0C };

		internal static byte[]
              INFO_FORM_TEMPLATE_CONTENT_TYPE_ID = {
                                                    0x01, 0x01, 0x00, 0xF8, 0xEF, 
													0x98, 0x76, 0x0C, 0xBA, 0x4A, 
													0x94, 0x99, 0x4F, 0x13, 0xBA, 
													0x88, 0x10, 0x38, 0xFA };

		internal static byte[]
              REUSABLE_HTML_CONTENT_TYPE_ID = {
                                                    0x01, 0x00, 0x2C, 0xF7, 0x4A, 
													0x4D, 0xAE, 0x39, 0x48, 0x03, 
													0x96, 0xEE, 0xA7, 0xA4, 0xBA, 
													0x2B, 0xE5, 0xFB };

		internal static byte[]
              REUSABLE_TEXT_CONTENT_TYPE_ID = {
                                                    0x01, 0x00, 0x4D, 0x5A, 0x79, 
													0xBA, 0xFA, 0x4A, 0x45, 0x76, 
													0xB7, 0x9C, 0x56, 0xFF, 0x3D, 
													0x0D, 0x66, 0x2D };

		/// <summary>
		/// TASK_CONTENT_TYPE_ID's two bytes followed by 0x01.
		/// </summary>
		internal static byte[]
              WORKFLOW_TASK_CONTENT_TYPE_ID = {
                                                    0x01, 0x08, 0x01 };

		internal static byte[]
              WORKFLOW_HISTORY_CONTENT_TYPE_ID = {
                                                    0x01, 0x09 };

        /// <summary>
        /// Null until the first GetInstance call creates the object. It is read and written only
        /// inside the lock on _lock.
        /// </summary>
        private static ContentTypeIds _instance = null;
        /// <summary>
        /// Lock object that serialises the null check and the creation of _instance in GetInstance.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Private, so no code outside this class can construct the type; within the class, only
        /// GetInstance calls it. C# type initialisation fills the static arrays before this
        /// constructor reads them.
        /// </summary>
        private ContentTypeIds()
        {
            // Each assignment reads only its own static array and writes only its own field, so
            // the order of these lines does not matter. The strings are computed once, so later
            // changes to an array's elements would not reach them.
            FOLDER_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(FOLDER_CONTENT_TYPE_ID);
            CONTACT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(CONTACT_CONTENT_TYPE_ID);
            TASK_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(TASK_CONTENT_TYPE_ID);
			ANNOUNCEMENT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(ANNOUNCEMENT_CONTENT_TYPE_ID);
			CALENDAR_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(CALENDAR_CONTENT_TYPE_ID);
            ITEM_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(ITEM_CONTENT_TYPE_ID);
			LINK_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(LINK_CONTENT_TYPE_ID);
			ISSUE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(ISSUE_CONTENT_TYPE_ID);
			OFFICE_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(OFFICE_DATA_CONNECTION_FILE_CONTENT_TYPE_ID);
			UNIVERSAL_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(UNIVERSAL_DATA_CONNECTION_FILE_CONTENT_TYPE_ID);
            DOCUMENT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(DOCUMENT_CONTENT_TYPE_ID);
			FORMS_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(FORMS_CONTENT_TYPE_ID);
			PICTURE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(PICTURE_CONTENT_TYPE_ID);
            WIKI_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(WIKI_CONTENT_TYPE_ID);
			TRANSLATION_MANAGEMENT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(TRANSLATION_MANAGEMENT_CONTENT_TYPE_ID);
            DISCUSSION_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(DISCUSSION_CONTENT_TYPE_ID);
            MESSAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(MESSAGE_CONTENT_TYPE_ID);
            BASIC_WEB_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(BASIC_WEB_PAGE_CONTENT_TYPE_ID);
            REPORT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(REPORT_CONTENT_TYPE_ID);
            POST_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(POST_CONTENT_TYPE_ID);
            DASHBOARD_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(DASHBOARD_CONTENT_TYPE_ID);
            SLIDE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(SLIDE_CONTENT_TYPE_ID);
            WEB_PART_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(WEB_PART_PAGE_CONTENT_TYPE_ID);
            DUBLIN_CORE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(DUBLIN_CORE_CONTENT_TYPE_ID);
			MASTER_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(MASTER_PAGE_CONTENT_TYPE_ID);
			LINK_TO_A_DOCUMENT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(LINK_TO_A_DOCUMENT_CONTENT_TYPE_ID);
			COMMENT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(COMMENT_CONTENT_TYPE_ID);
			FAR_EAST_CONTACT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(FAR_EAST_CONTACT_CONTENT_TYPE_ID);
            PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(PAGE_CONTENT_TYPE_ID);
            ARTICLE_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(ARTICLE_PAGE_CONTENT_TYPE_ID);
            CATALOG_ITEM_REUSE_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(CATALOG_ITEM_REUSE_PAGE_CONTENT_TYPE_ID);
            ERROR_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(ERROR_PAGE_CONTENT_TYPE_ID);
            ENTERPRISE_WIKI_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(ENTERPRISE_WIKI_PAGE_CONTENT_TYPE_ID);
            PROJECT_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(PROJECT_PAGE_CONTENT_TYPE_ID);
            REDIRECT_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(REDIRECT_PAGE_CONTENT_TYPE_ID);
            WELCOME_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(WELCOME_PAGE_CONTENT_TYPE_ID);
			PERSON_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(PERSON_CONTENT_TYPE_ID);
			SHARE_POINT_GROUP_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(SHARE_POINT_GROUP_CONTENT_TYPE_ID);
			DOMAIN_GROUP_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(DOMAIN_GROUP_CONTENT_TYPE_ID);
            PAGE_LAYOUT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(PAGE_LAYOUT_CONTENT_TYPE_ID);
			// This is the one pairing whose names differ: the MASTER string field takes its value
			// from the MATER array.
			PUBLISHING_MASTER_PAGE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(PUBLISHING_MATER_PAGE_CONTENT_TYPE_ID);
            PAGE_OUTPUT_CACHE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(PAGE_OUTPUT_CACHE_CONTENT_TYPE_ID);
			INDICATOR_USING_EXCEL_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(INDICATOR_USING_EXCEL_CONTENT_TYPE_ID);
			INDICATOR_USING_SHAREPOINT_LIST_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(INDICATOR_USING_SHAREPOINT_LIST_CONTENT_TYPE_ID);
			INDICATOR_USING_SQL_SERVER_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(INDICATOR_USING_SQL_SERVER_CONTENT_TYPE_ID);
			INDICATOR_USING_MANUAL_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(INDICATOR_USING_MANUAL_CONTENT_TYPE_ID);
			INFO_FORM_TEMPLATE_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(INFO_FORM_TEMPLATE_CONTENT_TYPE_ID);
			REUSABLE_HTML_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(REUSABLE_HTML_CONTENT_TYPE_ID);
			REUSABLE_TEXT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(REUSABLE_TEXT_CONTENT_TYPE_ID);
			WORKFLOW_TASK_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(WORKFLOW_TASK_CONTENT_TYPE_ID);
			// The last of the 51 conversions; there is one for each string field declared above.
			USER_WORKFLOW_DOCUMENT_CONTENT_TYPE_ID_STRING = SharePointStaticFunctions.ConvertByteArrayToString(USER_WORKFLOW_DOCUMENT_CONTENT_TYPE_ID);
        }

        /// <summary>
        /// Instantiates/Gets a singleton instance of a ContentTypeIds.
        /// </summary>
        public static ContentTypeIds GetInstance()
        {
            // Method name handed to Logger.MethodStart and Logger.MethodEnd for this call.
            string SOURCE = "ContentTypeIds::GetInstance";
            Logger.MethodStart(SOURCE);

            // The null check and the creation sit under one lock. Without it, two threads making
            // the first call at the same moment could both see null and build two instances, and
            // one would then overwrite the other.
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new ContentTypeIds();
                }

                // Logged on every call, inside the lock, whether or not this call created the
                // instance.
                Logger.MethodEnd(SOURCE);

                // From the first call onward this is always the same object, because _instance is
                // only ever assigned while it is null.
                return _instance;
            }
        }
    }

}
