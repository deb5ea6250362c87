/*
 * Names the AllUserData columns as string constants and derives the one computed column,
 * tp_UIVersionString, from tp_UIVersion. The IDataReader and DataRow overloads read tp_UIVersion
 * by its constant through DbConvert and hand the integer to the raw overload, which does the
 * formatting. The nested Column class re-exports two of the names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class AllUserData
    {
        public const string TP_ROW_ORDINAL = "tp_RowOrdinal";

        public const string TP_LEVEL = "tp_Level";

        public const string TP_GUID = "tp_GUID";

        public const string TP_CONTENT_TYPE = "tp_ContentType";

        public const string TP_CONTENT_TYPE_ID = "tp_ContentTypeId";

        public const string TP_MODERATION_STATUS = "tp_ModerationStatus";

        public const string TP_AUTHOR = "tp_Author";

        public const string TP_EDITOR = "tp_Editor";

        public const string TP_SIZE = "tp_Size";

        public const string TP_UI_VERSION = "tp_UIVersion";

        public const string TP_UI_VERSION_STRING = "tp_UIVersionString";

        public const string TP_ORDERING = "tp_Ordering";

        public const string TP_THREAD_INDEX = "tp_ThreadIndex";

        public const string TP_HAS_ATTACHMENT = "tp_HasAttachment";

        public const string TP_IS_CURRENT = "tp_IsCurrent";

        public const string TP_INSTANCE_ID = "tp_InstanceId";

        public const string TP_VERSION = "tp_Version";

        public const string TP_COPY_SOURCE = "tp_CopySource";

        public const string TP_HAS_COPY_DESTINATIONS = "tp_HasCopyDestinations";

        public const string TP_WORKFLOW_VERSION = "tp_WorkflowVersion";

        public const string TP_WORKFLOW_INSTANCE_ID = "tp_WorkflowInstanceID";

        public const string TP_LEAF_NAME = "tp_LeafName";

        public const string TP_MODIFIED = "tp_Modified";

        public const string TP_CREATED = "tp_Created";

        public const string TP_IS_CURRENT_VERSION = "tp_IsCurrentVersion";

        public const string TP_ID = "tp_ID";

        public const string TP_DIR_NAME = "tp_DirName";

        /// <summary>
        /// Unlike the other names, this one is lower case and has no tp_ prefix; the string is kept
        /// exactly as written.
        /// </summary>
        public const string DATE_TIME1 = "datetime1";
        
        public const string TP_FIELDS = "tp_Fields";

        /// <summary>
        /// This private constructor is the only one, so the class cannot be instantiated.
        /// </summary>
        private AllUserData()
        {
        }

        /// <summary>
        /// Lists only tp_UIVersionString, the column produced by Compute_tp_UIVersionString.
        /// </summary>
        public static readonly List<string> ComputedColumns = new List<string>(
            
            new string[] { 
                TP_UI_VERSION_STRING 
            });

        /// <summary>
        /// Uses the same packing as AllDocs: major = tp_UIVersion / 512 and minor = tp_UIVersion %
        /// 512. So 513 gives "1.1" and 1536 gives "3.0".
        /// </summary>
        public static string Compute_tp_UIVersionString(int tp_UIVersion)
        {
            return ((tp_UIVersion / 512)) + "." + ((tp_UIVersion % 512));
        }

        public static string Compute_tp_UIVersionString(IDataReader allUserData)
        {
            return Compute_tp_UIVersionString(DbConvert.To<Int32>(allUserData[TP_UI_VERSION]));
        }

        public static string Compute_tp_UIVersionString(DataRow allUserData)
        {
            return Compute_tp_UIVersionString(DbConvert.To<Int32>(allUserData[TP_UI_VERSION]));
        }

        /// <summary>Column names of AllUserData rows.</summary>
        public static class Column
        {
            /// <summary>
            /// Each const here is set from the outer constant at compile time, so it always equals
            /// it: "tp_HasAttachment" and "tp_UIVersion".
            /// </summary>
            public const string tp_HasAttachment = TP_HAS_ATTACHMENT;
            public const string tp_UIVersion = TP_UI_VERSION;
        }
    }
}
