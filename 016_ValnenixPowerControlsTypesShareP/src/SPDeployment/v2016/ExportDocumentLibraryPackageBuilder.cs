/*
 * Builds the manifest records that describe one document library in a SharePoint content
 * deployment export package. The constructor copies the library's properties into a
 * Manifest.SPDocumentLibrary and registers the list as a root object of the export. CreateManifest
 * later gathers the fields, views, forms, receivers, folders, files, roles and role assignments
 * held by the ExportList base class. It wraps the library, its folders and files, and any role
 * data in SPGenericObject entries, each added to the shared cache and to manifestObjects.
 * AddQuickLaunch only sets the quick-launch flag on the same library record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>
    /// Builds on ExportList, which supplies the collections read in CreateManifest
    /// (manifestObjects, fieldIndexes, views, forms, folders, files, roles and others) as well as
    /// the cache.
    /// </summary>
    internal class ExportDocumentLibraryPackageBuilder : ExportList, IExportDocumentLibraryPackageBuilder
    {
        /// <summary>
        /// The one manifest record for this library; the constructor fills its properties,
        /// CreateManifest sets its Items, and AddQuickLaunch changes its quick-launch flag.
        /// </summary>
        private Manifest.SPDocumentLibrary documentLibrary = new Manifest.SPDocumentLibrary();

        /// <summary>
        /// Parameters such as security, version, description, resources and version limits are not
        /// passed to the base constructor; this body writes them only into documentLibrary.
        /// </summary>
        internal ExportDocumentLibraryPackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, Guid listId, Guid rootFolderId, Guid parentFolderId, string title, Guid parentWebId, string parentWebUrl, string leafName, Enumerations.SharePointListServerTemplate baseTemplate,
            string siteUrl, Guid? templateFeatureId, string imageUrl, SPBaseType listBaseType, long flags, long? flags2, string dirLocationName, DateTime timeCreated, int? authorId, int listDirection, string listDescription, int listReadSecurity, int listWriteSecurity, int listVersion,
            Guid? origTemplateId, string welcomePageUrl, string metaInfo, string titleResource, string descriptionResource, string dataSource, string validationFormula, string validationMessage, bool followable, int? maxMajorVersions, int? maxMajorWithMinorVersions, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate,
            siteUrl, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, welcomePageUrl, metaInfo, cache)
        {
            // Tag passed to Logger.MethodStart and Logger.MethodEnd so both log lines name the
            // same method.
            string methodName = "v2013.ExportDocumentLibraryPackageBuilder.CTOR";

            Logger.MethodStart(methodName);

            // The finally block logs the method end even if a step throws; the exception itself
            // still propagates to the caller.
            try
            {
                // The base constructor has already run, so the base fields listId and rootFolderId
                // are set and are formatted as Guid strings here.
                documentLibrary.Id = this.listId.ToString();
                documentLibrary.RootFolderId = this.rootFolderId.ToString();
                
                // Author is set only when an author id is supplied; otherwise it keeps whatever
                // value the new record starts with.
                if (authorId.HasValue)
                {
                    documentLibrary.Author = authorId.Value.ToString();
                }

                // The root folder URL is built from the web URL, directory location and leaf name;
                // the same value is later used in AddRootObject and as the library entry's Url in
                // CreateManifest.
                documentLibrary.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName, leafName);

                documentLibrary.ParentWebId = this.parentWebId.ToString();
                documentLibrary.ParentWebUrl = parentWebUrl;
                documentLibrary.Title = title;
                // The template is stored as its enum's integer value in text form, so an enum
                // member whose value is n becomes the string "n".
                documentLibrary.BaseTemplate = ((int)baseTemplate).ToString();

                if (templateFeatureId.HasValue)
                {
                    // Calling ToString on a nullable Guid that has a value gives the plain Guid
                    // text.
                    documentLibrary.TemplateFeatureId = templateFeatureId.ToString();
                }

                documentLibrary.BaseType = listBaseType;
                // Under the XmlSerializer convention, a value-type member is written only when its
                // matching Specified flag is true, so each such flag is set together with its
                // value.
                documentLibrary.BaseTypeSpecified = true;

                documentLibrary.ImageUrl = imageUrl;
                documentLibrary.Description = listDescription;

                // Maps 0 to "none", 1 to "ltr" and 2 to "rtl"; any other value, for example 5 or
                // -1, also falls back to "none".
                switch (listDirection)
                {
                    case 0: documentLibrary.Direction = "none";
                        break;
                    case 1: documentLibrary.Direction = "ltr";
                        break;
                    case 2: documentLibrary.Direction = "rtl";
                        break;
                    default: documentLibrary.Direction = "none";
                        break;
                }

                documentLibrary.WriteSecurity = listWriteSecurity;
                documentLibrary.WriteSecuritySpecified = true;
                
                documentLibrary.ReadSecurity = listReadSecurity;
                documentLibrary.ReadSecuritySpecified = true;
                
                documentLibrary.Version = listVersion;
                documentLibrary.VersionSpecified = true;

                documentLibrary.TitleResource = FixTitleResource(titleResource);
                documentLibrary.DescriptionResource = FixDescriptionResource(descriptionResource);
                documentLibrary.DataSource = dataSource;
                documentLibrary.ValidationFormula = validationFormula;
                documentLibrary.ValidationMessage = validationMessage;
                documentLibrary.Created = timeCreated;
                documentLibrary.CreatedSpecified = true;

                // Followable is written only when true; when it is false, FollowableSpecified
                // stays unset and the value is left out of the output.
                if (followable)
                {
                    documentLibrary.Followable = followable;
                    documentLibrary.FollowableSpecified = true;
                }

                if (origTemplateId != null)
                {
                    documentLibrary.DocumentTemplateId = origTemplateId.Value.ToString();
                }

                // Each version limit and its Specified flag are set only when a limit is supplied,
                // so a null leaves that limit out of the manifest.
                if (maxMajorVersions != null)
                {
                    documentLibrary.MajorVersionLimitSpecified = true;
                    documentLibrary.MajorVersionLimit = maxMajorVersions.Value;
                }
                
                if (maxMajorWithMinorVersions != null)
                {
                    documentLibrary.MajorWithMinorVersionsLimitSpecified = true;
                    documentLibrary.MajorWithMinorVersionsLimit = maxMajorWithMinorVersions.Value;
                }

                // Hands the library record and both flag words to the base class's AddParameters,
                // which runs after all properties above have been assigned.
                AddParameters(documentLibrary, flags, flags2);
                // Registers the list as a root object of the export, using the root folder URL
                // computed above.
                AddRootObject(DeploymentObjectType.List, this.listId, documentLibrary.RootFolderUrl, this.parentWebId, parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public override void CreateManifest()
        {
            string methodName = "v2013.ExportDocumentLibraryPackageBuilder.CreateManifest";

            Logger.MethodStart(methodName);

            try
            {
                // If manifest objects already exist, the method returns at once, so a repeated
                // call does not add the same folders, files or library a second time.
                if (this.manifestObjects.Count > 0)
                {
                    return;
                }

                // Child collections are added in a fixed order: field placeholder, field indexes,
                // content types, views, forms, event receivers, then user resources. Empty ones
                // are skipped.
                List<object> items = new List<object>();

                // A field entry is written only when a temporary export file for fileId exists;
                // the entry carries only a placeholder name from GetListFieldPlaceHolder.
                if (TempExportFileExists(GetTempExportFilePath(fileId.ToString())))
                {                            
                    v2010.Manifest.SPField field = new v2010.Manifest.SPField();

                    field.Name = GetListFieldPlaceHolder(fileId);

                    v2013.Manifest.SPFieldCollection fieldCollection = new v2013.Manifest.SPFieldCollection();

                    fieldCollection.Field = new v2010.Manifest.SPField[] { field };

                    items.Add(fieldCollection);
                }

                if (this.fieldIndexes.Count > 0)
                {
                    SPFieldIndexCollection fieldIndexCollection = new SPFieldIndexCollection();

                    fieldIndexCollection.Index = this.fieldIndexes.ToArray();

                    items.Add(fieldIndexCollection);
                }

                // Checks Any for null before counting it, so a content type collection with no
                // entries is never added.
                if (this.contentTypeCollection.Any != null && this.contentTypeCollection.Any.Count() > 0)
                {
                    items.Add(this.contentTypeCollection);
                }

                if (this.views.Count > 0)
                {
                    v2010.Manifest.SPViewCollection1 viewCollection = new v2010.Manifest.SPViewCollection1();

                    viewCollection.View = this.views.ToArray();

                    items.Add(viewCollection);
                }

                if (this.forms.Count > 0)
                {
                    SPFormCollection formCollection = new SPFormCollection();

                    formCollection.Form = this.forms.ToArray();

                    items.Add(formCollection);
                }

                if (this.eventReceivers.Count > 0)
                {
                    v2013.Manifest.SPEventReceiverDefinitionCollection eventReceiverCollection = new v2013.Manifest.SPEventReceiverDefinitionCollection();
                    // The receivers are copied into an array of exactly their count because the
                    // manifest collection takes an array, not the source collection.
                    v2013.Manifest.SPEventReceiverDefinition[] arr = new v2013.Manifest.SPEventReceiverDefinition[this.eventReceivers.Count];

                    this.eventReceivers.CopyTo(arr, 0);
                    
                    eventReceiverCollection.EventReceiver = arr;

                    items.Add(eventReceiverCollection);
                }

                if (this.userResourceValues.Count > 0)
                {
                    v2013.Manifest.SPUserResourceCollection userResourceCollection = new v2013.Manifest.SPUserResourceCollection();
                    v2013.Manifest.SPUserResourceDefinition[] arr = new v2013.Manifest.SPUserResourceDefinition[this.userResourceValues.Count];

                    this.userResourceValues.CopyTo(arr, 0);

                    userResourceCollection.Resource = arr;

                    items.Add(userResourceCollection);
                }

                // Assigning Items replaces any earlier child list on the library record.
                documentLibrary.Items = items.ToArray();

                // Folders are added first, then files, then the library itself, then roles and
                // role assignments; this is the order they take in manifestObjects.
                foreach (SPFolder folder in this.folders.Values)
                {
                    Manifest.SPGenericObject folderInfo = new Manifest.SPGenericObject();

                    folderInfo.ObjectType = SPObjectType.SPFolder;
                    folderInfo.ObjectTypeSpecified = true;

                    folderInfo.Id = folder.Id;
                    folderInfo.ParentId = folder.ParentFolderId;
                    folderInfo.ParentWebId = folder.ParentWebId;
                    folderInfo.ParentWebUrl = folder.ParentWebUrl;
                    // Each folder's Url joins its web URL with its own Url.
                    folderInfo.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
                    folderInfo.Item = folder;

                    // Each record is added to the shared cache, and the value AddItem returns is
                    // what goes into manifestObjects.
                    this.manifestObjects.Add(this.cache.AddItem(folderInfo));
                }

                foreach (v2013.Manifest.SPFile listItem in this.files.Values)
                {
                    Manifest.SPGenericObject listItemInfo = new Manifest.SPGenericObject();

                    listItemInfo.ObjectType = SPObjectType.SPFile;
                    listItemInfo.ObjectTypeSpecified = true;

                    listItemInfo.Id = listItem.Id;
                    listItemInfo.ParentId = listItem.ParentId;
                    listItemInfo.ParentWebId = listItem.ParentWebId;
                    listItemInfo.ParentWebUrl = listItem.ParentWebUrl;
                    listItemInfo.Url = SharePointStaticFunctions.CombineSharePointPaths(listItem.ParentWebUrl, listItem.Url);
                    listItemInfo.Item = listItem;

                    this.manifestObjects.Add(this.cache.AddItem(listItemInfo));
                }
                
                // The library's ParentId is its parent web's id, since a list's parent in this
                // record is the web rather than a folder.
                Manifest.SPGenericObject listInfo = new Manifest.SPGenericObject();

                listInfo.Id = this.documentLibrary.Id;
                listInfo.ObjectType = SPObjectType.SPDocumentLibrary;
                listInfo.ObjectTypeSpecified = true;

                listInfo.ParentId = this.documentLibrary.ParentWebId;
                listInfo.ParentWebId = this.documentLibrary.ParentWebId;
                listInfo.ParentWebUrl = this.documentLibrary.ParentWebUrl;
                listInfo.Url = this.documentLibrary.RootFolderUrl;
                listInfo.Item = this.documentLibrary;

                this.manifestObjects.Add(this.cache.AddItem(listInfo)); 

                if (this.roles.Count > 0)
                {
                    Manifest.SPGenericObject roleDefs = new Manifest.SPGenericObject();

                    // A fresh Guid is generated on each run as the Id of the role definitions
                    // record.
                    roleDefs.Id = Guid.NewGuid().ToString();
                    roleDefs.ObjectType = SPObjectType.DeploymentRoles;
                    roleDefs.ObjectTypeSpecified = true;
                    roleDefs.ParentId = this.parentWebId.ToString();
                    roleDefs.ParentWebId = this.parentWebId.ToString();
                    roleDefs.ParentWebUrl = this.parentWebUrl;

                    DeploymentRoles item = new DeploymentRoles();

                    item.Role = this.roles.ToArray();

                    roleDefs.Item = item;

                    this.manifestObjects.Add(this.cache.AddItem(roleDefs));
                }

                // Role assignments get their own record with a new Guid, under the same parent web
                // as the role definitions.
                if (this.roleAssignments.Count > 0)
                {
                    Manifest.SPGenericObject roleAssignments = new Manifest.SPGenericObject();

                    roleAssignments.Id = Guid.NewGuid().ToString();
                    roleAssignments.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    roleAssignments.ObjectTypeSpecified = true;
                    roleAssignments.ParentId = this.parentWebId.ToString();
                    roleAssignments.ParentWebId = this.parentWebId.ToString();
                    roleAssignments.ParentWebUrl = this.parentWebUrl;

                    DeploymentRoleAssignments item = new DeploymentRoleAssignments();

                    item.RoleAssignment = this.roleAssignments.ToArray();

                    roleAssignments.Item = item;

                    this.manifestObjects.Add(this.cache.AddItem(roleAssignments));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Sets the quick-launch flag and its Specified marker together so the value is written out
        /// even when it is false.
        /// </summary>
        public void AddQuickLaunch(bool onQuickLaunch)
        {
            this.documentLibrary.OnQuickLaunch = onQuickLaunch;
            this.documentLibrary.OnQuickLaunchSpecified = true;
        }
    }
}
