/*
 * Assembles the deployment manifest entries for one exported document: the file, its list item,
 * its version history, links, web parts, content type and role data. The constructor fills an
 * SPFile from the base list item and writes the current content through CreateFile. It then
 * records the target links, registers the item as an export and root object, and stores the first
 * file version. Callers may add further versions and web parts, which build up in this object's
 * collections until CreateManifest turns everything into SPGenericObject entries passed through
 * the shared cache. CreateManifest returns without work once manifestObjects holds entries, so
 * additions made after a first run do not reach the manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
	/// Doc ServiceVersion = 2007
	/// </summary>
	internal class ExportDocumentPackageBuilder : ExportItemBase, IExportDocumentPackageBuilder
	{
		/// <summary>
		/// Version entries of the file, keyed by version string; Dictionary.Add throws on a
		/// repeated version, and CreateManifest sorts the values with CompareFileVersion when there
		/// is more than one.
		/// </summary>
		protected Dictionary<string, SPFile> fileVersions = new Dictionary<string, SPFile>();
		/// <summary>
		/// Web parts collected by AddWebPart; CreateManifest attaches them to the file item only
		/// when the list is non-empty.
		/// </summary>
		private List<SPWebPart> webParts = new List<SPWebPart>();
		/// <summary>
		/// Links built by AddLink from the base targetLinks; CreateManifest puts them on the file
		/// item and also, as an SPLinkCollection, into the list item's Items.
		/// </summary>
		private List<SPLink> fileLinks = new List<SPLink>();

		/// <summary>
		/// Path returned by CreateFile for the version captured in the constructor; it stays empty
		/// until the constructor reaches that call.
		/// </summary>
		private string initialFilePath = String.Empty;

		/// <summary>
		/// Passes the item data to ExportItemBase as a File object, then builds the file entry from
		/// the base listItem values, so listItem must already be populated when this body runs. The
		/// current content is written through CreateFile, and its path becomes both InitialFilePath
		/// and the first entry of fileVersions, using the list item's author and modifier strings.
		/// </summary>
		internal ExportDocumentPackageBuilder(TargetInformation targetInformation,
					string temporaryFolder, 
					string siteUrl, 
					string parentWebUrl, 
					Guid docId,
					Guid parentWebId,
					Guid parentListId, 
					Guid parentFolderId, 
					string dirName, 
					string fileName,
					string webRelativePath,
					int intId,
					byte[] contentTypeId,
					string checkinComment, 
					int? authorId, 
					int? modifiedById,
					string properties,
					string version,
					bool ghosted,
					string setupPath,
					byte setupPathVersion,
					int? setupPathUserId,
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
					fileName,
					webRelativePath,
					intId,
					docId,
					contentTypeId,
					version,
					parentListFieldsXml, 
					fieldValueMap,
					targetLinks, 
					authorId, 
					modifiedById, 
					timeCreated, 
					timeLastModified, 
					DeploymentObjectType.File, 
					ListItemDocType.File,
					moderationStatus,
					cache)
		{
			string method = "v2007.ExportDocumentPackageBuilder.CTOR";
			Logger.MethodStart(method);
			try
			{
				// Definition of the File Item
				SPFile fileItem = new SPFile();
				// The file is keyed by docId in the base files dictionary; later methods find it
				// by taking the last value enumerated there.
				files.Add(docId, fileItem);

				fileItem.Id = docId.ToString();
				fileItem.Name = fileName;

				// This Url is web-relative, built from webRelativePath and fileName, while the
				// version entries and manifest objects use parentWebUrl plus listItem.FileUrl.
				fileItem.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, fileName);

				fileItem.CheckinComment = checkinComment;

				// This is the SP List containing the version and data about the file.
				fileItem.ListId = listItem.ParentListId;
				fileItem.ParentId = listItem.ParentFolderId;
				fileItem.ListItemIntId = listItem.IntId;
				fileItem.ListItemIntIdSpecified = true;
				fileItem.Version = listItem.Version;

				fileItem.TimeCreated = listItem.TimeCreated;
				fileItem.TimeLastModified = listItem.TimeLastModified;
				fileItem.TimeCreatedSpecified = fileItem.TimeLastModifiedSpecified = true;

				fileItem.ParentWebId = listItem.ParentWebId;
				fileItem.ParentWebUrl = this.parentWebUrl;

				// add in the actual file
				initialFilePath = CreateFile();

				// Runs after CreateFile has set initialFilePath and copies every entry of the base
				// targetLinks into fileLinks.
				this.AddLink();

				base.AddExportObject(DeploymentObjectType.File, docId);

				// The list item becomes a root object under the base itemId, located at
				// parentWebUrl/webRelativePath/fileName inside parentListId.
				base.AddRootObject(DeploymentObjectType.ListItem,
					itemId,
					SharePointStaticFunctions.CombineSharePointPaths(new object[] {parentWebUrl, webRelativePath, fileName}),
					parentListId,
					parentWebUrl);

				// Add in the version info
				this.AddFileVersion(initialFilePath,
									fileItem.Version,
									fileItem.TimeCreated,
									fileItem.TimeLastModified,
									listItem.Author,
									listItem.ModifiedBy,
									checkinComment,
									properties, 
									ghosted,
									setupPath,
									setupPathVersion,
									setupPathUserId);
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

		/// <summary>
		/// The vast majority of the manifest is being created on the fly.
		/// </summary>
		public override void CreateManifest()
		{
			string method = "v2007.ExportDocumentPackageBuilder.CreateManifest";
			Logger.MethodStart(method);
			try
			{
				// Returns at once when manifestObjects already has entries, so a repeated call
				// does not pass the objects to the cache again.
				if (manifestObjects.Count > 0)
					return;

				#region versionItem
				// The file item is the last value enumerated from files, where the constructor
				// adds the docId entry.
				SPFile fileItem = null;
				foreach (SPFile f in files.Values)
				{
					fileItem = f;
				}

				List<object> listItemObjects = new List<object>();
				// With more than one item version, every version goes into an
				// SPListItemVersionCollection sorted by CompareItemVersion; with one or none, only
				// the fields of the current version are emitted.
				if (itemVersions.Count > 1)
				{
					List<SPListItem> versionItem = new List<SPListItem>(itemVersions.Values);
					versionItem.Sort(new Comparison<SPListItem>(ExportItemBase.CompareItemVersion));

					foreach (SPListItem item in versionItem)
					{
						// A version without recorded fields gets an empty Items array rather than
						// null.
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
				else
				{
					// itemVersionFields must contain listItem.Version here; a missing key makes
					// the indexer throw KeyNotFoundException.
					SPFieldCollection fieldCollection2 = new SPFieldCollection();
					fieldCollection2.Field = itemVersionFields[listItem.Version].ToArray();

					listItemObjects.Add(fieldCollection2);
				}
				#endregion 

				// Links are written twice: on the file item and as a link collection inside the
				// list item's Items.
				if (fileLinks.Count > 0)
				{

					fileItem.Links = fileLinks.ToArray();
					SPLinkCollection linkCollection = new SPLinkCollection();
					linkCollection.Link = fileItem.Links;
					listItemObjects.Add(linkCollection);
				}

				// An empty object list gives Items = null rather than an empty array.
				if (listItemObjects.Count > 0)
				{
					listItem.Items = listItemObjects.ToArray();
				}
				else
				{
					listItem.Items = null;
				}

				if (webParts.Count > 0)
				{
					fileItem.WebParts = webParts.ToArray();
				}

				// With two or more file versions, all of them, including the constructor's, go
				// into Versions ordered by CompareFileVersion. With exactly one, no Versions array
				// is set; its content reference, properties, authorship, setup path and ghosting
				// data are copied onto the file item itself.
				if (fileVersions.Count > 1)
				{
					List<SPFile> fileVersionSort = new List<SPFile>(fileVersions.Values);
					fileVersionSort.Sort(new Comparison<SPFile>(ExportItemBase.CompareFileVersion));

					fileItem.Versions = fileVersionSort.ToArray();
				}
				else if (fileVersions.Count > 0)
				{
					// Add the version info to the base file object
					foreach (SPFile current in fileVersions.Values)
					{
						// Since this is the "base" file, the only thing that should be set is the origination
						// info (i.e. who *originally* created and last modified the file item)
						fileItem.Properties = current.Properties;
						fileItem.FileValue = current.FileValue;
						fileItem.Author = current.Author;
						fileItem.ModifiedBy = current.ModifiedBy;
						fileItem.SetupPath = current.SetupPath;
						fileItem.SetupPathUser = current.SetupPathUser;
						fileItem.SetupPathVersion = current.SetupPathVersion;
						fileItem.IsGhosted = current.IsGhosted;
						fileItem.IsGhostedSpecified = current.IsGhostedSpecified;
						break;
					}
				}



				// The file entry is added before the list item entry; both take their Url from
				// parentWebUrl plus listItem.FileUrl, and what is stored is whatever cache.AddItem
				// returns.
				SPGenericObject itemObject = new SPGenericObject();
				itemObject.Id = fileItem.Id;
				itemObject.ObjectType = SPObjectType.SPFile;
				itemObject.ObjectTypeSpecified = true;
				itemObject.ParentId = fileItem.ParentId;
				itemObject.ParentWebId = fileItem.ParentWebId;
				itemObject.ParentWebUrl = fileItem.ParentWebUrl;
				itemObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				itemObject.Item = fileItem;
				manifestObjects.Add(cache.AddItem(itemObject));

				
				SPGenericObject listObject = new SPGenericObject();
				listObject.Id = listItem.Id;
				listObject.ObjectType = SPObjectType.SPListItem;
				listObject.ObjectTypeSpecified = true;
				listObject.ParentId = listItem.ParentListId;
				listObject.ParentWebId = listItem.ParentWebId;
				listObject.ParentWebUrl = this.parentWebUrl;
				
				listObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				listObject.Item = listItem;
				manifestObjects.Add(cache.AddItem(listObject));

				// A content type entry is emitted only for a non-null, non-empty ID. It gets a
				// fresh random Guid on every run, and the list item is given the same
				// ContentTypeId so the two match.
				if (contentType.ID != null && contentType.ID.Length > 0)
				{
					SPGenericObject contentObject = new SPGenericObject();
					contentObject.Id = Guid.NewGuid().ToString();
					contentObject.ObjectType = SPObjectType.SPContentType;
					contentObject.ObjectTypeSpecified = true;
					contentObject.ParentId = contentType.ListId;
					contentObject.ParentWebId = contentType.ParentWebId;
					contentObject.ParentWebUrl = fileItem.ParentWebUrl;
					contentObject.Url = listItem.DirName;
					contentObject.Item = contentType;

					listItem.ContentTypeId = contentType.ID;
					manifestObjects.Add(cache.AddItem(contentObject));
				}

				// Roles and role assignments each become one entry parented to the item's web, and
				// only when their collection is non-empty.
				if (roles.Count > 0)
				{
					SPGenericObject roleObject = new SPGenericObject();
					roleObject.Id = Guid.NewGuid().ToString();
					roleObject.ObjectType = SPObjectType.DeploymentRoles;
					roleObject.ObjectTypeSpecified = true;
					roleObject.ParentId = listItem.ParentWebId;
					roleObject.ParentWebId = listItem.ParentWebId;
					roleObject.ParentWebUrl = this.parentWebUrl;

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
					roleObject.ParentWebUrl = this.parentWebUrl;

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

		/// <summary>
		/// Path of the content file written in the constructor.
		/// </summary>
		public string InitialFilePath
		{
			get { return initialFilePath; }
		}

		/// <summary>
		/// Each call appends one SPLink per entry in targetLinks, marked not dirty; the constructor
		/// already makes one call, so another call adds the same links again.
		/// </summary>
		public void AddLink()
		{
			string method = "v2007.ExportDocumentPackageBuilder.AddLink";
			Logger.MethodStart(method);
			try
			{
				// We are using List<> instead of an array list locally to make all the calculations 
				// easier/faster within the builder
				foreach (TargetLinkInfo link in targetLinks)
				{
					SPLink fileLink = new SPLink();
					fileLink.IsDirty = false;
					fileLink.TargetId = link.TargetId.ToString();
					fileLink.TargetUrl = link.TargetURL;
					fileLinks.Add(fileLink);
				}
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

		/// <summary>
		/// Comments are not supported for this service version; any call throws
		/// NotSupportedException.
		/// </summary>
		public void AddComment(System.Data.DataTable comments)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Builds the web part through ExportPackageBuilder.CreateWebPart and stores it in
		/// webParts; it reaches the manifest only if added before CreateManifest runs. The nullable
		/// list id becomes its Guid string, or null when absent.
		/// </summary>
		public void AddWebPart(string itemUiVersionString, 
								string webPartDisplayName, 
								Guid webPartId, 
								Guid? webPartTypeId, 
								byte? webPartType,
								int? userOrAuthorId, 
								byte webPartFrameState, 
								int? webPartWebPartOrder, 
								string webPartZoneId, 
								int? flags, 
								byte? baseViewId,
								string webPartIdProperty,
								string contentTypeId,
								string tpView,
								Guid? listId,
								string listRootFolderUrl,
								string allUsersProperties,
								string perUserProperties,
								Guid? solutionId,
								string assembly, 
								string tpClass, 
								string source, 
								int? version, 
								int level)
		{
			string method = "v2007.ExportDocumentPackageBuilder.AddWebPart";
			Logger.MethodStart(method);
			try
			{
				string wpListId = null;
				if (listId.HasValue)
				{
					wpListId = listId.ToString();
				}

				webParts.Add(ExportPackageBuilder.CreateWebPart(webPartDisplayName, 
						webPartId, 
						webPartTypeId,
						webPartType,
						userOrAuthorId, 
						webPartFrameState, 
						webPartWebPartOrder, 
						webPartZoneId, 
						flags, 
						baseViewId,
						contentTypeId,
						tpView,
						wpListId,
						listRootFolderUrl,
						allUsersProperties,
						perUserProperties,
						source, 
						version,
						level));
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

		/// <summary>
		/// Records an additional version: CreateFile writes a new content file, whose name goes
		/// into a file version entry, and the field values become a list item version through
		/// AddItemVersion. Nullable author and modifier ids are turned into strings, so a missing
		/// id becomes an empty string. The version must differ from every version already recorded,
		/// including the constructor's, or the dictionary insert throws before AddItemVersion runs,
		/// after the content file was already written.
		/// </summary>
		public string AddFileVersion(string version,
									DateTime timeCreated, 
									DateTime timeLastModified, 
									int? authorId, 
									int? modifiedById,
									string checkinComment,
									string properties,
									bool ghosted,
									string setupPath,
									byte setupPathVersion,
									int? setupPathUserId,
									XmlNode parentListFieldsXml, 
									Dictionary<string, string> fieldValueMap,
									ModerationStatusType moderationStatus)
		{
			string method = "v2007.ExportDocumentPackageBuilder.AddFileVersion";
			Logger.MethodStart(method);
			try
			{
				string fullFilePath = CreateFile();

				this.AddFileVersion(fullFilePath, version, timeCreated, timeLastModified, authorId.ToString(), modifiedById.ToString(), checkinComment, properties, ghosted, setupPath, setupPathVersion, setupPathUserId);
				this.AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified, authorId, modifiedById, moderationStatus);

				return fullFilePath;
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

		/// <summary>
		/// Builds one SPFile version entry from the last file in files and stores it in
		/// fileVersions under version; a version string already present makes Dictionary.Add throw
		/// ArgumentException.
		/// </summary>
		private void AddFileVersion(string fullFilePath, 
									string version,
									DateTime timeCreated, 
									DateTime timeLastModified, 
									string authorId, 
									string modifiedById, 
									string checkinComment,
									string properties,
									bool ghosted,
									string setupPath,
									byte setupPathVersion,
									int? setupPathUserId)
		{
			string method = "v2007.ExportDocumentPackageBuilder.AddFileVersion";
			Logger.MethodStart(method);
			try
			{
				// Find the main file item.
				SPFile fileItem = null;
				foreach (SPFile f in files.Values)
				{
					fileItem = f;
				}

				SPFile tempItem = new SPFile();
				// Unlike the base file's web-relative Url, this one is rooted at parentWebUrl.
				tempItem.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, listItem.FileUrl);
				tempItem.ParentWebId = fileItem.ParentWebId;
				tempItem.Name = fileItem.Name;
				tempItem.Id = fileItem.Id;

				tempItem.Version = version;
				tempItem.TimeCreated = timeCreated;
				tempItem.TimeLastModified = timeLastModified;
				tempItem.TimeCreatedSpecified = tempItem.TimeLastModifiedSpecified = true;
				// Only the file name of the written content is kept, e.g. a path of
				// C:\temp\pkg\0001.dat gives 0001.dat.
				tempItem.FileValue = Path.GetFileName(fullFilePath);
				tempItem.Author = authorId;
				tempItem.ModifiedBy = modifiedById;
				tempItem.CheckinComment = checkinComment;

				// The raw properties string is parsed by the base ParseMetaInfo into property
				// entries.
				tempItem.Properties = ParseMetaInfo(properties).ToArray();
				tempItem.SetupPath = setupPath;
				// SetupPathUser is left unset when no setup-path user is given.
				if (setupPathUserId != null)
				{
					tempItem.SetupPathUser = setupPathUserId.Value.ToString();
				}
				tempItem.IsGhosted = ghosted;
				tempItem.IsGhostedSpecified = true;
				// In C#'s default unchecked context the byte is reinterpreted as sbyte, so 0 to
				// 127 stay unchanged while 200 becomes -56.
				tempItem.SetupPathVersion = (sbyte)setupPathVersion;
		
				// Hopefully this will preserve the in-coming order (which should be current version first)
				fileVersions.Add(version, tempItem);
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

	}
}
