using System;
using System.Collections.Generic;
using System.Xml;
using v2013 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>
    /// SharePoint ListItem Deployment Package Extraction. subclass of ExportItemBase
    /// </summary>
    class ExportItemPackageBuilder : ExportItemBase, IExportItemPackageBuilder
    {
        // event receivers attached to the list item
        protected List<v2013.SPEventReceiverDefinition> EventReceivers = new List<v2013.SPEventReceiverDefinition>();

        internal ExportItemPackageBuilder(
            Service.Types.TargetInformation targetInformation,
            string temporaryFolder,
            string siteUrl,
            string parentWebUrl,
            // information about parent List
            Guid parentWebId,
            Guid parentListId,
            Guid parentFolderId,
            // information about file itself
            string dirName,
            string name,
            string webRelativePath,
            int intId,
            Guid docId,
            byte[] contentTypeId,
            int? authorId,
            int? modifiedById,
            String version,
            XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks,
            DateTime timeCreated,
            DateTime timeLastModified,
            ModerationStatusType moderationStatus,
            string groupName,  // "SharePoint Group name"
            IManifestObjectCache cache)
            : base(
                targetInformation,
                temporaryFolder,
                siteUrl,
                parentWebUrl,
                parentWebId,
                parentListId,
                parentFolderId,
                dirName,
                name,
                webRelativePath,
                intId,
                docId,
                contentTypeId,
                version,
                parentListFieldsXml,
                fieldValueMap,
                targetLinks,
                authorId,
                modifiedById,
                timeCreated,
                timeLastModified,
            // export specific parameters
                DeploymentObjectType.ListItem,
                v2013.ListItemDocType.File,
                moderationStatus,
                cache)
        {
            string thisMethod = "v2013.ExportItemPackageBuilder.CTOR";
            Logger.MethodStart(thisMethod);
            try
            {
                // set special parameters
                listItem.GroupName = groupName;

                // root object
                AddExportObject(DeploymentObjectType.ListItem, docId);

                // side-effect: - set up the rootObjects array to contain the document as a root object
                AddRootObject(
                    DeploymentObjectType.ListItem,
                    itemId,
                    SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name),
                    parentListId,
                    parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        /// <summary>
        /// Create Manifest object and add it to the collection of ManifestObjects
        /// </summary>
        public override void CreateManifest()
        {
            string thisMethod = "v2013.ExportItemPackageBuilder.CreateManifest";
            Logger.MethodStart(thisMethod);
            try
            {
                // if the manifest has been created return
                if (manifestObjects.Count > 0) { return; }

                // create a list of objects to be added to the ListItem tag
                List<Object> ListItemObjects = new List<object>();

                // Extract Attachments
                if (attachments.Count > 0)
                {
                    v2013.SPAttachmentCollection attachmentColl = new v2013.SPAttachmentCollection();
                    v2013.SPAttachment[] attachmentArray = new v2013.SPAttachment[attachments.Count];

                    attachments.Values.CopyTo(attachmentArray, 0);
                    attachmentColl.Attachment = attachmentArray;
                    ListItemObjects.Add(attachmentColl);
                }

                // Extract Event Receivers
                if (EventReceivers.Count > 0)
                {
                    v2013.SPEventReceiverDefinitionCollection EventReceiverColl = new v2013.SPEventReceiverDefinitionCollection();
                    v2013.SPEventReceiverDefinition[] EventReceiverArray = new v2013.SPEventReceiverDefinition[EventReceivers.Count];

                    EventReceivers.CopyTo(EventReceiverArray, 0);
                    EventReceiverColl.EventReceiver = EventReceiverArray;
                    ListItemObjects.Add(EventReceiverColl);
                }

                // Extract ListItemVersions
                if (itemVersions.Count > 1)
                {
                    List<v2013.SPListItem> versions = new List<v2013.SPListItem>(itemVersions.Values);

                    // Sort the versions
                    versions.Sort(delegate(v2013.SPListItem spf1, v2013.SPListItem spf2) { return ExportItemBase.CompareItemVersion(spf1, spf2); });

                    foreach (v2013.SPListItem digItem in versions)
                    {
                        List<Object> versionItems = new List<Object>();
                        if (itemVersionFields.ContainsKey(digItem.Version))
                        {
                            v2013.SPFieldCollection fieldColl = new v2013.SPFieldCollection();
                            fieldColl.Field = itemVersionFields[digItem.Version].ToArray();
                            versionItems.Add(fieldColl);
                        }
                        digItem.Items = versionItems.ToArray();
                    }

                    v2013.SPListItemVersionCollection listItemVersionColl = new v2013.SPListItemVersionCollection();
                    listItemVersionColl.ListItem = versions.ToArray();
                    ListItemObjects.Add(listItemVersionColl);
                }

                // fields
                v2013.SPFieldCollection listItemFieldsColl = new v2013.SPFieldCollection();
                listItemFieldsColl.Field = this.itemVersionFields[listItem.Version].ToArray();
                ListItemObjects.Add(listItemFieldsColl);

                // Field Set Back to array and now fill in manifest
                if (ListItemObjects.Count > 0)
                {
                    listItem.Items = ListItemObjects.ToArray();
                }
                else
                {
                    listItem.Items = null;
                }

                // wrap List in Generic object
                v2013.SPGenericObject manifestObject = new v2013.SPGenericObject();
                manifestObject.Id = listItem.Id;
                manifestObject.ObjectType = v2013.SPObjectType.SPListItem;
                manifestObject.ObjectTypeSpecified = true;
                manifestObject.ParentId = listItem.ParentListId;
                manifestObject.ParentWebId = listItem.ParentWebId;
                manifestObject.ParentWebUrl = parentWebUrl;
                manifestObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                manifestObject.Item = listItem;

                manifestObjects.Add(cache.AddItem(manifestObject));

                // Roles
                if (this.roles.Count > 0)
                {
                    v2013.SPGenericObject roleObject = new v2013.SPGenericObject();
                    roleObject.Id = Guid.NewGuid().ToString();
                    roleObject.ObjectType = v2013.SPObjectType.DeploymentRoles;
                    roleObject.ObjectTypeSpecified = true;
                    roleObject.ParentId = listItem.ParentWebId;
                    roleObject.ParentWebId = listItem.ParentWebId;
                    roleObject.ParentWebUrl = parentWebUrl;
                    v2013.DeploymentRoles newDeploymentRoles = new v2013.DeploymentRoles();
                    newDeploymentRoles.Role = roles.ToArray();
                    roleObject.Item = newDeploymentRoles;

                    manifestObjects.Add(cache.AddItem(roleObject));
                }

                // Role Assignments
                if (this.roleAssignments.Count > 0)
                {
                    v2013.SPGenericObject roleAssignmentObject = new v2013.SPGenericObject();
                    roleAssignmentObject.Id = Guid.NewGuid().ToString();
                    roleAssignmentObject.ObjectType = v2013.SPObjectType.DeploymentRoleAssignments;
                    roleAssignmentObject.ObjectTypeSpecified = true;
                    roleAssignmentObject.ParentId = listItem.ParentWebId;
                    roleAssignmentObject.ParentWebId = listItem.ParentWebId;
                    roleAssignmentObject.ParentWebUrl = parentWebUrl;
                    v2013.DeploymentRoleAssignments newDeploymentRoleAssignments = new v2013.DeploymentRoleAssignments();
                    newDeploymentRoleAssignments.RoleAssignment = roleAssignments.ToArray();
                    roleAssignmentObject.Item = newDeploymentRoleAssignments;

                    manifestObjects.Add(cache.AddItem(roleAssignmentObject));
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #region implement IExportItemPackageBuilder interface

        public void AddEventReceiver(
            Guid id,
            string name,
            Guid webId,
            Guid hostId,
            int hostType,
            int synchronization,
            int type,
            int sequenceNumber,
            string assembly,
            string className,
            string data,
            string filter,
            int credential,
            string url)
        {
            v2013.SPEventReceiverDefinition newSPEventReceiverDefinition = new v2013.SPEventReceiverDefinition();
            newSPEventReceiverDefinition.Id = id.ToString();
            newSPEventReceiverDefinition.Name = name;
            newSPEventReceiverDefinition.WebId = webId.ToString();
            newSPEventReceiverDefinition.HostId = hostId.ToString();
            newSPEventReceiverDefinition.HostType = (v2013.SPEventHostType) hostType;
            newSPEventReceiverDefinition.Synchronization = (v2013.SPEventReceiverSynchronization)synchronization;
            newSPEventReceiverDefinition.SynchronizationSpecified = true;
            newSPEventReceiverDefinition.Type = (v2013.SPEventReceiverType) type;
            newSPEventReceiverDefinition.SequenceNumber = sequenceNumber;

            if (!string.IsNullOrEmpty(url))
                newSPEventReceiverDefinition.Url = url;
            else
            {
                newSPEventReceiverDefinition.Assembly = assembly;
                newSPEventReceiverDefinition.Class = className;
            }

            if (data != null)
                newSPEventReceiverDefinition.Data = data;

            if (filter != null)
                newSPEventReceiverDefinition.Filter = filter;

            newSPEventReceiverDefinition.Credential = credential;
            newSPEventReceiverDefinition.CredentialSpecified = true;
            this.EventReceivers.Add(newSPEventReceiverDefinition);
        }
        #endregion
    }
}
