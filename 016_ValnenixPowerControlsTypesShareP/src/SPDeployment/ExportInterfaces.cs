/*
 * Declares the contracts through which export code fills a content-migration package before it is
 * compiled and sent. IExportPackageBuilder carries what every package needs: principals, roles,
 * requirements, content types, folders, files and lookup entries, plus compile, merge, transfer
 * and cleanup. The site, list and item contracts extend it, and the list and item branches split
 * again into list, document library, plain item, document and folder builders. Several contracts
 * declare their own AddWebPart or AddEventReceiver overloads whose parameters differ by scope, so
 * a caller must hold the specific interface to reach them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Xml;
using Service.Types;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    /// <summary>The disk cache of manifest objects shared by the builders of one copy run.</summary>
    internal interface IManifestObjectCache : IDisposable
    {
        /// <summary>
        /// Receives the backing file path and whether that file is removed on close; as an
        /// IDisposable, each cache must be disposed by whoever owns it.
        /// </summary>
        void InitializeCache(bool deleteFileOnClose, string filePath);
    }

    /// <summary>A content-migration package: users, groups, roles, files, lookups and its transfer.</summary>
    internal interface IExportPackageBuilder
    {
        void CompilePackage();
        string GetTemporaryFolder();
        /// <summary>
        /// The data provider and copy options come in on each call, and the outcome comes back as
        /// an ImportResult.
        /// </summary>
        ImportResult SendToContentTransferService(ISharePointWSDataProvider provider, CopyOptions copyOptions);
        /// <summary>
        /// Takes the base contract, so a builder from any branch of the hierarchy can be passed in
        /// as the other package.
        /// </summary>
        void MergePackage(IExportPackageBuilder otherBuilder);
        void Cleanup();
        /// <summary>
        /// The int id is the key UserAdded tests; AddMemberToGroup and the group owner ids also
        /// take principals as ints.
        /// </summary>
        void AddUser(string systemId, int id, string name, string login, string email, int flags, bool isDomainGroup, bool isDeleted, string mobilePhone);
        bool UserAdded(int id);
        /// <summary>
        /// ownerIsUser tells whether ownerId names a user or a group; UpdateGroupOwnerId takes the
        /// owner alone, keyed by the same group id.
        /// </summary>
        void AddOrUpdateGroup(int id, string title, string description, int ownerId, bool ownerIsUser, string requestToJoinLeaveEmail, int flags);
        void UpdateGroupOwnerId(int id, int ownerId);
        bool GroupAdded(int id);
        int GetGroupId(string name);
        int[] GetGroupIds();
        void AddMemberToGroup(int groupId, int userId);
        void AddRole(int roleId, string title, string description, long permMask, bool hidden, short roleType, int roleOrder);
        void AddRoleAssignment(long anonymousPermMask, string objectUrl, Guid roleDefinitionsWebId, string roleDefnWebUrl, Guid objectId, int objectType, Guid scopeId, int[] roleIds, int[] principalIds);
        void AddRequirement(Guid id, string name, string data, RequirementObjectType type);
        /// <summary>
        /// The content type id is a string here, while the item contracts take it as a byte array;
        /// the parent web and list are optional.
        /// </summary>
        void AddContentType(string contentTypeId, string contentTypeDefinition, Guid? parentWebId, Guid? parentListId, string dirName);
        /// <summary>
        /// Author, editor, list item id and containing library are nullable, so a folder may lack
        /// any of them; the folder, parent folder and web ids are not.
        /// </summary>
        void AddFolder(Guid id, string webRelativeUrl, string folderName, Guid parentFolderId, string properties, int? authorId, int? editorId, DateTime timeCreated, DateTime timeLastModified, string welcomePageUrl, int? listItemIntId, Guid parentWebId, string parentWebUrl, Guid? containingDocumentLibraryId);
        string AddFile(Guid id, string webRelativeUrl, string name, Guid parentId, Guid? listId, string version, bool ghosted, string setupPath, int? setupPathUserId, byte setupPathVersion, string properties, Guid parentWebId, string parentWebUrl, DateTime timeCreated, DateTime timeLastModified);
        void AddLookupItem(Guid id, string url, bool isIncluded, int? rowId, Guid? docId, string docLeafName);
        void AddLookupListMapToFile(Guid id, string url, bool isIncluded);
        /// <summary>
        /// Returns a read-only view of the lookup list ids, so callers cannot change the set
        /// through it.
        /// </summary>
        ReadOnlyCollection<Guid> GetLookupLists();
        string GetManifestObjectUrl(Guid id);
    }

    internal interface IExportSitePackageBuilder : IExportPackageBuilder
    {
        Guid RootFolderId { get; }
        /// <summary>
        /// filterPagesListId defaults to false, so a call that passes only the reader passes false.
        /// </summary>
        void AddProperties(IDataReader reader, bool filterPagesListId = false);
        void AddCustomResource(IDataReader reader);
        void AddRootFolder(Guid id, string properties, DateTime timeCreated, DateTime timeLastModified);
        void AddFeature(Guid id, Guid webId, string definitionName, string version, string properties, bool isUserSolutionFeature, int featureDefinitionScope);
        void AddFieldTemplate(Guid id, string description, string fieldSchemaXML, string groupName, string name, Guid parentWebId, string scope);
        void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int synchronization, int type, int sequenceNumber, string assembly, string className, string data, string filter, int credential, bool isSite, string url);
        /// <summary>
        /// The site-level web part is keyed by file id; the document contract keys it by UI version
        /// string instead, and the list contract adds a viewOrFormWebPart flag.
        /// </summary>
        void AddWebPart(Guid fileId, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties, Guid? solutionId, string assembly, string tpClass, string source, int? version, int level);
        void AddWebStructure(bool useSharedNavigation);
        /// <summary>
        /// Each element carries its parent, previous parent and own ids, plus a lastRow flag and
        /// meta key name/value pairs.
        /// </summary>
        void AddWebStructureElement(int parentID, int prevParentID, int id, DateTime parentTime, byte elementType, string name, string nameResource, string url, int numChildren, bool lastRow, Dictionary<string, string> metakeyNameValue);
        bool InheritsMasterUrl();
        bool InheritsCustomMasterUrl();
        void SetMasterUrl(string masterUrl);
        void SetCustomMasterUrl(string customMasterUrl);
    }

    internal interface IExportList : IExportPackageBuilder
    {
        Guid RootFolderId { get; }
        void AddFieldCollection(string allListsTpFields, bool filterPagesContentTypeField);
        void AddContentTypeCollection(string allListsContentTypes);
        void AddCustomResource(IDataReader reader);
        /// <summary>
        /// Unlike the site and item overloads, this one takes a nullable item id and a solution id.
        /// </summary>
        void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int? itemId, int synchronization, int type, int sequenceNumber, string assembly, string className, Guid? solutionId, string data, string filter, int credential, string url);
        void AddWebPart(Guid fileId, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? authorId, byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties, Guid? solutionId, string assembly, string tpClass, string source, int? version, int level, bool viewOrFormWebPart);
    }

    internal interface IExportListPackageBuilder : IExportList
    {
        void AddQuickLaunch(bool onQuickLaunch);
    }

    /// <summary>
    /// Adds no members, so a document library builder is used through IExportListPackageBuilder's
    /// members.
    /// </summary>
    internal interface IExportDocumentLibraryPackageBuilder : IExportListPackageBuilder
    {
    }

    internal interface IExportItemBase : IExportPackageBuilder
    {
        /// <summary>
        /// Versions are added by version string; AddField names its target version with the same
        /// kind of string.
        /// </summary>
        void AddItemVersion(string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById, ModerationStatusType moderationStatus);
        void AddField(string versionToAddFieldTo, string name, string fieldId, string value);
        string AddAttachment(string name, string url, int authorId, int modifiedId, string properties, DateTime timeCreated, DateTime timeModified);
        bool AddContentTypeFromListOfContentTypes(byte[] contentTypeId, string contentTypes);
        void SetItemContentTypeId(byte[] contentTypeId);
        void SetThreadIndex(byte[] threadIndex);
    }

    internal interface IExportItemPackageBuilder : IExportItemBase
    {
        void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int synchronization, int type, int sequenceNumber, string assembly, string className, string data, string filter, int credential, string url);
    }

    internal interface IExportDocumentPackageBuilder : IExportItemBase
    {
        string InitialFilePath { get; }
        /// <summary>
        /// Adds a version with both file data (ghosting, setup path, check-in comment) and field
        /// values, and returns a string.
        /// </summary>
        string AddFileVersion(string version, DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById, string checkinComment, string properties, bool ghosted, string setupPath, byte setupPathVersion, int? setupPathUserId, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, ModerationStatusType moderationStatus);
        void AddWebPart(string itemUiVersionString, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties, Guid? solutionId, string assembly, string tpClass, string source, int? version, int level);
        /// <summary>
        /// Comments arrive as a whole DataTable rather than one call per comment.
        /// </summary>
        void AddComment(DataTable comments);
    }

    internal interface IExportFolderPackageBuilder : IExportItemBase
    {
    }
}
