namespace Valnenix.PowerControls.Types.SharePoint.CommandFiles
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SqlLib_SP2016_Commands
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SqlLib_SP2016_Commands()
        {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valnenix.PowerControls.Types.SharePoint.CommandFiles.SqlLib_SP2016_Commands", typeof(SqlLib_SP2016_Commands).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetAllContentTypes
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetAllContentTypes", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetAllItems
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetAllItems", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetAllLists
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetAllLists", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetAllSites
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetAllSites", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetDeletedSiteCollections
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetDeletedSiteCollections", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetFolders
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetFolders", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetOwners
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetOwners", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetRootFolders
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetRootFolders", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSite", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSiteCount
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSiteCount", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSiteMasters
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSiteMasters", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetSites
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetSites", resourceCulture);
            }
        }

        internal static string ISharePointContentDatabaseDataProvider_GetTables
        {
            get
            {
                return ResourceManager.GetString("ISharePointContentDatabaseDataProvider_GetTables", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllContentTypeDefinitions
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllContentTypeDefinitions", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllDocsById
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllDocsById", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllDocsForItem
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllDocsForItem", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllDocsForItemById
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllDocsForItemById", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllDocsForList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllDocsForList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllDocsForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllDocsForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllDocVersions
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllDocVersions", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllListsForList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllListsForList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllUserDataForFolder
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllUserDataForFolder", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllUserDataForFolder2
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllUserDataForFolder2", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllUserDataForItem
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllUserDataForItem", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllUserDataForItem2
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllUserDataForItem2", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllUserDataForList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllUserDataForList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllUserDataJunctionsByDocId
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllUserDataJunctionsByDocId", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetAllUserInfo
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetAllUserInfo", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetContentTypeInformation
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetContentTypeInformation", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetContentTypesForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetContentTypesForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetContentTypesUsageForList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetContentTypesUsageForList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetFeaturesForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetFeaturesForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetGroupMembershipForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetGroupMembershipForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetGroupMembershipForSite1
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetGroupMembershipForSite1", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetGroupsForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetGroupsForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetImmedSubscriptionsForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetImmedSubscriptionsForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetMeetingInstancesForMeetingWorkspaceList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetMeetingInstancesForMeetingWorkspaceList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetMeetingWorkspaceList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetMeetingWorkspaceList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetNavNodesForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetNavNodesForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetPermsForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetPermsForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetRoleAssignmentsForScope
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetRoleAssignmentsForScope", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetRoleAssignmentsForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetRoleAssignmentsForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetRolesForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetRolesForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetRootLevelSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetRootLevelSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetSchedSubscriptionsForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetSchedSubscriptionsForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetSitesForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetSitesForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWebCatForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWebCatForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWebPartsByWebPartId
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWebPartsByWebPartId", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWebPartsForItem
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWebPartsForItem", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWebPartsForList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWebPartsForList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWebsForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWebsForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWebsPlusForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWebsPlusForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWorkflowAssociationForList
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWorkflowAssociationForList", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWorkflowAssociationForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWorkflowAssociationForSite", resourceCulture);
            }
        }

        internal static string ISharePointCopyDataProvider_GetWorkflowAssociationForSite1
        {
            get
            {
                return ResourceManager.GetString("ISharePointCopyDataProvider_GetWorkflowAssociationForSite1", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetAllDocsForItems
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetAllDocsForItems", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetContentTypes
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetContentTypes", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFields
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFields", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFolder
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolder", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFolderAsItem
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolderAsItem", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFolderAsItemByDocId
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolderAsItemByDocId", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFolderById
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolderById", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFolderCount
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolderCount", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFolderCountById
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolderCountById", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFolders
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFolders", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetFoldersById
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetFoldersById", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetItems
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetItems", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetItemsById
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetItemsById", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetItemsByParentId
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetItemsByParentId", resourceCulture);
            }
        }

        internal static string ISharePointFolderDataProvider_GetItemsByParentIdWithOrdinalRows
        {
            get
            {
                return ResourceManager.GetString("ISharePointFolderDataProvider_GetItemsByParentIdWithOrdinalRows", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAllCurrentAndNonCurrentDocsForItemById
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAllCurrentAndNonCurrentDocsForItemById", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAllDocsForItem
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAllDocsForItem", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAllDocsForItemById
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAllDocsForItemById", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAllDocsToStreams
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAllDocsToStreams", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAllDocsVersionCount
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAllDocsVersionCount", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAllDocsVersionInfo
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAllDocsVersionInfo", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAllDocVersionsVersionInfo
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAllDocVersionsVersionInfo", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetAttachments
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetAttachments", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetBlobInfo
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetBlobInfo", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetBlobPoolInfo
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetBlobPoolInfo", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetBlobStoresRow
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetBlobStoresRow", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetBlobStream
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetBlobStream", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetContentTypes
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetContentTypes", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetEventReceivers
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetEventReceivers", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetFields
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetFields", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetLatestRevision
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetLatestRevision", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetLinks
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetLinks", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetRevisionCount
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetRevisionCount", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetRevisionCount2
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetRevisionCount2", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetRevisions
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetRevisions", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetRevisions2
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetRevisions2", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetStream
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetStream", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetUserInfo
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetUserInfo", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetVersionStream
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetVersionStream", resourceCulture);
            }
        }

        internal static string ISharePointItemDataProvider_GetVersionStreams
        {
            get
            {
                return ResourceManager.GetString("ISharePointItemDataProvider_GetVersionStreams", resourceCulture);
            }
        }

        internal static string ISharePointListDataProvider_GetAllListsPlusForList
        {
            get
            {
                return ResourceManager.GetString("ISharePointListDataProvider_GetAllListsPlusForList", resourceCulture);
            }
        }

        internal static string ISharePointListDataProvider_GetEventReceivers
        {
            get
            {
                return ResourceManager.GetString("ISharePointListDataProvider_GetEventReceivers", resourceCulture);
            }
        }

        internal static string ISharePointListDataProvider_GetFollowable
        {
            get
            {
                return ResourceManager.GetString("ISharePointListDataProvider_GetFollowable", resourceCulture);
            }
        }

        internal static string ISharePointListDataProvider_GetListResources
        {
            get
            {
                return ResourceManager.GetString("ISharePointListDataProvider_GetListResources", resourceCulture);
            }
        }

        internal static string ISharePointListDataProvider_GetNavNodesByDocId
        {
            get
            {
                return ResourceManager.GetString("ISharePointListDataProvider_GetNavNodesByDocId", resourceCulture);
            }
        }

        internal static string ISharePointListDataProvider_GetRootFolder
        {
            get
            {
                return ResourceManager.GetString("ISharePointListDataProvider_GetRootFolder", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetAllUserInfo
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetAllUserInfo", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetEventReceivers
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetEventReceivers", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetHiddenLists
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetHiddenLists", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetList
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetList", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetListById
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetListById", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetListCount
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetListCount", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetLists
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetLists", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetPlatformVersion
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetPlatformVersion", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetPropertiesForSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetPropertiesForSite", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetRootLevelSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetRootLevelSite", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetSite
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetSite", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetSiteCount
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetSiteCount", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetSiteResources
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetSiteResources", resourceCulture);
            }
        }

        internal static string ISharePointSiteDataProvider_GetSites
        {
            get
            {
                return ResourceManager.GetString("ISharePointSiteDataProvider_GetSites", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_GetBlobSizes
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_GetBlobSizes", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_GetBlobSizes_From_rbs_internal_blobs
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_GetBlobSizes_From_rbs_internal_blobs", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_GetContentDatabases
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_GetContentDatabases", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_GetRBSInternalPools
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_GetRBSInternalPools", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyAllDocs
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyAllDocs", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyAllDocStreams
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyAllDocStreams", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyAllDocVersions
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyAllDocVersions", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyAllLists
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyAllLists", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyAllUserData
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyAllUserData", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyRBS
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyRBS", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyVersions
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyVersions", resourceCulture);
            }
        }

        internal static string SqlLibSharePointDataStore_VerifyWebs
        {
            get
            {
                return ResourceManager.GetString("SqlLibSharePointDataStore_VerifyWebs", resourceCulture);
            }
        }
    }
}
