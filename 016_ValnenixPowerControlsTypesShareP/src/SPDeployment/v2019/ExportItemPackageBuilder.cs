/*
 * Builds the deployment-manifest entries for one exported list item of doc type File. The
 * constructor hands the item's metadata to the base class, sets the item's group name and
 * registers it as both an export object and a root object. Event receivers added through
 * AddEventReceiver are held in a list until CreateManifest runs. CreateManifest gathers
 * attachments, event receivers, comments, versions and fields into the list item's child items,
 * then adds the item and any role or role-assignment objects to the manifest through the shared
 * cache. Once manifest objects exist, later CreateManifest calls return at once, so receivers
 * added after the first call are never written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    class ExportItemPackageBuilder : ExportItemBase, IExportItemPackageBuilder
    {
        #region Constructors
        /// <summary>
        /// Filled by AddEventReceiver and written by CreateManifest as one collection, and only
        /// when it holds at least one entry.
        /// </summary>
        protected List<SPEventReceiverDefinition> EventReceivers = new List<SPEventReceiverDefinition>();
        /// <summary>
        /// Written as one comment collection by CreateManifest when non-empty; nothing shown here
        /// adds to it.
        /// </summary>
        protected List<SPComment> comments = new List<SPComment>();

        internal ExportItemPackageBuilder( Service.Types.TargetInformation targetInformation,
			string temporaryFolder,
            string siteUrl,
            string parentWebUrl,
            Guid parentWebId,
            Guid parentListId,
            Guid parentFolderId,
            string dirName,
            string name,
            string webRelativePath,
            int intId,
            Guid docId,
            byte[] contentTypeId,
            int? authorId,
            int? modifiedById,
            string version,
            XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks,
			DateTime timeCreated,
            DateTime timeLastModified,
			ModerationStatusType moderationStatus,
            string groupName,
			IManifestObjectCache cache)
			 : base(targetInformation, temporaryFolder, siteUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, dirName, name, webRelativePath, intId, docId, contentTypeId, version, parentListFieldsXml,fieldValueMap, targetLinks,authorId, modifiedById, timeCreated, timeLastModified, DeploymentObjectType.ListItem, ListItemDocType.File, moderationStatus, cache)
        {
            const string logSource = "v2019.ExportItemPackageBuilder.CTOR";
            Logger.MethodStart(logSource);

            try
            {
                listItem.GroupName = groupName;
                // The export object is keyed by docId, while the root object below uses the base's
                // itemId.
                this.AddExportObject(DeploymentObjectType.ListItem, docId);
                // The root object's URL is parentWebUrl, webRelativePath and name combined into
                // one SharePoint path.
                this.AddRootObject(DeploymentObjectType.ListItem, itemId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name), parentListId, parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(logSource);
            }
        }
        #region CreateManifest
        public override void CreateManifest()
        {
            const string logSource = "v2019.ExportItemPackageBuilder.CreateManifest";
            Logger.MethodStart(logSource);

            try
            {
            // Keeps the manifest from being built twice, which would add the same item and role
            // objects again.
            if (this.manifestObjects.Count > 0)
			{
				return;
			}
			// Child items go in this order: attachments, event receivers, comments, the version
			// collection, then the current field collection.
			List<object> newItems = new List<object>();
            if (this.attachments.Count > 0)
            {
                SPAttachmentCollection al = new SPAttachmentCollection();
                // The attachment dictionary's values are copied into an array because the manifest
                // type holds a plain array.
                SPAttachment[] attColl = new SPAttachment[this.attachments.Count];
                this.attachments.Values.CopyTo(attColl, 0);
                al.Attachment = attColl;
                newItems.Add(al);
            }

					if ( EventReceivers.Count > 0 )
					{
						SPEventReceiverDefinitionCollection erc = new SPEventReceiverDefinitionCollection();
						SPEventReceiverDefinition[] titemCollection = new SPEventReceiverDefinition[ EventReceivers.Count ];
						EventReceivers.CopyTo( titemCollection, 0 );
						erc.EventReceiver = titemCollection;
						newItems.Add( erc );
					}

					if ( comments.Count > 0 )
					{
						SPCommentCollection cc = new SPCommentCollection();
						SPComment[] temp = new SPComment[ comments.Count ];
						comments.CopyTo( temp, 0 );
						cc.Comment = temp;
						newItems.Add( cc );
					}

            // A version collection is written only with two or more versions; a single version is
            // carried by the field collection added below.
            if (this.itemVersions.Count > 1)
            {
                List<SPListItem> sortedVersions = new List<SPListItem>(itemVersions.Values);
                // Versions are ordered with CompareItemVersion before export.
                sortedVersions.Sort(new Comparison<SPListItem>(CompareItemVersion));
                foreach (SPListItem vItem in sortedVersions)
                {
                    List<object> fieldCollections = new List<object>();
                    // A version with no recorded fields still gets an empty Items array rather
                    // than keeping any earlier value.
                    if (this.itemVersionFields.ContainsKey(vItem.Version))
                    {
                        SPFieldCollection vfc = new SPFieldCollection();
                        vfc.Field = this.itemVersionFields[vItem.Version].ToArray();
                        fieldCollections.Add(vfc);
                    }
                    vItem.Items = fieldCollections.ToArray();
                }
                SPListItemVersionCollection vic = new SPListItemVersionCollection();
                vic.ListItem = sortedVersions.ToArray();
                newItems.Add(vic);
            }

            SPFieldCollection fc = new SPFieldCollection();
            // Expects itemVersionFields to hold an entry for the item's current version; the
            // indexer gives no fallback when the key is absent.
            fc.Field = this.itemVersionFields[this.listItem.Version].ToArray();
            newItems.Add(fc);

            if (newItems.Count > 0)
            {
                this.listItem.Items = newItems.ToArray();
            }
            else
            {
                this.listItem.Items = null;
            }
            SPGenericObject item = new SPGenericObject();
            item.Id = this.listItem.Id;
            item.ObjectType = SPObjectType.SPListItem;
            item.ObjectTypeSpecified = true;
            // The item's parent is its list, while its web is carried separately in ParentWebId
            // and ParentWebUrl.
            item.ParentId = this.listItem.ParentListId;
            item.ParentWebId = this.listItem.ParentWebId;
            item.ParentWebUrl = this.parentWebUrl;
            // The item URL joins the parent web URL with the item's file URL.
            item.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, this.listItem.FileUrl);
            item.Item = this.listItem;
            // The object returned by the cache is the one recorded, not necessarily the instance
            // built here.
            this.manifestObjects.Add(this.cache.AddItem(item));

				if ( this.roles.Count > 0 )
				{
					SPGenericObject roleDef = new SPGenericObject();
					// Role and role-assignment objects get a fresh random id on each build, so
					// their ids differ between runs.
					roleDef.Id = Guid.NewGuid().ToString();
					roleDef.ObjectType = SPObjectType.DeploymentRoles;
					roleDef.ObjectTypeSpecified = true;
					// Role definitions are parented to the web, not to the list or the item.
					roleDef.ParentId = this.listItem.ParentWebId;
					roleDef.ParentWebId = this.listItem.ParentWebId;
					roleDef.ParentWebUrl = this.parentWebUrl;

					DeploymentRoles roles = new DeploymentRoles();
					roles.Role = this.roles.ToArray();
					roleDef.Item = roles;
					this.manifestObjects.Add(this.cache.AddItem(roleDef));
				}

				if ( this.roleAssignments.Count > 0 )
				{
					SPGenericObject roleDef = new SPGenericObject();
					roleDef.Id = Guid.NewGuid().ToString();
					roleDef.ObjectType = SPObjectType.DeploymentRoleAssignments;
					roleDef.ObjectTypeSpecified = true;
					roleDef.ParentId = this.listItem.ParentWebId;
					roleDef.ParentWebId = this.listItem.ParentWebId;
					roleDef.ParentWebUrl = this.parentWebUrl;

					DeploymentRoleAssignments assignments = new DeploymentRoleAssignments();
					assignments.RoleAssignment = this.roleAssignments.ToArray();
					roleDef.Item = assignments;
					this.manifestObjects.Add(this.cache.AddItem(roleDef));
				}
            }
            finally
            {
                Logger.MethodEnd(logSource);
            }
        }
        #endregion

        #endregion
        /// <summary>
        /// Records one event receiver definition for CreateManifest to write. The integer host
        /// type, synchronization and type are cast straight to their enums with no range check. A
        /// non-empty url takes precedence, and the assembly and class are then left unset. A null
        /// data or filter leaves that field unset. Synchronization and Credential are flagged as
        /// specified so that they are serialized.
        /// </summary>
        public void AddEventReceiver( Guid id, string name, Guid webId, Guid hostId, int hostType, int synchronization, int type, int sequenceNumber, string assembly, string className, string data, string filter, int credential, string url)
        {
            SPEventReceiverDefinition item = new SPEventReceiverDefinition();
            item.Id = id.ToString();
            item.Name = name;
            item.WebId = webId.ToString();
            item.HostId = hostId.ToString();
            item.HostType = (SPEventHostType)hostType;
            item.Synchronization = (SPEventReceiverSynchronization)synchronization;
            item.SynchronizationSpecified = true;
            item.Type = (SPEventReceiverType)type;
            item.SequenceNumber = sequenceNumber;
            if (!string.IsNullOrEmpty(url))
            {
                item.Url = url;
            }
            else
            {
                item.Assembly = assembly;
                item.Class = className;
            }
            if( data != null)
            {
                item.Data = data;
            }
            if( filter != null)
            {
                item.Filter = filter;
            }
            item.Credential= credential;
            item.CredentialSpecified = true;
            // Must be called before the first CreateManifest call, since later calls return early
            // and never read this list again.
            EventReceivers.Add(item);
        }
    }
}
