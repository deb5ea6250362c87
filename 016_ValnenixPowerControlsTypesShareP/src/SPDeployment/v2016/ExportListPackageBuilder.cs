/*
 * Builds the manifest entry for one SharePoint list in a 2016-format export package. The
 * constructor copies the list's properties into an SPList manifest element and registers the list
 * as the export's root object through the base class. CreateManifest later wraps that element, the
 * child collections the base class has gathered (views, forms, field indexes, content types, event
 * receivers, user resources), the folders, the files and any roles or role assignments, each in an
 * SPGenericObject. Each wrapper is passed to the cache, and the result is stored in
 * manifestObjects. AddQuickLaunch sets the quick launch flag on the same SPList element that
 * CreateManifest wraps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;

using SPFile = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPFile;
using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPList;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPGenericObject;
using SPUserResourceCollection = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceCollection;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>
    /// List-specific builder: the base ExportList holds the shared collections and cache, and this
    /// class owns the SPList element and the order in which manifest objects are produced.
    /// </summary>
    internal class ExportListPackageBuilder : ExportList, IExportListPackageBuilder
    {
        /// <summary>
        /// The list's manifest element; the constructor and AddQuickLaunch fill it, and
        /// CreateManifest sets its Items and makes it the Item of the SPList generic object.
        /// </summary>
        private SPList list = new SPList();

        /// <summary>
        /// Only some parameters go to the base constructor; templateFeatureId, flags2, direction,
        /// description, security, version, resources, data source, validation, followable and the
        /// version limits are used only in this body.
        /// </summary>
        internal ExportListPackageBuilder(
            TargetInformation targetInformation,
            String temporaryFolder,
            Guid listId,
            Guid rootFolderId,
            Guid parentFolderId,
            String title,
            Guid parentWebId,
            String parentWebUrl,
            String leafName,
            SharePointListServerTemplate baseTemplate,
            String siteUrl,
            Guid? templateFeatureId,
            String imageUrl,
            SPBaseType listBaseType,
            Int64 flags,
            Int64? flags2,
            String dirLocationName,
            DateTime timeCreated,
            Int32? authorId,
            Int32 listDirection,
            String listDescription,
            Int32 listReadSecurity,
            Int32 listWriteSecurity,
            Int32 listVersion,
            string titleResource,
            string descriptionResource,
            string dataSource,
            string validationFormula,
            string validationMessage,
            string welcomePageUrl,
            string metaInfo,
            bool followable,
            int? maxMajorVersions,
            int? maxMajorWithMinorVersions,
            IManifestObjectCache cache)
            : base(
                targetInformation,
                temporaryFolder,
                listId,
                rootFolderId,
                parentFolderId,
                title,
                parentWebId,
                parentWebUrl,
                leafName,
                baseTemplate,
                siteUrl,
                imageUrl,
                listBaseType,
                flags,
                dirLocationName,
                timeCreated,
                authorId,
                welcomePageUrl,
                metaInfo,
                cache)
        {
            // MethodEnd sits in the finally block, so the end of the method is logged even when an
            // assignment below throws.
            const String classAndMethod = "v2013.ExportListPackageBuilder.CTOR";
            Diagnostics.Logger.MethodStart(classAndMethod);
            try
            {
                // Guids are stored in their string form because the manifest element holds them as
                // strings.
                this.list.Id = listId.ToString();
                this.list.ParentWebId = parentWebId.ToString();
                this.list.RootFolderId = rootFolderId.ToString();

                this.list.ParentWebUrl = parentWebUrl;
                // RootFolderUrl joins the web URL, the directory and the leaf name; the same value
                // is later the root object's URL and the list generic object's Url.
                this.list.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName,
                    leafName);

                this.list.Title = title;
                // The template is written as its numeric value, so an enum member with value 100
                // becomes "100".
                this.list.BaseTemplate = ((Int32) baseTemplate).ToString();
                // When templateFeatureId is null, TemplateFeatureId is left unset instead of being
                // written as an empty string.
                if (templateFeatureId.HasValue)
                {
                    this.list.TemplateFeatureId = templateFeatureId.ToString();
                }
                this.list.BaseType = listBaseType;
                // Each Specified flag set next to a value marks that value as present; the same
                // pairing recurs for security, version, created, followable, version limits and
                // quick launch.
                this.list.BaseTypeSpecified = true;
                this.list.ImageUrl = imageUrl;
                // Maps 0 to "none", 1 to "ltr" and 2 to "rtl"; any other value, such as 5 or -1,
                // falls back to "none".
                switch (listDirection)
                {
                    case 0:
                        this.list.Direction = "none";
                        break;
                    case 1:
                        this.list.Direction = "ltr";
                        break;
                    case 2:
                        this.list.Direction = "rtl";
                        break;
                    default:
                        this.list.Direction = "none";
                        break;
                }
                this.list.Description = listDescription;
                this.list.ReadSecurity = listReadSecurity;
                this.list.ReadSecuritySpecified = true;
                this.list.WriteSecurity = listWriteSecurity;
                this.list.WriteSecuritySpecified = true;
                this.list.Version = listVersion;
                this.list.VersionSpecified = true;
                this.list.Created = timeCreated;
                this.list.CreatedSpecified = true;
                this.list.TitleResource = FixTitleResource(titleResource);
                this.list.DescriptionResource = FixDescriptionResource(descriptionResource);
                this.list.DataSource = dataSource;
                this.list.ValidationFormula = validationFormula;
                this.list.ValidationMessage = validationMessage;
                // A null authorId leaves Author unset; otherwise the id is written as a decimal
                // string, so 7 becomes "7".
                if (authorId != null)
                {
                    this.list.Author = authorId.Value.ToString();
                }
                // Followable is written only when true; false leaves both members unset, so a
                // false value looks the same as an absent one.
                if (followable)
                {
                    this.list.Followable = followable;
                    this.list.FollowableSpecified = true;
                }
                // Each version limit is written only when supplied; a supplied 0 is still written,
                // because only null is skipped.
                if (maxMajorVersions != null)
                {
                    this.list.MajorVersionLimitSpecified = true;
                    this.list.MajorVersionLimit = maxMajorVersions.Value;
                }
                if (maxMajorWithMinorVersions != null)
                {
                    this.list.MajorWithMinorVersionsLimitSpecified = true;
                    this.list.MajorWithMinorVersionsLimit = maxMajorWithMinorVersions.Value;
                }

                // flags2 is nullable and is forwarded together with flags, after all list
                // properties have been set.
                AddParameters(this.list, flags, flags2);

                // Must follow the RootFolderUrl assignment above, since the root object is
                // registered under that URL.
                this.AddRootObject(DeploymentObjectType.List, listId, this.list.RootFolderUrl, parentWebId, parentWebUrl);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(classAndMethod);
            }
        }

        /// <summary>
        /// Builds the manifest objects at most once: any later call returns at the first check, so
        /// items added to the collections after the first call never reach the manifest.
        /// </summary>
        public override void CreateManifest()
        {
            const String classAndMethod = "v2013.ExportListPackageBuilder.CreateManifest";
            Diagnostics.Logger.MethodStart(classAndMethod);
            try
            {
                // Are manifest objects already created? If so no need to create again!
                if (this.manifestObjects.Count > 0)
                {
                    return;
                }

                // Holds the list's child collections in a fixed order (placeholder field, indexes,
                // content types, views, forms, receivers, resources); each is added only when it
                // has content, so a list with none gets an empty Items array.
                List<object> splistCollection = new List<object>();

                // Create the field element which will
                // contain the list Id - this is required
                // as only lists which have content cannot
                // be deleted - in this way we ensure that
                // the correct list is deleted when performing
                // an asynchronous delete
                if (TempExportFileExists(GetTempExportFilePath(this.fileId.ToString())))
                {
                    // The placeholder field's name is derived from fileId and is added only when
                    // the temporary export file for that id exists.
                    SPField listSiteField = new SPField();
                    listSiteField.Name = ExportPackageBuilderBase.GetListFieldPlaceHolder(this.fileId);
                    SPFieldCollection spListFieldCollection = new SPFieldCollection();
                    spListFieldCollection.Field = new SPField[] { listSiteField };
                    splistCollection.Add(spListFieldCollection);
                }

                if (this.fieldIndexes.Count > 0)
                {
                    SPFieldIndexCollection fieldIndexCollection = new SPFieldIndexCollection();
                    fieldIndexCollection.Index = this.fieldIndexes.ToArray();
                    splistCollection.Add(fieldIndexCollection);
                }

                // Any is checked for null first because Count() would throw on a null sequence.
                if (this.contentTypeCollection.Any != null && this.contentTypeCollection.Any.Count() > 0)
                {
                    splistCollection.Add(this.contentTypeCollection);
                }

                if (this.views.Count > 0)
                {
                    SPViewCollection1 viewCollection = new SPViewCollection1();
                    viewCollection.View = this.views.ToArray();
                    splistCollection.Add(viewCollection);
                }

                if (this.forms.Count > 0)
                {
                    SPFormCollection formCollection = new SPFormCollection();
                    formCollection.Form = this.forms.ToArray();
                    splistCollection.Add(formCollection);
                }

                if (this.eventReceivers.Count > 0)
                {
                    SPEventReceiverDefinitionCollection receiverDefinitionCollection =
                        new SPEventReceiverDefinitionCollection();
                    receiverDefinitionCollection.EventReceiver = this.eventReceivers.ToArray();
                    splistCollection.Add(receiverDefinitionCollection);
                }

                if (this.userResourceValues.Count > 0)
                {
                    SPUserResourceCollection userResourceCollection = new SPUserResourceCollection();
                    userResourceCollection.Resource = this.userResourceValues.ToArray();
                    splistCollection.Add(userResourceCollection);
                }

                // Items is filled before the list generic object is created below, so that object
                // wraps the SPList element with its children in place.
                this.list.Items = splistCollection.ToArray();

                // manifestObjects receives folders first, then files, then the list, then roles,
                // then role assignments; each entry is the value returned by cache.AddItem, not
                // the wrapper built here.
                foreach (var folder in this.folders.Values)
                {
                    // A folder's parent is its ParentFolderId, and its Url joins the folder's web
                    // URL and its relative URL.
                    var genericObject = new SPGenericObject()
                                                   {
                                                       ObjectType = SPObjectType.SPFolder,
                                                       ObjectTypeSpecified = true,
                                                       Id = folder.Id,
                                                       ParentId = folder.ParentFolderId,
                                                       ParentWebId = folder.ParentWebId,
                                                       ParentWebUrl = folder.ParentWebUrl,
                                                       Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url),
                                                       Item = folder
                                                   };
                    this.manifestObjects.Add(this.cache.AddItem(genericObject));
                }

                foreach (var file in this.files.Values)
                {
                    // Files follow the same pattern as folders, but their parent comes from
                    // file.ParentId.
                    var genericObject = new SPGenericObject()
                                        {
                                            ObjectType = SPObjectType.SPFile,
                                            ObjectTypeSpecified = true,
                                            Id = file.Id,
                                            ParentId = file.ParentId,
                                            ParentWebId = file.ParentWebId,
                                            ParentWebUrl = file.ParentWebUrl,
                                            Url = SharePointStaticFunctions.CombineSharePointPaths(file.ParentWebUrl, file.Url),
                                            Item = file
                                        };
                    this.manifestObjects.Add(this.cache.AddItem(genericObject));
                }

                // Create the list generic object.
                var objList = new SPGenericObject();

                objList.Id = this.list.Id;
                objList.ObjectType = SPObjectType.SPList;
                objList.ObjectTypeSpecified = true;
                // A list's parent is its web, so ParentId and ParentWebId both carry the parent
                // web id.
                objList.ParentId = this.list.ParentWebId;
                objList.ParentWebId = this.list.ParentWebId;
                objList.ParentWebUrl = this.list.ParentWebUrl;
                // Reuses the RootFolderUrl computed in the constructor instead of joining paths
                // again.
                objList.Url = this.list.RootFolderUrl;
                objList.Item = this.list;
                this.manifestObjects.Add(this.cache.AddItem(objList));

                if (this.roles.Count > 0)
                {
                    // All roles go into one DeploymentRoles object under the parent web; its Id is
                    // a fresh Guid, so it differs on every run.
                    var roleObject = new SPGenericObject();
                    roleObject.Id = Guid.NewGuid().ToString();
                    roleObject.ObjectType = SPObjectType.DeploymentRoles;
                    roleObject.ObjectTypeSpecified = true;
                    roleObject.ParentId = this.parentWebId.ToString();
                    roleObject.ParentWebId = this.parentWebId.ToString();
                    roleObject.ParentWebUrl = this.parentWebUrl;
                    var roles = new DeploymentRoles();
                    roles.Role = this.roles.ToArray();
                    roleObject.Item = roles;
                    this.manifestObjects.Add(this.cache.AddItem(roleObject));
                }

                if (this.roleAssignments.Count > 0)
                {
                    // Role assignments are grouped the same way in a single
                    // DeploymentRoleAssignments object with its own fresh Guid under the parent
                    // web.
                    var raObject = new SPGenericObject();
                    raObject.Id = Guid.NewGuid().ToString();
                    raObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    raObject.ObjectTypeSpecified = true;
                    raObject.ParentId = this.parentWebId.ToString();
                    raObject.ParentWebId = this.parentWebId.ToString();
                    raObject.ParentWebUrl = this.parentWebUrl;
                    var ras = new DeploymentRoleAssignments();
                    ras.RoleAssignment = this.roleAssignments.ToArray();
                    raObject.Item = ras;
                    this.manifestObjects.Add(this.cache.AddItem(raObject));
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(classAndMethod);
            }
        }

        /// <summary>
        /// OnQuickLaunchSpecified is set for both values, so unlike Followable an explicit false is
        /// still marked as present.
        /// </summary>
        public void AddQuickLaunch(Boolean onQuickLaunch)
        {
            this.list.OnQuickLaunch = onQuickLaunch;
            this.list.OnQuickLaunchSpecified = true;
        }
    }
}
