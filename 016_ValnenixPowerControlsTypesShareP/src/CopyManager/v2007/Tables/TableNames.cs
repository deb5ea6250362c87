using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class TableNames
    {
        /// <summary>
        /// WorkflowAssociationForSite
        /// </summary>
        public const string WORKFLOW_ASSOCIATION_FOR_SITE = "WorkflowAssociationForSite";
        
        /// <summary>
        /// WorkflowAssociationForList
        /// </summary>
        public const string WORKFLOW_ASSOCIATION_FOR_LIST = "WorkflowAssociationForList";
        
        /// <summary>
        /// Workflow
        /// </summary>
        public const string WORKFLOW = "Workflow";
        
        /// <summary>
        /// Features
        /// </summary>
        public const string FEATURES = "Features";
        
        /// <summary>
        /// NavNodes
        /// </summary>
        public const string NAV_NODES = "NavNodes";
        
        /// <summary>
        /// AllLists
        /// </summary>
        public const string ALL_LISTS = "AllLists";
        
        /// <summary>
        /// AllDocs
        /// </summary>
        public const string ALL_DOCS = "AllDocs";
        
        /// <summary>
        /// AllDocVersions
        /// </summary>
        public const string ALL_DOC_VERSIONS = "AllDocVersions";
        
        /// <summary>
        /// AllUserData
        /// </summary>
        public const string ALL_USER_DATA = "AllUserData";
        
        /// <summary>
        /// ContentTypesUsage
        /// </summary>
        public const string CONTENT_TYPES_USAGE = "ContentTypesUsage";
        
        /// <summary>
        /// WebParts
        /// </summary>
        public const string WEB_PARTS = "WebParts";
        
        /// <summary>
        /// WebParts Current Version
        /// </summary>
        public const string WEB_PARTS_CURRENT_VERSION = "WebPartsCurrent";

        /// <summary>
        /// WebParts Non Current Version
        /// </summary>
        public const string WEB_PARTS_NON_CURRENT_VERSION = "WebPartsNonCurrent";

        /// <summary>
        /// Webs
        /// </summary>
        public const string WEBS = "Webs";
        
        /// <summary>
        /// WebCat
        /// </summary>
        public const string WEB_CAT = "WebCat";
        
        /// <summary>
        /// Sites
        /// </summary>
        public const string SITES = "Sites";
        
        /// <summary>
        /// Roles
        /// </summary>
        public const string ROLES = "Roles";
        
        /// <summary>
        /// ContentTypes0Class
        /// </summary>
        public const string CONTENT_TYPES_0_CLASS = "ContentTypes0Class";
        
        /// <summary>
        /// ContentTypes1Class
        /// </summary>
        public const string CONTENT_TYPES_1_CLASS = "ContentTypes1Class";
                
        /// <summary>
        /// SiteVersions
        /// </summary>
        public const string SITE_VERSIONS = "SiteVersions";
        
        /// <summary>
        /// Perms
        /// </summary>
        public const string PERMS = "Perms";
        
        /// <summary>
        /// Groups
        /// </summary>
        public const string GROUPS = "Groups";
        
        /// <summary>
        /// WebMembers
        /// </summary>
        public const string WEB_MEMBERS = "WebMembers";
        
        /// <summary>
        /// RoleAssignment
        /// </summary>
        public const string ROLE_ASSIGNMENT = "RoleAssignment";
        
        /// <summary>
        /// UserInfo
        /// </summary>
        public const string USER_INFO = "UserInfo";
        
        /// <summary>
        /// GroupMembership
        /// </summary>
        public const string GROUP_MEMBERSHIP = "GroupMembership";
        
        /// <summary>
        /// Scheduled subscription.
        /// </summary>
        public const string SCHED_SUBSCRIPTIONS = "SchedSubscriptions";
        
        /// <summary>
        /// Immediate subscriptions.
        /// </summary>
        public const string IMMED_SUBSCRIPTIONS = "ImmedSubscriptions";
        
        /// <summary>
        /// Comments.
        /// </summary>
        public const string DOC_COMMENTS = "DocComments";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private TableNames() { }
    }
}
