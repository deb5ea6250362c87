/*
 * Builds the manifest entries for exporting one folder in the v2019 deployment format. The
 * constructor records the folder in the base builder's collections, marks it as an export object
 * and registers it as a root object. It also registers a list-item root object when the target
 * allows the content type. CreateManifest later turns the state held by the base class (folders,
 * item versions, version fields, attachments, roles, role assignments and content type) into
 * generic manifest objects, each passed through the shared cache. Once any manifest objects exist,
 * later calls return at once.
 */
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
using System;
using System.Collections.Generic;
using System.Xml;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019 
{
    /// <summary>
    /// The base class receives DeploymentObjectType.Folder and ListItemDocType.Folder, so its
    /// shared item state describes a folder rather than a file.
    /// </summary>
    internal class ExportFolderPackageBuilder : ExportItemBase, IExportFolderPackageBuilder
    {
        /// <summary>
        /// Set once in the constructor from contentTypeAllowedInTarget. It decides both whether a
        /// list-item root object is registered and whether CreateManifest emits an SPListItem
        /// object, which keeps the two in step.
        /// </summary>
        private bool contentTypeAllowed = false;

        #region Constructors
        //**********************************************************

        /// <summary>
        /// Create an instance of ExportFolderPackageBuilder.
        /// </summary>
        internal ExportFolderPackageBuilder(
            Service.Types.TargetInformation targetInformation,
            string temporaryFolder,
            String siteUrl,
            String parentWebUrl,
            Guid folderId,
            Guid parentWebId,
            Guid parentListId,
            Guid parentFolderId,
            String dirName,
            String name,
            String webRelativePath,
            int listItemIntId,
            byte[] contentTypeId,
            Int32? authorId,
            Int32? modifiedById,
            String properties,
            String version,
            System.Xml.XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks, 
            DateTime timeCreated, 
            DateTime timeLastModified, 
            ModerationStatusType moderationStatus,
            IManifestObjectCache cache,
            bool contentTypeAllowedInTarget)
            : base(targetInformation,
                temporaryFolder,
                siteUrl, 
                parentWebUrl, 
                parentWebId, 
                parentListId, 
                parentFolderId, 
                dirName, 
                name, 
                webRelativePath, 
                listItemIntId, 
                folderId, 
                contentTypeId, 
                version,
                parentListFieldsXml, 
                fieldValueMap, 
                targetLinks, 
                authorId, 
                modifiedById, 
                timeCreated, 
                timeLastModified, 
                DeploymentObjectType.Folder,ListItemDocType.Folder,
                moderationStatus, 
                cache)
        {
            const String METHOD_NAME = "v2019.ExportFolderPackageBuilder.CTOR";

            Logger.MethodStart(METHOD_NAME);

            try
            {
                // Fills the base folder collection that CreateManifest reads back. It passes the
                // field this.parentWebUrl rather than the constructor argument of the same name,
                // and string.Empty for the parameter between timeLastModified and listItemIntId.
                AddFolder(folderId, webRelativePath, name, parentFolderId, properties, authorId, modifiedById, timeCreated, timeLastModified, string.Empty, listItemIntId, parentWebId, this.parentWebUrl, parentListId);
                AddExportObject(DeploymentObjectType.Folder, folderId);

                contentTypeAllowed = contentTypeAllowedInTarget;
                // When the content type is allowed, the list item (itemId from the base) becomes a
                // second root object under its list. Both root objects use the same URL, joined
                // from parentWebUrl, webRelativePath and name.
                if (contentTypeAllowed)
                {
                    AddRootObject(DeploymentObjectType.ListItem, itemId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name), parentListId, parentWebUrl);
                }
                // The folder is registered as a root object whatever the flag, parented by
                // parentFolderId.
                AddRootObject(DeploymentObjectType.Folder, folderId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name), parentFolderId, parentWebUrl);
            }
            finally
            {
                // Runs even when a step above throws, so every MethodStart gets its MethodEnd.
                Logger.MethodEnd(METHOD_NAME);
            }
        }
        #endregion

        //##########################################################
		
        #region Public Methods
        //**********************************************************

        public override void CreateManifest()
        {
            // Adds objects in this order: content type, folder, list item, roles, role
            // assignments. The list item's Items are assembled before any object refers to the
            // list item.
            const String METHOD_NAME = "v2019.ExportFolderPackageBuilder.CreateManifest";

            Logger.MethodStart(METHOD_NAME);

            try
            {
                // Makes repeated calls harmless: a second call finds the objects added by the
                // first call and leaves the manifest as it is.
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                SPFolder folder = null;
                // Keeps the last folder enumerated. The constructor adds exactly one folder, so
                // this picks that folder.
                foreach (SPFolder spFolder in folders.Values)
                {
                    folder = spFolder;
                }

                // The content type is written only when the base has filled in its ID. Each call
                // gives it a new GUID, parents it to the content type's list, and uses
                // listItem.DirName as its URL.
                if (!string.IsNullOrEmpty(contentType.ID))
                {
                    SPGenericObject contentTypeGenericObj = null;
                    //add Content Type object
                    contentTypeGenericObj = new SPGenericObject();
                    contentTypeGenericObj.Id = Guid.NewGuid().ToString();
                    contentTypeGenericObj.ObjectType = SPObjectType.SPContentType;
                    contentTypeGenericObj.ObjectTypeSpecified = true;
                    contentTypeGenericObj.ParentId = contentType.ListId;
                    contentTypeGenericObj.ParentWebId = contentType.ParentWebId;
                    contentTypeGenericObj.ParentWebUrl = parentWebUrl;
                    contentTypeGenericObj.Url = listItem.DirName;
                    contentTypeGenericObj.Item = contentType;
                    // What goes into manifestObjects is the object returned by cache.AddItem, not
                    // the local instance.
                    this.manifestObjects.Add(cache.AddItem(contentTypeGenericObj));
                }
                
                //A SPListItemVersionCollection contains a hierarchy of SPListItem objects.
                //Each SPListItem object contains the state of the list item and SPField objects
                //at each version of the list item.
                List<Object> items = new List<object>();
                // Version history is written only when there are at least two versions. A single
                // version is covered by the current field collection added further down.
                if (itemVersions.Count > 1)
                {
                    List<SPListItem> versions = new List<SPListItem>(itemVersions.Values);
                    // CompareItemVersion sets the order in which the versions appear in the
                    // SPListItemVersionCollection.
                    versions.Sort(CompareItemVersion);
                    foreach (SPListItem itemVersion in versions)
                    {
                        List<object> versionItems = new List<object>();
                        // A version with no recorded fields ends up with an empty Items array, not
                        // null.
                        if(itemVersionFields.ContainsKey(itemVersion.Version))
                        {
                            SPFieldCollection fields = new SPFieldCollection();
                            fields.Field = itemVersionFields[itemVersion.Version].ToArray();
                            versionItems.Add(fields);
                        }
                        itemVersion.Items = versionItems.ToArray();
                    }

                    SPListItemVersionCollection itemversions = new SPListItemVersionCollection();
                    itemversions.ListItem = versions.ToArray();
                    items.Add(itemversions);
                }
                
                if (attachments.Count > 0)
                {
                    SPAttachmentCollection attachmentCollection = new SPAttachmentCollection();
                    // The array is sized from attachments.Count before the dictionary values are
                    // copied into it, so the two must match at this point.
                    SPAttachment[] attachmentArray = new SPAttachment[attachments.Count];
                    this.attachments.Values.CopyTo(attachmentArray,0);
                    attachmentCollection.Attachment = attachmentArray;
                    items.Add(attachmentCollection);
                }

                SPFieldCollection fieldCollection = new SPFieldCollection();
                // Reads the current version's fields from itemVersionFields, keyed by
                // listItem.Version. An entry for that version must exist before CreateManifest
                // runs.
                fieldCollection.Field = itemVersionFields[listItem.Version].ToArray();
                items.Add(fieldCollection);

                if (items.Count > 0)
                {
                    this.listItem.Items = items.ToArray();
                }
                else
                {
                    this.listItem.Items = null;
                }

                // This object is the folder, not a file. It reuses the folder's own Id and
                // ParentFolderId, and its URL joins parentWebUrl with listItem.FileUrl.
                SPGenericObject fileGenericObj = new SPGenericObject();
                fileGenericObj.Id = folder.Id;
                fileGenericObj.ObjectType = SPObjectType.SPFolder;
                fileGenericObj.ObjectTypeSpecified = true;
                fileGenericObj.ParentId = folder.ParentFolderId;
                fileGenericObj.ParentWebId = folder.ParentWebId;
                fileGenericObj.ParentWebUrl = parentWebUrl;
                fileGenericObj.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                fileGenericObj.Item = folder;
                this.manifestObjects.Add(cache.AddItem(fileGenericObj));

                // Matches the constructor's conditional root object, so an SPListItem appears here
                // only when it was registered as a root object.
                if (contentTypeAllowed)
                {
                    SPGenericObject listItemGenericObj = new SPGenericObject();
                    listItemGenericObj.Id = listItem.Id;
                    listItemGenericObj.ObjectType = SPObjectType.SPListItem;
                    listItemGenericObj.ObjectTypeSpecified = true;
                    listItemGenericObj.ParentId = listItem.ParentListId;
                    listItemGenericObj.ParentWebId = listItem.ParentWebId;
                    listItemGenericObj.ParentWebUrl = parentWebUrl;
                    listItemGenericObj.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                    listItemGenericObj.Item = listItem;
                    this.manifestObjects.Add(cache.AddItem(listItemGenericObj));
                }

                // The roles object is parented to the web (ParentId equals ParentWebId), not to
                // the list or folder, and each call gives it a new GUID. When there are no roles,
                // no object is written.
                if (this.roles.Count > 0)
                {
                    SPGenericObject roleGenericObj = new SPGenericObject();
                    roleGenericObj.Id = System.Guid.NewGuid().ToString();
                    roleGenericObj.ObjectType = SPObjectType.DeploymentRoles;
                    roleGenericObj.ObjectTypeSpecified = true;
                    roleGenericObj.ParentId = this.listItem.ParentWebId;
                    roleGenericObj.ParentWebId = this.listItem.ParentWebId;
                    roleGenericObj.ParentWebUrl = this.parentWebUrl;

                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = this.roles.ToArray();
                    roleGenericObj.Item = deploymentRoles;
                    this.manifestObjects.Add(cache.AddItem(roleGenericObj));
                }

                // Follows the same rule as roles: the object is web-parented, gets a fresh GUID,
                // and is skipped when there are no assignments.
                if (this.roleAssignments.Count > 0)
                {
                    SPGenericObject roleAssignmentGenericObj = new SPGenericObject();
                    roleAssignmentGenericObj.Id = System.Guid.NewGuid().ToString();
                    roleAssignmentGenericObj.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    roleAssignmentGenericObj.ObjectTypeSpecified = true;
                    roleAssignmentGenericObj.ParentId = this.listItem.ParentWebId;
                    roleAssignmentGenericObj.ParentWebId = this.listItem.ParentWebId;
                    roleAssignmentGenericObj.ParentWebUrl = this.parentWebUrl;

                    DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
                    deploymentRoleAssignments.RoleAssignment = this.roleAssignments.ToArray();
                    roleAssignmentGenericObj.Item = deploymentRoleAssignments;
                    this.manifestObjects.Add(cache.AddItem(roleAssignmentGenericObj));
                }
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME);
            }
        }
        #endregion
     }
}
