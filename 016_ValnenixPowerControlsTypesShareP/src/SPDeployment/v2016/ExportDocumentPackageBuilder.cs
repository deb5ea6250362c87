// Port of v2013.ExportDocumentPackageBuilder to the v2016 target, whose ExportItemBase is the v2013 one.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>
    /// Collects the manifest objects for a single document. The constructor registers the file, its
    /// links, its export and root objects and its first version. AddFileVersion and AddWebPart then
    /// add later versions and their web parts. CreateManifest turns everything gathered into
    /// manifest entries exactly once.
    /// </summary>
    internal class ExportDocumentPackageBuilder : ExportItemBase, IExportDocumentPackageBuilder
    {
        #region Private fields

        /// <summary>
        /// Holds one manifest SPFile per version string. Dictionary.Add throws on a repeated key,
        /// so each version, including the constructor's initial one, can be recorded only once.
        /// </summary>
        protected Dictionary<string, v2013.Manifest.SPFile> fileVersions= new Dictionary<string, v2013.Manifest.SPFile>();

        /// <summary>
        /// Filled by AddLink. CreateManifest attaches these links both to the file and, as a
        /// collection, to the list item.
        /// </summary>
        private List<v2013.Manifest.SPLink> fileLinks = new List<v2013.Manifest.SPLink>();

        /// <summary>
        /// Set once by the constructor from CreateFile and exposed through InitialFilePath.
        /// </summary>
        private string initialFilePath=string.Empty;

        #endregion

        #region Constructor

        internal ExportDocumentPackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder,
            string siteUrl, string parentWebUrl, Guid docId, Guid parentWebId, Guid parentListId, Guid parentFolderId, string dirName, string fileName, string webRelativePath, int intId, Byte[] contentTypeId, string checkinComment,
            int? authorId, int? modifiedById, string properties, string version, bool ghosted, string setupPath, byte setupPathVersion, int ? setupPathUserId, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks, DateTime timeCreated, DateTime timeLastModified, ModerationStatusType moderationStatus, IManifestObjectCache cache) :
            base(targetInformation, temporaryFolder, siteUrl, parentWebUrl, parentWebId, parentListId, parentFolderId,
                dirName, fileName, webRelativePath, intId, docId, contentTypeId, version, parentListFieldsXml, fieldValueMap,
                targetLinks, authorId, modifiedById, timeCreated, timeLastModified,
                DeploymentObjectType.File, ListItemDocType.File, moderationStatus, cache)
        {
            const string methodname = "v2013.ExportDocumentPackageBuilder.CTOR";
            Logger.MethodStart(methodname);

            try
            {
                // This object becomes the only entry in files. The other methods locate "the" file
                // by taking the last value in files, so adding a second entry would change which
                // file they use.
                v2013.Manifest.SPFile file = new v2013.Manifest.SPFile();
                files.Add(docId, file);

                file.Id = docId.ToString();
                file.Name = fileName;
                file.Url = SharePointStaticFunctions.CombineSharePointPaths (webRelativePath, fileName);
                file.CheckinComment = checkinComment;
                // These values are read from this.listItem, which is already available because the
                // base constructor runs before this body. They are therefore not taken directly
                // from the parameters.
                file.ListId = this.listItem.ParentListId;
                file.ParentId = this.listItem.ParentFolderId; // ParentFolderId = Parent Folder or WebId
                file.ListItemIntId = this.listItem.IntId;
                file.ListItemIntIdSpecified = true;
                file.Version = this.listItem.Version;
                file.TimeCreated = this.listItem.TimeCreated;
                file.TimeLastModified = this.listItem.TimeLastModified;
                file.TimeCreatedSpecified = file.TimeLastModifiedSpecified = true;
                file.ParentWebId = this.listItem.ParentWebId;
                file.ParentWebUrl = this.parentWebUrl;

                // CreateFile must run before AddFileVersion, because the initial version entry
                // stores the file name of this path as its FileValue.
                this.initialFilePath = CreateFile();

                // AddLink appends one link per target link on every call. Calling it again
                // elsewhere would duplicate the links.
                AddLink();

                AddExportObject(DeploymentObjectType.File, docId);

                // The root object is the list item, not the file. Its URL joins the parent web
                // URL, the web-relative path and the file name.
                AddRootObject(DeploymentObjectType.ListItem, this.itemId, SharePointStaticFunctions.CombineSharePointPaths
                    (parentWebUrl, webRelativePath, fileName),
                    parentListId, this.parentWebUrl);

                // This records the initial version under listItem.Version, with author and editor
                // passed as strings. This private overload adds only the file version, not an item
                // version.
                AddFileVersion(this.initialFilePath, file.Version, file.TimeCreated, file.TimeLastModified,
                    this.listItem.Author, this.listItem.ModifiedBy, checkinComment, properties, ghosted, setupPath, setupPathVersion, setupPathUserId);
            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        #endregion

        #region Create manifest

        /// <summary>
        /// Builds the manifest only once. If manifestObjects already holds entries, the method
        /// returns immediately, so versions or web parts added after the first call are never
        /// included.
        /// </summary>
        public override void CreateManifest()
        {
            const string methodname = "v2013.ExportDocumentPackageBuilder.CreateManifest";
            Logger.MethodStart(methodname);

            try
            {
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                // Takes the last value in files, which is the file registered in the constructor.
                v2013.Manifest.SPFile spFile = null;
                foreach (v2013.Manifest.SPFile file in files.Values)
                {
                    spFile = file;
                }

                List<object> items = new List<object>();

                // With more than one item version, every version is written inside a version
                // collection, each with its own field collection. A version that has no recorded
                // fields gets an empty Items array.
                if (itemVersions.Count > 1)
                {
                    List<SPListItem> versions = new List<SPListItem>(itemVersions.Values);
                    // Sorting with CompareItemVersion makes the output order independent of the
                    // order in which versions were recorded.
                    versions.Sort(ExportItemBase.CompareItemVersion);

                    foreach (SPListItem spListItem in versions)
                    {
                        List<object> m = new List<object>();

                        if (itemVersionFields.ContainsKey(spListItem.Version))
                        {
                            v2013.Manifest.SPFieldCollection spListItemFields = new v2013.Manifest.SPFieldCollection();
                            spListItemFields.Field = itemVersionFields[spListItem.Version].ToArray();
                            m.Add(spListItemFields);
                        }

                        spListItem.Items = m.ToArray();
                    }

                    SPListItemVersionCollection spListItemVersionCollection = new SPListItemVersionCollection();
                    spListItemVersionCollection.ListItem = versions.ToArray();
                    items.Add(spListItemVersionCollection);
                }
                else
                {
                    // With a single version, the fields of listItem.Version are written directly.
                    // The indexer throws KeyNotFoundException if no fields were recorded for that
                    // version.
                    v2013.Manifest.SPFieldCollection spListItemFields = new v2013.Manifest.SPFieldCollection();
                    spListItemFields.Field = itemVersionFields[listItem.Version].ToArray();
                    items.Add(spListItemFields);
                }

                if (fileLinks.Count > 0)
                {
                    // The same array is assigned to the file's Links and to the link collection
                    // placed on the list item.
                    spFile.Links = fileLinks.ToArray();

                    v2013.Manifest.SPLinkCollection linkCollection = new v2013.Manifest.SPLinkCollection();
                    linkCollection.Link = spFile.Links;
                    items.Add(linkCollection);
                }

                if (items.Count > 0)
                {
                    listItem.Items = items.ToArray();
                }
                else
                {
                    listItem.Items = null;
                }

                // With several file versions, all of them go into spFile.Versions. The web parts
                // of the version that the comparer sorts last are moved onto spFile itself and
                // cleared on that version entry, so they appear only once. For example, with
                // versions 1.0 and 2.0 where 2.0 sorts last, 2.0's web parts end up on spFile.
                if (fileVersions.Count > 1)
                {
                    List<v2013.Manifest.SPFile> fileVersionList = new List<v2013.Manifest.SPFile>(fileVersions.Values);
                    fileVersionList.Sort(ExportItemBase.CompareFileVersion);

                    v2013.Manifest.SPWebPart[] latestWebParts = fileVersionList[fileVersionList.Count - 1].WebParts;
                    fileVersionList[fileVersionList.Count - 1].WebParts = null;

                    spFile.Versions = fileVersionList.ToArray();
                    spFile.WebParts = latestWebParts;
                }
                else if (fileVersions.Count > 0)
                {
                    // With exactly one version, no Versions array is written. That version's
                    // content fields are copied onto spFile, and the loop stops after the first
                    // entry. Version, times and check-in comment are not copied because spFile
                    // already received them in the constructor.
                    foreach (v2013.Manifest.SPFile fileVersion in fileVersions.Values)
                    {
                        spFile.Properties = fileVersion.Properties;
                        spFile.FileValue = fileVersion.FileValue;
                        spFile.Author = fileVersion.Author;
                        spFile.ModifiedBy = fileVersion.ModifiedBy;
                        spFile.SetupPath = fileVersion.SetupPath;
                        spFile.SetupPathUser = fileVersion.SetupPathUser;
                        spFile.SetupPathVersion = fileVersion.SetupPathVersion;
                        spFile.IsGhosted = fileVersion.IsGhosted;
                        spFile.IsGhostedSpecified = fileVersion.IsGhostedSpecified;

                        // The null check keeps a missing web part list from overwriting the ones
                        // already on spFile.
                        if (fileVersion.WebParts != null)
                        {
                            spFile.WebParts = fileVersion.WebParts;
                        }
                        break;
                    }
                }

                SPGenericObject file1 = new SPGenericObject();
                file1.Id = spFile.Id;
                file1.ObjectType = SPObjectType.SPFile;
                file1.ObjectTypeSpecified = true;
                file1.ParentId = spFile.ParentId;
                file1.ParentWebId = spFile.ParentWebId;
                file1.ParentWebUrl = spFile.ParentWebUrl;
                // The URL joins the parent web URL with listItem.FileUrl. Whatever cache.AddItem
                // returns is what gets stored in manifestObjects.
                file1.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                file1.Item = spFile;

                this.manifestObjects.Add(this.cache.AddItem(file1));

                // The list item entry is parented to its list through ParentListId.
                Manifest.SPGenericObject listItemGenericObject = new Manifest.SPGenericObject();
                listItemGenericObject.Id = listItem.Id;
                listItemGenericObject.ObjectType = SPObjectType.SPListItem;
                listItemGenericObject.ObjectTypeSpecified = true;
                listItemGenericObject.ParentId = listItem.ParentListId;
                listItemGenericObject.ParentWebId = listItem.ParentWebId;
                listItemGenericObject.ParentWebUrl = parentWebUrl;
                listItemGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths (parentWebUrl, listItem.FileUrl);
                listItemGenericObject.Item = listItem;

                this.manifestObjects.Add(this.cache.AddItem(listItemGenericObject));

                // A content type entry is written only when the content type has a non-empty ID.
                // It gets a new GUID on every build, and its ID is copied onto the list item's
                // ContentTypeId.
                if (contentType.ID != null && contentType.ID.Length > 0)
                {
                    Manifest.SPGenericObject ctGenericObject = new Manifest.SPGenericObject();
                    ctGenericObject.Id = Guid.NewGuid().ToString();
                    ctGenericObject.ObjectType = SPObjectType.SPContentType;
                    ctGenericObject.ObjectTypeSpecified = true;
                    ctGenericObject.ParentId = contentType.ListId;
                    ctGenericObject.ParentWebId = contentType.ParentWebId;
                    ctGenericObject.ParentWebUrl = spFile.ParentWebUrl;
                    ctGenericObject.Url = listItem.DirName;
                    ctGenericObject.Item = contentType;
                    listItem.ContentTypeId = contentType.ID;

                    this.manifestObjects.Add(this.cache.AddItem(ctGenericObject));

                }

                // Roles and role assignments are each wrapped in their own entry with a fresh
                // GUID, and both are parented to the web. Entries end up in manifestObjects in
                // this order: file, list item, content type, roles, role assignments.
                if (this.roles.Count > 0)
                {
                    Manifest.SPGenericObject rolesGenericObject = new Manifest.SPGenericObject();
                    rolesGenericObject.Id = Guid.NewGuid().ToString();
                    rolesGenericObject.ObjectType = SPObjectType.DeploymentRoles;
                    rolesGenericObject.ObjectTypeSpecified = true;
                    rolesGenericObject.ParentId = this.listItem.ParentWebId;
                    rolesGenericObject.ParentWebId = this.listItem.ParentWebId;
                    rolesGenericObject.ParentWebUrl = parentWebUrl;

                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = this.roles.ToArray();
                    rolesGenericObject.Item = deploymentRoles;

                    this.manifestObjects.Add(this.cache.AddItem(rolesGenericObject));
                }

                if (this.roleAssignments.Count > 0)
                {
                    Manifest.SPGenericObject rolesGenericObject = new Manifest.SPGenericObject();
                    rolesGenericObject.Id = Guid.NewGuid().ToString();
                    rolesGenericObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    rolesGenericObject.ObjectTypeSpecified = true;
                    rolesGenericObject.ParentId = this.listItem.ParentWebId;
                    rolesGenericObject.ParentWebId = this.listItem.ParentWebId;
                    rolesGenericObject.ParentWebUrl = parentWebUrl;

                    DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
                    deploymentRoleAssignments.RoleAssignment = roleAssignments.ToArray();
                    rolesGenericObject.Item = deploymentRoleAssignments;

                    this.manifestObjects.Add(this.cache.AddItem(rolesGenericObject      ));
                }

            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        #endregion

        #region IExportDocumentPackageBuilder members

        public string InitialFilePath
        {
            // The constructor always sets this value, so it is never the initial empty string once
            // construction has finished.
            get { return this.initialFilePath; }
        }

        /// <summary>
        /// Creates one SPLink per TargetLinkInfo, each with IsDirty set to false. The target GUID
        /// is stored as a string and the URL is copied unchanged.
        /// </summary>
        public void AddLink()
        {
            const string methodname = "v2013.ExportDocumentPackageBuilder.AddLink";
            Logger.MethodStart(methodname);

            try
            {
                foreach (TargetLinkInfo targetLink in this.targetLinks)
                {
                    v2013.Manifest.SPLink link = new v2013.Manifest.SPLink();
                    link.IsDirty = false;
                    link.TargetId = targetLink.TargetId.ToString();
                    link.TargetUrl = targetLink.TargetURL;

                    this.fileLinks.Add(link);
                }
            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        /// <summary>
        /// This builder does not accept comments, so every call throws NotSupportedException.
        /// </summary>
        public void AddComment(DataTable comments)
        {
            throw new NotSupportedException();
        }

        public void AddWebPart(string itemUiVersionString, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder,
            string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties,
            Guid? solutionId, string assembly, string tpClass, string source, int? version, int level)
        {
            const string methodname = "v2013.ExportDocumentPackageBuilder.AddWebPart";
            Logger.MethodStart(methodname);

            try
            {
                // A web part for a version string that is not in fileVersions is silently dropped.
                // AddFileVersion for that version must therefore be called first.
                if (this.fileVersions.ContainsKey(itemUiVersionString))
                {
                    string tpListId = null;
                    // The list id is passed on as a string only when present, otherwise as null.
                    if (listId.HasValue)
                    {
                        tpListId = listId.ToString();
                    }

                    v2013.Manifest.SPWebPart webPart = ExportPackageBuilder.CreateWebPart(
                        webPartDisplayName, webPartId, webPartTypeId, webPartType,
                        userOrAuthorId, webPartFrameState, webPartWebPartOrder, webPartZoneId, flags,
                        baseViewId, webPartIdProperty, contentTypeId, tpView, tpListId, listRootFolderUrl, allUsersProperties,
                        perUserProperties, solutionId, assembly, tpClass, source, version, level);

                    // Arrays cannot grow, so the existing web parts are copied into a list, the
                    // new one is appended, and a fresh array replaces the old one.
                    List<v2013.Manifest.SPWebPart> webParts=new List<v2013.Manifest.SPWebPart>();

                    if (this.fileVersions[itemUiVersionString].WebParts!=null)
                    {
                        webParts.AddRange(this.fileVersions[itemUiVersionString].WebParts);
                    }
                    webParts.Add(webPart);

                    this.fileVersions[itemUiVersionString].WebParts = webParts.ToArray();
                }
            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        /// <summary>
        /// Adds one later version. It creates a new content file, records the file version and then
        /// the item version, and returns the file's path. A null author or editor id becomes an
        /// empty string, because Nullable.ToString returns an empty string when there is no value.
        /// </summary>
        public string AddFileVersion(string version, DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById, string checkinComment, string properties, bool ghosted,
            string setupPath, byte setupPathVersion, int? setupPathUserId, XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap, ModerationStatusType  moderationStatus)
        {
            const string methodname = "v2013.ExportDocumentPackageBuilder.AddFileVersion";
            Logger.MethodStart(methodname);

            try
            {
                string fullFilePath = CreateFile();

                AddFileVersion(fullFilePath, version, timeCreated, timeLastModified, authorId.ToString(), modifiedById.ToString(), checkinComment, properties, ghosted,
                    setupPath, setupPathVersion, setupPathUserId);
                // This runs after the file version is recorded. If that Add throws for a repeated
                // version, no item version is recorded either.
                AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified, authorId , modifiedById, moderationStatus);

                return fullFilePath;
            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Builds one version entry. Id, Name and ParentWebId are copied from the single registered
        /// file, and the per-version data comes from the arguments. The entry is then stored under
        /// its version string.
        /// </summary>
        private void AddFileVersion(string fullFilePath, string version, DateTime timeCreated, DateTime timeLastModified, string authorId, string modifiedById, string checkinComment, string properties, bool ghosted,
            string setupPath, byte setupPathVersion, int? setupPathUserId)
        {
            const string methodname = "v2013.ExportDocumentPackageBuilder.AddFileVersion";
            Logger.MethodStart(methodname);

            try
            {
                v2013.Manifest.SPFile spFile = null;
                foreach (v2013.Manifest.SPFile file in files.Values)
                {
                    spFile = file;
                }

                v2013.Manifest.SPFile fileObj = new v2013.Manifest.SPFile();
                fileObj.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, this.listItem.FileUrl);
                fileObj.ParentWebId = spFile.ParentWebId;
                fileObj.Name = spFile.Name;
                fileObj.Id = spFile.Id;
                fileObj.Version = version;
                fileObj.TimeCreated = timeCreated;
                fileObj.TimeLastModified = timeLastModified;
                fileObj.TimeCreatedSpecified = fileObj.TimeLastModifiedSpecified = true;
                // Only the file name is kept, not the folder. For example, a full path ending in
                // pkg\00000012.dat is stored as 00000012.dat.
                fileObj.FileValue = Path.GetFileName(fullFilePath);
                fileObj.Author = authorId;
                fileObj.ModifiedBy = modifiedById;
                fileObj.CheckinComment = checkinComment;
                // The raw properties string is converted to an array through the base
                // ParseMetaInfo.
                fileObj.Properties = this.ParseMetaInfo(properties).ToArray();
                fileObj.SetupPath = setupPath;
                // SetupPathUser stays null when no user id is given.
                if (setupPathUserId.HasValue)
                {
                    fileObj.SetupPathUser = setupPathUserId.Value.ToString();
                }
                fileObj.IsGhosted = ghosted;
                fileObj.IsGhostedSpecified = true;
                // The unchecked cast wraps bytes above 127 to negative values. For example, 200
                // becomes -56.
                fileObj.SetupPathVersion = (sbyte)setupPathVersion;

                fileVersions.Add(version, fileObj);
            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        #endregion
    }
}
