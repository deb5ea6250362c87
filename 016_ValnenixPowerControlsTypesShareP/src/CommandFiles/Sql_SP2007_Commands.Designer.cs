namespace Valnenix.PowerControls.Types.SharePoint.CommandFiles
{
    /// <summary>
    /// A strongly-typed resource class for looking up the SQL command texts.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Sql_SP2007_Commands
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Sql_SP2007_Commands()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valnenix.PowerControls.Types.SharePoint.CommandFiles.Sql_SP2007_Commands", typeof(Sql_SP2007_Commands).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetAllUserInfo
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetAllUserInfo", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetConfigurationValues
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetConfigurationValues", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetObectByIdFromSiteMap
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetObectByIdFromSiteMap", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSite
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSite", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSiteCount
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSiteCount", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSiteFromSiteMap
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSiteFromSiteMap", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSiteFromSiteMapDatabaseId
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSiteFromSiteMapDatabaseId", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSiteMapSites
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSiteMapSites", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSites
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSites", resourceCulture); }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetWebApplications
        {
            get { return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetWebApplications", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetAllDocsForItems
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetAllDocsForItems", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetContentTypes
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetContentTypes", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetFields
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetFields", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetFolder
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolder", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetFolderAsItem
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolderAsItem", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetFolderCount
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolderCount", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetFolders
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolders", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetItems
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetItems", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetItemsByFolderPath
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetItemsByFolderPath", resourceCulture); }
        }

        internal static string ISharePointFolderDataProvider_GetItemsByParentIdWithOrdinalRows
        {
            get { return ResourceManager.GetString("ISharePointFolderDataProvider_GetItemsByParentIdWithOrdinalRows", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetAllDocsForItem
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetAllDocsForItem", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetAttachments
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetAttachments", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetContentTypes
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetContentTypes", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetFields
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetFields", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetLatestRevision
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetLatestRevision", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetRevisions
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetRevisions", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetStream
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetStream", resourceCulture); }
        }

        internal static string ISharePointItemDataProvider_GetUserInfo
        {
            get { return ResourceManager.GetString("ISharePointItemDataProvider_GetUserInfo", resourceCulture); }
        }

        internal static string ISharePointListDataProvider_GetFollowable
        {
            get { return ResourceManager.GetString("ISharePointListDataProvider_GetFollowable", resourceCulture); }
        }

        internal static string ISharePointListDataProvider_GetRootFolder
        {
            get { return ResourceManager.GetString("ISharePointListDataProvider_GetRootFolder", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetAllDocsSiteData
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetAllDocsSiteData", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetAllListsForList
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetAllListsForList", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetAllUserDataForList
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetAllUserDataForList", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetAllUserInfo
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetAllUserInfo", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetContentTypeInformation
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetContentTypeInformation", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetContentTypes
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetContentTypes", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetFeaturesForSite
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetFeaturesForSite", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetGroupMembershipForSite
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetGroupMembershipForSite", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetGroupsForSite
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetGroupsForSite", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetItemById
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetItemById", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetItems
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetItems", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetItemsByDirNameLeafName
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetItemsByDirNameLeafName", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetList
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetList", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetListLeafNameById
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetListLeafNameById", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetMeetingInstancesForMeetingWorkspaceList
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetMeetingInstancesForMeetingWorkspaceList", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetMeetingWorkspaceList
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetMeetingWorkspaceList", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetPermsForScopeId
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetPermsForScopeId", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetRoleAssignments
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetRoleAssignments", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetRolesForSite
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetRolesForSite", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetRootLevelSite
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetRootLevelSite", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetScopeIDForUrl
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetScopeIDForUrl", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetSitesForSite
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetSitesForSite", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetWebPartsByListIdAndPageUrlId
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetWebPartsByListIdAndPageUrlId", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_GetWebsForSite
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_GetWebsForSite", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_UpdateAllUserData
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_UpdateAllUserData", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_UpdateSitePerms
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_UpdateSitePerms", resourceCulture); }
        }

        internal static string ISharePointPasteDataProvider_UpdateWebPartsProperties
        {
            get { return ResourceManager.GetString("ISharePointPasteDataProvider_UpdateWebPartsProperties", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetList
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetList", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetListById
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetListById", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetListCount
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetListCount", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetLists
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetLists", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetRootLevelSite
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetRootLevelSite", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetSite
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetSite", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetSiteCount
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetSiteCount", resourceCulture); }
        }

        internal static string ISharePointSiteDataProvider_GetSites
        {
            get { return ResourceManager.GetString("ISharePointSiteDataProvider_GetSites", resourceCulture); }
        }

        internal static string SqlSharePointDataStore_DocStreamTextPtr
        {
            get { return ResourceManager.GetString("SqlSharePointDataStore_DocStreamTextPtr", resourceCulture); }
        }

        internal static string SqlSharePointDataStore_DocStreamUpdateText
        {
            get { return ResourceManager.GetString("SqlSharePointDataStore_DocStreamUpdateText", resourceCulture); }
        }

        internal static string SqlSharePointDataStore_GetContentDatabases
        {
            get { return ResourceManager.GetString("SqlSharePointDataStore_GetContentDatabases", resourceCulture); }
        }

        internal static string SqlSharePointDataStore_GetDatabaseDependency
        {
            get { return ResourceManager.GetString("SqlSharePointDataStore_GetDatabaseDependency", resourceCulture); }
        }

        internal static string SqlSharePointDataStore_GetParentList
        {
            get { return ResourceManager.GetString("SqlSharePointDataStore_GetParentList", resourceCulture); }
        }

        internal static string SqlSharePointDataStore_GetServers
        {
            get { return ResourceManager.GetString("SqlSharePointDataStore_GetServers", resourceCulture); }
        }
    }
}
