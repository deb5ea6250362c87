/*
 * Holds fixed workflow template base identifiers and the column names of workflow association rows
 * as static members of a class that cannot be instantiated. The column constants are split between
 * those shared with the list-level association table and those found only in it, and the trailing
 * comments give each column's SQL type.
 */
using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class WorkflowAssociation
    {
        /// <summary>
        /// Private so that only the static members are used.
        /// </summary>
        private WorkflowAssociation()
        {
            // Make this class uninstantiable. All constants are static.
        }


        #region Related to v3 WorkflowTemplates
        /// <summary>
        /// These identifiers are parsed once, from fixed strings, when the class is first touched.
        /// Guid parsing ignores letter case, so comparisons depend only on the value.
        /// </summary>
        internal static Guid TRANSLATION_MANAGEMENT_BASE_ID = new Guid("B4154DF4-CC53-4C4F-ADEF-1ECF0B7417F6");
        internal static Guid THREE_STATE_BASE_ID = new Guid("C6964BFF-BF8D-41AC-AD5E-B61EC111731A");
        internal static Guid COLLECT_SIGNATURES_BASE_ID = new Guid("2F213931-3B93-4F81-B021-3022434A3114");
        internal static Guid DISPOSITION_APPROVAL_BASE_ID = new Guid("DD19A800-37C1-43C0-816D-F8EB5F4A4145");
        /// <summary>
        /// This value differs from THREE_STATE_BASE_ID only in its final hex digit, so the two must
        /// be kept apart when matching.
        /// </summary>
        internal static Guid ROUTING_WORKFLOW_APPROVAL_BASE_ID = new Guid("C6964BFF-BF8D-41AC-AD5E-B61EC111731C");
        internal static Guid ROUTING_WORKFLOW_COLLECT_FEEDBACK_BASE_ID = new Guid("46C389A4-6E18-476C-AA17-289B0C79FB8F");
        #endregion
        
        #region Values for WorkflowAssociation
        // Not needed for ListWorkflowAssociations table
        public const string TASK_LIST_ID = "TaskListId";   // uniqueidentifier   
        public const string HISTORY_LIST_ID = "HistoryListId";  // uniqueidentifier   
        public const string CONTENT_TYPE_ID = "ContentTypeId";  // uniqueidentifier   
        /// <summary>
        /// BaseId holds a template identifier, so its values can be compared against the Guid
        /// fields above.
        /// </summary>
        public const string BASE_ID = "BaseId";  // uniqueidentifier  
        public const string NAME = "Name";    // nvarchar(260)  
        public const string DESCRIPTION = "Description"; // ntext(16)   
        public const string STATUS_FIELD_NAME = "StatusFieldName"; // nvarchar(125)  
        public const string HISTORY_LIST_TITLE = "HistoryListTitle"; // nvarchar(125)  
        public const string TASK_LIST_TITLE = "TaskListTitle"; // nvarchar(125) 
        public const string AUTHOR = "Author";  // nvarchar(255) 
        public const string CONFIGURATION = "Configuration"; // ntext(16) 
        public const string AUTO_CLEANUP_DAYS = "AutoCleanupDays"; // int  
        public const string PERMISSIONS_MANUAL = "PermissionsManual"; // bit   
        public const string INSTANTIATION_PARAMS = "InstantiationParams"; // ntext  
        // Only in ListWorkflowAssociations table
        public const string ID = "Id";       // uniqueidentifier   
        /// <summary>
        /// Id and ListId appear only in the list-level association table, so code that reads the
        /// other table must not expect them.
        /// </summary>
        public const string LIST_ID = "ListId";    // uniqueidentifier  
        #endregion
    }
}
