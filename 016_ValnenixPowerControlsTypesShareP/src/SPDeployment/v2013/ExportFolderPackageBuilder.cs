/*
 * Builds the manifest entries for one exported folder. The constructor records the folder, its
 * export object and its root objects. It adds a list item root object only when the target allows
 * the content type, and keeps that choice in contentTypeAllowed. CreateManifest runs after the
 * exporter has filled the base's versions, fields, attachments and roles. It wraps the optional
 * content type, the folder, the optional list item, and the roles into manifest objects through
 * the shared cache; later calls return at once.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
    /// <summary>
    /// Class which is used when exporting a folder. 
    /// The methods in this class is used only from the exporter.
    /// </summary>
    internal class ExportFolderPackageBuilder : ExportItemBase, IExportFolderPackageBuilder
    {
        #region Private fields

        /// <summary>
        /// Decides whether a list item root object and a list item manifest object are written next
        /// to the folder; set once in the constructor.
        /// </summary>
        private bool contentTypeAllowed;
        
        #endregion

        #region Constructor

        internal ExportFolderPackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, string siteUrl, string parentWebUrl, 
            Guid folderId, Guid parentWebId, Guid parentListId, Guid parentFolderId, string dirName, string name, string webRelativePath, int listItemIntId, Byte[] contentTypeId, 
            int? authorId, int? modifiedById, string properties, string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks, DateTime timeCreated, DateTime timeLastModified, ModerationStatusType moderationStatus, IManifestObjectCache cache, bool contentTypeAllowedInTarget):
            base(targetInformation, temporaryFolder, siteUrl, parentWebUrl, parentWebId, parentListId, parentFolderId,
                dirName, name, webRelativePath, listItemIntId, folderId, contentTypeId, version, parentListFieldsXml, fieldValueMap,
                targetLinks, authorId, modifiedById, timeCreated, timeLastModified, 
                DeploymentObjectType.Folder, ListItemDocType.Folder, moderationStatus, cache)
        {
            const string methodname = "v2013.ExportFolderPackageBuilder.CTOR";
            Logger.MethodStart(methodname);
            
            try
            {
                // The folder is stored in the base folders collection, from which CreateManifest
                // later takes it back.
                AddFolder(folderId, webRelativePath, name, parentFolderId,
                    properties, authorId, modifiedById, timeCreated, timeLastModified, 
                    string.Empty, listItemIntId, parentWebId, this.parentWebUrl, parentListId);

                AddExportObject(DeploymentObjectType.Folder, folderId);
                this.contentTypeAllowed = contentTypeAllowedInTarget;

                // The list item root object depends on the flag, while the folder root object
                // below is always added, parented to parentFolderId.
                if (this.contentTypeAllowed)
                {
                    AddRootObject(DeploymentObjectType.ListItem, itemId, SharePointStaticFunctions.CombineSharePointPaths
                        ( parentWebUrl, webRelativePath, name), parentListId, parentWebUrl);
                }

                AddRootObject(DeploymentObjectType.Folder, folderId, SharePointStaticFunctions.CombineSharePointPaths
                    (parentWebUrl, webRelativePath, name), parentFolderId, parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        #endregion

        #region Create manifest

        /// <summary>
        /// Objects are added in the order content type, folder, list item, roles, role assignments,
        /// each through cache.AddItem, with the content type, list item and role entries only when
        /// their condition holds.
        /// </summary>
        public override void CreateManifest()
        {
            const string methodname = "v2013.ExportFolderPackageBuilder.CreateManifest";
            Logger.MethodStart(methodname);
            
            try
            {

                // A non-empty manifestObjects means the manifest was already built, so repeat
                // calls return without adding the same objects again.
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                // The loop keeps the last value of folders, which is the folder the constructor
                // added.
                SPFolder spFolder = null;
                foreach (SPFolder folder in folders.Values)
                {
                    spFolder = folder;
                }

				// The content type object gets a fresh Guid id and the list item's DirName as Url;
				// unlike the document builder, listItem.ContentTypeId is not set here.
				if (!string.IsNullOrEmpty(contentType.ID))
                {
                    SPGenericObject ctGenericObject = null;
                    ctGenericObject = new SPGenericObject();
                    ctGenericObject.Id = Guid.NewGuid().ToString();
                    ctGenericObject.ObjectType = SPObjectType.SPContentType;
                    ctGenericObject.ObjectTypeSpecified = true;
                    ctGenericObject.ParentId = contentType.ListId;
                    ctGenericObject.ParentWebId = contentType.ParentWebId;
                    ctGenericObject.ParentWebUrl = parentWebUrl;
                    ctGenericObject.Url = listItem.DirName;
                    ctGenericObject.Item = contentType;
                    this.manifestObjects.Add(this.cache.AddItem(ctGenericObject));
                }

                List<object> items = new List<object>();
                
                // if more than one version available
                if (itemVersions.Count > 1)
                {
                    // Create sorted list
                    List<SPListItem> versions = new List<SPListItem>(itemVersions.Values);
                    // Versions are sorted with the base comparer, and each gets its own field
                    // collection, or an empty Items array when no fields were stored for it.
                    versions.Sort(ExportItemBase.CompareItemVersion);

                    // Add fields
                    foreach (SPListItem spListItem in versions)
                    {
                        List<object> m = new List<object>();

                        if (itemVersionFields.ContainsKey(spListItem.Version))
                        {
                            Manifest.SPFieldCollection spListItemFields = new Manifest.SPFieldCollection();
                            spListItemFields.Field = itemVersionFields[spListItem.Version].ToArray();
                            m.Add(spListItemFields);
                        }
                        
                        spListItem.Items = m.ToArray();
                    }

                    SPListItemVersionCollection spListItemVersionCollection = new SPListItemVersionCollection();
                    spListItemVersionCollection.ListItem = versions.ToArray();
                    items.Add(spListItemVersionCollection);
                }

                // Add attachments
                if (this.attachments.Count > 0)
                {
                    // Attachment values are copied into a new array in the dictionary's
                    // enumeration order.
                    SPAttachmentCollection spAttachmentCollection = new SPAttachmentCollection();
                    SPAttachment[] attachments = new SPAttachment[this.attachments.Count];
                    this.attachments.Values.CopyTo(attachments, 0);
                    spAttachmentCollection.Attachment = attachments;
                    items.Add(spAttachmentCollection);
                }

                // Add Individual fieldsss
                Manifest.SPFieldCollection spListItemFields1 = new Manifest.SPFieldCollection();
                // The current version's fields are always added, even after a version collection,
                // so itemVersionFields must contain listItem.Version or the indexer throws
                // KeyNotFoundException.
                spListItemFields1.Field = itemVersionFields[listItem.Version].ToArray();
                items.Add(spListItemFields1);

                if (items.Count > 0)
                {
                    listItem.Items = items.ToArray();
                }
                else
                {
                    listItem.Items = null;
                }

                Manifest.SPGenericObject spFolderGenericObject = new Manifest.SPGenericObject();
                spFolderGenericObject.Id = spFolder.Id;
                spFolderGenericObject.ObjectType = SPObjectType.SPFolder;
                spFolderGenericObject.ObjectTypeSpecified = true;
                // The folder is parented to its parent folder id, while the list item below is
                // parented to its list.
                spFolderGenericObject.ParentId = spFolder.ParentFolderId;
                spFolderGenericObject.ParentWebId = spFolder.ParentWebId;
                spFolderGenericObject.ParentWebUrl = parentWebUrl;
                spFolderGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                spFolderGenericObject.Item = spFolder;

                this.manifestObjects.Add(this.cache.AddItem(spFolderGenericObject));

                // Without the flag no list item object is written, matching the root objects
                // chosen in the constructor.
                if (this.contentTypeAllowed)
                {
                    Manifest.SPGenericObject listItemGenericObject = new Manifest.SPGenericObject();
                    listItemGenericObject.Id = listItem.Id;
                    listItemGenericObject.ObjectType = SPObjectType.SPListItem;
                    listItemGenericObject.ObjectTypeSpecified = true;
                    listItemGenericObject.ParentId = listItem.ParentListId;
                    listItemGenericObject.ParentWebId = listItem.ParentWebId;
                    listItemGenericObject.ParentWebUrl = parentWebUrl;
                    listItemGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                    listItemGenericObject.Item = listItem;

                    this.manifestObjects.Add(this.cache.AddItem(listItemGenericObject));
                }

                // Roles and role assignments are each wrapped in one object with a new Guid id,
                // and ParentWebId is used for both ParentId and ParentWebId.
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

                    this.manifestObjects.Add(this.cache.AddItem(rolesGenericObject));
                }
            }
            finally
            {
                Logger.MethodEnd(methodname);
            }
        }

        #endregion
    }
}
