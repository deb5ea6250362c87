/*
 * Builds the deployment manifest for one exported document and its list item, in the v2019 package
 * layout. The constructor records the file entry in the inherited files map, creates the first
 * content file, copies the target links and registers the first file version. Callers may then add
 * further versions, web parts and comments, and finally call CreateManifest. File versions are
 * kept in fileVersions, keyed by version string, so a web part can only be attached to a version
 * that was added earlier. CreateManifest folds all of this state into the file and list item
 * records and registers them, plus any content type, roles and role assignments, through the
 * shared object cache.
 */
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    /// <summary>
    /// Collects per-version state across calls and turns it into manifest objects. The inherited
    /// files map holds the single SPFile that the constructor adds, and every later step reads that
    /// record back from the map.
    /// </summary>
    internal class ExportDocumentPackageBuilder : ExportItemBase, IExportDocumentPackageBuilder
    {
        /// <summary>
        /// File version records keyed by their version string. Dictionary.Add throws on a repeated
        /// version, and AddWebPart looks versions up by this same key.
        /// </summary>
        protected Dictionary<string, SPFile> fileVersions = new Dictionary<string, SPFile>();
        /// <summary>
        /// Link records built from targetLinks by AddLink. CreateManifest puts them on the file and
        /// also in a link collection on the list item.
        /// </summary>
        private List<SPLink> fileLinks = new List<SPLink>();
        /// <summary>
        /// Comment records collected by AddComment and emitted as one comment collection on the
        /// list item.
        /// </summary>
        private List<SPComment> comments = new List<SPComment>();
        /// <summary>
        /// Full path of the content file created in the constructor, exposed through
        /// InitialFilePath.
        /// </summary>
        private string initialFilePath = string.Empty;

        internal ExportDocumentPackageBuilder(
            Service.Types.TargetInformation targetInformation,
            string temporaryFolder, string siteUrl, string parentWebUrl,
            Guid docId, Guid parentWebId, Guid parentListId, Guid parentFolderId,
            string dirName, string fileName, string webRelativePath, int intId,
            byte[] contentTypeId, string checkinComment, int? authorId, int? modifiedById,
            string properties, string version, bool ghosted,
            string setupPath, byte setupPathVersion, int? setupPathUserId,
            XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks, DateTime timeCreated, DateTime timeLastModified, 
            ModerationStatusType moderationStatus, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, siteUrl, parentWebUrl,
                parentWebId, parentListId, parentFolderId, dirName, fileName, 
                webRelativePath, intId, docId, contentTypeId, version,
                parentListFieldsXml, fieldValueMap, targetLinks,
                authorId, modifiedById, timeCreated, timeLastModified, 
                DeploymentObjectType.File, ListItemDocType.File, moderationStatus, cache)
        {
            const string methodName = "v2019.ExportDocumentPackageBuilder.CTOR";
            // Each method logs its start, and logs its end in finally, so the end is logged even
            // when an exception escapes.
            Logger.MethodStart(methodName);

            try
            {
                // The file record goes into files under the document id first, because the private
                // AddFileVersion called below reads its id, name and web id from that map.
                SPFile fileManifest = new SPFile();
                files.Add(docId, fileManifest);

                fileManifest.Id = docId.ToString();
                fileManifest.Name = fileName;
                fileManifest.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, fileName);
                fileManifest.CheckinComment = checkinComment;
                // List, folder, item number, version and times come from the inherited listItem
                // rather than from the arguments, so the file and its item agree.
                fileManifest.ListId = listItem.ParentListId;
                fileManifest.ParentId = listItem.ParentFolderId;
                fileManifest.ListItemIntId = listItem.IntId;
                // The Specified flags tell the XML serializer to emit the matching value-type
                // fields; without them, those fields are left out.
                fileManifest.ListItemIntIdSpecified = true;
                fileManifest.Version = listItem.Version;
                fileManifest.TimeCreated = listItem.TimeCreated;
                fileManifest.TimeLastModified = listItem.TimeLastModified;
                fileManifest.TimeCreatedSpecified = fileManifest.TimeLastModifiedSpecified = true;
                fileManifest.ParentWebId = listItem.ParentWebId;
                fileManifest.ParentWebUrl = this.parentWebUrl;
                // CreateFile returns the full path of a new content file. That path becomes the
                // first version's content and is later handed out through InitialFilePath.
                initialFilePath = CreateFile();
                // Target links are copied here; calling AddLink again would append duplicates to
                // fileLinks.
                AddLink();
                
                //follwing should be called once.this is to copy the file at initial/default/given specific url.
                AddExportObject(DeploymentObjectType.File, docId);

                // The list item is the root object, addressed by the web url, the web-relative
                // path and the file name joined together.
                AddRootObject(DeploymentObjectType.ListItem, itemId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, fileName), parentListId, parentWebUrl);
                // Registers the starting version under listItem.Version, so a later AddFileVersion
                // with the same version string throws on the duplicate key.
                AddFileVersion(initialFilePath, fileManifest.Version, fileManifest.TimeCreated, fileManifest.TimeLastModified,
                    listItem.Author, listItem.ModifiedBy, checkinComment, properties, ghosted, setupPath, setupPathVersion, setupPathUserId);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Turns the gathered state into manifest objects in a fixed order: file, list item, then
        /// the optional content type, roles and role assignments. It does its work at most once per
        /// builder, because a second call sees a non-empty manifestObjects and returns at once.
        /// </summary>
        public override void CreateManifest()
        {
            const string methodName = "v2019.ExportDocumentPackageBuilder.CreateManifest";
            Logger.MethodStart(methodName);

            try
            {
                List<object> items;
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                //single file should be present.
                SPFile afile = null;
                // The loop leaves the last value of files in afile; with the single entry added by
                // the constructor, that is the document's file record.
                foreach (SPFile file in files.Values)
                {
                    afile = file;
                }

                SPGenericObject genCurrent, genParent;
                items = new List<object>();

                // With several item versions, each version gets its own field collection and all
                // are wrapped in one version collection. With a single version, the current item's
                // fields go directly among its items.
                if (itemVersions.Count > 1)
                {
                    List<SPListItem> versionedListItems = new List<SPListItem>(itemVersions.Values);
                    // Versions are ordered by CompareItemVersion before they are written, because
                    // dictionary order is not a sort order.
                    versionedListItems.Sort(CompareItemVersion);
                    foreach (SPListItem item in versionedListItems)
                    {
                        List<object> itemObjects = new List<object>();

                        // A version with no recorded fields still gets an empty Items array rather
                        // than a field collection.
                        if (itemVersionFields.ContainsKey(item.Version))
                        {
                            SPFieldCollection fields = new SPFieldCollection();
                            fields.Field = itemVersionFields[item.Version].ToArray();
                            itemObjects.Add(fields);
                        }
                        item.Items = itemObjects.ToArray();
                    }

                    SPListItemVersionCollection versions = new SPListItemVersionCollection();
                    versions.ListItem = versionedListItems.ToArray();
                    items.Add(versions);
                }
                else
                {
                    SPFieldCollection fields = new SPFieldCollection();
                    // This lookup needs fields recorded for listItem.Version; otherwise the
                    // indexer throws KeyNotFoundException.
                    fields.Field = itemVersionFields[listItem.Version].ToArray();
                    items.Add(fields);
                }
                if (fileLinks.Count > 0)
                {
                    // The links are set on the file record, and the same array is also wrapped in
                    // a collection for the list item.
                    afile.Links = fileLinks.ToArray();
                    SPLinkCollection links = new SPLinkCollection();
                    links.Link = afile.Links;
                    items.Add(links);          
                }
                if (comments.Count > 0)
                {
                    SPCommentCollection commentCollection = new SPCommentCollection();
                    SPComment[] commentsArray = new SPComment[this.comments.Count];
                    // The comments are copied into a fresh array, so entries added to the list
                    // afterwards do not appear in what is written here.
                    this.comments.CopyTo(commentsArray, 0);
                    commentCollection.Comment = commentsArray;
                    items.Add(commentCollection);
                }

                if (items.Count > 0)
                {
                    listItem.Items = items.ToArray();
                }
                else
                {
                    listItem.Items = null;
                }
                // Several file versions become the file's Versions array. A single version is
                // flattened onto the file record itself, with no Versions entry.
                if (fileVersions.Count > 1)
                {
                    List<SPFile> versionedFiles = new List<SPFile>(fileVersions.Values);
                    versionedFiles.Sort(CompareFileVersion);

                    // The web parts of the last version in sorted order move from that version
                    // onto the file record, so they appear once, at file level. For example, with
                    // versions sorted as 1.0, 2.0, 3.0, the parts of 3.0 end up on afile and 3.0
                    // itself carries none.
                    SPWebPart[] webParts = versionedFiles[versionedFiles.Count - 1].WebParts;
                    versionedFiles[versionedFiles.Count - 1].WebParts = null;
                    afile.Versions = versionedFiles.ToArray();
                    afile.WebParts = webParts;
                }
                else if (fileVersions.Count > 0)
                {
                    // There is exactly one entry here; its fields are copied onto afile and the
                    // loop breaks. Web parts are copied only when present, so an absent array
                    // leaves afile.WebParts as it was.
                    foreach (SPFile version in fileVersions.Values)
                    {
                        afile.Properties = version.Properties;
                        afile.FileValue = version.FileValue;
                        afile.Author = version.Author;
                        afile.ModifiedBy = version.ModifiedBy;
                        afile.SetupPath = version.SetupPath;
                        afile.SetupPathUser = version.SetupPathUser;
                        afile.SetupPathVersion = version.SetupPathVersion;
                        afile.IsGhosted = version.IsGhosted;
                        afile.IsGhostedSpecified = version.IsGhostedSpecified;
                        if (version.WebParts != null)
                        {
                            afile.WebParts = version.WebParts;
                        }
                        break;
                    }
                }

                // The file is registered first. Each object goes through cache.AddItem, and the
                // returned value, not the local object, is kept in manifestObjects.
                genCurrent = new SPGenericObject();
                genCurrent.Id = afile.Id;
                genCurrent.ObjectType = SPObjectType.SPFile;
                genCurrent.ObjectTypeSpecified = true;
                genCurrent.ParentId = afile.ParentId;
                genCurrent.ParentWebId = afile.ParentWebId;
                genCurrent.ParentWebUrl = afile.ParentWebUrl;
                // The file and the list item share the same url: the web url joined with the
                // item's file url.
                genCurrent.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, listItem.FileUrl);
                genCurrent.Item = afile;
                manifestObjects.Add(cache.AddItem(genCurrent));

                genParent = new SPGenericObject();
                genParent.Id = listItem.Id;
                genParent.ObjectType = SPObjectType.SPListItem;
                genParent.ObjectTypeSpecified = true;
                genParent.ParentId = listItem.ParentListId;
                genParent.ParentWebId = listItem.ParentWebId;
                genParent.ParentWebUrl = this.parentWebUrl;
                genParent.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, listItem.FileUrl);
                genParent.Item = listItem;
                manifestObjects.Add(cache.AddItem(genParent));

                // A content type object is added only when the inherited content type has a
                // non-empty ID, and the list item is then pointed at that ID. Its object id is a
                // new Guid on each call.
                if (contentType.ID != null && contentType.ID.Length > 0)
                {
                    SPGenericObject genCt = new SPGenericObject();
                    genCt.Id = Guid.NewGuid().ToString();
                    genCt.ObjectType = SPObjectType.SPContentType;
                    genCt.ObjectTypeSpecified = true;
                    genCt.ParentId = contentType.ListId;
                    genCt.ParentWebId = contentType.ParentWebId;
                    genCt.ParentWebUrl = afile.ParentWebUrl;
                    genCt.Url = listItem.DirName;
                    genCt.Item = contentType;
                    listItem.ContentTypeId = contentType.ID;
                    manifestObjects.Add(cache.AddItem(genCt));
                }

                // Roles and role assignments, when any exist, are each wrapped in a single object
                // parented to the item's web, with a new Guid as its id.
                if (roles.Count > 0)
                {
                    // Provision all role objects in a single go.
                    SPGenericObject genRoles = new SPGenericObject();
                    genRoles.Id = Guid.NewGuid().ToString();
                    genRoles.ObjectType = SPObjectType.DeploymentRoles;
                    genRoles.ObjectTypeSpecified = true;
                    genRoles.ParentId = listItem.ParentWebId;
                    genRoles.ParentWebId = listItem.ParentWebId;
                    genRoles.ParentWebUrl = parentWebUrl;
                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = roles.ToArray();
                    genRoles.Item = deploymentRoles;
                    manifestObjects.Add(cache.AddItem(genRoles));
                }

                if (roleAssignments.Count > 0)
                {
                    // Provision all the assignments in a single go.
                    SPGenericObject groleAssignments = new SPGenericObject();
                    groleAssignments.Id = Guid.NewGuid().ToString();
                    groleAssignments.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    groleAssignments.ObjectTypeSpecified = true;
                    groleAssignments.ParentId = listItem.ParentWebId;
                    groleAssignments.ParentWebId = listItem.ParentWebId;
                    groleAssignments.ParentWebUrl = parentWebUrl;
                    DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
                    deploymentRoleAssignments.RoleAssignment = roleAssignments.ToArray();
                    groleAssignments.Item = deploymentRoleAssignments;
                    manifestObjects.Add(cache.AddItem(groleAssignments));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public string InitialFilePath
        {
            get { return initialFilePath; }
        }

        /// <summary>
        /// Appends one SPLink per target link, marked not dirty, taking the id and url from
        /// TargetLinkInfo. An empty targetLinks adds nothing.
        /// </summary>
        public void AddLink()
        {
            const string methodName = "v2019.ExportDocumentPackageBuilder.AddLink";
            Logger.MethodStart(methodName);

            try
            {
                foreach (TargetLinkInfo linkInfo in targetLinks)
                {
                    SPLink link = new SPLink();
                    link.IsDirty = false;
                    link.TargetId = linkInfo.TargetId.ToString();
                    link.TargetUrl = linkInfo.TargetURL;
                    fileLinks.Add(link);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Appends one SPComment per table row, reading the columns by name. A missing column makes
        /// the row indexer throw, and an empty table adds nothing. Every value-type field is marked
        /// Specified so that it is serialized.
        /// </summary>
        public void AddComment(DataTable comments)
        {
            foreach (DataRow row in comments.Rows)
            {
                SPComment comment = new SPComment();
                comment.Id = DbConvert.To<int>(row["Id"]);
                comment.IdSpecified = true;
                comment.Text = DbConvert.To<string>(row["Text"]);
                comment.ParentId = DbConvert.To<int>(row["ParentId"]);
                comment.ParentIdSpecified = true;
                comment.UserId = DbConvert.To<int>(row["UserId"]);
                comment.UserIdSpecified = true;
                comment.Created = DbConvert.To<DateTime>(row["Created"]);
                comment.CreatedSpecified = true;
                comment.UIVersion = DbConvert.To<int>(row["UIVersion"]);
                comment.UIVersionSpecified = true;
                comment.ModifiedBy = DbConvert.To<int>(row["ModifiedBy"]);
                comment.ModifiedBySpecified = true;
                comment.ModifiedDate = DbConvert.To<DateTime>(row["ModifiedDate"]);
                comment.ModifiedDateSpecified = true;
                comment.Location = DbConvert.To<string>(row["Location"]);
                this.comments.Add(comment);
            }
        }

        /// <summary>
        /// Attaches a web part to the file version whose version string equals itemUiVersionString.
        /// If no such version was added, the call does nothing.
        /// </summary>
        public void AddWebPart(
            string itemUiVersionString, string webPartDisplayName, Guid webPartId,
            Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId,
            byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId,
            int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId,
            string tpView, Guid? listId, string listRootFolderUrl,
            string allUsersProperties, string perUserProperties, Guid? solutionId,
            string assembly, string tpClass, string source, int? version, int level)
        {
            const string methodName = "v2019.ExportDocumentPackageBuilder.AddWebPart";
            Logger.MethodStart(methodName);

            try
            {
                if (fileVersions.ContainsKey(itemUiVersionString))
                {
                    string listIdString = null;
                    // A null listId becomes a null string, not an empty one.
                    if (listId != null) 
                    {
                        listIdString = listId.ToString();
                    }

                    SPWebPart webPart = ExportPackageBuilder.CreateWebPart(
                        webPartDisplayName, webPartId, webPartTypeId, webPartType,
                        userOrAuthorId, webPartFrameState, webPartWebPartOrder,
                        webPartZoneId, flags, baseViewId, webPartIdProperty, contentTypeId,
                        tpView, listIdString, listRootFolderUrl, allUsersProperties, perUserProperties,
                        solutionId, assembly, tpClass, source, version, level);

                    // The version's web part array is rebuilt with the new part at the end,
                    // keeping earlier parts in call order.
                    List<SPWebPart> webParts = new List<SPWebPart>();
                    if (fileVersions[itemUiVersionString].WebParts != null)
                    {
                        webParts.AddRange(fileVersions[itemUiVersionString].WebParts);
                    }
                    webParts.Add(webPart);
                    fileVersions[itemUiVersionString].WebParts = webParts.ToArray();
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a later version: it creates a new content file, records a file version for it and
        /// an item version under the same version string, and returns the content file's full path.
        /// </summary>
        public string AddFileVersion(string version, DateTime timeCreated, DateTime timeLastModified,
            int? authorId, int? modifiedById, string checkinComment, string properties,
            bool ghosted, string setupPath, byte setupPathVersion, int? setupPathUserId, 
            XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, ModerationStatusType moderationStatus)
        {
            const string methodName = "v2019.ExportDocumentPackageBuilder.AddFileVersion";
            Logger.MethodStart(methodName);

            try
            {
                string fullFilePath = CreateFile();

                // The nullable ids are turned into strings here; a null author or editor becomes
                // an empty string.
                AddFileVersion(fullFilePath, version, timeCreated, timeLastModified,
                    authorId.ToString(), modifiedById.ToString(), checkinComment, properties,
                    ghosted, setupPath, setupPathVersion, setupPathUserId);
                // The item version uses the same version string as the file version, so both can
                // be matched by that key.
                AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified,
                    authorId, modifiedById, moderationStatus);
                return fullFilePath;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Builds one version record that copies the id, name and web id from the single file
        /// record and adds this version's own content, times, people and properties. It then stores
        /// the record under its version string.
        /// </summary>
        private void AddFileVersion(string fullFilePath, string version, DateTime timeCreated, DateTime timeLastModified,
            string authorId, string modifiedById, string checkinComment,
            string properties, bool ghosted, string setupPath, byte setupPathVersion, int? setupPathUserId)
        {
            const string methodName = "v2019.ExportDocumentPackageBuilder.AddFileVersion";
            Logger.MethodStart(methodName);

            try
            {
                //single file should be present.
                SPFile fileObj = null;
                // The constructor adds the file record before the first call reaches this point,
                // so fileObj is set by this loop.
                foreach (SPFile file in files.Values)
                {
                    fileObj = file;
                }

                SPFile fileManifest = new SPFile();
                fileManifest.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                fileManifest.ParentWebId = fileObj.ParentWebId;
                fileManifest.Name = fileObj.Name;
                fileManifest.Id = fileObj.Id;
                fileManifest.Version = version;
                fileManifest.TimeCreated = timeCreated;
                fileManifest.TimeLastModified = timeLastModified;
                fileManifest.TimeCreatedSpecified = fileManifest.TimeLastModifiedSpecified = true;
                // Only the file name of the content path is kept; for example, C:\temp\pkg\a.dat
                // gives a.dat.
                fileManifest.FileValue = System.IO.Path.GetFileName(fullFilePath);
                fileManifest.Author = authorId;
                fileManifest.ModifiedBy = modifiedById;
                fileManifest.CheckinComment = checkinComment;
                // The properties come from ParseMetaInfo applied to the raw property string.
                fileManifest.Properties = ParseMetaInfo(properties).ToArray();
                fileManifest.SetupPath = setupPath;
                // SetupPathUser stays unset when no user id is given.
                if (setupPathUserId != null)
                {
                    fileManifest.SetupPathUser = setupPathUserId.Value.ToString();
                }
                fileManifest.IsGhosted = ghosted;
                fileManifest.IsGhostedSpecified = true;
                // The byte is reinterpreted as an sbyte, so 0 to 127 are kept and larger values
                // wrap; for example, 200 becomes -56.
                fileManifest.SetupPathVersion = (sbyte) setupPathVersion;
                // Dictionary.Add throws ArgumentException when the version string is already
                // present.
                fileVersions.Add(version, fileManifest);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

    }
}
