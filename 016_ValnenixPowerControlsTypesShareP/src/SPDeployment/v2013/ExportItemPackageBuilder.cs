/*
 * Builds the deployment manifest entries for a single list item that is a file, together with its
 * attachments, event receivers, version history, roles and role assignments. The constructor
 * registers the item as an export object and as a root object with the base class.
 * AddEventReceiver collects receiver definitions, and CreateManifest later turns them, along with
 * the attachments, versions and field values held by the base class, into the list item's child
 * collections. CreateManifest then wraps the item in a generic object, registers it through the
 * cache, and appends role objects. Receivers added after the first CreateManifest call are not
 * emitted, because that method returns early once manifestObjects is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Diag = Valnenix.Diagnostics.Logger;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
    class ExportItemPackageBuilder : ExportItemBase, IExportItemPackageBuilder
    {
    	/// <summary>
    	/// Filled only by AddEventReceiver, in call order, and copied into an array by
    	/// CreateManifest.
    	/// </summary>
    	protected List<SPEventReceiverDefinition> EventReceivers = new List<SPEventReceiverDefinition>();

        /// <summary>
        /// Fixes the base object type to ListItem and the document type to File. Note that authorId
        /// and modifiedById are passed to the base after targetLinks, not in the order this
        /// constructor takes them.
        /// </summary>
        internal ExportItemPackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, string siteUrl, string parentWebUrl, Guid parentWebId, Guid parentListId, Guid parentFolderId, string dirName, string name, string webRelativePath, int intId, Guid docId, byte[] contentTypeId, int? authorId, int? modifiedById, string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, List<TargetLinkInfo> targetLinks, DateTime timeCreated, DateTime timeLastModified, ModerationStatusType moderationStatus, string groupName, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, siteUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, dirName, name, webRelativePath, intId, docId, contentTypeId, version, parentListFieldsXml, fieldValueMap, targetLinks, authorId, modifiedById, timeCreated, timeLastModified, DeploymentObjectType.ListItem, ListItemDocType.File, moderationStatus, cache)
        {
        	// MethodStart is paired with MethodEnd in the finally block, so the end is logged even
        	// if a registration call throws.
        	Diag.MethodStart("v2013.ExportItemPackageBuilder.CTOR");
        	try {
            	// v4.4: Logic for group work is added
            	this.listItem.GroupName = groupName;
            	// The export object is keyed by docId, while the root object below uses itemId.
            	// Its URL is combined from parentWebUrl, webRelativePath and name, and it is
            	// parented to parentListId.
            	this.AddExportObject(DeploymentObjectType.ListItem, docId);
            	this.AddRootObject(DeploymentObjectType.ListItem, itemId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name), parentListId, parentWebUrl);
        	} finally {
        		Diag.MethodEnd("v2013.ExportItemPackageBuilder.CTOR");
        	}
        }

        public override void CreateManifest()
        {
            Diag.MethodStart("v2013.ExportItemPackageBuilder.CreateManifest");
            try {
            // Makes repeated calls harmless: once any manifest object exists, nothing is rebuilt
            // or added again.
            if (this.manifestObjects.Count > 0) {
                return;
            }

            List<object> items = new List<object>();
            // Attachments are copied from the dictionary's values, so their order follows the
            // dictionary's enumeration order, not insertion by key.
            if (this.attachments.Count > 0)
            {
                SPAttachmentCollection attachmentCollection = new SPAttachmentCollection();
                SPAttachment[] attachmentArray = new SPAttachment[this.attachments.Count];
                this.attachments.Values.CopyTo(attachmentArray, 0);
                attachmentCollection.Attachment = attachmentArray;
                items.Add(attachmentCollection);
            }
            // Event Receivers
            if (this.EventReceivers.Count > 0)
            {
                // Emitted only when at least one receiver was added. Receivers keep the order in
                // which AddEventReceiver was called.
                SPEventReceiverDefinitionCollection oEventRCollection = new SPEventReceiverDefinitionCollection();
                SPEventReceiverDefinition[] oEventRDef = new SPEventReceiverDefinition[this.EventReceivers.Count];
                this.EventReceivers.CopyTo(oEventRDef, 0);
                oEventRCollection.EventReceiver = oEventRDef;
                items.Add(oEventRCollection);
            }
            // A version collection is written only when there are two or more versions. A single
            // version is described only by the current field collection added below.
            if (this.itemVersions.Count > 1)
            {
                List<SPListItem> listItemVersions = new List<SPListItem>(this.itemVersions.Values);
                // Versions are ordered by ExportItemBase.CompareItemVersion before their field
                // collections are attached.
                listItemVersions.Sort(new Comparison<SPListItem>(ExportItemBase.CompareItemVersion));
                foreach (SPListItem listItemVersion in listItemVersions)
                {
                    List<object> items2 = new List<object>();
                    // A version with no recorded fields gets an empty Items array, not null,
                    // because items2 is still converted.
                    if (this.itemVersionFields.ContainsKey(listItemVersion.Version))
                    {
                        SPFieldCollection fieldCollection = new SPFieldCollection();
                        fieldCollection.Field = this.itemVersionFields[listItemVersion.Version].ToArray();
                        items2.Add(fieldCollection);
                    }
                    listItemVersion.Items = items2.ToArray();
                }
                SPListItemVersionCollection listItemVersionCollection = new SPListItemVersionCollection();
                listItemVersionCollection.ListItem = listItemVersions.ToArray();
                items.Add(listItemVersionCollection);
            }
            SPFieldCollection currentFieldCollection = new SPFieldCollection();
            // Requires itemVersionFields to hold an entry for the current listItem.Version. The
            // dictionary indexer throws KeyNotFoundException otherwise, and the whole manifest
            // build fails.
            currentFieldCollection.Field = this.itemVersionFields[this.listItem.Version].ToArray();
            items.Add(currentFieldCollection);
            if (items.Count > 0)
            {
                this.listItem.Items = items.ToArray();
            }
            else
            {
                this.listItem.Items = null;
            }
            // The list item's generic wrapper is parented to its list, while the role objects
            // below are parented to the web.
            SPGenericObject genericObject = new SPGenericObject();
            genericObject.Id = this.listItem.Id;
            genericObject.ObjectType = SPObjectType.SPListItem;
            genericObject.ObjectTypeSpecified = true;
            genericObject.ParentId = this.listItem.ParentListId;
            genericObject.ParentWebId = this.listItem.ParentWebId;
            genericObject.ParentWebUrl = this.parentWebUrl;
            // The file URL is made absolute against the parent web, as with the root object built
            // in the constructor.
            genericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, this.listItem.FileUrl);
            genericObject.Item = this.listItem;

            // The list item is always the first manifest object, followed by the optional roles
            // and then the role assignments. Each entry is whatever cache.AddItem returns for the
            // object passed in.
            this.manifestObjects.Add(this.cache.AddItem(genericObject));
            if (this.roles.Count > 0)
            {
                SPGenericObject roleCollection = new SPGenericObject();
                // A new random Guid is generated on each build, because the roles collection has
                // no natural identity.
                roleCollection.Id = Guid.NewGuid().ToString();
                roleCollection.ObjectType = SPObjectType.DeploymentRoles;
                roleCollection.ObjectTypeSpecified = true;
                roleCollection.ParentId = this.listItem.ParentWebId;
                roleCollection.ParentWebId = this.listItem.ParentWebId;
                roleCollection.ParentWebUrl = this.parentWebUrl;
                DeploymentRoles deploymentRoles = new DeploymentRoles();
                deploymentRoles.Role = this.roles.ToArray();
                roleCollection.Item = deploymentRoles;
                this.manifestObjects.Add(this.cache.AddItem(roleCollection));
            }
            if (this.roleAssignments.Count > 0)
            {
                SPGenericObject roleAssignmentCollection = new SPGenericObject();
                // The role assignments also get a fresh Guid and are parented to the web, like the
                // roles.
                roleAssignmentCollection.Id = Guid.NewGuid().ToString();
                roleAssignmentCollection.ObjectType = SPObjectType.DeploymentRoleAssignments;
                roleAssignmentCollection.ObjectTypeSpecified = true;
                roleAssignmentCollection.ParentId = this.listItem.ParentWebId;
                roleAssignmentCollection.ParentWebId = this.listItem.ParentWebId;
                roleAssignmentCollection.ParentWebUrl = this.parentWebUrl;
                DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
                deploymentRoleAssignments.RoleAssignment = this.roleAssignments.ToArray();
                roleAssignmentCollection.Item = deploymentRoleAssignments;
                this.manifestObjects.Add(this.cache.AddItem(roleAssignmentCollection));
            }
            } finally {
                Diag.MethodEnd("v2013.ExportItemPackageBuilder.CreateManifest");
            }
        }
        
        #region Event Receiver Block
        // v4.4: Event Receivers Block
        /// <summary>
        /// Add event receiver
        /// </summary>
        /// <param name="id">Guid id</param>
        /// <param name="name">name</param>
        /// <param name="webId">Guid Web Id</param>
        /// <param name="hostId">Guid host id</param>
        /// <param name="hostType">int host Type</param>
        /// <param name="synchronization">int synchronization</param>
        /// <param name="type">event type</param>
        /// <param name="sequenceNumber">sequence number</param>
        /// <param name="assembly">Assembly</param>
        /// <param name="className">class name</param>
        /// <param name="data">data</param>
        /// <param name="filter">filter</param>
        /// <param name="credential">credential</param>
        /// <param name="url">url</param>
        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int synchronization,
                                        int type, int sequenceNumber, string assembly, string className, 
                                        string data, string filter, int credential, string url)
        {
            // The integer arguments are cast directly to the manifest enums without range checks,
            // so out-of-range numbers pass through unchanged.
            SPEventReceiverDefinition eventReceiver = new SPEventReceiverDefinition();
            eventReceiver.Id = id.ToString();
            eventReceiver.Name = name;
            eventReceiver.WebId = webId.ToString();
            eventReceiver.HostId = hostId.ToString();
            eventReceiver.HostType = (SPEventHostType)hostType;

            eventReceiver.Synchronization = (SPEventReceiverSynchronization)synchronization;
            // Setting SynchronizationSpecified marks Synchronization as set. The same pattern is
            // used for Credential below.
            eventReceiver.SynchronizationSpecified = true;

            eventReceiver.Type = (SPEventReceiverType)type;
            eventReceiver.SequenceNumber = sequenceNumber;
            // A non-empty url selects a URL-based receiver and leaves Assembly and Class unset.
            // For example, url "" or null falls to the else branch and records the assembly and
            // class name instead.
            if (!string.IsNullOrEmpty(url))
            {
                eventReceiver.Url = url;
            }
            else
            {
                eventReceiver.Assembly = assembly;
                eventReceiver.Class = className;
            }
            // Only null leaves Data and Filter unset. An empty string is still written.
            if (data != null)
                eventReceiver.Data = data;
            if (filter != null)
                eventReceiver.Filter = filter;

            eventReceiver.Credential = credential;
            eventReceiver.CredentialSpecified = true;

            // Receivers accumulate until CreateManifest runs. Duplicate ids are not filtered, so
            // adding the same receiver twice yields two entries.
            this.EventReceivers.Add(eventReceiver);
        }
        #endregion

    }
}
