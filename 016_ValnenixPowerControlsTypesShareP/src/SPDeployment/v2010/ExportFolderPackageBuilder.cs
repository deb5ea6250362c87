/*
 * Builds the export package content for one folder. The constructor records the folder through
 * AddFolder and registers both the list item and the folder as export roots under the same URL.
 * CreateManifest later gathers the base class's folder, item versions, field values, attachments,
 * content type and role data into SPGenericObject entries, added through the shared cache. Like
 * the document builder, it builds the manifest only once, so everything must be collected before
 * that call.
 */
using System;
using Service.Types;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
	internal class ExportFolderPackageBuilder : ExportItemBase, IExportFolderPackageBuilder
	{
		internal ExportFolderPackageBuilder(TargetInformation targetInformation, string temporaryFolder,
		                                    string siteUrl, string parentWebUrl, Guid folderId, Guid parentWebId,
		                                    Guid parentListId, Guid parentFolderId, string dirName, string name,
		                                    string webRelativePath,
		                                    int listItemIntId, byte[] contentTypeId, int? authorId, int? modifiedById,
		                                    string properties, string version, 
		                                    XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap,
                                            List<TargetLinkInfo> targetLinks,
		                                    DateTime timeCreated, DateTime timeLastModified, ModerationStatusType moderationStatus, IManifestObjectCache cache) :
			                                    base(targetInformation, temporaryFolder, siteUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, dirName, name, webRelativePath, listItemIntId, folderId, contentTypeId, version, parentListFieldsXml, fieldValueMap, targetLinks, authorId, modifiedById, timeCreated, timeLastModified, DeploymentObjectType.Folder, ListItemDocType.Folder, moderationStatus, cache)
		{
			var methodName = "v2010.ExportFolderPackageBuilder.CTOR";
			Logger.MethodStart(methodName);
			try
			{
				// Passes this.parentWebUrl, the base class's stored copy, rather than the
				// constructor argument. An empty string fills the slot between timeLastModified
				// and listItemIntId.
				AddFolder(folderId, webRelativePath, name, parentFolderId, properties, authorId,
				          modifiedById, timeCreated, timeLastModified, string.Empty, listItemIntId, parentWebId,
				          this.parentWebUrl, parentListId);

				AddExportObject(DeploymentObjectType.Folder, folderId);
				// Two roots share one URL (web URL plus relative path plus name). The list item
				// root is parented to the list, and the folder root is parented to the containing
				// folder.
				AddRootObject(DeploymentObjectType.ListItem, itemId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name), parentListId, parentWebUrl);
				AddRootObject(DeploymentObjectType.Folder, folderId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, name), parentFolderId, parentWebUrl);
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}
		/// <summary>
		/// Writes the content type first, then the folder, the list item, roles and role
		/// assignments. Unlike the document builder, the content type comes before the folder and
		/// list item here. After the first call, manifestObjects is not empty, so any later call
		/// returns without change.
		/// </summary>
		public override void CreateManifest()
		{
			var methodName = "v2010.ExportFolderPackageBuilder.CreateManifest";
			Logger.MethodStart(methodName);
			try
			{
				if (manifestObjects.Count > 0) return;

				// The folder is the last entry found in the folders collection, which the
				// constructor filled through AddFolder.
				SPFolder folder = null;
				foreach (var temp in folders.Values)
				{
					folder = temp;
				}

				if (contentType.ID != null && contentType.ID.Length > 0)
				{
					SPGenericObject contentTypeGenericObject = null ;
					contentTypeGenericObject = new SPGenericObject();
					contentTypeGenericObject.Id = Guid.NewGuid().ToString();
					contentTypeGenericObject.ObjectType = SPObjectType.SPContentType;
					contentTypeGenericObject.ObjectTypeSpecified = true;
					contentTypeGenericObject.ParentId = contentType.ListId;
					contentTypeGenericObject.ParentWebId = contentType.ParentWebId;
					contentTypeGenericObject.ParentWebUrl = parentWebUrl;
					contentTypeGenericObject.Url = listItem.DirName;
					contentTypeGenericObject.Item = contentType;
					manifestObjects.Add(cache.AddItem(contentTypeGenericObject));
				}

				var listItemChildren = new List<object>();
				// With several item versions, each sorted version gets its own fields when some
				// were recorded. In every case, the current version's fields are also added below
				// as a separate collection, after any attachments.
				if (itemVersions.Count > 1)
				{
					var tempList = new List<SPListItem>(itemVersions.Values) ;
					tempList.Sort(ExportItemBase.CompareItemVersion);
					foreach(var item in tempList)
					{
						var list = new List<object>();
						if (itemVersionFields.ContainsKey(item.Version))
						{
							var fields = new SPFieldCollection();
							fields.Field = itemVersionFields[item.Version].ToArray();
							list.Add(fields);
						}
						item.Items = list.ToArray();
					}
					var versions = new SPListItemVersionCollection();
					versions.ListItem = tempList.ToArray();
					listItemChildren.Add(versions);
				}

				// Attachments are copied into an array in the dictionary's enumeration order, and
				// the list item carries them as one collection.
				if (attachments.Count > 0)
				{
					var attachmentsCollection = new SPAttachmentCollection();
					var tempAttachments = new SPAttachment[attachments.Count];
					attachments.Values.CopyTo(tempAttachments, 0);
					attachmentsCollection.Attachment = tempAttachments;
					listItemChildren.Add(attachmentsCollection);
				}

				var fieldCollection = new SPFieldCollection();
				// This lookup needs fields recorded for listItem.Version. If that version string
				// has no entry, the indexer throws KeyNotFoundException.
				fieldCollection.Field = itemVersionFields[listItem.Version].ToArray();
				listItemChildren.Add(fieldCollection);

				if (listItemChildren.Count > 0) listItem.Items = listItemChildren.ToArray();
				else listItem.Items = null;

				var folderGenericObject = new SPGenericObject();
				folderGenericObject.Id = folder.Id;
				folderGenericObject.ObjectType = SPObjectType.SPFolder;
				folderGenericObject.ObjectTypeSpecified = true;
				// The folder entry is parented to its parent folder. The list item entry below is
				// parented to the list. Both use the same URL.
				folderGenericObject.ParentId = folder.ParentFolderId;
				folderGenericObject.ParentWebId = folder.ParentWebId;
				folderGenericObject.ParentWebUrl = parentWebUrl;
				folderGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				folderGenericObject.Item = folder;
                manifestObjects.Add(cache.AddItem(folderGenericObject));

				var listItemGenericObject = new SPGenericObject();
				listItemGenericObject.Id = listItem.Id;
				listItemGenericObject.ObjectType = SPObjectType.SPListItem;
				listItemGenericObject.ObjectTypeSpecified = true;
				listItemGenericObject.ParentId = listItem.ParentListId;
				listItemGenericObject.ParentWebId = listItem.ParentWebId;
				listItemGenericObject.ParentWebUrl = parentWebUrl;
				listItemGenericObject.Url =SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				listItemGenericObject.Item = listItem;
                manifestObjects.Add(cache.AddItem(listItemGenericObject));

				// As for the list item, roles and role assignments take the web's id as both their
				// parent id and their parent web id.
				if (roles.Count > 0)
				{
					var rolesGenericObject = new SPGenericObject();
					rolesGenericObject.Id = Guid.NewGuid().ToString();
					rolesGenericObject.ObjectType = SPObjectType.DeploymentRoles;
					rolesGenericObject.ObjectTypeSpecified = true;
					rolesGenericObject.ParentId = listItem.ParentWebId;
					rolesGenericObject.ParentWebId = listItem.ParentWebId;
					rolesGenericObject.ParentWebUrl = parentWebUrl;
					var tempRoles = new DeploymentRoles();
					tempRoles.Role = roles.ToArray();
					rolesGenericObject.Item = tempRoles;
                    manifestObjects.Add(cache.AddItem(rolesGenericObject));
				}
				if (roleAssignments.Count > 0)
				{
					var roleAssignmentsGenericObject = new SPGenericObject();
					roleAssignmentsGenericObject.Id = Guid.NewGuid().ToString();
					roleAssignmentsGenericObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
					roleAssignmentsGenericObject.ObjectTypeSpecified = true;
					roleAssignmentsGenericObject.ParentId = listItem.ParentWebId;
					roleAssignmentsGenericObject.ParentWebId = listItem.ParentWebId;
					roleAssignmentsGenericObject.ParentWebUrl = parentWebUrl;
					var tempRoleAllocations = new DeploymentRoleAssignments();
					tempRoleAllocations.RoleAssignment = roleAssignments.ToArray();
					roleAssignmentsGenericObject.Item = tempRoleAllocations;
                    manifestObjects.Add(cache.AddItem(roleAssignmentsGenericObject));
				}
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}
	}
}
