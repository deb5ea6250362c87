/*
 * Builds the 2019-schema deployment manifest entry for one SharePoint list, extending ExportList.
 * The constructor copies the list's properties into a manifest SPList object and registers the
 * list as the export's root object. CreateManifest later wraps the collections kept by the base
 * class (fields, indexes, content types, views, forms, event receivers, user resources, folders,
 * files, roles and role assignments) into generic manifest objects and adds each one through the
 * shared cache to manifestObjects. It does nothing if manifestObjects already has entries, so
 * everything must be gathered before the first call. AddQuickLaunch edits the same list field.
 */
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest.SPList;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest.SPGenericObject;
using SPUserResourceCollection = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceCollection;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    /// <summary>
    /// Version-specific list builder: it feeds inherited collections into one SPList manifest
    /// object and emits generic objects around it.
    /// </summary>
    internal class ExportListPackageBuilder : ExportList, IExportListPackageBuilder
    {
        /// <summary>
        /// The single manifest list object: filled by the constructor, given its Items by
        /// CreateManifest, and changed by AddQuickLaunch.
        /// </summary>
        private SPList list = new SPList();

        /// <summary>
        /// Values shared with other versions go to the base constructor; templateFeatureId, flags2,
        /// direction, security, version, resources, validation, followable and the version limits
        /// are used only in this body.
        /// </summary>
        internal ExportListPackageBuilder(Service.Types.TargetInformation targetInformation, String temporaryFolder, Guid listId, Guid rootFolderId, Guid parentFolderId, String title, Guid parentWebId, String parentWebUrl, String leafName, Valnenix.PowerControls.Types.SharePoint.Enumerations.SharePointListServerTemplate baseTemplate, String siteUrl, Guid? templateFeatureId, String imageUrl, SPBaseType listBaseType, Int64 flags, Int64? flags2, String dirLocationName, DateTime timeCreated, int? authorId, int listDirection, String listDescription, int listReadSecurity, int listWriteSecurity, int listVersion, String titleResource, String descriptionResource, String dataSource, String validationFormula, String validationMessage, String welcomePageUrl, String metaInfo, Boolean followable, int? maxMajorVersions, int? maxMajorWithMinorVersions, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, welcomePageUrl, metaInfo, cache)
        {
            // The tag pairs MethodStart with MethodEnd; the finally block logs the end even when a
            // step throws.
            String methodTag = "v2019.ExportListPackageBuilder.CTOR";

            Logger.MethodStart(methodTag);

            try
            {
                list.Id = listId.ToString();
                list.ParentWebId = parentWebId.ToString();
                list.RootFolderId = rootFolderId.ToString();
                list.ParentWebUrl = parentWebUrl;
                // The root folder URL joins web URL, directory and leaf name; the same value is
                // passed to AddRootObject below and becomes the list object's Url in
                // CreateManifest.
                list.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName, leafName);
                list.Title = title;
                // The template is stored as the enum's numeric value in text, so a member with
                // value 100 is written as "100".
                list.BaseTemplate = ((int)baseTemplate).ToString();

                // A null feature id leaves TemplateFeatureId unset rather than writing an empty
                // string.
                if (templateFeatureId != null)
                {
                    list.TemplateFeatureId = templateFeatureId.ToString();
                }

                list.BaseType = listBaseType;
                // Each value-type property set here is paired with a Specified flag set to true so
                // the object marks the value as present; properties whose flag stays false are
                // left unmarked.
                list.BaseTypeSpecified = true;

                list.ImageUrl = imageUrl;

                // Maps the numeric direction to its text: 0 gives "none", 1 "ltr", 2 "rtl", and
                // any other value, such as 5 or -1, falls back to "none".
                switch (listDirection)
                {
                    case 0:
                        list.Direction = "none";
                        break;
                    case 1:
                        list.Direction = "ltr";
                        break;
                    case 2:
                        list.Direction = "rtl";
                        break;
                    default:
                        list.Direction = "none";
                        break;
                }

                list.Description = listDescription;
                list.ReadSecurity = listReadSecurity;
                list.ReadSecuritySpecified = true;
                list.WriteSecurity = listWriteSecurity;
                list.WriteSecuritySpecified = true;
                list.Version = listVersion;
                list.VersionSpecified = true;
                list.Created = timeCreated;
                list.CreatedSpecified = true;
                // Both resource strings pass through the base helpers FixTitleResource and
                // FixDescriptionResource instead of being stored as given.
                list.TitleResource = FixTitleResource(titleResource);
                list.DescriptionResource = FixDescriptionResource(descriptionResource);
                list.DataSource = dataSource;
                list.ValidationFormula = validationFormula;
                list.ValidationMessage = validationMessage;

                // With no author id the Author property stays unset.
                if (authorId.HasValue)
                {
                    list.Author = authorId.Value.ToString();
                }

                // Followable is written only when true; a false value leaves both the value and
                // its Specified flag at their defaults.
                if (followable)
                {
                    list.Followable = followable;
                    list.FollowableSpecified = true;
                }

                // Each version limit is written only when the caller supplies one; null leaves its
                // Specified flag false.
                if (maxMajorVersions.HasValue == true)
                {
                    list.MajorVersionLimitSpecified = true;
                    list.MajorVersionLimit = maxMajorVersions.Value;
                }

                if (maxMajorWithMinorVersions.HasValue == true)
                {
                    list.MajorWithMinorVersionsLimitSpecified = true;
                    list.MajorWithMinorVersionsLimit = maxMajorWithMinorVersions.Value;
                }

                // AddParameters receives the list together with both flag words; flags2 may be
                // null.
                AddParameters(list, flags, flags2);

                // Registers the list as the root object of the export, keyed by its id and root
                // folder URL under the parent web.
                AddRootObject(DeploymentObjectType.List, listId, list.RootFolderUrl, parentWebId, parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(methodTag);
            }
        }

        /// <summary>
        /// Assembles the list's child collections and wraps the list, its folders, files, roles and
        /// role assignments in SPGenericObject entries added to manifestObjects via cache.AddItem.
        /// </summary>
        public override void CreateManifest()
        {
            String methodTag = "v2019.ExportListPackageBuilder.CreateManifest";

            Logger.MethodStart(methodTag);

            try
            {
                // Guard against repeat calls: once any object is in manifestObjects the method
                // returns, so collections added later are not reflected in list.Items.
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                List<object> items = new List<object>();

                // When the temporary export file for fileId exists, the field collection holds one
                // placeholder field named by GetListFieldPlaceHolder(fileId); with no such file no
                // field collection is added.
                if (TempExportFileExists(GetTempExportFilePath(fileId.ToString())) == true)
                {
                    SPField field = new SPField();
                    field.Name = ExportPackageBuilderBase.GetListFieldPlaceHolder(fileId);

                    SPFieldCollection fieldCollection = new SPFieldCollection();
                    fieldCollection.Field = new SPField[] { field };

                    items.Add(fieldCollection);
                }

                if (fieldIndexes.Count > 0)
                {
                    SPFieldIndexCollection indexCollection = new SPFieldIndexCollection();
                    indexCollection.Index = fieldIndexes.ToArray();
                    items.Add(indexCollection);
                }

                // Content types are added only when Any is non-null and non-empty; the null check
                // comes first so Count is never called on null.
                if (contentTypeCollection.Any != null && contentTypeCollection.Any.Count() > 0)
                {
                    items.Add(contentTypeCollection);
                }

                if (views.Count > 0)
                {
                    SPViewCollection1 viewCollection = new SPViewCollection1();
                    viewCollection.View = views.ToArray();
                    items.Add(viewCollection);
                }

                if (forms.Count > 0)
                {
                    SPFormCollection formCollection = new SPFormCollection();
                    formCollection.Form = forms.ToArray();
                    items.Add(formCollection);
                }

                if (eventReceivers.Count > 0)
                {
                    SPEventReceiverDefinitionCollection eventReceiversCollection = new SPEventReceiverDefinitionCollection();
                    eventReceiversCollection.EventReceiver = eventReceivers.ToArray();
                    items.Add(eventReceiversCollection);
                }

                if (userResourceValues.Count > 0)
                {
                    SPUserResourceCollection userResources = new SPUserResourceCollection();
                    userResources.Resource = userResourceValues.ToArray();
                    items.Add(userResources);
                }

                // Items keeps a fixed order: fields, indexes, content types, views, forms, event
                // receivers, user resources; empty collections are skipped, so the array may be
                // empty.
                list.Items = items.ToArray();

                // Each folder becomes a generic object whose Url joins the web URL and the
                // folder's URL; the value returned by cache.AddItem is what goes into
                // manifestObjects.
                foreach (SPFolder folder in this.folders.Values)
                {
                    SPGenericObject folderObject = new SPGenericObject();
                    folderObject.ObjectType = SPObjectType.SPFolder;
                    folderObject.ObjectTypeSpecified = true;
                    folderObject.Id = folder.Id;
                    folderObject.ParentId = folder.ParentFolderId;
                    folderObject.ParentWebId = folder.ParentWebId;
                    folderObject.ParentWebUrl = folder.ParentWebUrl;
                    folderObject.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
                    folderObject.Item = folder;
                    this.manifestObjects.Add(cache.AddItem(folderObject));
                }

                // Files follow the folder pattern, taking their parent from file.ParentId.
                foreach (SPFile file in this.files.Values)
                {
                    SPGenericObject fileObject = new SPGenericObject();
                    fileObject.ObjectType = SPObjectType.SPFile;
                    fileObject.ObjectTypeSpecified = true;
                    fileObject.Id = file.Id;
                    fileObject.ParentId = file.ParentId;
                    fileObject.ParentWebId = file.ParentWebId;
                    fileObject.ParentWebUrl = file.ParentWebUrl;
                    fileObject.Url = SharePointStaticFunctions.CombineSharePointPaths(file.ParentWebUrl, file.Url);
                    fileObject.Item = file;
                    this.manifestObjects.Add(cache.AddItem(fileObject));
                }

                // The list object comes after folders and files; its ParentId is the parent web
                // id, and its Url is the root folder URL built in the constructor.
                SPGenericObject listObject = new SPGenericObject();
                listObject.Id = list.Id;
                listObject.ObjectType = SPObjectType.SPList;
                listObject.ObjectTypeSpecified = true;
                listObject.ParentId = list.ParentWebId;
                listObject.ParentWebId = list.ParentWebId;
                listObject.ParentWebUrl = list.ParentWebUrl;
                listObject.Url = list.RootFolderUrl;
                listObject.Item = list;

                this.manifestObjects.Add(cache.AddItem(listObject));

                // Role definitions are wrapped in one object with a fresh random Guid as id, so
                // its id differs on every build; its parent is the web, not the list.
                if (roles.Count > 0)
                {
                    SPGenericObject deploymentRoleDefinitions = new SPGenericObject();
                    deploymentRoleDefinitions.Id = Guid.NewGuid().ToString();
                    deploymentRoleDefinitions.ObjectType = SPObjectType.DeploymentRoles;
                    deploymentRoleDefinitions.ObjectTypeSpecified = true;
                    deploymentRoleDefinitions.ParentId = parentWebId.ToString();
                    deploymentRoleDefinitions.ParentWebId = parentWebId.ToString();
                    deploymentRoleDefinitions.ParentWebUrl = parentWebUrl;

                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = roles.ToArray();

                    deploymentRoleDefinitions.Item = deploymentRoles;
                    this.manifestObjects.Add(cache.AddItem(deploymentRoleDefinitions));
                }

                // Role assignments use the same wrapping as role definitions, again with a new
                // random id and the web as parent.
                if (roleAssignments.Count > 0)
                {
                    SPGenericObject deploymentRoleAssignments = new SPGenericObject();
                    deploymentRoleAssignments.Id = Guid.NewGuid().ToString();
                    deploymentRoleAssignments.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    deploymentRoleAssignments.ObjectTypeSpecified = true;
                    deploymentRoleAssignments.ParentId = parentWebId.ToString();
                    deploymentRoleAssignments.ParentWebId = parentWebId.ToString();
                    deploymentRoleAssignments.ParentWebUrl = parentWebUrl;

                    DeploymentRoleAssignments deploymentRoleAssignment = new DeploymentRoleAssignments();
                    deploymentRoleAssignment.RoleAssignment = roleAssignments.ToArray();

                    deploymentRoleAssignments.Item = deploymentRoleAssignment;
                    this.manifestObjects.Add(cache.AddItem(deploymentRoleAssignments));
                }
            }
            finally
            {
                Logger.MethodEnd(methodTag);
            }
        }

        /// <summary>
        /// Unlike Followable, the value is written and marked present even when false, so an
        /// explicit false reaches the manifest.
        /// </summary>
        public void AddQuickLaunch(bool onQuickLaunch)
        {
            list.OnQuickLaunch = onQuickLaunch;
            list.OnQuickLaunchSpecified = true;
        }
    }
}
