/*
 * Turns the properties of a document library into a v2013 manifest library object and then into
 * the list of manifest objects for an export package. The constructor copies scalar properties
 * into the documentLibrary field and sets the paired Specified flags for the values it fills, then
 * registers the library as the root export object. CreateManifest later bundles the inherited
 * collections (views, forms, event receivers, folders, files, roles and more) into that same
 * object and into manifestObjects through the cache. AddQuickLaunch only sets the quick launch
 * flag on the library object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using SPDocumentLibrary = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPDocumentLibrary;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
	internal class ExportDocumentLibraryPackageBuilder : ExportList, IExportDocumentLibraryPackageBuilder
	{
		/// <summary>
		/// The one library entry for this export: the constructor fills its scalar properties,
		/// CreateManifest fills its Items, and AddQuickLaunch sets its quick launch flag.
		/// </summary>
		private SPDocumentLibrary documentLibrary = new SPDocumentLibrary();

		/// <summary>
		/// Only some arguments go to the base ExportList; direction, security, version, resource,
		/// validation, followable and version-limit values are handled only here. Later lines read
		/// listId, rootFolderId and parentWebId from fields, not from the arguments.
		/// </summary>
		internal ExportDocumentLibraryPackageBuilder(Service.Types.TargetInformation targetInformation,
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
			bool followable,
			int? maxMajorVersions,
			int? maxMajorWithMinorVersions,
			IManifestObjectCache cache)
			: base(targetInformation,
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
			// The same name goes to MethodStart and, in the finally block, to MethodEnd, so the
			// end is logged even when a step throws.
			string methodName = "v2013.ExportDocumentLibraryPackageBuilder.CTOR";
			Diagnostics.Logger.MethodStart(methodName);

			// AddParameters and AddRootObject come after all properties are copied, because
			// AddRootObject is given RootFolderUrl, which must already be built from parentWebUrl,
			// dirLocationName and leafName.
			try
			{
				#region Document library properties

				// COPY ID
				this.documentLibrary.Id = this.listId.ToString();

				// COPY ROOT FOLDER
				this.documentLibrary.RootFolderId = this.rootFolderId.ToString();

				// COPY AUTHOR - CAN BE NULL
				if (authorId.HasValue)
				{
					// A null authorId leaves Author unset.
					this.documentLibrary.Author = authorId.Value.ToString();
				}

				// COPY ROOT FOLDER URL
				this.documentLibrary.RootFolderUrl = Types.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(
														parentWebUrl, dirLocationName, leafName);

				// COPY PARENT WEB ID
				this.documentLibrary.ParentWebId = this.parentWebId.ToString();

				// COPY PARENT WEB URL
				this.documentLibrary.ParentWebUrl = parentWebUrl;

				// COPY TITLE
				this.documentLibrary.Title = title;

				// COPY BASE TEMPLATE
				this.documentLibrary.BaseTemplate = ((int)baseTemplate).ToString();

				// COPY TEMPLATE FEATURE
				if (templateFeatureId.HasValue)
				{
					// Reached only when HasValue is true, so the string is the Guid's text.
					this.documentLibrary.TemplateFeatureId = templateFeatureId.ToString();
				}

				// COPY BASE TYPE
				this.documentLibrary.BaseType = listBaseType;
				// BaseType, WriteSecurity, ReadSecurity, Version and Created are always marked as
				// specified, unlike the optional values further down.
				this.documentLibrary.BaseTypeSpecified = true;

				// COPY IMAGE URL
				this.documentLibrary.ImageUrl = imageUrl;

				// COPY DESCRIPTION
				this.documentLibrary.Description = listDescription;

				// COPY DIRECTION
				switch (listDirection)
				{
					// Maps the numeric direction to text: 0 gives "none", 1 "ltr", 2 "rtl"; any
					// other value, such as 5 or -1, falls to the default and also gives "none".
					case 0:
						this.documentLibrary.Direction = "none";
						break;

					case 1:
						this.documentLibrary.Direction = "ltr";
						break;

					case 2:
						this.documentLibrary.Direction = "rtl";
						break;

					default:
						// DEFAULT IS EXPORTED AS "none"
						this.documentLibrary.Direction = "none";
						break;
				}

				// COPY WRITE SECURITY
				this.documentLibrary.WriteSecurity = listWriteSecurity;
				// Read and write security are copied as plain integers, with no range check.
				this.documentLibrary.WriteSecuritySpecified = true;

				// COPY READ SECURITY
				this.documentLibrary.ReadSecurity = listReadSecurity;
				this.documentLibrary.ReadSecuritySpecified = true;

				//	COPY VERSION
				this.documentLibrary.Version = listVersion;
				this.documentLibrary.VersionSpecified = true;

				// COPY TITLE RESOURCE
				this.documentLibrary.TitleResource = FixTitleResource(titleResource);

				// COPY DESCRIPTION RESOURCE
				this.documentLibrary.DescriptionResource = FixDescriptionResource(descriptionResource);

				// COPY DATA SOURCE
				this.documentLibrary.DataSource = dataSource;

				// COPY VALIDATION FORMULA
				this.documentLibrary.ValidationFormula = validationFormula;

				// COPY VALIDATION MESSAGE
				this.documentLibrary.ValidationMessage = validationMessage;

				// COPY CREATED DATE
				this.documentLibrary.Created = timeCreated;
				this.documentLibrary.CreatedSpecified = true;

				// COPY FOLLOWABLE
				// BECAUSE SP TEMPLATE USES A FALSE FLAG, WE ONLY EXPORT WHEN IT IS TRUE.
				if (followable)
				{
					// When followable is false, FollowableSpecified stays false, so the library
					// object carries no followable value.
					this.documentLibrary.Followable = followable;
					this.documentLibrary.FollowableSpecified = true;
				}

				// COPY DOCUMENT TEMPLATE ID
				if (origTemplateId.HasValue)
				{
					// Only written when origTemplateId is given; it is stored as
					// DocumentTemplateId.
					this.documentLibrary.DocumentTemplateId = origTemplateId.Value.ToString();
				}

				// COPY MAX MAJOR VERSION
				if (maxMajorVersions.HasValue)
				{
					// Each limit and its flag are set only when the caller gives a value:
					// maxMajorVersions 50 gives MajorVersionLimit 50 with the flag true, while
					// null leaves both untouched.
					this.documentLibrary.MajorVersionLimitSpecified = true;
					this.documentLibrary.MajorVersionLimit = maxMajorVersions.Value;
				}

				// COPY MAX MINOR VERSION
				if (maxMajorWithMinorVersions.HasValue)
				{
					this.documentLibrary.MajorWithMinorVersionsLimitSpecified = true;
					this.documentLibrary.MajorWithMinorVersionsLimit = maxMajorWithMinorVersions.Value;
				}

				#endregion

				// FIXUP parameters' tokens according to list flags
				AddParameters(this.documentLibrary, flags);

				// ADD ourselves to the exported objects collection
				AddRootObject(DeploymentObjectType.List,
								this.listId,
								this.documentLibrary.RootFolderUrl,
								this.parentWebId,
								parentWebUrl);
			}
			finally
			{
				Diagnostics.Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Builds manifestObjects in a fixed order: folders, then files, then the library itself,
		/// then roles and role assignments when present.
		/// </summary>
		public override void CreateManifest()
		{
			string methodName = "v2013.ExportDocumentLibraryPackageBuilder.CreateManifest";
			Diagnostics.Logger.MethodStart(methodName);

			try
			{
				// Once manifestObjects holds any entry, later calls return at once, so nothing is
				// added twice, but content collected after the first call is not added either.
				if (manifestObjects.Count > 0)
					return;

				// Add all extended properties present in the document library instance.
				List<object> items = new List<object>();

				// Add list field structure...
				if (TempExportFileExists(GetTempExportFilePath(this.fileId.ToString())))
				{
					// Recreate the field place holder
					v2010.Manifest.SPField field = new v2010.Manifest.SPField();
					// Only when a temporary export file exists for fileId is a single field added,
					// its Name taken from GetListFieldPlaceHolder for that id.
					field.Name = GetListFieldPlaceHolder(this.fileId);

					// Return the collection
					SPFieldCollection fields = new SPFieldCollection();
					fields.Field = new v2010.Manifest.SPField[] { field };
					items.Add(fields);
				}

				// Add indices
				if (this.fieldIndexes.Count > 0)
				{
					// Re-create the field indexes
					SPFieldIndexCollection indexes = new SPFieldIndexCollection();
					indexes.Index = this.fieldIndexes.ToArray();
					items.Add(indexes);
				}

				// Add Content Type collection
				if (this.contentTypeCollection.Any != null && this.contentTypeCollection.Any.Count() > 0)
				{
					items.Add(this.contentTypeCollection);
				}

				// Add views
				if (this.views.Count > 0)
				{
					SPViewCollection1 viewCollection = new SPViewCollection1();
					viewCollection.View = this.views.ToArray();
					items.Add(viewCollection);
				}

				// Add form list
				if (this.forms.Count > 0)
				{
					SPFormCollection formCollection = new SPFormCollection();
					formCollection.Form = this.forms.ToArray();
					items.Add(formCollection);
				}

				// Add Event receivers
				if (this.eventReceivers.Count > 0)
				{
					v2013.Manifest.SPEventReceiverDefinitionCollection eventCollections = new v2013.Manifest.SPEventReceiverDefinitionCollection();

					// The array is sized from Count so that CopyTo fills it exactly.
					Manifest.SPEventReceiverDefinition[] eventArray = new Manifest.SPEventReceiverDefinition[this.eventReceivers.Count];

					eventReceivers.CopyTo(eventArray, 0);
					eventCollections.EventReceiver = eventArray;

					items.Add(eventCollections);
				}

				// Add Property collection
				if (this.userResourceValues.Count > 0)
				{
					v2013.Manifest.SPUserResourceCollection propertyCollection = new v2013.Manifest.SPUserResourceCollection();

					v2013.Manifest.SPUserResourceDefinition[] propertiesArray = new Manifest.SPUserResourceDefinition[this.userResourceValues.Count];

					userResourceValues.CopyTo(propertiesArray, 0);
					propertyCollection.Resource = propertiesArray;

					items.Add(propertyCollection);
				}

				// Items holds only the groups that had content, in this order: fields, indexes,
				// content types, views, forms, event receivers, user resources; it is an empty
				// array when none did.
				this.documentLibrary.Items = items.ToArray();


				// Add folder collection
				foreach (var item in this.folders.Values)
				{
                    // Each folder is wrapped in a generic object; the value returned by
                    // cache.AddItem, not the wrapper built here, is what goes into
                    // manifestObjects.
                    SPGenericObject genericWebFolder = new SPGenericObject();
                    genericWebFolder.ObjectType = SPObjectType.SPFolder;
                    genericWebFolder.ObjectTypeSpecified = true;
                    genericWebFolder.Id = item.Id;
					genericWebFolder.ParentId = item.ParentFolderId;
					genericWebFolder.ParentWebId = item.ParentWebId;
					genericWebFolder.ParentWebUrl = item.ParentWebUrl;
					// The folder Url joins the parent web URL with the folder's own Url.
					genericWebFolder.Url = Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(item.ParentWebUrl, item.Url);

					genericWebFolder.Item = item;
					manifestObjects.Add(this.cache.AddItem(genericWebFolder));
				}

				// Add files
                foreach (var item in this.files.Values)
                {
                    SPGenericObject genericWebFile = new SPGenericObject();
                    genericWebFile.ObjectType = SPObjectType.SPFile;
                    genericWebFile.ObjectTypeSpecified = true;
                    genericWebFile.Id = item.Id;
                    // Files take their parent from item.ParentId, while folders use
                    // ParentFolderId.
                    genericWebFile.ParentId = item.ParentId;
					genericWebFile.ParentWebId = item.ParentWebId;
					genericWebFile.ParentWebUrl = item.ParentWebUrl;
					genericWebFile.Url = Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(item.ParentWebUrl, item.Url);

					genericWebFile.Item = item;
                    manifestObjects.Add(this.cache.AddItem(genericWebFile));

                }

				// Add document library as a generic web manifest object
				SPGenericObject genericWeb = new SPGenericObject();
				// The library's parent is its web: ParentId and ParentWebId are both the parent
				// web id, and Url is the root folder URL built in the constructor.
				genericWeb.Id = this.documentLibrary.Id;
                genericWeb.ObjectType = SPObjectType.SPDocumentLibrary;
                genericWeb.ObjectTypeSpecified = true;
				genericWeb.ParentId = this.documentLibrary.ParentWebId;
				genericWeb.ParentWebId = this.documentLibrary.ParentWebId;
				genericWeb.ParentWebUrl = this.documentLibrary.ParentWebUrl;
				genericWeb.Url = this.documentLibrary.RootFolderUrl;

				genericWeb.Item = this.documentLibrary;
				manifestObjects.Add(this.cache.AddItem(genericWeb));

				// Add roles
				if (this.roles.Count > 0)
				{
                    SPGenericObject genericWebRoles = new SPGenericObject();
					// The roles object has no stored id, so it gets a new Guid; the early-return
					// guard keeps this block to one run per builder.
					genericWebRoles.Id = Guid.NewGuid().ToString();
                    genericWebRoles.ObjectType = SPObjectType.DeploymentRoles;
                    genericWebRoles.ObjectTypeSpecified = true;
					// Roles and role assignments are attached to the parent web, using the fields,
					// not the library.
					genericWebRoles.ParentId = this.parentWebId.ToString();
					genericWebRoles.ParentWebId = this.parentWebId.ToString();
					genericWebRoles.ParentWebUrl = this.parentWebUrl;

					DeploymentRoles allRoles = new DeploymentRoles();
					allRoles.Role = this.roles.ToArray();
					genericWebRoles.Item = allRoles;
					manifestObjects.Add(this.cache.AddItem(genericWebRoles));
				}

				// Add role assignments
				if (this.roleAssignments.Count > 0)
				{
                    SPGenericObject genericWebRoleAssignments = new SPGenericObject();
					// Like the roles object, the role assignments object gets a new Guid each time
					// this block runs.
					genericWebRoleAssignments.Id = Guid.NewGuid().ToString();
                    genericWebRoleAssignments.ObjectType = SPObjectType.DeploymentRoleAssignments;
                    genericWebRoleAssignments.ObjectTypeSpecified = true;
					genericWebRoleAssignments.ParentId = this.parentWebId.ToString();
					genericWebRoleAssignments.ParentWebId = this.parentWebId.ToString();
					genericWebRoleAssignments.ParentWebUrl = this.parentWebUrl;

					DeploymentRoleAssignments allRoleAssignments = new DeploymentRoleAssignments();
					allRoleAssignments.RoleAssignment = this.roleAssignments.ToArray();
					genericWebRoleAssignments.Item = allRoleAssignments;
					manifestObjects.Add(this.cache.AddItem(genericWebRoleAssignments));
				}

			}
			finally
			{
				Diagnostics.Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Sets both the value and its Specified flag, so even false is kept as an explicit value.
		/// </summary>
		public void AddQuickLaunch(bool onQuickLaunch)
		{
			this.documentLibrary.OnQuickLaunch = onQuickLaunch;
			this.documentLibrary.OnQuickLaunchSpecified = true;
		}
	}
}
