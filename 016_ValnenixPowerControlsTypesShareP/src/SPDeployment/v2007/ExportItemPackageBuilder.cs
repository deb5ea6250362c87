/*
 * Builds the export manifest for one file list item in the 2007 deployment format. The constructor
 * hands the item data to the base class, sets the group name, and registers the item as both the
 * export object and the root object. AddEventReceiver collects receiver definitions in a list.
 * CreateManifest then packs attachments, receivers, versions and fields into the list item's child
 * items and wraps the item in a generic manifest object. It also adds role and role-assignment
 * objects when the base holds any. Receivers must be added before CreateManifest runs, because
 * later calls return at once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.IO;
using Valnenix.Diagnostics;
using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007 
{
    internal class ExportItemPackageBuilder : ExportItemBase, IExportItemPackageBuilder
    {
        #region Protected Attributes
		
        /// <summary>
        /// Receiver definitions that AddEventReceiver fills and CreateManifest reads; they use the
        /// 2013 manifest types even though the builder targets 2007.
        /// </summary>
        protected List<v2013.Manifest.SPEventReceiverDefinition> EventReceivers = new List<v2013.Manifest.SPEventReceiverDefinition>();
		
        #endregion

        #region Constructors

        /// <summary>
        /// Fixes the base object type to ListItem and the document type to File, so this builder
        /// only describes file items.
        /// </summary>
        internal ExportItemPackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, string siteUrl, string parentWebUrl,
            Guid parentWebId, Guid parentListId, Guid parentFolderId, string dirName, string name, string webRelativePath, int intId, Guid docId, 
            byte[] contentTypeId, int? authorId, int? modifiedById, string version, XmlNode parentListFieldsXml, 
            Dictionary<string, string> fieldValueMap, List<TargetLinkInfo> targetLinks, DateTime timeCreated, 
            DateTime timeLastModified, ModerationStatusType moderationStatus, string groupName, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, siteUrl, parentWebUrl,parentWebId, parentListId, parentFolderId, dirName, name, webRelativePath, intId, docId, contentTypeId, version, 
            parentListFieldsXml, fieldValueMap, targetLinks, authorId, modifiedById, timeCreated, timeLastModified, DeploymentObjectType.ListItem, 
            ListItemDocType.File, moderationStatus, cache)
        {
            const string FUNCTION = "v2007.ExportItemPackageBuilder.CTOR";
            Logger.MethodStart(FUNCTION);
			
            // The root object's URL joins parentWebUrl, webRelativePath and name, so a web at
            // /sites/a, path Docs and name x.docx gives a path built from those three parts.
            try
            {
                // Set the group name
                this.listItem.GroupName = groupName;
                
                // Add the export object information.
                AddExportObject(DeploymentObjectType.ListItem, docId);

                // Add the root object.
                AddRootObject(DeploymentObjectType.ListItem, this.itemId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name), parentListId, parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }
        #endregion

        #region IExportItemPackageBuilder Functions

        /// <summary>
        /// Each call appends one definition, with no check for a repeated id, so adding the same
        /// receiver twice exports it twice.
        /// </summary>
        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int synchronization, int type, int sequenceNumber, string assembly, string className, string data, string filter, int credential, string url)
        {
            v2013.Manifest.SPEventReceiverDefinition eventReceiver = new v2013.Manifest.SPEventReceiverDefinition();

            eventReceiver.Id = id.ToString();
            eventReceiver.Name = name;
            eventReceiver.WebId = webId.ToString();
            eventReceiver.HostId = hostId.ToString();
            // Integer host and receiver types are cast straight to the enums with no range check,
            // so an unknown number passes through as an undefined enum value.
            eventReceiver.HostType = (SPEventHostType)(hostType);
            eventReceiver.Type = (SPEventReceiverType)(type);
            eventReceiver.SequenceNumber = sequenceNumber;
            eventReceiver.Assembly = assembly;
            eventReceiver.Class = className;
            
            // A null data or filter string leaves that property unset rather than assigning null.
            if (data != null) eventReceiver.Data = data;
            if (filter != null) eventReceiver.Filter = filter;
            
            eventReceiver.Credential = credential;
            // Setting the Specified flag makes the credential part of the serialized output even
            // when its value is zero.
            eventReceiver.CredentialSpecified = true;

            this.EventReceivers.Add(eventReceiver);
        }
        #endregion

        #region Overridden Functions
        public override void CreateManifest()
        {
            const string FUNCTION = "v2007.ExportItemPackageBuilder.CreateManifest";
            Logger.MethodStart(FUNCTION);
			
            // Once any manifest object exists, a repeat call returns without change, so receivers,
            // roles or attachments added after the first call never reach the manifest.
            try
            {
                // If the manifest is already created - return.
                if (this.manifestObjects.Count > 0) return;

                // List of objects
                List<object> items = new List<object>();
                
                // Add any attachments
                if (this.attachments.Count > 0)
                {
                    SPAttachmentCollection attachmentCollection = new SPAttachmentCollection();

                    SPAttachment[] buffer = new SPAttachment[this.attachments.Count];
                    
                    // The array order follows the attachment dictionary's value enumeration.
                    this.attachments.Values.CopyTo(buffer, 0);
                    
                    attachmentCollection.Attachment = buffer;

                    items.Add(attachmentCollection);
                }

                // Add any event receiver.
                if (this.EventReceivers.Count > 0)
                {
                    v2013.Manifest.SPEventReceiverDefinitionCollection evenReceiverCollection = new v2013.Manifest.SPEventReceiverDefinitionCollection();
                    
                    v2013.Manifest.SPEventReceiverDefinition[] buffer = new v2013.Manifest.SPEventReceiverDefinition[this.EventReceivers.Count];

                    this.EventReceivers.CopyTo(buffer, 0);

                    evenReceiverCollection.EventReceiver = buffer;

                    items.Add(evenReceiverCollection);
                }

                // Version history is written only when more than one version exists; with a single
                // version, only the current field collection further down carries the data.
                if (this.itemVersions.Count > 1)
                {
                    List<SPListItem> versions = new List<SPListItem>(this.itemVersions.Values);

                    // Versions are ordered by the base comparer before export, so the output order
                    // does not depend on dictionary order.
                    versions.Sort(ExportItemBase.CompareItemVersion);

                    foreach (SPListItem item in versions)
                    {
                        List<object> versionItems = new List<object>();

                        // A version with no recorded fields still gets an Items array, just an
                        // empty one.
                        if (this.itemVersionFields.ContainsKey(item.Version))
                        {
                            v2013.Manifest.SPFieldCollection fieldCollection = new v2013.Manifest.SPFieldCollection();
                    
                            fieldCollection.Field = this.itemVersionFields[item.Version].ToArray();

                            versionItems.Add(fieldCollection);
                        }

                        item.Items = versionItems.ToArray();
                    }

                    SPListItemVersionCollection itemVersionCollection = new SPListItemVersionCollection();

                    itemVersionCollection.ListItem = versions.ToArray();
                    
                    items.Add(itemVersionCollection);
                }

                // Add the fields collection item.
                
                v2013.Manifest.SPFieldCollection spFieldCollection = new v2013.Manifest.SPFieldCollection();

                // itemVersionFields must contain the current version's key, or this indexer throws
                // KeyNotFoundException and no manifest objects are added.
                spFieldCollection.Field = this.itemVersionFields[this.listItem.Version].ToArray();

                items.Add(spFieldCollection);

                // Set the list item items property to the item array.
                if (items.Count > 0)
                {
                    this.listItem.Items = items.ToArray();
                }
                else
                {
                    this.listItem.Items = null;
                }

                // Now we create a generic object containing the serialized list item.
                Manifest.SPGenericObject listItemObject = new Manifest.SPGenericObject();

                // The generic wrapper reuses the list item's own id and parents it to its list, so
                // the importer can place it under that list and web.
                listItemObject.Id = this.listItem.Id;
                listItemObject.ObjectType = SPObjectType.SPListItem;
                listItemObject.ObjectTypeSpecified = true;
                listItemObject.ParentId = this.listItem.ParentListId;
                listItemObject.ParentWebId = this.listItem.ParentWebId;
                listItemObject.ParentWebUrl = parentWebUrl;
                // The URL joins the parent web URL and the item's file URL.
                listItemObject.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, this.listItem.FileUrl);
                listItemObject.Item = this.listItem;

                // The value returned by the cache is what gets stored, not the local object.
                this.manifestObjects.Add(this.cache.AddItem(listItemObject));
				
                // Add the scoped roles
                if (this.roles.Count > 0)
                {
                    Manifest.SPGenericObject rolesObject = new Manifest.SPGenericObject();
                    // Each role group gets a new random id on every build, and it is parented to
                    // the web rather than to the item.
                    rolesObject.Id = Guid.NewGuid().ToString();
                    rolesObject.ObjectType = SPObjectType.DeploymentRoles;
                    rolesObject.ObjectTypeSpecified = true;
                    rolesObject.ParentId = this.listItem.ParentWebId;
                    rolesObject.ParentWebId = this.listItem.ParentWebId;
                    rolesObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoles rolesGrp = new DeploymentRoles();
                    rolesGrp.Role = this.roles.ToArray();
                    rolesObject.Item = rolesGrp;

                    this.manifestObjects.Add(this.cache.AddItem(rolesObject));
                }

                // Add the scoped role assignments
                if (this.roleAssignments.Count > 0)
                {
                    // Role assignments follow the same pattern as roles: a fresh id, parented to
                    // the web, added only when the list is non-empty.
                    Manifest.SPGenericObject assignmentsObject = new Manifest.SPGenericObject();
                    assignmentsObject.Id = Guid.NewGuid().ToString();
                    assignmentsObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    assignmentsObject.ObjectTypeSpecified = true;
                    assignmentsObject.ParentId = this.listItem.ParentWebId;
                    assignmentsObject.ParentWebId = this.listItem.ParentWebId;
                    assignmentsObject.ParentWebUrl = this.parentWebUrl;
                    DeploymentRoleAssignments assignmentsGrp = new DeploymentRoleAssignments();
                    assignmentsGrp.RoleAssignment = this.roleAssignments.ToArray();
                    assignmentsObject.Item = assignmentsGrp;

                    this.manifestObjects.Add(this.cache.AddItem(assignmentsObject));
                }
            }
            finally
            {
                // Runs in finally so the end marker is logged even when a step above throws.
                Logger.MethodEnd(FUNCTION);
            }
        }
        #endregion
    }
}
