/*
 * Builds the deployment manifest for one SharePoint list item exported as a file. The constructor
 * registers the item as both an export object and a root object. AddEventReceiver collects
 * receiver definitions in EventReceivers. CreateManifest then assembles attachments, receivers,
 * sorted versions and current fields into the item, wraps it, adds optional role and
 * role-assignment objects, and passes each object through the cache into manifestObjects.
 * Receivers must be added before the first CreateManifest call, because later calls return early
 * once manifestObjects holds anything.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>
    /// SharePoint ListItem Deployment Package Extraction. subclass of ExportItemBase
    /// </summary>
    class ExportItemPackageBuilder : ExportItemBase, IExportItemPackageBuilder
    {
        // event receivers attached to the list item
        protected List<v2013.Manifest.SPEventReceiverDefinition> EventReceivers = new List<v2013.Manifest.SPEventReceiverDefinition>();

        /// <summary>
        /// Passes DeploymentObjectType.ListItem and ListItemDocType.File to the base class, so
        /// every instance describes a file-type list item; groupName is the only argument the base
        /// class does not receive.
        /// </summary>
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
                ListItemDocType.File,
                moderationStatus,
                cache)
        {
            // The label tags the log entries, and the try/finally pairs MethodStart with MethodEnd
            // even when registration throws.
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
            // Same logging pattern as the constructor; MethodEnd in the finally block also runs on
            // the early return below.
            string thisMethod = "v2013.ExportItemPackageBuilder.CreateManifest";
            Logger.MethodStart(thisMethod);
            // The Count check makes the method idempotent: a second call leaves manifestObjects
            // unchanged, so receivers, roles or versions added after the first call never reach
            // the manifest.
            try
            {
                // if the manifest has been created return
                if (manifestObjects.Count > 0) { return; }

                // create a list of objects to be added to the ListItem tag
                List<Object> ListItemObjects = new List<object>();

                // Extract Attachments
                if (attachments.Count > 0)
                {
                    SPAttachmentCollection attachmentColl = new SPAttachmentCollection();
                    // The array is sized to the dictionary count so CopyTo fills it exactly;
                    // element order follows the dictionary's enumeration order.
                    SPAttachment[] attachmentArray = new SPAttachment[attachments.Count];

                    attachments.Values.CopyTo(attachmentArray, 0);
                    attachmentColl.Attachment = attachmentArray;
                    ListItemObjects.Add(attachmentColl);
                }

                // Extract Event Receivers
                if (EventReceivers.Count > 0)
                {
                    v2013.Manifest.SPEventReceiverDefinitionCollection EventReceiverColl = new v2013.Manifest.SPEventReceiverDefinitionCollection();
                    // Receivers are copied in the order AddEventReceiver was called.
                    v2013.Manifest.SPEventReceiverDefinition[] EventReceiverArray = new v2013.Manifest.SPEventReceiverDefinition[EventReceivers.Count];

                    EventReceivers.CopyTo(EventReceiverArray, 0);
                    EventReceiverColl.EventReceiver = EventReceiverArray;
                    ListItemObjects.Add(EventReceiverColl);
                }

                // Extract ListItemVersions
                if (itemVersions.Count > 1)
                {
                    // A version collection is emitted only for two or more versions; a single
                    // version is represented by the current field collection added further down.
                    // The dictionary values are sorted with CompareItemVersion so manifest order
                    // does not depend on dictionary order.
                    List<SPListItem> versions = new List<SPListItem>(itemVersions.Values);

                    // Sort the versions
                    versions.Sort(delegate(SPListItem spf1, SPListItem spf2) { return ExportItemBase.CompareItemVersion(spf1, spf2); });

                    foreach (SPListItem digItem in versions)
                    {
                        // Each version gets its own Items array holding at most one field
                        // collection, keyed by its Version string. For example, with versions
                        // "1.0" and "2.0" and fields recorded only for "2.0", the "1.0" element
                        // gets an empty, non-null array.
                        List<Object> versionItems = new List<Object>();
                        if (itemVersionFields.ContainsKey(digItem.Version))
                        {
                            v2013.Manifest.SPFieldCollection fieldColl = new v2013.Manifest.SPFieldCollection();
                            fieldColl.Field = itemVersionFields[digItem.Version].ToArray();
                            versionItems.Add(fieldColl);
                        }
                        digItem.Items = versionItems.ToArray();
                    }

                    SPListItemVersionCollection listItemVersionColl = new SPListItemVersionCollection();
                    listItemVersionColl.ListItem = versions.ToArray();
                    ListItemObjects.Add(listItemVersionColl);
                }

                // fields
                v2013.Manifest.SPFieldCollection listItemFieldsColl = new v2013.Manifest.SPFieldCollection();
                // The current fields come from itemVersionFields under listItem.Version, so an
                // entry for the current version must already exist when this runs.
                listItemFieldsColl.Field = this.itemVersionFields[listItem.Version].ToArray();
                ListItemObjects.Add(listItemFieldsColl);

                // Field Set Back to array and now fill in manifest
                if (ListItemObjects.Count > 0)
                {
                    // Items keep the insertion order: attachments, event receivers, versions, then
                    // current fields.
                    listItem.Items = ListItemObjects.ToArray();
                }
                else
                {
                    listItem.Items = null;
                }

                // wrap List in Generic object
                Manifest.SPGenericObject manifestObject = new Manifest.SPGenericObject();
                // The generic wrapper reuses the item's Id; ParentId is the parent list, and the
                // Url joins the parent web URL with the item's FileUrl.
                manifestObject.Id = listItem.Id;
                manifestObject.ObjectType = SPObjectType.SPListItem;
                manifestObject.ObjectTypeSpecified = true;
                manifestObject.ParentId = listItem.ParentListId;
                manifestObject.ParentWebId = listItem.ParentWebId;
                manifestObject.ParentWebUrl = parentWebUrl;
                manifestObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
                manifestObject.Item = listItem;

                // The value stored is whatever cache.AddItem returns for the wrapper.
                manifestObjects.Add(cache.AddItem(manifestObject));

                // Roles
                if (this.roles.Count > 0)
                {
                    Manifest.SPGenericObject roleObject = new Manifest.SPGenericObject();
                    // A new GUID is generated for each call, so the roles object has no stable
                    // identity across exports.
                    roleObject.Id = Guid.NewGuid().ToString();
                    roleObject.ObjectType = SPObjectType.DeploymentRoles;
                    roleObject.ObjectTypeSpecified = true;
                    // Unlike the item wrapper, the roles object is parented to the web rather than
                    // the list, so ParentId and ParentWebId hold the same GUID.
                    roleObject.ParentId = listItem.ParentWebId;
                    roleObject.ParentWebId = listItem.ParentWebId;
                    roleObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoles newDeploymentRoles = new DeploymentRoles();
                    newDeploymentRoles.Role = roles.ToArray();
                    roleObject.Item = newDeploymentRoles;

                    manifestObjects.Add(cache.AddItem(roleObject));
                }

                // Role Assignments
                if (this.roleAssignments.Count > 0)
                {
                    Manifest.SPGenericObject roleAssignmentObject = new Manifest.SPGenericObject();
                    // Follows the same pattern as the roles object: a fresh GUID, web-level
                    // parenting, and addition only when at least one assignment was collected.
                    roleAssignmentObject.Id = Guid.NewGuid().ToString();
                    roleAssignmentObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    roleAssignmentObject.ObjectTypeSpecified = true;
                    roleAssignmentObject.ParentId = listItem.ParentWebId;
                    roleAssignmentObject.ParentWebId = listItem.ParentWebId;
                    roleAssignmentObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoleAssignments newDeploymentRoleAssignments = new DeploymentRoleAssignments();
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

        /// <summary>
        /// Builds one manifest receiver definition and appends it to EventReceivers for the next
        /// CreateManifest call.
        /// </summary>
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
            v2013.Manifest.SPEventReceiverDefinition newSPEventReceiverDefinition = new v2013.Manifest.SPEventReceiverDefinition();
            newSPEventReceiverDefinition.Id = id.ToString();
            newSPEventReceiverDefinition.Name = name;
            newSPEventReceiverDefinition.WebId = webId.ToString();
            newSPEventReceiverDefinition.HostId = hostId.ToString();
            // The integer arguments are cast straight to the enum types with no range check, so a
            // value that matches no named member passes through unchanged as an unnamed enum
            // value.
            newSPEventReceiverDefinition.HostType = (SPEventHostType) hostType;
            newSPEventReceiverDefinition.Synchronization = (SPEventReceiverSynchronization)synchronization;
            // The Specified flags mark Synchronization and Credential as set so they are written
            // with the definition; the other enum fields have no such flag here.
            newSPEventReceiverDefinition.SynchronizationSpecified = true;
            newSPEventReceiverDefinition.Type = (SPEventReceiverType) type;
            newSPEventReceiverDefinition.SequenceNumber = sequenceNumber;

            // A non-empty url makes the definition URL-based and leaves assembly and className
            // unused. With url null or "", the assembly and class names are written instead; for
            // example, url "" with className "X" sets Class to "X".
            if (!string.IsNullOrEmpty(url))
                newSPEventReceiverDefinition.Url = url;
            else
            {
                newSPEventReceiverDefinition.Assembly = assembly;
                newSPEventReceiverDefinition.Class = className;
            }

            // A null data or filter leaves the field unset, while an empty string is still
            // assigned.
            if (data != null)
                newSPEventReceiverDefinition.Data = data;

            if (filter != null)
                newSPEventReceiverDefinition.Filter = filter;

            newSPEventReceiverDefinition.Credential = credential;
            newSPEventReceiverDefinition.CredentialSpecified = true;
            // No duplicate check is made, so adding the same id twice yields two entries in the
            // receiver collection.
            this.EventReceivers.Add(newSPEventReceiverDefinition);
        }
        #endregion
    }
}
