/*
 * Builds the export manifest entry for a single SharePoint list or document library. The
 * constructor copies list metadata onto a manifest SPList and registers the list as a root object
 * of the package. CreateManifest later gathers the fields, indexes, content types, views, forms,
 * event receivers and user resources inherited from ExportList into that list, then adds folders,
 * files, the list itself and any roles and role assignments as separate generic objects through
 * the cache into manifestObjects. Everything those collections should hold must be in place before
 * the first CreateManifest call, because later calls return without rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010;
using Valnenix.Diagnostics;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPList;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;
using SPUserResourceCollection = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPUserResourceCollection;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
    /// <summary>
    /// One builder owns exactly one manifest SPList, which both the constructor and CreateManifest
    /// write into and which ends up as the Item of the list's generic object.
    /// </summary>
    internal class ExportListPackageBuilder : ExportList, IExportListPackageBuilder
    {
        /// <summary>
        /// Starts as a plain SPList and is replaced in the constructor when a caller supplies its
        /// own list object.
        /// </summary>
        private SPList list = new SPList();

        /// <summary>
        /// The base class receives the values shared with other exports; the template feature,
        /// direction, description, security, resource, validation and version-limit arguments are
        /// used only here to fill the manifest list.
        /// </summary>
        internal ExportListPackageBuilder(
            TargetInformation targetInformation,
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
            string dirLocationName,
            DateTime timeCreated,
            int? authorId,
            int listDirection,
            string listDescription,
            int listReadSecurity,
            int listWriteSecurity,
            int listVersion,
            string titleResource,
            string descriptionResource,
            string dataSource,
            string validationFormula,
            string validationMessage,
            string welcomePageUrl,
            string metaInfo,
            int? maxMajorVersions,
            int? maxMajorWithMinorVersions,
            IManifestObjectCache cache, SPList listObject = null) :
            base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl,
            leafName, baseTemplate, siteUrl, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId,
                welcomePageUrl, metaInfo, cache)
        {
            string CTOR = "v2010.ExportListPackageBuilder.CTOR";
            list = listObject ?? list; // a document library passes its own SPDocumentLibrary
            Logger.MethodStart(CTOR);

            try
            {
                // Populate the incomplete list object (the manifest file not yet created)
                list.Id = listId.ToString();
                list.ParentWebId = parentWebId.ToString();
                list.RootFolderId = rootFolderId.ToString();
                list.ParentWebUrl = parentWebUrl;
                // The root folder URL joins the web URL, the directory location and the leaf name;
                // the same value is later passed to AddRootObject and becomes the generic object's
                // Url.
                list.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName, leafName);
                list.Title = title;
                // Stored as the decimal text of the enum's integer value rather than the enum
                // member name.
                list.BaseTemplate = ((int)baseTemplate).ToString();
                if (templateFeatureId.HasValue)
                {
                    // Only written when a feature id is supplied, so the property stays unset
                    // otherwise.
                    list.TemplateFeatureId = templateFeatureId.ToString();
                }
                list.BaseType = listBaseType;
                // Value-type properties follow the XmlSerializer pattern: they are only written
                // out when the matching Specified flag is true, so each assignment below is paired
                // with its flag.
                list.BaseTypeSpecified = true;
                list.ImageUrl = imageUrl;
                // Maps the numeric direction to manifest text; any value other than 1 or 2,
                // including negatives, becomes "none", so 3 gives "none".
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
                // The title and description resources pass through ExportList helpers before being
                // stored.
                list.TitleResource = ExportList.FixTitleResource(titleResource);
                list.DescriptionResource = ExportList.FixDescriptionResource(descriptionResource);
                list.DataSource = dataSource;
                list.ValidationFormula = validationFormula;
                list.ValidationMessage = validationMessage;
                // The author is written only when an id is known; a null authorId leaves the
                // property unset.
                if (authorId.HasValue)
                {
                    list.Author = authorId.Value.ToString();
                }
                // Version limits are flagged as specified only when a value is given, so a null
                // limit is omitted from the manifest rather than written as zero.
                if (maxMajorVersions.HasValue)
                {
                    list.MajorVersionLimitSpecified = true;
                    list.MajorVersionLimit = maxMajorVersions.Value;
                }
                if (maxMajorWithMinorVersions.HasValue)
                {
                    list.MajorWithMinorVersionsLimitSpecified = true;
                    list.MajorWithMinorVersionsLimit = maxMajorWithMinorVersions.Value;
                }

                // The raw flags value is handed to the shared ExportList helper together with this
                // list, after all direct properties are set and before the list is registered as a
                // root object.
                ExportList.AddParameters(list, flags);

                // Make this list a root object in the package
                AddRootObject(DeploymentObjectType.List, listId, list.RootFolderUrl, parentWebId, parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(CTOR);
            }
        }

        /// <summary>
        /// Turns the collected pieces into manifest objects, ordered folders, files, the list,
        /// roles and then role assignments, each stored as whatever cache.AddItem returns.
        /// </summary>
        public override void CreateManifest()
        {
            string CREATEMANIFEST = "v2010.ExportListPackageBuilder.CreateManifest";
            Logger.MethodStart(CREATEMANIFEST);

            try
            {
                // Only do this once!
                if (manifestObjects.Count > 0)
                {
                    // A previous call always leaves at least the list's generic object in
                    // manifestObjects, so repeated calls stop here and later additions to the
                    // collections are ignored.
                    return;
                }

                // Populate the list object
                List<object> listItems = new List<object>();

                // Add on the one field that needs to be corrected
                if (TempExportFileExists(GetTempExportFilePath(fileId.ToString())))
                {
                    // Create the index collection
                    SPField idField = new SPField();
                    // A single placeholder field named after fileId is added only when a temporary
                    // export file exists for that id; otherwise no field collection is emitted.
                    idField.Name = GetListFieldPlaceHolder(fileId);

                    // Create the field collection
                    SPFieldCollection fieldCollection = new SPFieldCollection();
                    // The field collection holds just this one placeholder field.
                    fieldCollection.Field = new SPField[] { idField };
                    listItems.Add(fieldCollection);
                }

                // Add the field indexes
                if (fieldIndexes.Count > 0)
                {
                    SPFieldIndexCollection fieldIndexCollection = new SPFieldIndexCollection();
                    // Indexes are copied into an array, so later changes to fieldIndexes do not
                    // reach the manifest.
                    fieldIndexCollection.Index = fieldIndexes.ToArray();
                    listItems.Add(fieldIndexCollection);
                }

                // Add the content type references
                if (contentTypeCollection.Any != null && contentTypeCollection.Any.Count() > 0)
                {
                    // Any is checked for null before counting so an empty content type collection
                    // is neither added nor dereferenced.
                    listItems.Add(contentTypeCollection);
                }

                // Add the views
                if (views.Count > 0)
                {
                    // Each optional section below is added only when it has entries, so an empty
                    // section never appears as an empty element in the list's items.
                    SPViewCollection1 viewCollection = new SPViewCollection1();
                    viewCollection.View = views.ToArray();
                    listItems.Add(viewCollection);
                }

                // Add the forms
                if (forms.Count > 0)
                {
                    SPFormCollection formCollection = new SPFormCollection();
                    formCollection.Form = forms.ToArray();
                    listItems.Add(formCollection);
                }

                // Add the event receivers
                if (eventReceivers.Count > 0)
                {
                    SPEventReceiverDefinitionCollection eventReceiverCollection = new SPEventReceiverDefinitionCollection();
                    eventReceiverCollection.EventReceiver = eventReceivers.ToArray();
                    listItems.Add(eventReceiverCollection);
                }

                // Add the user resource values 
                if (userResourceValues.Count > 0)
                {
                    SPUserResourceCollection userResourceCollection = new SPUserResourceCollection();
                    userResourceCollection.Resource = userResourceValues.ToArray();
                    listItems.Add(userResourceCollection);
                }

                // Add everything to the list object
                list.Items = listItems.ToArray();

                // Now add the folders. They are not added to the list. They are separate objects
                foreach (SPFolder folder in folders.Values)
                {
                    // Folders become their own manifest objects that point back to their parent
                    // folder and web rather than being nested in the list; the Url joins the
                    // parent web URL and the folder URL.
                    SPGenericObject genericObject = new SPGenericObject();
                    genericObject.ObjectType = SPObjectType.SPFolder;
                    genericObject.ObjectTypeSpecified = true;
                    genericObject.Id = folder.Id;
                    genericObject.ParentId = folder.ParentFolderId;
                    genericObject.ParentWebId = folder.ParentWebId;
                    genericObject.ParentWebUrl = folder.ParentWebUrl;
                    genericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
                    genericObject.Item = folder;
                    manifestObjects.Add(cache.AddItem(genericObject));
                }

                // Now add the files. They are not added to the list. They are separate objects
                foreach (SPFile file in files.Values)
                {
                    // Files are handled like folders, but the parent id comes from the file's own
                    // ParentId.
                    SPGenericObject genericObject = new SPGenericObject();
                    genericObject.ObjectType = SPObjectType.SPFile;
                    genericObject.ObjectTypeSpecified = true;
                    genericObject.Id = file.Id;
                    genericObject.ParentId = file.ParentId;
                    genericObject.ParentWebId = file.ParentWebId;
                    genericObject.ParentWebUrl = file.ParentWebUrl;
                    genericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(file.ParentWebUrl, file.Url);
                    genericObject.Item = file;
                    manifestObjects.Add(cache.AddItem(genericObject));
                }

                // Get the generic object
                SPGenericObject genericList = new SPGenericObject();
                // The list object is added after its folders and files and carries the same id the
                // constructor took from listId.
                genericList.Id = list.Id;
                // A document library passed into the constructor is recognised here by its runtime
                // type and gets the document library object type.
                genericList.ObjectType = list is Manifest.SPDocumentLibrary ? SPObjectType.SPDocumentLibrary : SPObjectType.SPList;
                genericList.ObjectTypeSpecified = true;
                // A list's parent is its web, so the parent id and the parent web id are the same
                // value.
                genericList.ParentId = list.ParentWebId;
                genericList.ParentWebId = list.ParentWebId;
                genericList.ParentWebUrl = list.ParentWebUrl;
                genericList.Url = list.RootFolderUrl;
                genericList.Item = list;
                manifestObjects.Add(cache.AddItem(genericList));

                // If there are role definitions, add the roles section
                if (roles.Count > 0)
                {
                    SPGenericObject rolesObject = new SPGenericObject();
                    rolesObject.Id = Guid.NewGuid().ToString(); // Random ID, just a place holder
                    rolesObject.ObjectType = SPObjectType.DeploymentRoles;
                    rolesObject.ObjectTypeSpecified = true;
                    // Roles are attached to the parent web given to the constructor, not to the
                    // list.
                    rolesObject.ParentId = parentWebId.ToString();
                    rolesObject.ParentWebId = parentWebId.ToString();
                    rolesObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = roles.ToArray();
                    rolesObject.Item = deploymentRoles;
                    manifestObjects.Add(cache.AddItem(rolesObject));
                }

                // If there are role assignments, add the roles section
                if (roleAssignments.Count > 0)
                {
                    SPGenericObject roleAssignmentsObject = new SPGenericObject();
                    // Role assignments get a new random id on every build, just like the roles
                    // object.
                    roleAssignmentsObject.Id = Guid.NewGuid().ToString(); // Random ID, just a place holder
                    roleAssignmentsObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    roleAssignmentsObject.ObjectTypeSpecified = true;
                    // Role assignments are also parented to the web given to the constructor.
                    roleAssignmentsObject.ParentId = parentWebId.ToString();
                    roleAssignmentsObject.ParentWebId = parentWebId.ToString();
                    roleAssignmentsObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
                    deploymentRoleAssignments.RoleAssignment = roleAssignments.ToArray();
                    roleAssignmentsObject.Item = deploymentRoleAssignments;
                    manifestObjects.Add(cache.AddItem(roleAssignmentsObject));
                }
            }
            finally
            {
                Logger.MethodEnd(CREATEMANIFEST);
            }
        }

        /// <summary>
        /// Sets the quick-launch value together with its Specified flag so the serializer writes
        /// it.
        /// </summary>
        public void AddQuickLaunch(bool onQuickLaunch)
        {
            list.OnQuickLaunch = onQuickLaunch;
            list.OnQuickLaunchSpecified = true;
        }
    }
}
