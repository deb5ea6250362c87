/*
 * Assembles the manifest entries for one exported folder and its list item. The constructor
 * records the folder through the base AddFolder and registers it as an exported Folder. It also
 * adds two root objects at the same URL: the list item under its list and the folder under its
 * parent folder. CreateManifest later turns the folder, the list item with its versions,
 * attachments and current fields, the content type and the role data into SPGenericObject entries
 * stored through the shared cache. It does nothing once manifestObjects already holds entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnenix.Diagnostics;
using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using File = System.IO.File;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
	/// <summary>
	/// ServiceVersion = 2007
	/// </summary>
	internal class ExportFolderPackageBuilder : ExportItemBase, IExportFolderPackageBuilder
	{
		/// <summary>
		/// Passes the folder data to ExportItemBase as a Folder object and folder list item type,
		/// with folderId serving as the item's id. Unlike the document builder, this class writes
		/// no content file and records no links.
		/// </summary>
		internal ExportFolderPackageBuilder(TargetInformation targetInformation,
					string temporaryFolder, 
					string siteUrl, 
					string parentWebUrl, 
					Guid folderId,
					Guid parentWebId,
					Guid parentListId, 
					Guid parentFolderId, 
					string dirName, 
					string name,
					string webRelativePath,
					int listItemIntId,
					byte[] contentTypeId,
					int? authorId, 
					int? modifiedById,
					string properties,
					string version,
					XmlNode parentListFieldsXml, 
					Dictionary<string, string> fieldValueMap,
					List<TargetLinkInfo> targetLinks, 
					DateTime timeCreated, 
					DateTime timeLastModified,
					ModerationStatusType moderationStatus,
					IManifestObjectCache cache)
			: base(targetInformation,
					temporaryFolder, 
					siteUrl, 
					parentWebUrl,
					parentWebId, 
					parentListId, 
					parentFolderId, 
					dirName, 
					name,
					webRelativePath,
					listItemIntId,
					folderId,
					contentTypeId,
					version,
					parentListFieldsXml, 
					fieldValueMap,
					targetLinks, 
					authorId, 
					modifiedById, 
					timeCreated, 
					timeLastModified, 
					DeploymentObjectType.Folder, 
					ListItemDocType.Folder,
					moderationStatus,
					cache)
		{
			string method = "v2007.ExportFolderPackageBuilder.CTOR";
			Logger.MethodStart(method);
			try
			{
				// Records the folder with its ids, path, name, authorship and times;
				// CreateManifest reads the folder back from the base folders collection.
				this.AddFolder(folderId, 
								webRelativePath,
								name,
								parentFolderId, 
								properties, 
								authorId, 
								modifiedById, 
								timeCreated, 
								timeLastModified, 
								String.Empty,
								listItemIntId,
								parentWebId,
								parentWebUrl,
								parentListId);

				base.AddExportObject(DeploymentObjectType.Folder, folderId);

				// Both root objects share parentWebUrl/webRelativePath/name; the list item is
				// parented to the list and the folder to its parent folder.
				base.AddRootObject(DeploymentObjectType.ListItem,
					itemId,
					SharePointStaticFunctions.CombineSharePointPaths(new object[] {parentWebUrl, webRelativePath, name}),
					parentListId,
					parentWebUrl);

				base.AddRootObject(DeploymentObjectType.Folder,
					folderId,
					SharePointStaticFunctions.CombineSharePointPaths(new object[] {parentWebUrl, webRelativePath, name}),
					parentFolderId,
					parentWebUrl);
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

		public override void CreateManifest()
		{

			string method = "v2007.ExportFolderPackageBuilder.CreateManifest";
			Logger.MethodStart(method);
			try
			{
				// Returns at once when manifestObjects already has entries, so a second call adds
				// nothing.
				if (manifestObjects.Count > 0)
					return;

				// The folder is the last value enumerated from folders.
				SPFolder folderItem = null;

				foreach (SPFolder f in folders.Values)
				{
					folderItem = f;
				}

				// Here the content type entry is added first, before the folder and list item, and
				// listItem.ContentTypeId is not assigned; its Guid id is new on every run.
				if (!String.IsNullOrEmpty(contentType.ID))
				{
					SPGenericObject contentObject = null;
					contentObject = new SPGenericObject();
					contentObject.Id = Guid.NewGuid().ToString();
					contentObject.ObjectType = SPObjectType.SPContentType;
					contentObject.ObjectTypeSpecified = true;
					contentObject.ParentId = contentType.ListId;
					contentObject.ParentWebId = contentType.ParentWebId;
					contentObject.ParentWebUrl = this.parentWebUrl;
					contentObject.Url = listItem.DirName;
					contentObject.Item = contentType;

					manifestObjects.Add(cache.AddItem(contentObject));
				}


	          
				List<object> listItemObjects = new List<object>();
                // Earlier versions are written only when there are at least two item versions;
                // they are sorted with CompareItemVersion, and each receives its recorded fields
                // or an empty Items array.
                if (itemVersions.Count > 1)
                {
                    List<SPListItem> versionItem = new List<SPListItem>(itemVersions.Values);
                    versionItem.Sort(new Comparison<SPListItem>(ExportItemBase.CompareItemVersion));

                    foreach (SPListItem item in versionItem)
                    {
                        List<object> fieldCollection = new List<object>();

						// We want to skip the current version.  It has already been added into the listItem.
						// AND the file item has not been added to the list of versions (test CaptureListVersioningTest)
						if (itemVersionFields.ContainsKey(item.Version))
							{
							SPFieldCollection fCollection = new SPFieldCollection();
							fCollection.Field = itemVersionFields[item.Version].ToArray();

							fieldCollection.Add(fCollection);
							}
						
						
							item.Items = fieldCollection.ToArray();
					}

				    SPListItemVersionCollection versionCollection = new SPListItemVersionCollection();
				    versionCollection.ListItem = versionItem.ToArray();
				    listItemObjects.Add(versionCollection);
				}

				// Attachments are copied into an array in the dictionary's enumeration order and
				// placed after the version collection.
				if (attachments.Count > 0)
				{
					SPAttachmentCollection attachCollection = new SPAttachmentCollection();

					// This 2 step process is to manage the ordering of the list.
					// Because this is being put into an indexed array.
					SPAttachment[] attachSort = new SPAttachment[attachments.Count];
					attachments.Values.CopyTo(attachSort, 0);
					attachCollection.Attachment = attachSort;
					listItemObjects.Add(attachCollection);


				}

				// The current version's fields are always added last; itemVersionFields must hold
				// listItem.Version or the indexer throws KeyNotFoundException.
				SPFieldCollection fieldCollection2 = new SPFieldCollection();
                fieldCollection2.Field = itemVersionFields[listItem.Version].ToArray();

                listItemObjects.Add(fieldCollection2);

				if (listItemObjects.Count > 0)
				{
					listItem.Items = listItemObjects.ToArray();
				}
				else
				{
					listItem.Items = null;
				}
              
				// The folder entry precedes the list item entry; both use parentWebUrl plus
				// listItem.FileUrl as Url, and the stored object is the one cache.AddItem returns.
				SPGenericObject folderObject = new SPGenericObject();
				folderObject.Id = folderItem.Id;
				folderObject.ObjectType = SPObjectType.SPFolder;
				folderObject.ObjectTypeSpecified = true;
				folderObject.ParentId = folderItem.ParentFolderId;
				folderObject.ParentWebId = folderItem.ParentWebId;
				folderObject.ParentWebUrl = parentWebUrl;
				folderObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				folderObject.Item = folderItem;
				manifestObjects.Add(cache.AddItem(folderObject));

				SPGenericObject listObject = new SPGenericObject();
				listObject.Id = listItem.Id;
				listObject.ObjectType = SPObjectType.SPListItem;
				listObject.ObjectTypeSpecified = true;
				listObject.ParentId = listItem.ParentListId;
				listObject.ParentWebId =listItem.ParentWebId;
				listObject.ParentWebUrl = parentWebUrl;
				listObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				listObject.Item = listItem;

				manifestObjects.Add(cache.AddItem(listObject));

				// Roles and role assignments each add one entry parented to the item's web, and
				// only when their collection is non-empty.
				if (roles.Count > 0)
				{
					SPGenericObject roleObject = new SPGenericObject();
					roleObject.Id = Guid.NewGuid().ToString();
					roleObject.ObjectType = SPObjectType.DeploymentRoles;
					roleObject.ObjectTypeSpecified = true;
					roleObject.ParentId = listItem.ParentWebId;
					roleObject.ParentWebId = listItem.ParentWebId;
					roleObject.ParentWebUrl = parentWebUrl;

					DeploymentRoles spRoles = new DeploymentRoles();
					spRoles.Role = roles.ToArray();

					roleObject.Item = spRoles;
					manifestObjects.Add(cache.AddItem(roleObject));
				}

				if (roleAssignments.Count > 0)
				{

					SPGenericObject roleObject = new SPGenericObject();
					roleObject.Id = Guid.NewGuid().ToString();
					roleObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
					roleObject.ObjectTypeSpecified = true;
					roleObject.ParentId = listItem.ParentWebId;
					roleObject.ParentWebId = listItem.ParentWebId;
					roleObject.ParentWebUrl = parentWebUrl;

					DeploymentRoleAssignments roleAssignmentCollection = new DeploymentRoleAssignments();
					roleAssignmentCollection.RoleAssignment = roleAssignments.ToArray();

					roleObject.Item = roleAssignmentCollection;
					manifestObjects.Add(cache.AddItem(roleObject));
				}
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}
	}
}
