/*
 * Builds the manifest entries that describe a single file list item in an export package in the
 * 2010 format. The constructor hands the item data to ExportItemBase as a ListItem of doc type
 * File, sets the group name and registers the item as both an export object and a root object.
 * Callers may then add event receivers through AddEventReceiver. CreateManifest puts the item's
 * child elements together in a fixed order and adds generic objects for the item, and for roles
 * and role assignments when there are any, to manifestObjects through the shared cache. Because
 * CreateManifest returns early once manifestObjects has entries, event receivers added after its
 * first run are left out.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
    internal class ExportItemPackageBuilder : ExportItemBase, IExportItemPackageBuilder
    {
        /// <summary>
        /// Filled by AddEventReceiver and read by CreateManifest, which copies the entries in the
        /// order they were added.
        /// </summary>
        protected List<SPEventReceiverDefinition> EventReceivers = new List<SPEventReceiverDefinition>();

        /// <summary>
        /// Fixes DeploymentObjectType.ListItem and ListItemDocType.File for the base class, which
        /// builds listItem and itemId from these arguments before the body runs.
        /// </summary>
        internal ExportItemPackageBuilder(Service.Types.TargetInformation targetInformation,
            string temporaryFolder, string siteUrl, string parentWebUrl, Guid parentWebId,
            Guid parentListId, Guid parentFolderId, string dirName, string name, string webRelativePath, int intId, Guid docId,
            byte[] contentTypeId, int? authorId, int? modifiedById, string version, XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap, List<TargetLinkInfo> targetLinks, DateTime timeCreated,
            DateTime timeLastModified, ModerationStatusType moderationStatus, string groupName, IManifestObjectCache cache)
            : base(
                targetInformation, temporaryFolder, siteUrl, parentWebUrl, parentWebId, parentListId, parentFolderId,
                dirName,
                name, webRelativePath, intId, docId, contentTypeId, version, parentListFieldsXml, fieldValueMap,
                targetLinks, authorId, modifiedById, timeCreated, timeLastModified,
                DeploymentObjectType.ListItem, ListItemDocType.File, moderationStatus, cache)
        {
            const string METHOD_NAME = "v2010.ExportItemPackageBuilder.CTOR";
            Diagnostics.Logger.MethodStart(METHOD_NAME);

            try
            {
                // listItem is already set up by the base constructor at this point, so the group
                // name can be set on it here.
                listItem.GroupName = groupName;

                // Add the List Item to the ExportObjects list
                AddExportObject(DeploymentObjectType.ListItem, docId);

                // Add the List Item as a RootObject
                AddRootObject(DeploymentObjectType.ListItem, itemId,
                    SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name),
                    parentListId, parentWebUrl);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(METHOD_NAME);
            }
        }

        /// <summary>
        /// Child elements are added in this order: attachments, event receivers, version history
        /// and then the current fields. listItem.Items is given this order when it is assigned.
        /// </summary>
        public override void CreateManifest()
        {
            const string METHOD_NAME = "v2010.ExportItemPackageBuilder.CreateManifest";
            Diagnostics.Logger.MethodStart(METHOD_NAME);
            try
            {
                // Check if Manifest was already created
                if (this.manifestObjects.Count > 0) return;

                // The code below first adds the item-specific containers and version list, so as not to violate schema order requirements.
                var itemChildren = new List<object>();

                // First add the attachments to the ListItemCollection since they have to be added before the fields.
                if (attachments.Count > 0)
                {
                    // The attachments are copied from the dictionary's Values, so their order
                    // follows the dictionary's enumeration order and not their keys.
                    var attachmentCollection = new SPAttachmentCollection();
                    var attachmentArray = new SPAttachment[attachments.Count];
                    attachments.Values.CopyTo(attachmentArray, 0);
                    attachmentCollection.Attachment = attachmentArray;
                    itemChildren.Add(attachmentCollection);
                }

                // The event receiver collection comes after the attachments and before the
                // versions, in the same order the comments above describe.
                if (this.EventReceivers.Count > 0)
                {
                    var eventReceiverCollection = new SPEventReceiverDefinitionCollection();
                    var eventReceivers = new SPEventReceiverDefinition[this.EventReceivers.Count];
                    this.EventReceivers.CopyTo(eventReceivers, 0);
                    eventReceiverCollection.EventReceiver = eventReceivers;
                    itemChildren.Add(eventReceiverCollection);
                }

                // Version history is written only when at least two versions are recorded. A
                // single version is just the current one, and it is written as the plain field
                // collection below.
                if (itemVersions.Count > 1)
                {
                    // Sort the ItemVersions
                    var itemVersionList = new List<SPListItem>(itemVersions.Values);
                    // CompareItemVersion is the comparison that decides the order of the versions
                    // in the manifest.
                    itemVersionList.Sort(CompareItemVersion);

                    foreach (var currentVersion in itemVersionList)
                    {
                        var currentVersionChildren = new List<object>();
                        // A version with no recorded fields still gets its Items set, but to an
                        // empty array.
                        if (itemVersionFields.ContainsKey(currentVersion.Version))
                        {
                            var itemVersionFieldCollection = new SPFieldCollection();
                            itemVersionFieldCollection.Field = itemVersionFields[currentVersion.Version].ToArray();
                            currentVersionChildren.Add(itemVersionFieldCollection);
                        }
                        // Items is replaced with a new array each time, so the version's earlier
                        // children are discarded.
                        currentVersion.Items = currentVersionChildren.ToArray();
                    }

                    // Save the itemVersions
                    var itemVersionCollection = new SPListItemVersionCollection();
                    itemVersionCollection.ListItem = itemVersionList.ToArray();
                    itemChildren.Add(itemVersionCollection);
                }

                // Get the fields for the item current version
                var itemVersionFieldCollection2 = new SPFieldCollection();
                // Unlike the loop above, this lookup has no ContainsKey check, so
                // itemVersionFields must already hold an entry for listItem.Version before
                // CreateManifest runs.
                itemVersionFieldCollection2.Field = itemVersionFields[this.listItem.Version].ToArray();
                itemChildren.Add(itemVersionFieldCollection2);

                // Place fields, attachments and versionhistories in the itemEntry object
                if (itemChildren.Count > 0)
                {
                    this.listItem.Items = itemChildren.ToArray();
                }
                else
                {
                    listItem.Items = null;
                }

                // Create a GenericObject for the listItem
                var listItemGenericObject = new SPGenericObject();
                // The item's generic object reuses the list item's own Id and has the parent list
                // as its parent.
                listItemGenericObject.Id = listItem.Id;
                listItemGenericObject.ObjectType = SPObjectType.SPListItem;
                listItemGenericObject.ObjectTypeSpecified = true;
                listItemGenericObject.ParentId = listItem.ParentListId;
                listItemGenericObject.ParentWebId = listItem.ParentWebId;
                listItemGenericObject.ParentWebUrl = parentWebUrl;
                // The URL is the parent web URL joined with the item's FileUrl, in the same way
                // the constructor builds the root object path.
                listItemGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl,
                    listItem.FileUrl);
                listItemGenericObject.Item = listItem;

                // The value that cache.AddItem returns is what goes into manifestObjects, not the
                // local object itself.
                this.manifestObjects.Add(this.cache.AddItem(listItemGenericObject));

                // ... and a roles element
                if (this.roles.Count > 0)
                {
                    var roleObject = new SPGenericObject();
                    // Each call gives the roles object a fresh random Guid. Its parent is the web,
                    // not the item, so ParentId and ParentWebId are the same.
                    roleObject.Id = Guid.NewGuid().ToString();
                    roleObject.ObjectType = SPObjectType.DeploymentRoles;
                    roleObject.ObjectTypeSpecified = true;
                    roleObject.ParentId = listItem.ParentWebId;
                    roleObject.ParentWebId = listItem.ParentWebId;
                    roleObject.ParentWebUrl = parentWebUrl;

                    var deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = this.roles.ToArray();

                    roleObject.Item = deploymentRoles;

                    this.manifestObjects.Add(this.cache.AddItem(roleObject));
                }

                // ... and a roleAssignments element if needed
                if (this.roleAssignments.Count > 0)
                {
                    // This mirrors the roles block, with a fresh Guid and the web as parent, but
                    // it wraps roleAssignments.
                    var roleAssignmentObject = new SPGenericObject();
                    roleAssignmentObject.Id = Guid.NewGuid().ToString();
                    roleAssignmentObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    roleAssignmentObject.ObjectTypeSpecified = true;
                    roleAssignmentObject.ParentId = listItem.ParentWebId;
                    roleAssignmentObject.ParentWebId = listItem.ParentWebId;
                    roleAssignmentObject.ParentWebUrl = parentWebUrl;

                    var deploymentRoleAssignments = new DeploymentRoleAssignments();
                    deploymentRoleAssignments.RoleAssignment = this.roleAssignments.ToArray();

                    roleAssignmentObject.Item = deploymentRoleAssignments;

                    this.manifestObjects.Add(this.cache.AddItem(roleAssignmentObject));
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(METHOD_NAME);
            }
        }
        /// <summary>
        /// Adds a receiver definition for CreateManifest to write out. The integer codes are cast
        /// straight to the SharePoint enums, so a value that matches no enum member still passes
        /// through unchanged.
        /// </summary>
        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId,
            int hostType, int synchronization, int type, int sequenceNumber, string assembly, string className,
            string data, string filter, int credential, string url)
        {
            var receiverDef = new SPEventReceiverDefinition();
            receiverDef.Id = id.ToString();
            receiverDef.Name = name;
            receiverDef.WebId = webId.ToString();
            receiverDef.HostId = hostId.ToString();
            receiverDef.HostType = (SPEventHostType)hostType;
            receiverDef.Synchronization = (SPEventReceiverSynchronization)synchronization;
            // The Specified flags tell the serializer to emit Synchronization and Credential, even
            // when they hold default values.
            receiverDef.SynchronizationSpecified = true;
            receiverDef.Type = (SPEventReceiverType)type;
            receiverDef.SequenceNumber = sequenceNumber;
            receiverDef.Assembly = assembly;
            receiverDef.Class = className;
            // Data and Filter are assigned only when they are non-null, so a null argument leaves
            // the property at its default.
            if (data != null)
                receiverDef.Data = data;
            if (filter  != null) 
                receiverDef.Filter = filter;
            receiverDef.Credential = credential;
            receiverDef.CredentialSpecified = true;

            // Receivers are appended with no duplicate check, so adding the same id twice gives
            // two entries.
            this.EventReceivers.Add(receiverDef);
        }

    }
}
