/*
 * Builds the manifest entry for one SharePoint list or document library in the 2007 export format.
 * The constructor copies the given list properties onto a manifest list object and registers the
 * list as a root object. CreateManifest then bundles the fields, content types, views, forms and
 * event receivers held by the base class into that list's item array. It also wraps folders,
 * files, the list itself, roles and role assignments as generic manifest objects added through the
 * cache. AddQuickLaunch writes to the same list object that CreateManifest wraps.
 */
using System;
using System.Linq;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
	using System.Collections.Generic;
	using Valnenix.PowerControls.Types.SharePoint.Enumerations;
	using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
	using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
	using Valnenix.Diagnostics;
	using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;

	internal class ExportListPackageBuilder : ExportList, IExportListPackageBuilder
	{
		/// <summary>
		/// Starts as a plain list, but the constructor can swap in a caller-supplied object, so
		/// every later write goes to whichever object it ends up holding.
		/// </summary>
		Manifest.SPList list = new Manifest.SPList();
		internal ExportListPackageBuilder( 
			Service.Types.TargetInformation targetInformation, string temporaryFolder, Guid listId, Guid rootFolderId,
			Guid parentFolderId, string title, Guid parentWebId, string parentWebUrl, string leafName,
			SharePointListServerTemplate baseTemplate, string siteUrl, Guid? templateFeatureId, string imageUrl,
			SPBaseType listBaseType, long flags, string dirLocationName, DateTime timeCreated, int? authorId,
			int listDirection, string listDescription, int listReadSecurity, int listWriteSecurity,	
			int listVersion, string welcomePageUrl, 
			string metaInfo, int? maxMajorVersions, int? maxMajorWithMinorVersions,
			IManifestObjectCache cache, Manifest.SPList listObject = null
		)
			: base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl,
					imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, welcomePageUrl, metaInfo, cache) 
		{
			const string methodName = "v2007.ExportListPackageBuilder.CTOR";
			list = listObject ?? list; // a document library passes its own SPDocumentLibrary
			Logger.MethodStart(methodName);
			try {
				list.Id = listId.ToString();
				list.ParentWebId = parentWebId.ToString();
				list.RootFolderId = rootFolderId.ToString();
				// The root folder URL joins the web URL, directory location and leaf name. It is
				// reused as the root-object URL and as the Url of the list's generic object.
				list.RootFolderUrl = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, dirLocationName, leafName);
				list.ParentWebUrl = parentWebUrl;
				list.Title = title;
				// Stores the numeric value of the template enum as text rather than its name.
				list.BaseTemplate = ((int)baseTemplate).ToString();
				// When no feature id is given, the property is left as it was.
				if (templateFeatureId.HasValue)
					list.TemplateFeatureId = templateFeatureId.ToString();
				list.BaseType = listBaseType;
				list.BaseTypeSpecified = true;
				list.ImageUrl = imageUrl;
				AddParameters(list, flags);

				// Maps the numeric direction code to text: 0 gives "none", 1 "ltr" and 2 "rtl",
				// while any other value, for example 5 or -1, also falls back to "none".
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
				// A null limit leaves both the limit and its Specified flag untouched, so only
				// supplied limits are marked.
				if (maxMajorVersions.HasValue) {
					list.MajorVersionLimitSpecified = true;
					list.MajorVersionLimit = maxMajorVersions.Value;
				}
				if (maxMajorWithMinorVersions.HasValue) {
					list.MajorWithMinorVersionsLimitSpecified = true;
					list.MajorWithMinorVersionsLimit = maxMajorWithMinorVersions.Value;
				}
				// Registers the list under its root folder URL and parent web, using the URL
				// computed above.
				AddRootObject(DeploymentObjectType.List, listId, list.RootFolderUrl, parentWebId, parentWebUrl);
			} 
			finally {
				Logger.MethodEnd(methodName);
			}
		}

		public override void CreateManifest()
		{
			const string methodName = "v2007.ExportListPackageBuilder.CreateManifest";
			Logger.MethodStart(methodName);
			try {
				// Returns at once if any manifest objects already exist, so a second call adds no
				// duplicate folders, files or list entries.
				if (manifestObjects.Count > 0)
					return;

				var listItems = new List<object>();

                // If a temporary export file exists for this builder's file id, the items get a
                // one-field collection whose field name is the placeholder for that id.
                if (TempExportFileExists(GetTempExportFilePath(fileId.ToString())))
                {
					var installedPageField = new Manifest.SPField();
					installedPageField.Name = GetListFieldPlaceHolder(this.fileId);
					var pcPageField = new v2013.Manifest.SPFieldCollection();
					pcPageField.Field = new Manifest.SPField[] { installedPageField };
					listItems.Add(pcPageField);
				}

				// Content types are included only when Any is non-null and holds at least one
				// element.
				if (this.contentTypeCollection.Any != null && contentTypeCollection.Any.Count() > 0)
				{
					listItems.Add(contentTypeCollection);
				}

				if (views.Count > 0)
				{
					Manifest.SPViewCollection1 pcViews = new Manifest.SPViewCollection1();
					pcViews.View = views.ToArray();
					listItems.Add(pcViews);
				}
				if (forms.Count > 0)
				{
					SPFormCollection pcForms = new SPFormCollection();
					pcForms.Form = forms.ToArray();
					listItems.Add(pcForms);
				}
				if (eventReceivers.Count > 0)
				{
					v2013.Manifest.SPEventReceiverDefinitionCollection pcEvents = new v2013.Manifest.SPEventReceiverDefinitionCollection();
					pcEvents.EventReceiver = eventReceivers.ToArray();
					listItems.Add(pcEvents);
				}
				// The items keep a fixed order: placeholder field, content types, views, forms,
				// event receivers. Empty groups are skipped, and the array is still assigned when
				// every group is empty.
				list.Items = listItems.ToArray();

				// Objects are added in order: folders, files, the list, then roles and role
				// assignments. Each one is passed through cache.AddItem, and whatever that returns
				// is what gets stored.
				foreach (SPFolder folder in folders.Values)
				{
					Manifest.SPGenericObject pco = new Manifest.SPGenericObject();
					pco.ObjectType = SPObjectType.SPFolder;
					pco.ObjectTypeSpecified = true;
					pco.Id = folder.Id;
					pco.ParentId = folder.ParentFolderId;
					pco.ParentWebId = folder.ParentWebId;
					pco.ParentWebUrl = folder.ParentWebUrl;
					pco.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
					pco.Item = folder;
					manifestObjects.Add(cache.AddItem(pco));
				}
				foreach (SPFile file in files.Values)
				{
					Manifest.SPGenericObject pco = new Manifest.SPGenericObject();
					pco.ObjectType = SPObjectType.SPFile;
					pco.ObjectTypeSpecified = true;
					pco.Id = file.Id;
					pco.ParentId = file.ParentId;
					pco.ParentWebId = file.ParentWebId;
					pco.ParentWebUrl = file.ParentWebUrl;
					pco.Url = SharePointStaticFunctions.CombineSharePointPaths(file.ParentWebUrl, file.Url);
                    
					pco.Item = file;
					manifestObjects.Add(cache.AddItem(pco));
				}
				Manifest.SPGenericObject pc;
				pc = new Manifest.SPGenericObject();
				pc.Id = list.Id;
				// The type follows the runtime class of the list object, so a document library
				// passed to the constructor is tagged SPDocumentLibrary.
				pc.ObjectType = list is Manifest.SPDocumentLibrary ? SPObjectType.SPDocumentLibrary : SPObjectType.SPList;
				pc.ObjectTypeSpecified = true;
				// A list's parent is its web, so ParentId and ParentWebId get the same value.
				pc.ParentId = list.ParentWebId;
				pc.ParentWebId = list.ParentWebId;
				pc.ParentWebUrl = list.ParentWebUrl;
				pc.Url = list.RootFolderUrl;
				pc.Item = list;
				manifestObjects.Add(cache.AddItem(pc));
				if (roles.Count > 0)
				{
					Manifest.SPGenericObject pcr = new Manifest.SPGenericObject();
					// Each call gives the roles object a new random id, so that id differs between
					// runs.
					pcr.Id = Guid.NewGuid().ToString();
					pcr.ObjectType = SPObjectType.DeploymentRoles;
					pcr.ObjectTypeSpecified = true;
					pcr.ParentId = this.parentWebId.ToString();
					pcr.ParentWebId = this.parentWebId.ToString();
					pcr.ParentWebUrl = this.parentWebUrl;
					DeploymentRoles pcrs = new DeploymentRoles();
					pcrs.Role = roles.ToArray();
					pcr.Item = pcrs;
					manifestObjects.Add(cache.AddItem(pcr));
				}
				if (roleAssignments.Count > 0)
				{
					Manifest.SPGenericObject pca = new Manifest.SPGenericObject();
					pca.Id = Guid.NewGuid().ToString();
					pca.ObjectType = SPObjectType.DeploymentRoleAssignments;
					pca.ObjectTypeSpecified = true;
					pca.ParentId = this.parentWebId.ToString();
					pca.ParentWebId = this.parentWebId.ToString();
					pca.ParentWebUrl = this.parentWebUrl;
					DeploymentRoleAssignments pcas = new DeploymentRoleAssignments();
					pcas.RoleAssignment = roleAssignments.ToArray();
					pca.Item = pcas;
					manifestObjects.Add(cache.AddItem(pca));
				}
			}
			finally {
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Sets the quick-launch value and marks it as specified on the shared list object.
		/// </summary>
		public void AddQuickLaunch(bool onQuickLaunch) 
		{
			list.OnQuickLaunch = onQuickLaunch;
			list.OnQuickLaunchSpecified = true;
		}
	}
}
