/*
 * Builds the SharePoint 2013 deployment manifest entry for one exported list. The constructor
 * copies the list's metadata into an SPList manifest element and registers the list as a root
 * object through the base class. CreateManifest later turns collections inherited from the base
 * (field indexes, content types, views, forms, event receivers, resources, folders, files, roles
 * and role assignments) into child collections of that SPList and into generic manifest objects
 * added through the cache. AddQuickLaunch sets the quick launch flag on the same SPList instance
 * that CreateManifest wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPList;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPGenericObject;
using SPUserResourceCollection = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceCollection;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
    /// <summary>
    /// Holds a single SPList element for the 2013 schema and relies on ExportList for the shared
    /// collections, the cache and the manifestObjects list it fills.
    /// </summary>
    internal class ExportListPackageBuilder : ExportList, IExportListPackageBuilder
    {
        /// <summary>
        /// The one list element for this builder; the constructor fills it, CreateManifest attaches
        /// its child items, and AddQuickLaunch sets one more flag on it.
        /// </summary>
        private SPList list = new SPList();

        /// <summary>
        /// Some parameters reach only the base (for example welcomePageUrl and metaInfo), while
        /// others are stored only on the SPList element (template feature, direction, security,
        /// version, resources, data source, validation, followable and version limits).
        /// </summary>
        internal ExportListPackageBuilder(TargetInformation targetInformation, String temporaryFolder, Guid listId,
            Guid rootFolderId, Guid parentFolderId, String title, Guid parentWebId, String parentWebUrl,
            String leafName, SharePointListServerTemplate baseTemplate, String siteUrl, Guid? templateFeatureId, 
            String imageUrl, SPBaseType listBaseType,long flags, String dirLocationName, DateTime timeCreated,
            int? authorId, int listDirection, String listDescription, int listReadSecurity, int listWriteSecurity,
            int listVersion, String titleResource, String descriptionResource, String dataSource, 
            String validationFormula, String validationMessage, String welcomePageUrl, String metaInfo,
            bool followable, int? maxMajorVersions, int? maxMajorWithMinorVersions, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId,
            parentWebUrl, leafName, baseTemplate, siteUrl, imageUrl, listBaseType, flags, dirLocationName, timeCreated,
            authorId, welcomePageUrl, metaInfo, cache)
        {
            const String METHOD = "v2013.ExportListPackageBuilder.CTOR";
            Logger.MethodStart(METHOD);

            try
            {
                list.Id = listId.ToString();
                list.ParentWebId = parentWebId.ToString();
                list.RootFolderId = rootFolderId.ToString();
                list.ParentWebUrl = parentWebUrl;
                // The root folder URL joins the web URL, directory and leaf name; it is reused as
                // the root object URL and as the list's manifest Url.
                list.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName, leafName);
                list.Title = title;
                // The enum is written as its numeric value in text form, not as its name.
                list.BaseTemplate = ((int)baseTemplate).ToString();

                // When no template feature id is given, TemplateFeatureId is left unset rather
                // than set to an empty Guid.
                if (templateFeatureId.HasValue)
                {
                    list.TemplateFeatureId = templateFeatureId.ToString();
                }

                list.BaseType = listBaseType;
                // Each Specified flag marks an optional value-type member so that the XML
                // serializer writes it.
                list.BaseTypeSpecified = true;
                
                list.ImageUrl = imageUrl;

                // Maps 0 to none, 1 to ltr and 2 to rtl; any other value, such as 5 or -1, also
                // falls back to none.
                switch (listDirection)
                {
                    case (0):
                        list.Direction = "none";
                        break;
                    case (1):
                        list.Direction = "ltr";
                        break;
                    case (2):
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

                // Both resource strings pass through ExportList helpers before they are stored,
                // rather than being copied as given.
                list.TitleResource = ExportList.FixTitleResource(titleResource);
                list.DescriptionResource = ExportList.FixDescriptionResource(descriptionResource);
                
                list.DataSource = dataSource;

                list.ValidationFormula = validationFormula;
                list.ValidationMessage = validationMessage;

                // With no author id, Author stays unset and no author is written.
                if (authorId.HasValue)
                {
                    list.Author = authorId.Value.ToString();
                }

                // A false value leaves FollowableSpecified unset, so the member is omitted rather
                // than written as false.
                if (followable)
                {
                    list.Followable = followable;
                    list.FollowableSpecified = true;
                }

                // Each version limit is written only when a value is given; a null leaves the
                // limit unspecified.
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

                // Flags are applied after every direct assignment, so whatever AddParameters sets
                // on the list is not overwritten by the steps above.
                ExportList.AddParameters(list, flags);

                // Must follow the RootFolderUrl assignment, since the root object is registered
                // with that URL.
                base.AddRootObject(DeploymentObjectType.List, listId, list.RootFolderUrl, parentWebId, parentWebUrl);
            }
            finally
            {
                // Runs even when a step above throws, so every MethodStart has a matching
                // MethodEnd.
                Logger.MethodEnd(METHOD);
            }
        }
 
        /// <summary>
        /// Builds the manifest objects once, from whatever the inherited collections hold at the
        /// time of the call.
        /// </summary>
        public override void CreateManifest()
        {
            const String METHOD = "v2013.ExportListPackageBuilder.CreateManifest";
            Logger.MethodStart(METHOD);

            try
            {
                // Every completed run adds at least the list object, so later calls return at once
                // and do not add duplicates to the cache.
                if (this.manifestObjects.Count > 0)
                {
                    return;
                }

                List<Object> items = new List<Object>();

                // When a temporary export file exists for fileId, a single placeholder field named
                // from that id is added as the list's field collection.
                if (base.TempExportFileExists(GetTempExportFilePath(fileId.ToString())))
                {
                    SPField fileField = new SPField();
                    fileField.Name = ExportPackageBuilderBase.GetListFieldPlaceHolder(fileId);
                    SPFieldCollection fieldCollection = new SPFieldCollection();
                    fieldCollection.Field = new SPField[] { fileField };
                    items.Add(fieldCollection);
                }

                if (fieldIndexes.Count > 0)
                {
                    SPFieldIndexCollection indexesSpCollection = new SPFieldIndexCollection();
                    indexesSpCollection.Index = fieldIndexes.ToArray();
                    items.Add(indexesSpCollection);
                }

                // Content types are included only when their Any array is present and has at least
                // one element.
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
                    SPEventReceiverDefinitionCollection eventCollection = new SPEventReceiverDefinitionCollection();
                    eventCollection.EventReceiver = eventReceivers.ToArray();
                    items.Add(eventCollection);
                }

                if (this.userResourceValues.Count > 0)
                {
                    SPUserResourceCollection resourceCollection = new SPUserResourceCollection();
                    resourceCollection.Resource = userResourceValues.ToArray();
                    items.Add(resourceCollection);
                }

                // Child collections appear in the fixed order fields, indexes, content types,
                // views, forms, event receivers and resources; empty ones are left out.
                list.Items = items.ToArray();

                // Objects are added in the order folders, files, list, roles, role assignments,
                // and that order is kept in manifestObjects.
                foreach (SPFolder folder in folders.Values)
                {
                    SPGenericObject manifestObject = new SPGenericObject();
                    manifestObject.ObjectType = SPObjectType.SPFolder;
                    manifestObject.ObjectTypeSpecified = true;
                    manifestObject.Id = folder.Id;
                    manifestObject.ParentId = folder.ParentFolderId;
                    manifestObject.ParentWebId = folder.ParentWebId;
                    manifestObject.ParentWebUrl = folder.ParentWebUrl;
                    // The folder URL is made absolute against the folder's own parent web URL.
                    manifestObject.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
                    manifestObject.Item = folder;
                    // The object returned by cache.AddItem is what gets stored, not necessarily
                    // the local instance.
                    this.manifestObjects.Add(cache.AddItem(manifestObject));
                }

                foreach (SPFile file in files.Values)
                {
                    SPGenericObject manifestObject = new SPGenericObject();
                    manifestObject.ObjectType = SPObjectType.SPFile;
                    manifestObject.ObjectTypeSpecified = true;
                    manifestObject.Id = file.Id;
                    manifestObject.ParentId = file.ParentId;
                    manifestObject.ParentWebId = file.ParentWebId;
                    manifestObject.ParentWebUrl = file.ParentWebUrl;
                    manifestObject.Url = SharePointStaticFunctions.CombineSharePointPaths(file.ParentWebUrl, file.Url);
                    manifestObject.Item = file;
                    this.manifestObjects.Add(cache.AddItem(manifestObject));
                }

                // A list's parent is its web, so ParentId and ParentWebId both carry the web id.
                SPGenericObject manifestObjectList = new SPGenericObject();
                manifestObjectList.Id = list.Id;
                manifestObjectList.ObjectType = SPObjectType.SPList;
                manifestObjectList.ObjectTypeSpecified = true;
                manifestObjectList.ParentId = list.ParentWebId;
                manifestObjectList.ParentWebId = list.ParentWebId;
                manifestObjectList.ParentWebUrl = list.ParentWebUrl;
                manifestObjectList.Url = list.RootFolderUrl;
                manifestObjectList.Item = list;
                this.manifestObjects.Add(cache.AddItem(manifestObjectList));

                if (this.roles.Count > 0)
                {
                    SPGenericObject manifestObject = new SPGenericObject();
                    // Role definitions have no source id, so a new random Guid is made for this
                    // object.
                    manifestObject.Id = Guid.NewGuid().ToString();
                    manifestObject.ObjectType = SPObjectType.DeploymentRoles;
                    manifestObject.ObjectTypeSpecified = true;
                    // Uses the inherited parent web id and URL, tying the roles to the list's web.
                    manifestObject.ParentId = parentWebId.ToString();
                    manifestObject.ParentWebId = parentWebId.ToString();
                    manifestObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoles roleDefinitions = new DeploymentRoles();
                    roleDefinitions.Role = roles.ToArray();
                    manifestObject.Item = roleDefinitions;
                    this.manifestObjects.Add(cache.AddItem(manifestObject));
                }

                if (this.roleAssignments.Count > 0)
                {
                    SPGenericObject manifestObject = new SPGenericObject();
                    // As with roles, role assignments get a newly generated Guid as their manifest
                    // id.
                    manifestObject.Id = Guid.NewGuid().ToString();
                    manifestObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    manifestObject.ObjectTypeSpecified = true;
                    manifestObject.ParentId = parentWebId.ToString();
                    manifestObject.ParentWebId = parentWebId.ToString();
                    manifestObject.ParentWebUrl = parentWebUrl;
                    DeploymentRoleAssignments roleAssgnmts = new DeploymentRoleAssignments();
                    roleAssgnmts.RoleAssignment = roleAssignments.ToArray();
                    manifestObject.Item = roleAssgnmts;
                    this.manifestObjects.Add(cache.AddItem(manifestObject));
                }
            }
            finally
            {
                Logger.MethodEnd(METHOD);
            }
        }

        /// <summary>
        /// Sets the quick launch value and marks it as specified on the list element, so it is
        /// written whether true or false.
        /// </summary>
        public void AddQuickLaunch(bool onQuickLaunch)
        {
            list.OnQuickLaunch = onQuickLaunch;
            list.OnQuickLaunchSpecified = true;
        }
    }
}
