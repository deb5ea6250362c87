/*
 * Builds the export package content for one document. The constructor registers one SPFile under
 * docId, copies the list item's identity onto it, creates the initial file version and registers
 * the item as an export root. Later versions come in through the public AddFileVersion, and web
 * parts come in through AddWebPart, keyed by the same version string. CreateManifest turns the
 * collected file versions, item versions, links, content type and roles into SPGenericObject
 * entries, each added through the shared cache. Versions and web parts must therefore be added
 * before CreateManifest runs, because its first call freezes the result.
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
	internal class ExportDocumentPackageBuilder : ExportItemBase, IExportDocumentPackageBuilder
	{
		/// <summary>
		/// Maps a version string to its SPFile entry. Dictionary.Add throws on a repeated key, so
		/// each version string can be recorded only once, and that includes the initial version
		/// created by the constructor.
		/// </summary>
		protected Dictionary<string, SPFile> fileVersions = new Dictionary<string, SPFile>();
		/// <summary>
		/// Filled by AddLink. CreateManifest writes these links both onto the file and as a link
		/// collection under the list item.
		/// </summary>
		List<SPLink> fileLinks = new List<SPLink>();
		/// <summary>
		/// Holds the path returned by the constructor's CreateFile call, exposed as
		/// InitialFilePath. Only its file name part goes into the manifest.
		/// </summary>
		private string initialFilePath = String.Empty;

		internal ExportDocumentPackageBuilder(TargetInformation targetInformation, string temporaryFolder,
		                                      string siteUrl, string parentWebUrl, Guid docId, Guid parentWebId,
		                                      Guid parentListId, Guid parentFolderId, string dirName, string fileName,
		                                      string webRelativePath,
		                                      int intId, byte[] contentTypeId,
		                                      string checkinComment, int? authorId, int? modifiedById,
		                                      string properties, string version, bool ghosted, string setupPath,
		                                      byte setupPathVersion, int? setupPathUserId, XmlNode parentListFieldsXml,
		                                      Dictionary<string, string> fieldValueMap,
                                              List<TargetLinkInfo> targetLinks,
		                                      DateTime timeCreated, DateTime timeLastModified, ModerationStatusType moderationStatus, IManifestObjectCache cache) :
			                                      base(targetInformation, temporaryFolder, siteUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, dirName, fileName, webRelativePath, intId, docId, contentTypeId, version, parentListFieldsXml, fieldValueMap, targetLinks, authorId, modifiedById, timeCreated, timeLastModified, DeploymentObjectType.File, ListItemDocType.File, moderationStatus, cache)
		{
			var methodName = "v2010.ExportDocumentPackageBuilder.CTOR";
			Logger.MethodStart(methodName);
			try
			{
				// The file is registered in the base files collection before its fields are set.
				// CreateManifest and the private AddFileVersion later find it by taking the last
				// entry of that collection.
				var file = new SPFile();
				files.Add(docId, file);
				file.Id = docId.ToString();
				file.Name = fileName;
				file.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, fileName);

				file.CheckinComment = checkinComment;
                // These values come from listItem, which the base constructor has already built,
                // so the file and its list item carry the same list, folder, id, version and
                // times.
                file.ListId = listItem.ParentListId;
                file.ParentId = listItem.ParentFolderId;
				file.ListItemIntId = listItem.IntId;
				file.ListItemIntIdSpecified = true;
				file.Version = listItem.Version;
				file.TimeCreated = listItem.TimeCreated;
    			file.TimeLastModified = listItem.TimeLastModified;
				file.TimeCreatedSpecified = file.TimeLastModifiedSpecified = true;
				file.ParentWebId = listItem.ParentWebId;
				file.ParentWebUrl = this.parentWebUrl;

				// The initial version must be recorded last. The private AddFileVersion reads the
				// file entry and listItem.FileUrl, both of which are set up above.
				initialFilePath = CreateFile();
				AddLink();
				AddExportObject(DeploymentObjectType.File, docId);
				// The export root is the list item, not the file. Its URL joins the web URL, the
				// web-relative path and the file name.
				AddRootObject(DeploymentObjectType.ListItem, itemId, SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath, fileName), parentListId, parentWebUrl);
				AddFileVersion(initialFilePath, file.Version, file.TimeCreated, file.TimeLastModified,
				               listItem.Author, listItem.ModifiedBy, checkinComment, properties, ghosted, setupPath,
				               setupPathVersion,
				               setupPathUserId);
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}
		/// <summary>
		/// Turns the collected state into manifest entries in this order: file, list item, then
		/// content type, roles and role assignments when there are any. The early return makes a
		/// second call do nothing, so anything added after the first call never reaches the
		/// manifest.
		/// </summary>
		public override void CreateManifest()
		{
			var methodName = "v2010.ExportDocumentPackageBuilder.CreateManifest";
			Logger.MethodStart(methodName);
			try
			{
				if (manifestObjects.Count > 0) return;

				SPFile file = null;
				foreach (SPFile temp in files.Values)
				{
					file = temp;
				}
				var listItemChildren = new List<object>();
				// With several item versions, each one is sorted by CompareItemVersion and gets
				// its own field collection when fields were recorded for its version string. With
				// one version or none, only the current version's fields are written, and there is
				// no version collection.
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
				else 
				{
					var fields = new SPFieldCollection();
					fields.Field = itemVersionFields[listItem.Version].ToArray();
					listItemChildren.Add(fields);
				}

				// The links are stored on the file and also handed to the list item as an
				// SPLinkCollection, and both point to the same array.
				if (fileLinks.Count > 0)
				{
					file.Links = fileLinks.ToArray();
					var links = new SPLinkCollection();
					links.Link = file.Links;
					listItemChildren.Add(links);
				}
				if (listItemChildren.Count > 0) listItem.Items = listItemChildren.ToArray();
				else listItem.Items = null;

				// The sorted list holds the same SPFile objects that fileVersions holds. Moving
				// the web parts off the entry sorted last also clears them inside fileVersions.
				// For example, with versions "1.0" and "2.0", both appear in Versions, and the
				// file element takes the web parts of whichever entry CompareFileVersion puts
				// last.
				if (fileVersions.Count > 1)
				{
					var tempVersionsList = new List<SPFile>(fileVersions.Values) ;
					tempVersionsList.Sort(ExportItemBase.CompareFileVersion);
					var webParts = tempVersionsList[fileVersions.Count - 1].WebParts;
					tempVersionsList[fileVersions.Count - 1].WebParts = null;
					file.Versions = tempVersionsList.ToArray();
					file.WebParts = webParts;
				}
				else if (fileVersions.Count > 0)
				{
					// With exactly one version, there is no Versions array. Instead, that
					// version's content, authors, setup path and ghosting are copied onto the file
					// element itself. Web parts are copied only when that version has some.
					foreach(var item in fileVersions.Values)
					{
						file.Properties = item.Properties;
						file.FileValue = item.FileValue;
						file.Author = item.Author;
						file.ModifiedBy = item.ModifiedBy;
						file.SetupPath = item.SetupPath;
						file.SetupPathUser = item.SetupPathUser;
						file.SetupPathVersion = item.SetupPathVersion;
						file.IsGhosted = item.IsGhosted;
						file.IsGhostedSpecified = item.IsGhostedSpecified;
						if (item.WebParts != null) file.WebParts = item.WebParts;
						break;
					}
				}

				var genericObject = new SPGenericObject();
				genericObject.Id = file.Id;
				genericObject.ObjectType = SPObjectType.SPFile;
				genericObject.ObjectTypeSpecified = true;
				genericObject.ParentId = file.ParentId;
				genericObject.ParentWebId = file.ParentWebId;
				genericObject.ParentWebUrl = file.ParentWebUrl;
                // The file and list item entries share the same URL, built from the web URL and
                // the item's file URL.
                genericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				genericObject.Item = file;
                manifestObjects.Add(cache.AddItem(genericObject));

				var listItemGenericObject = new SPGenericObject();
				listItemGenericObject.Id = listItem.Id;
                listItemGenericObject.ObjectType = SPObjectType.SPListItem;
				listItemGenericObject.ObjectTypeSpecified = true;
				listItemGenericObject.ParentId = listItem.ParentListId;
				listItemGenericObject.ParentWebId = listItem.ParentWebId;
                listItemGenericObject.ParentWebUrl = parentWebUrl;
                listItemGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				listItemGenericObject.Item = listItem;
                manifestObjects.Add(cache.AddItem(listItemGenericObject));

				// Written only when the item has a content type id. The entry gets a new random
				// Guid on each build, and the list item is pointed at the same content type id.
				if (contentType.ID != null && contentType.ID.Length > 0)
				{
					var contentTypeGenericObject = new SPGenericObject();
					contentTypeGenericObject.Id = Guid.NewGuid().ToString();
					contentTypeGenericObject.ObjectType = SPObjectType.SPContentType;
					contentTypeGenericObject.ObjectTypeSpecified = true;
					contentTypeGenericObject.ParentId = contentType.ListId;
					contentTypeGenericObject.ParentWebId = contentType.ParentWebId;
                    contentTypeGenericObject.ParentWebUrl = file.ParentWebUrl;
					contentTypeGenericObject.Url =  listItem.DirName;
					contentTypeGenericObject.Item = contentType;
					listItem.ContentTypeId = contentType.ID;
                    manifestObjects.Add(cache.AddItem(contentTypeGenericObject));
				}
				// Roles and role assignments are parented to the web, not to the list. Both the
				// parent id and the parent web id are the web's id.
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

		/// <summary>
		/// Path of the content file created for the initial version in the constructor.
		/// </summary>
		public string InitialFilePath
		{
			get { return initialFilePath; }
		}
		/// <summary>
		/// Copies every target link into fileLinks with IsDirty false. The constructor already
		/// calls it once, so any further call appends the same links again.
		/// </summary>
		public void AddLink()
		{
			var methodName = "v2010.ExportDocumentPackageBuilder.AddLink";
			Logger.MethodStart(methodName);
			try
			{
				foreach (var item in targetLinks)
				{
					var link = new SPLink();
					link.IsDirty = false;
					link.TargetId = item.TargetId.ToString();
					link.TargetUrl = item.TargetURL;
					fileLinks.Add(link);
				}
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}
		/// <summary>
		/// Appends a web part to the file version whose key equals itemUiVersionString. When no
		/// such version has been recorded, the call does nothing. The array is rebuilt each time so
		/// that the existing parts keep their order. A null listId is passed on as a null string.
		/// </summary>
		public void AddWebPart(string itemUiVersionString, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId,
		                       byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder,
		                       string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty,
		                       string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl,
		                       string allUsersProperties, string perUserProperties,
		                       Guid? solutionId, string assembly, string tpClass, string source,
		                       int? version, int level)
		{
			var methodName = "v2010.ExportDocumentPackageBuilder.AddWebPart";
			Logger.MethodStart(methodName);
			try
			{
				if (fileVersions.ContainsKey(itemUiVersionString))
				{
					string lid = null;
					if (listId != null) lid = listId.ToString();
					var webPart = ExportPackageBuilder.CreateWebPart(webPartDisplayName, webPartId, webPartTypeId, webPartType, userOrAuthorId,
							 webPartFrameState, webPartWebPartOrder, webPartZoneId, flags, baseViewId,
							 webPartIdProperty,
							 contentTypeId, tpView, lid, listRootFolderUrl, allUsersProperties, perUserProperties, solutionId, assembly, tpClass, source,
							 version, level);
					var webParts = new List<SPWebPart>();
					if (fileVersions[itemUiVersionString].WebParts != null)
					{
						webParts.AddRange(fileVersions[itemUiVersionString].WebParts);
					}
					webParts.Add(webPart);
					fileVersions[itemUiVersionString].WebParts = webParts.ToArray();
				}
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}
		/// <summary>
		/// Records one more document version: it creates a content file, adds the file version
		/// entry and adds the matching list item version with its fields. It returns the content
		/// file path so the caller can fill it. A null authorId or modifiedById becomes an empty
		/// string through ToString. Reusing a version string already recorded makes the dictionary
		/// Add throw.
		/// </summary>
		public string AddFileVersion(string version, DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById,
		                           string checkinComment, string properties, bool ghosted, string setupPath,
		                           byte setupPathVersion, int? setupPathUserId, XmlNode parentListFieldsXml,
		                           Dictionary<string, string> fieldValueMap, ModerationStatusType moderationStatus)
		{
			var methodName = "v2010.ExportDocumentPackageBuilder.AddFileVersion";
			Logger.MethodStart(methodName);
			try
			{
				var fileName = CreateFile();
				AddFileVersion(fileName, version, timeCreated, timeLastModified, authorId.ToString(), modifiedById.ToString(), checkinComment, properties,
				               ghosted, setupPath, setupPathVersion, setupPathUserId);
				AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified, authorId, modifiedById, moderationStatus);
				return fileName;
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}
		/// <summary>
		/// Builds a version entry that takes its id, name and web id from the single registered
		/// file, and its URL from listItem. Only the file name of fullFilePath is stored in
		/// FileValue, so the package refers to content by name within its folder.
		/// </summary>
		void AddFileVersion(string fullFilePath, string version, DateTime timeCreated, DateTime timeLastModified, string authorId,
		                    string modifiedById,
		                    string checkinComment, string properties, bool ghosted, string setupPath, byte setupPathVersion,
		                    int? setupPathUserId)
		{
			var methodName = "v2010.ExportDocumentPackageBuilder.AddFileVersion";
			Logger.MethodStart(methodName);
			try
			{
				SPFile file = null;
				foreach (var temp in files.Values)
				{
					file = temp;
				}

				var fileVersion = new SPFile();
				fileVersion.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				fileVersion.ParentWebId = file.ParentWebId;
				fileVersion.Name = file.Name;
				fileVersion.Id = file.Id;
				fileVersion.Version = version;
				fileVersion.TimeCreated = timeCreated;
    			fileVersion.TimeLastModified = timeLastModified;
				fileVersion.TimeCreatedSpecified = fileVersion.TimeLastModifiedSpecified = true;

				fileVersion.FileValue = Path.GetFileName(fullFilePath);
				fileVersion.Author = authorId;
				fileVersion.ModifiedBy = modifiedById;
				fileVersion.CheckinComment = checkinComment;
				// Properties are parsed from the metaInfo text into property entries. The setup
				// path user is set only when an id is given, and is otherwise left unset.
				fileVersion.Properties = ParseMetaInfo(properties).ToArray();
				fileVersion.SetupPath = setupPath;
				if (setupPathUserId != null) fileVersion.SetupPathUser = setupPathUserId.Value.ToString();
				fileVersion.IsGhosted = ghosted;
				fileVersion.IsGhostedSpecified = true;
				// The byte is reinterpreted as sbyte, so values 0 to 127 keep their value and 128
				// to 255 become negative. For example, 200 is written as -56.
				fileVersion.SetupPathVersion = (sbyte) setupPathVersion;
				fileVersions.Add(version, fileVersion);
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Document comments are not part of a 2010 package (as in v2007 and v2013).
		/// </summary>
		public void AddComment(System.Data.DataTable comments)
		{
		    throw new NotSupportedException();
		}
	}
}
