/*
 * Builds the manifest for a document library export package on top of ExportList. The constructor
 * copies the library's properties into the documentLibrary element and registers the list as the
 * package's root object. CreateManifest then wraps the inherited collections (fields, indexes,
 * content types, views, forms, event receivers, user resources, folders, files, roles and role
 * assignments) as child items or as generic objects added through the cache. AddQuickLaunch edits
 * the same documentLibrary instance that CreateManifest attaches to the library object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    /// <summary>
    /// Keeps one SPDocumentLibrary element for the library; the constructor fills its properties
    /// and CreateManifest fills its Items and wraps it.
    /// </summary>
    internal class ExportDocumentLibraryPackageBuilder : ExportList, IExportDocumentLibraryPackageBuilder
    {

        /// <summary>
        /// The only manifest element for this library. The constructor and AddQuickLaunch set its
        /// properties, and CreateManifest sets Items and uses it as the Item of the library's
        /// generic object.
        /// </summary>
        private SPDeployment.v2019.Manifest.SPDocumentLibrary documentLibrary = new Manifest.SPDocumentLibrary();
        /// <summary>
        /// The base constructor receives only the shared list arguments. The document-library-only
        /// values (feature id, flags2, direction, security, version limits, resources, validation,
        /// followable) are written into documentLibrary and are not kept anywhere else.
        /// </summary>
        internal ExportDocumentLibraryPackageBuilder(
            Service.Types.TargetInformation targetInformation,
            string temporaryFolder,
            Guid listId,
            Guid rootFolderId,
            Guid parentFolderId,
            string title,
            Guid parentWebId,
            string parentWebUrl,
            string leafName,
            SharePointListServerTemplate baseTemplate,
            string siteUrl,
            Guid? templateFeatureId,
            string imageUrl,
            SPBaseType listBaseType,
            long flags,
            long? flags2,
            string dirLocationName,
            DateTime timeCreated,
            int? authorId,
            int listDirection,
            string listDescription,
            int listReadSecurity,
            int listWriteSecurity,
            int listVersion,
            Guid? origTemplateId,
            string welcomePageUrl,
            string metaInfo,
            string titleResource,
            string descriptionResource,
            string dataSource,
            string validationFormula,
            string validationMessage,
            bool followable,
            int? maxMajorVersions,
            int? maxMajorWithMinorVersions,
            IManifestObjectCache cache) : base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId,
                                                     title, parentWebId, parentWebUrl, leafName, baseTemplate,
                                                     siteUrl, imageUrl, listBaseType, flags, dirLocationName,
                                                     timeCreated, authorId, welcomePageUrl,
                                                     metaInfo, cache)

        {
            string methodName = "v2019.ExportDocumentLibraryPackageBuilder.CTOR";
            Logger.MethodStart(methodName);
            try
            {
                // The ids come from fields the base constructor has already set, so these lines
                // rely on the base running first.
                documentLibrary.Id = this.listId.ToString();
                documentLibrary.RootFolderId = this.rootFolderId.ToString();
                // With no author id, Author stays unset rather than getting a placeholder.
                if (authorId.HasValue)
                {
                    documentLibrary.Author = authorId.Value.ToString();
                }
                // Parent web URL, directory and leaf name are joined in that order. The same
                // string later becomes the root object's URL and the library object's Url.
                documentLibrary.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName, leafName);
                documentLibrary.ParentWebId = this.parentWebId.ToString();
                documentLibrary.ParentWebUrl = parentWebUrl;
                documentLibrary.Title = title;
                // The template is stored as the enum's numeric value, not its name.
                documentLibrary.BaseTemplate = ((int)baseTemplate).ToString();
                if (templateFeatureId.HasValue)
                {
                    documentLibrary.TemplateFeatureId = templateFeatureId.ToString();
                }
                documentLibrary.BaseType = listBaseType;
                // Each value-type property is paired with its Specified flag set to true, so the
                // value counts as present even when it is zero or a default.
                documentLibrary.BaseTypeSpecified = true;
                documentLibrary.ImageUrl = imageUrl;
                documentLibrary.Description = listDescription;
                // Maps the numeric direction to its manifest text: 1 gives "ltr" and 2 gives
                // "rtl". Zero and any other number, such as 5 or -1, give "none".
                switch (listDirection)
                {
                    case 0:
                        documentLibrary.Direction = "none";
                        break;
                    case 1:
                        documentLibrary.Direction = "ltr";
                        break;
                    case 2:
                        documentLibrary.Direction = "rtl";
                        break;
                    default:
                        documentLibrary.Direction = "none";
                        break;
                }
                documentLibrary.WriteSecurity = listWriteSecurity;
                documentLibrary.WriteSecuritySpecified = true;
                documentLibrary.ReadSecurity = listReadSecurity;
                documentLibrary.ReadSecuritySpecified = true;
                documentLibrary.Version = listVersion;
                documentLibrary.VersionSpecified = true;
                // Both resource strings pass through the inherited Fix helpers before they are
                // stored.
                documentLibrary.TitleResource = FixTitleResource(titleResource);
                documentLibrary.DescriptionResource = FixDescriptionResource(descriptionResource);
                documentLibrary.DataSource = dataSource;
                documentLibrary.ValidationFormula = validationFormula;
                documentLibrary.ValidationMessage = validationMessage;
                documentLibrary.Created = timeCreated;
                documentLibrary.CreatedSpecified = true;
                // Followable is only marked when true. A false value leaves the property and its
                // Specified flag at their defaults, so nothing is marked present.
                if (followable)
                {
                    documentLibrary.Followable = followable;
                    documentLibrary.FollowableSpecified = followable;
                }
                if (origTemplateId.HasValue)
                {
                    // The original template id is written as DocumentTemplateId.
                    documentLibrary.DocumentTemplateId = origTemplateId.Value.ToString();
                }
                // A null limit leaves both the limit and its Specified flag unset. A value, even
                // 0, is marked present.
                if (maxMajorVersions.HasValue)
                {
                    documentLibrary.MajorVersionLimitSpecified = true;
                    documentLibrary.MajorVersionLimit = maxMajorVersions.Value;
                }
                if (maxMajorWithMinorVersions.HasValue)
                {
                    documentLibrary.MajorWithMinorVersionsLimitSpecified = true;
                    documentLibrary.MajorWithMinorVersionsLimit = maxMajorWithMinorVersions.Value;
                }
                // Both flag words go to AddParameters, and flags2 may be null here.
                AddParameters(documentLibrary, flags, flags2);
                // The list becomes the package root object, identified by its id, its combined
                // root folder URL and its parent web.
                AddRootObject(DeploymentObjectType.List,
                    this.listId,
                    documentLibrary.RootFolderUrl,
                    this.parentWebId,
                    parentWebUrl);

            }
            finally
            {
                // MethodEnd is logged even when a step above throws, and the exception still
                // propagates.
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Turns the collections gathered since construction into manifest objects. Folders come
        /// first, then files, the library itself, roles and role assignments, each passed through
        /// cache.AddItem.
        /// </summary>
        public override void CreateManifest()
        {
            string methodName = "v2019.ExportDocumentLibraryPackageBuilder.CreateManifest";
            Logger.MethodStart(methodName);
            try
            {
                // Once any object has been added, later calls return without rebuilding. Anything
                // added to the collections after the first call is therefore not exported by this
                // method.
                if (manifestObjects.Count > 0)
                {
                    return;
                }
                // Child items go in a fixed order: fields, indexes, content types, views, forms,
                // event receivers and user resources. Each is added only when non-empty, so a
                // library with none of them gets an empty Items array.
                List<object> manifestItems = new List<object>();
                // The fields element holds a single placeholder field named from fileId. It is
                // added only when a temporary export file exists for that id.
                if (TempExportFileExists(GetTempExportFilePath(fileId.ToString())))
                {
                    v2010.Manifest.SPField field = new v2010.Manifest.SPField();
                    field.Name = GetListFieldPlaceHolder(fileId);
                    v2013.Manifest.SPFieldCollection fields = new v2013.Manifest.SPFieldCollection();
                    fields.Field = new v2010.Manifest.SPField[] { field };
                    manifestItems.Add(fields);
                }
                if (fieldIndexes.Count > 0)
                {
                    SPFieldIndexCollection sPFieldIndexCollection = new SPFieldIndexCollection();
                    sPFieldIndexCollection.Index = fieldIndexes.ToArray();
                    manifestItems.Add(sPFieldIndexCollection);
                }
                // Any is checked for null first because Count() on a null sequence would throw.
                if (contentTypeCollection.Any != null && contentTypeCollection.Any.Count() > 0)
                {
                    manifestItems.Add(contentTypeCollection);
                }
                if (views.Count > 0)
                {
                    v2010.Manifest.SPViewCollection1 viewCollection = new v2010.Manifest.SPViewCollection1();
                    viewCollection.View = views.ToArray();
                    manifestItems.Add(viewCollection);
                }
                if (forms.Count > 0)
                {
                    SPFormCollection formCollection = new SPFormCollection();
                    formCollection.Form = forms.ToArray();
                    manifestItems.Add(formCollection);
                }
                if (eventReceivers.Count > 0)
                {
                    v2013.Manifest.SPEventReceiverDefinitionCollection eventCollection = new v2013.Manifest.SPEventReceiverDefinitionCollection();
                    // The receiver collection is copied into an array of exactly its size, because
                    // the manifest element takes an array.
                    v2013.Manifest.SPEventReceiverDefinition[] evArr = new v2013.Manifest.SPEventReceiverDefinition[eventReceivers.Count];
                    eventReceivers.CopyTo(evArr, 0);
                    eventCollection.EventReceiver = evArr;
                    manifestItems.Add(eventCollection);
                }
                if (userResourceValues.Count > 0)
                {
                    v2013.Manifest.SPUserResourceCollection userResCollection = new v2013.Manifest.SPUserResourceCollection();
                    // User resources are copied into an exact-size array the same way.
                    v2013.Manifest.SPUserResourceDefinition[] urArr = new v2013.Manifest.SPUserResourceDefinition[userResourceValues.Count];
                    userResourceValues.CopyTo(urArr, 0);
                    userResCollection.Resource = urArr;
                    manifestItems.Add(userResCollection);
                }
                // Items must be set here, before the library object below takes documentLibrary as
                // its Item.
                documentLibrary.Items = manifestItems.ToArray();
                foreach (var folder in folders.Values)
                {
                    Manifest.SPGenericObject folderObject = new Manifest.SPGenericObject();
                    folderObject.ObjectType = SPObjectType.SPFolder;
                    folderObject.ObjectTypeSpecified = true;
                    folderObject.Id = folder.Id;
                    // A folder's parent is its parent folder, while its Url is combined from the
                    // parent web URL and the folder's own Url.
                    folderObject.ParentId = folder.ParentFolderId;
                    folderObject.ParentWebId = folder.ParentWebId;
                    folderObject.ParentWebUrl = folder.ParentWebUrl;
                    folderObject.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
                    folderObject.Item = folder;

                    // The object returned by cache.AddItem is what goes into manifestObjects, not
                    // necessarily folderObject itself.
                    manifestObjects.Add(cache.AddItem(folderObject));
                }
                foreach (var file in files.Values)
                {
                    Manifest.SPGenericObject fileObject = new Manifest.SPGenericObject();
                    fileObject.ObjectType = SPObjectType.SPFile;
                    fileObject.ObjectTypeSpecified = true;
                    fileObject.Id = file.Id;
                    // A file's parent is its own ParentId, and its Url is combined the same way as
                    // a folder's.
                    fileObject.ParentId = file.ParentId;
                    fileObject.ParentWebId = file.ParentWebId;
                    fileObject.ParentWebUrl = file.ParentWebUrl;
                    fileObject.Url = SharePointStaticFunctions.CombineSharePointPaths(file.ParentWebUrl, file.Url);
                    fileObject.Item = file;

                    manifestObjects.Add(cache.AddItem(fileObject));
                }
                // The library's ParentId is the parent web id. Its Url is the root folder URL
                // already combined in the constructor, so no second join is done.
                Manifest.SPGenericObject libObject = new Manifest.SPGenericObject();
                libObject.Id = documentLibrary.Id;
                libObject.ObjectType = SPObjectType.SPDocumentLibrary;
                libObject.ObjectTypeSpecified = true;
                libObject.ParentId = documentLibrary.ParentWebId;
                libObject.ParentWebId = documentLibrary.ParentWebId;
                libObject.ParentWebUrl = documentLibrary.ParentWebUrl;
                libObject.Url = documentLibrary.RootFolderUrl;
                libObject.Item = documentLibrary;

                manifestObjects.Add(cache.AddItem(libObject));
                // Roles and role assignments each get a fresh random id on every build and are
                // parented to the web, not to the library.
                if (roles.Count > 0)
                {
                    Manifest.SPGenericObject rolesObject = new Manifest.SPGenericObject();
                    rolesObject.Id = Guid.NewGuid().ToString();
                    rolesObject.ObjectType = SPObjectType.DeploymentRoles;
                    rolesObject.ObjectTypeSpecified = true;
                    rolesObject.ParentId = parentWebId.ToString();
                    rolesObject.ParentWebId = parentWebId.ToString();
                    rolesObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoles rolesDef = new DeploymentRoles();
                    rolesDef.Role = roles.ToArray();
                    rolesObject.Item = rolesDef;
                    manifestObjects.Add(cache.AddItem(rolesObject));
                }
                if (roleAssignments.Count > 0)
                {
                    Manifest.SPGenericObject roleAssignmentsObject = new Manifest.SPGenericObject();
                    roleAssignmentsObject.Id = Guid.NewGuid().ToString();
                    roleAssignmentsObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    roleAssignmentsObject.ObjectTypeSpecified = true;
                    roleAssignmentsObject.ParentId = parentWebId.ToString();
                    roleAssignmentsObject.ParentWebId = parentWebId.ToString();
                    roleAssignmentsObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoleAssignments roleAssignmentsDef = new DeploymentRoleAssignments();
                    roleAssignmentsDef.RoleAssignment = roleAssignments.ToArray();
                    roleAssignmentsObject.Item = roleAssignmentsDef;
                    manifestObjects.Add(cache.AddItem(roleAssignmentsObject));
                }

            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        /// <summary>
        /// Sets the quick-launch value and always marks it specified, so a false argument is
        /// recorded as an explicit false, unlike Followable in the constructor.
        /// </summary>
        public void AddQuickLaunch(bool onQuickLaunch)
        {
            this.documentLibrary.OnQuickLaunch = onQuickLaunch;
            this.documentLibrary.OnQuickLaunchSpecified = true;
        }
    }
}
