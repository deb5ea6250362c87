/*
 * Declares the read contracts for one content database, layered from the database down through
 * webs, lists, folders and items, plus one contract for reading a copy's source and one for
 * reading a paste target. Each level hands out the provider of the level below it and the copy and
 * paste readers, so a caller starts at the database provider and walks down. Most members return
 * an open IDataReader or a filled DataTable. A trailing key note names the command a member runs
 * when that name is not simply the interface name and the method name.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Valnenix.Controls;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.Data.SharePoint
{
    /// <summary>One content database: whole-database reads, the configuration database's site map, and the providers below it.</summary>
    public interface ISharePointContentDatabaseDataProvider : IDisposable, ISupportAsyncOperationInfo
    {
        /// <summary>
        /// Reads across the whole database; the overload on the site provider is narrowed to one
        /// site collection and parent web.
        /// </summary>
        IDataReader GetSites();
        IDataReader GetSite(Guid siteId, Guid webId);
        int GetSiteCount();
        /// <summary>
        /// These read the configuration database's site map rather than the content tables.
        /// </summary>
        IDataReader GetSiteMapSites();
        IDataReader GetSiteFromSiteMap(string sitePath, Guid applicationId);
        /// <summary>
        /// The name is kept as spelled; callers must use it exactly.
        /// </summary>
        IDataReader GetObectByIdFromSiteMap(Guid databaseId);
        IDataReader GetConfigurationValues(Guid databaseId);
        IDataReader GetAllUserInfo();
        IDataReader GetAllSites();
        IDataReader GetAllLists();
        IDataReader GetRootFolders();
        IDataReader GetFolders();
        IDataReader GetAllItems();
        IDataReader GetOwners();
        IDataReader GetTables();
        IDataReader GetSiteMasters();
        IDataReader GetDeletedSiteCollections();
        /// <summary>
        /// Handing out the lower providers is the only way from the database level down to webs,
        /// lists and items.
        /// </summary>
        ISharePointSiteDataProvider GetSharePointSiteDataProvider();
        ISharePointPasteDataProvider GetSharePointPasteDataProvider();
        /// <summary>
        /// In the content database class this is derived from the build version given at
        /// construction, not read from the database.
        /// </summary>
        SharePointDatabaseVersion GetSharePointVersion();
        ContentDatabaseProperties GetProperties();
        /// <summary>
        /// In the content database class this returns NotApplicable when RBSProvider is null, which
        /// means the database has no remote blob stores.
        /// </summary>
        RBSCommonSupport.RBSConfigurationResult ConfigureRBSProvider(IRBSConfiguratorUIHelper rbsConfigurationUIHelper);
        /// <summary>
        /// In the content database class this is null when no blob store rows are found or the
        /// lookup fails. The result is cached until ClearCaches is called.
        /// </summary>
        IRBSProviderList RBSProvider { get; }
    }
    /// <summary>Sites (webs) of a site collection and their lists.</summary>
    public interface ISharePointSiteDataProvider
    {
        IDataReader GetSite(Guid siteId, Guid webId, Guid parentWebId);
        /// <summary>
        /// Returns the sub-webs of webId within siteId; GetSiteCount with the same arguments counts
        /// them.
        /// </summary>
        IDataReader GetSites(Guid siteId, Guid webId);
        int GetSiteCount(Guid siteId, Guid webId);
        IDataReader GetList(Guid siteId, Guid webId, Guid listId);
        IDataReader GetListById(Guid siteId, Guid listId);
        IDataReader GetLists(Guid siteId, Guid webId);
        int GetListCount(Guid siteId, Guid webId);
        /// <summary>
        /// Returned as a DataTable rather than a reader, so it can be read more than once and holds
        /// no open connection.
        /// </summary>
        DataTable GetHiddenLists(Guid siteId, Guid webId);
        IDataReader GetRootLevelSite(Guid siteId);
        /// <summary>
        /// The key note routes this to the folder provider's command, so both levels return the
        /// same rows for the same path.
        /// </summary>
        IDataReader GetItemsByFolderPath(string dirName, string leafName); // key: ISharePointFolderDataProvider_GetItemsByFolderPath
        IDataReader GetEventReceivers(Guid siteId, Guid webId, Guid hostId);
        IDataReader GetSiteResources(Guid siteId, Guid webId, Guid listId);
        IDataReader GetProperties(Guid siteId, Guid webId); // key: GetPropertiesForSite
        IDataReader GetAllUserInfo(Guid siteId);
        /// <summary>
        /// Shares the site provider's user-info command, so every level filters the same user rows.
        /// </summary>
        List<string> GetUserCBANames(Guid siteId, List<string> userInfoServerFilters); // key: GetAllUserInfo
        IDataReader GetPlatformVersion(Guid siteId);
        /// <summary>
        /// The keys are byte arrays, so lookups need a comparer that compares contents, because a
        /// default dictionary compares array references. The result says whether any content type
        /// was found.
        /// </summary>
        bool GetAllContentTypes(Guid siteId, out Dictionary<byte[], string> contentTypes); // key: ISharePointContentDatabaseDataProvider_GetAllContentTypes
        ISharePointListDataProvider GetSharePointListDataProvider();
        ISharePointCopyDataProvider GetSharePointCopyDataProvider();
        ISharePointPasteDataProvider GetSharePointPasteDataProvider();
    }
    /// <summary>One list: its root folder, resources and receivers.</summary>
    public interface ISharePointListDataProvider
    {
        /// <summary>
        /// rootFolderId is the id of the list's root folder, not the list id.
        /// </summary>
        IDataReader GetRootFolder(Guid siteId, Guid rootFolderId);
        IDataReader GetAllListsPlusForList(Guid siteId, Guid listId);
        IDataReader GetFollowable(Guid siteId, Guid listId);
        IDataReader GetListResources(Guid siteId, Guid webId, Guid listId);
        IDataReader GetEventReceivers(Guid siteId, Guid webId, Guid listId);
        IDataReader GetNavNodesByDocId(Guid docId);
        /// <summary>
        /// These two reuse the site provider's commands, so the version and user answers match at
        /// every level.
        /// </summary>
        IDataReader GetPlatformVersion(Guid siteId); // key: ISharePointSiteDataProvider_GetPlatformVersion
        List<string> GetUserCBANames(Guid siteId, List<string> userInfoServerFilters); // key: ISharePointSiteDataProvider_GetAllUserInfo
        ISharePointFolderDataProvider GetSharePointFolderDataProvider();
        ISharePointCopyDataProvider GetSharePointCopyDataProvider();
        ISharePointPasteDataProvider GetSharePointPasteDataProvider();
    }
    /// <summary>Folders and the items in them; "columns" is the item column list put into the command text.</summary>
    public interface ISharePointFolderDataProvider : ISupportAsyncOperationInfo
    {
        /// <summary>
        /// Fields and content types are read per list (site, web, list ids) even though this
        /// provider works at folder level.
        /// </summary>
        IDataReader GetFields(Guid siteId, Guid webId, Guid listId);
        IDataReader GetContentTypes(Guid siteId, Guid webId, Guid listId);
        IDataReader GetFolder(Guid siteId, string fullDirName, string leafName);
        /// <summary>
        /// There are two ways to address a folder: by its path (dirName plus leafName) or by its
        /// parent and document ids. The id form runs its own command.
        /// </summary>
        IDataReader GetFolderAsItem(string columns, Guid siteId, string dirName, string leafName);
        IDataReader GetFolderAsItem(string columns, Guid siteId, Guid parentId, Guid docId); // key: GetFolderAsItemByDocId
        IDataReader GetFolders(Guid siteId, string fullDirName);
        IDataReader GetFoldersById(Guid siteId, Guid parentId);
        IDataReader GetFolderCount(Guid siteId, string dirName, string leafName);
        IDataReader GetFolderCountById(Guid siteId, Guid parentId, Guid docId);
        /// <summary>
        /// The path forms of the table, the reader and the ordinal-row table all run the GetItems
        /// command. They differ only in how the rows come back: filled, streamed, or with ordinal
        /// rows.
        /// </summary>
        DataTable GetItems(string columns, Guid siteId, string fullDirName);
        DataTable GetItems(string columns, Guid siteId, Guid parentId, Guid listId); // key: GetItemsByParentId
        IDataReader GetItemsAsReader(string columns, Guid siteId, string fullDirName); // key: GetItems
        IDataReader GetItemsAsReader(string columns, Guid siteId, Guid parentId, Guid listId); // key: GetItemsByParentId
        DataTable GetItemsWithOrdinalRows(string columns, Guid siteId, string fullDirName); // key: GetItems
        DataTable GetItemsWithOrdinalRows(string columns, Guid siteId, Guid parentId, Guid listId); // key: GetItemsByParentIdWithOrdinalRows
        /// <summary>
        /// Looks up one item by its numeric id within listId, not by document Guid.
        /// </summary>
        IDataReader GetItemById(string columns, Guid listId, int id); // key: GetItemsById
        IDataReader GetAllDocsForItems(Guid siteId, string dirName);
        IDataReader GetAllDocsForItems(Guid siteId, Guid parentId); // key: GetFolderById
        IDataReader GetItemsByFolderPath(string dirName, string leafName);
        /// <summary>
        /// The key note sends this to the item provider's user-info command. The result reports
        /// whether a user row was found for userId.
        /// </summary>
        bool TryGetUserInformation(Guid siteId, int userId, out SharePointUserInformation userInformation); // key: ISharePointItemDataProvider_GetUserInfo
        IDataReader GetPlatformVersion(Guid siteId); // key: ISharePointSiteDataProvider_GetPlatformVersion
        List<string> GetUserCBANames(Guid siteId, List<string> userInfoServerFilters); // key: ISharePointSiteDataProvider_GetAllUserInfo
        ISharePointItemDataProvider GetSharePointItemDataProvider();
        ISharePointCopyDataProvider GetSharePointCopyDataProvider();
        ISharePointPasteDataProvider GetSharePointPasteDataProvider();
    }
    /// <summary>One item: fields, attachments, links, revisions, content streams and remote blobs.</summary>
    public interface ISharePointItemDataProvider
    {
        IDataReader GetFields(Guid webId, Guid listId);
        IDataReader GetAttachments(Guid siteId, string attachmentUrl);
        /// <summary>
        /// Links are addressed by both ids and path, so callers must pass a matching pair.
        /// </summary>
        IDataReader GetLinks(Guid siteId, Guid parentId, Guid docId, string dirName, string leafName);
        IDataReader GetAllDocsForItem(Guid siteId, string dirName, string leafName);
        IDataReader GetAllDocsForItem(Guid siteId, Guid parentId, Guid docId); // key: GetAllDocsForItemById
        IDataReader GetEventReceivers(Guid siteId, Guid webId, Guid docId);
        int GetRevisionCount(Guid siteId, Guid listId, int id);
        int GetRevisionCount2(Guid siteId, Guid listId, int id);
        /// <summary>
        /// When hasOrdinalRows is set, the table is returned with ordinal rows, like the folder
        /// provider's GetItemsWithOrdinalRows.
        /// </summary>
        DataTable GetRevisions(string columns, Guid siteId, Guid listId, int id, bool hasOrdinalRows);
        DataTable GetRevisions2(string columns, Guid siteId, Guid listId, int id, bool hasOrdinalRows);
        IDataReader GetStream(Guid siteId, Guid parentId, Guid docId, byte level);
        IDataReader GetVersionStream(Guid siteId, Guid docId, int version);
        IDataReader GetVersionInformation(Guid siteId, Guid parentId, Guid docId, int version); // key: GetAllDocsVersionInfo
        IDataReader GetAllCurrentAndNonCurrentDocsForItem(Guid siteId, Guid parentId, Guid docId); // key: GetAllCurrentAndNonCurrentDocsForItemById
        IDataReader GetAllDocsToStreams(Guid siteId, Guid docId, int histVersion, byte level, int partition);
        IDataReader GetVersionStreams(Guid siteId, Guid docId, int partition);
        /// <summary>
        /// These read the remote blob store tables. The class's RBSProvider calls GetBlobStoresRow
        /// with -1 and treats each returned row as one store.
        /// </summary>
        IDataReader GetBlobInfo(long storeBlobId, int blobStoreId);
        IDataReader GetBlobPoolInfo(short storePoolId, int blobStoreId);
        IDataReader GetBlobStoresRow(short blobStoreId);
        /// <summary>
        /// tableName is put into the command text, not bound as a parameter. The class's TableName
        /// helper brackets a "schema.table" name for such slots.
        /// </summary>
        IDataReader GetBlobStream(string tableName, int tableNumber, string schemaSuffix, byte[] storeBlobId);
        IRBSProviderList RBSProvider { get; }
        bool TryGetUserInformation(Guid siteId, int userId, out SharePointUserInformation userInformation); // key: GetUserInfo
        List<string> GetUserCBANames(Guid siteId, List<string> userInfoServerFilters); // key: ISharePointSiteDataProvider_GetAllUserInfo
        IDataReader GetPlatformVersion(Guid siteId); // key: ISharePointSiteDataProvider_GetPlatformVersion
        ISharePointCopyDataProvider GetSharePointCopyDataProvider();
    }
    /// <summary>Reads the source content database for a copy (members the copy managers call).</summary>
    public interface ISharePointCopyDataProvider
    {
        // read by the object model (items, folders, sites) as well as by the copy managers
        DataTable GetAllUserDataJunctions(Guid siteId, bool isCurrentVersion, int uiVersion, string dirName, string leafName, Guid fieldId);
        /// <summary>
        /// This is the id form of the junction read above, with its own key. The isCurrentVersion
        /// and uiVersion filters are the same in both.
        /// </summary>
        DataTable GetAllUserDataJunctions(Guid siteId, bool isCurrentVersion, int uiVersion, Guid docId, Guid parentId, Guid fieldId); // key: GetAllUserDataJunctionsByDocId
        /// <summary>
        /// This runs the GetAllDocsForList command, so it returns every document row under dirName,
        /// not only one item's attachments.
        /// </summary>
        DataTable GetAllDocsForItemAttachment(Guid siteId, string dirName); // key: GetAllDocsForList
        DataTable GetAllDocsForItem(Guid siteId, Guid parentId, Guid docId); // key: GetAllDocsForItemById
        DataTable GetAllUserDataForFolder(string columns, Guid siteId, Guid listId, int id);
        DataTable GetAllUserDataForFolder2(string columns, Guid siteId, Guid listId, int id);
        DataTable GetAllUserDataForItem2(string columns, Guid siteId, Guid listId, int id);
        DataTable GetAllDocVersions(Guid siteId, Guid docId);
        bool TryGetUserInformation(Guid siteId, int userId, out SharePointUserInformation userInformation); // key: ISharePointItemDataProvider_GetUserInfo
        DataTable GetSitesForSite(Guid siteId);
        DataTable GetDocCommentsForItem(Guid siteId, Guid docId);
        DataTable GetContentTypesForSite(Guid siteId, int contentTypeClass, string fullDirName);
        DataTable GetContentTypeDefinitionsForSite(Guid siteId, int contentTypeClass); // key: GetAllContentTypeDefinitions
        DataTable GetAllListsForList(Guid siteId, Guid webId, Guid listId);
        DataTable GetAllDocsForItem(Guid siteId, string dirName, string leafName);
        DataTable GetAllDocsById(Guid siteId, Guid docId);
        DataTable GetAllDocsForList(Guid siteId, string dirName);
        DataTable GetAllDocsForSite(Guid webId, Guid siteId);
        DataTable GetAllUserDataForItem(string columns, Guid siteId, Guid listId, int itemId);
        DataTable GetAllUserDataForList(string columns, Guid siteId, Guid listId);
        DataTable GetAllUserInfo(Guid siteId);
        /// <summary>
        /// Fills a collection through an out parameter from the user-info command; GetAllUserInfo
        /// gives the same rows as a raw table.
        /// </summary>
        void GetAllUserInformation(Guid siteId, out System.Collections.Generic.ICollection<SharePointUserInformation> users); // key: GetAllUserInfo
        /// <summary>
        /// Runs the GetGroupsForSite command, so it sees the same rows as GetGroupsForSite.
        /// </summary>
        void GetAllGroupInformation(Guid siteId, out System.Collections.Generic.ICollection<SharePointGroupInformation> groups); // key: GetGroupsForSite
        bool TryGetUserInformationByLogin(Guid siteId, string login, out SharePointUserInformation user);
        DataTable GetContentTypeInformation(Guid siteId, int contentTypeClass, byte[] contentTypeId);
        DataTable GetContentTypesUsageForList(Guid siteId, Guid webId, Guid listId);
        DataTable GetFeaturesForSite(Guid siteId, Guid webId);
        DataTable GetGroupMembershipForSite(Guid siteId);
        DataTable GetGroupsForSite(Guid siteId);
        DataTable GetPermsForSite(Guid siteId);
        DataTable GetRoleAssignmentsForSite(Guid siteId);
        DataTable GetRolesForSite(Guid siteId, Guid webId);
        IDataReader GetMeetingWorkspaceList(Guid siteId, Guid webId);
        IDataReader GetMeetingInstancesForMeetingWorkspaceList(Guid siteId, Guid listId);
        DataTable GetNavNodesForSite(Guid siteId, Guid webId);
        /// <summary>
        /// Reuses the list provider's root-folder command, so the copy reads the same root folder
        /// row as the list level.
        /// </summary>
        IDataReader GetRootFolder(Guid siteId, Guid rootFolderId); // key: ISharePointListDataProvider_GetRootFolder
        DataTable GetRootLevelSite(Guid siteId);
        ISharePointItemDataProvider GetSharePointItemDataProvider();
        DataTable GetWebPartsByWebPartId(Guid siteId, Guid webPartId);
        DataTable GetWebPartsForItem(Guid siteId, Guid docId);
        /// <summary>
        /// v2010OrLater is the caller's flag; the overload without it decides on its own terms.
        /// </summary>
        DataTable GetWebPartsForItem(Guid siteId, bool v2010OrLater, Guid docId);
        DataTable GetWebPartsForList(Guid siteId, Guid listId);
        DataTable GetWebsForSite(Guid siteId, Guid webId);
        DataTable GetWebsPlusForSite(Guid siteId, Guid webId);
        /// <summary>
        /// Unlike the other members, this one takes the web and list ids as byte arrays.
        /// </summary>
        DataTable GetWorkflowAssociationForList(Guid siteId, byte[] webId, byte[] listId);
    }
    /// <summary>Reads a target content database (members the copy code calls).</summary>
    public interface ISharePointPasteDataProvider
    {
        /// <summary>
        /// These are the only target reads the copy code needs: content types, item lookup by path,
        /// and clearing cached state.
        /// </summary>
        DataTable GetContentTypes(Guid siteId, Guid webId, Guid listId);
        DataTable GetContentTypeInformation(Guid siteId, int contentTypeClass, byte[] contentTypeId);
        IDataReader GetItemsByDirNameLeafName(string dirName, string leafName);
        /// <summary>
        /// In the content database class this forgets the cached blob store list, so the next
        /// RBSProvider read queries the database again.
        /// </summary>
        void ClearCaches();
    }
}
