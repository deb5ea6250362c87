// A document library of the v2010 target: the v2010 list builder writing a DocumentLibrary element (as v2013.ExportDocumentLibraryPackageBuilder).
using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010;
using Valnenix.Diagnostics;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPDocumentLibrary = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPDocumentLibrary;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;
using SPUserResourceCollection = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPUserResourceCollection;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
    internal class ExportDocumentLibraryPackageBuilder : ExportList, IExportDocumentLibraryPackageBuilder
    {
        private SPDocumentLibrary list = new SPDocumentLibrary();

        internal ExportDocumentLibraryPackageBuilder(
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
            Guid? origTemplateId,
            string welcomePageUrl,
            string metaInfo,
            string titleResource,
            string descriptionResource,
            string dataSource,
            string validationFormula,
            string validationMessage,
            int? maxMajorVersions,
            int? maxMajorWithMinorVersions,
            IManifestObjectCache cache) :
            base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl,
            leafName, baseTemplate, siteUrl, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId,
                welcomePageUrl, metaInfo, cache)
        {
            string CTOR = "v2010.ExportDocumentLibraryPackageBuilder.CTOR";
            Logger.MethodStart(CTOR);

            try
            {
                list.Id = listId.ToString();
                list.ParentWebId = parentWebId.ToString();
                list.RootFolderId = rootFolderId.ToString();
                list.ParentWebUrl = parentWebUrl;
                list.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName, leafName);
                list.Title = title;
                list.BaseTemplate = ((int)baseTemplate).ToString();
                if (templateFeatureId.HasValue)
                {
                    list.TemplateFeatureId = templateFeatureId.ToString();
                }
                if (origTemplateId.HasValue)
                {
                    list.DocumentTemplateId = origTemplateId.Value.ToString();
                }
                list.BaseType = listBaseType;
                list.BaseTypeSpecified = true;
                list.ImageUrl = imageUrl;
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
                list.TitleResource = ExportList.FixTitleResource(titleResource);
                list.DescriptionResource = ExportList.FixDescriptionResource(descriptionResource);
                list.DataSource = dataSource;
                list.ValidationFormula = validationFormula;
                list.ValidationMessage = validationMessage;
                if (authorId.HasValue)
                {
                    list.Author = authorId.Value.ToString();
                }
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

                ExportList.AddParameters(list, flags);

                AddRootObject(DeploymentObjectType.List, listId, list.RootFolderUrl, parentWebId, parentWebUrl);
            }
            finally
            {
                Logger.MethodEnd(CTOR);
            }
        }

        public override void CreateManifest()
        {
            string CREATEMANIFEST = "v2010.ExportDocumentLibraryPackageBuilder.CreateManifest";
            Logger.MethodStart(CREATEMANIFEST);

            try
            {
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                List<object> listItems = new List<object>();

                if (TempExportFileExists(GetTempExportFilePath(fileId.ToString())))
                {
                    SPField idField = new SPField();
                    idField.Name = GetListFieldPlaceHolder(fileId);

                    SPFieldCollection fieldCollection = new SPFieldCollection();
                    fieldCollection.Field = new SPField[] { idField };
                    listItems.Add(fieldCollection);
                }

                if (fieldIndexes.Count > 0)
                {
                    SPFieldIndexCollection fieldIndexCollection = new SPFieldIndexCollection();
                    fieldIndexCollection.Index = fieldIndexes.ToArray();
                    listItems.Add(fieldIndexCollection);
                }

                if (contentTypeCollection.Any != null && contentTypeCollection.Any.Count() > 0)
                {
                    listItems.Add(contentTypeCollection);
                }

                if (views.Count > 0)
                {
                    SPViewCollection1 viewCollection = new SPViewCollection1();
                    viewCollection.View = views.ToArray();
                    listItems.Add(viewCollection);
                }

                if (forms.Count > 0)
                {
                    SPFormCollection formCollection = new SPFormCollection();
                    formCollection.Form = forms.ToArray();
                    listItems.Add(formCollection);
                }

                if (eventReceivers.Count > 0)
                {
                    SPEventReceiverDefinitionCollection eventReceiverCollection = new SPEventReceiverDefinitionCollection();
                    eventReceiverCollection.EventReceiver = eventReceivers.ToArray();
                    listItems.Add(eventReceiverCollection);
                }

                if (userResourceValues.Count > 0)
                {
                    SPUserResourceCollection userResourceCollection = new SPUserResourceCollection();
                    userResourceCollection.Resource = userResourceValues.ToArray();
                    listItems.Add(userResourceCollection);
                }

                list.Items = listItems.ToArray();

                foreach (SPFolder folder in folders.Values)
                {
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

                foreach (SPFile file in files.Values)
                {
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

                SPGenericObject genericList = new SPGenericObject();
                genericList.Id = list.Id;
                genericList.ObjectType = SPObjectType.SPDocumentLibrary;
                genericList.ObjectTypeSpecified = true;
                genericList.ParentId = list.ParentWebId;
                genericList.ParentWebId = list.ParentWebId;
                genericList.ParentWebUrl = list.ParentWebUrl;
                genericList.Url = list.RootFolderUrl;
                genericList.Item = list;
                manifestObjects.Add(cache.AddItem(genericList));

                if (roles.Count > 0)
                {
                    SPGenericObject rolesObject = new SPGenericObject();
                    rolesObject.Id = Guid.NewGuid().ToString(); // Random ID, just a place holder
                    rolesObject.ObjectType = SPObjectType.DeploymentRoles;
                    rolesObject.ObjectTypeSpecified = true;
                    rolesObject.ParentId = parentWebId.ToString();
                    rolesObject.ParentWebId = parentWebId.ToString();
                    rolesObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = roles.ToArray();
                    rolesObject.Item = deploymentRoles;
                    manifestObjects.Add(cache.AddItem(rolesObject));
                }

                if (roleAssignments.Count > 0)
                {
                    SPGenericObject roleAssignmentsObject = new SPGenericObject();
                    roleAssignmentsObject.Id = Guid.NewGuid().ToString(); // Random ID, just a place holder
                    roleAssignmentsObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    roleAssignmentsObject.ObjectTypeSpecified = true;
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

        public void AddQuickLaunch(bool onQuickLaunch)
        {
            list.OnQuickLaunch = onQuickLaunch;
            list.OnQuickLaunchSpecified = true;
        }
    }
}
