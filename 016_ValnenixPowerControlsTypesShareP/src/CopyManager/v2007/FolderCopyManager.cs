/*
 * Copies one SharePoint folder into a target list as an export package, then copies its discussion
 * items and subfolders through child managers. The constructor reads the folder's field-column
 * mappings and parses its content type id. CopyFolder then runs a chain of checks that throw
 * ProcessStatusException to stop the copy. If they pass, it collects field values, users and
 * lookup targets for the current version and each earlier one, creates the folder package builder,
 * adds content type definitions, attachments and custom permissions, and compiles the package. The
 * outcome is kept in the inherited processStatus fields and reported to the progress provider.
 * When the severity still allows descendants, each child's package is merged into this builder, or
 * sent on its own when there is no builder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Xml;
using System.Globalization;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
	/// <summary>
	/// Each instance handles one source folder and owns the builder that CopyFolder fills. The
	/// builder is exposed through Builder so that the manager which created this one can merge or
	/// send the package after CopyFolder returns.
	/// </summary>
	internal class FolderCopyManager : BaseCopyManager
	{
		/// <summary>
		/// The source folder being copied
		/// </summary>
		private SharePointFolder sourceFolder;
		/// <summary>
		/// The builder to create the export package
		/// </summary>
		private IExportFolderPackageBuilder builder;

		/// <summary>
		/// the field column mappings of the source folder
		/// </summary>
		private List<FieldColumn> fieldColumns;
		/// <summary>
		/// holds the copy content type id info for the folder
		/// </summary>
		private ContentTypeIdInfo sourceFolderContentTypeIdInfo;

		/// <summary>
		/// Creates a new folder copy manger
		/// </summary>
		/// <param name="masterCopyManager">the root copy manager</param>
		/// <param name="sourceFolder">the source folder</param>
		/// <param name="targetDirName">target dir name</param>
		/// <param name="targetWebRelativePath">target web relative folder</param>
		/// <param name="targetObjectType">target object type</param>
		internal FolderCopyManager(MasterCopyManager masterCopyManager, SharePointFolder sourceFolder,
			string targetDirName, string targetWebRelativePath, PowerControlsObjectType targetObjectType)
			: base(masterCopyManager, targetDirName, targetWebRelativePath, targetObjectType)
		{
			this.sourceFolder = sourceFolder;
			// Read once here and reused by GetFieldValueMappings, both for the current version and
			// for every earlier version that AddVersions adds.
			fieldColumns = sourceFolder.GetFieldsColumnMappings();
			// The parsed id is shared by CheckDiscussionCopy, IsInstanceFolder, the display-form
			// decision and the lookup of the base content type definition.
			sourceFolderContentTypeIdInfo = SharePointStaticFunctions.GetContentTypeIdInfo(this.sourceFolder.ContentTypeId);
		}

		/// <summary>
		/// Runs in two phases. The first try block validates the folder and builds its package. A
		/// ProcessStatusException ends that phase and its status, severity, messages and inserts
		/// are stored. Any other exception becomes GenericError with Abort severity. The second
		/// phase copies items and subfolders only when the severity is neither Abort nor
		/// InstanceAndDescendents. A duplicate folder has Instance severity, so its contents are
		/// still copied, and because no builder was created for it, each child package is sent on
		/// its own.
		/// </summary>
		internal void CopyFolder()
		{
			const string METHOD = "FolderCopyManager.CopyFolder";

			Logger.MethodStart(METHOD);
			try
			{
				// CopyBegin is reported before any check, so the progress provider sees the start
				// even when a check below throws at once.
				masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName, sourceFolder.Id, FolderType, SharePointProcessStatus.CopyBegin);
				CheckDiscussionCopy();
				// Throws when the target already holds an item with this leaf name under
				// targetDirName. The check uses targetDirName as it stands before
				// CheckMeetingWorkspaceFolder may extend it.
				FolderExistsCheck();

				// A folder can only move between lists of the same base type. A mismatch stops
				// this folder and everything under it.
				if (masterCopyManager.SourceListInfo.BaseType != masterCopyManager.TargetListInfo.BaseType)
				{
					throw new ProcessStatusException(SharePointProcessStatus.ContentTypeNotSupported, ProcessStatusSeverity.InstanceAndDescendents);
				}
				// TargetListAllowsFolderCopy can return true even for a list that does not take
				// folders, when the folder's web is being copied; it then only reports a status.
				if (!TargetListAllowsFolderCopy())
				{
					throw new ProcessStatusException(SharePointProcessStatus.FoldersNotAllowed, ProcessStatusSeverity.InstanceAndDescendents);
				}
				// Starts from the same content type check that IsInstanceFolder makes first, with
				// false as the second argument. The result is passed to the package builder as its
				// last argument.
				bool dispFormHidden = masterCopyManager.ContentTypeAllowedInTarget(sourceFolderContentTypeIdInfo, false);
				// The cast relies on the SharePointVersion values equaling major build numbers,
				// the same assumption GetFieldValueMappings makes when it compares against
				// (int)SharePointVersion.v2013.
				SharePointVersion targetSharePointVersion =  (SharePointVersion)masterCopyManager.TargetInformation.SharePointVersion.Major;
				//in Office 365 the source object type only has the content type BuiltInId, so the hidden permissions will not be reported as hidden, also hide the forms only the folders created in the UI
				if (masterCopyManager.TargetListInfo.ServerTemplate == SharePointListServerTemplate.Tasks && sourceFolder.SharePointVersion < SharePointVersion.v2013 && targetSharePointVersion >= SharePointVersion.v2013)
				{
					// Only profile folder types are affected, and only when a pre-2013 source goes
					// into a Tasks list on a 2013 or later target.
					if(masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.LateDocumentProfileFolder || masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.HiddenLateDocumentProfileFolder)
					{
						dispFormHidden = false;
					}
				}
				if (masterCopyManager.TargetListInfo.ServerTemplate == SharePointListServerTemplate.SlideLibrary)
				{
					// Slide libraries reject folders only on 2007 and 2010 targets. Later versions
					// fall through to the remaining checks.
					if (targetSharePointVersion == SharePointVersion.v2007 || targetSharePointVersion == SharePointVersion.v2010)
					{
						throw new ProcessStatusException(SharePointProcessStatus.FoldersNotAllowedInSlideLibrary, ProcessStatusSeverity.InstanceAndDescendents);
					}
				}
				// IsInstanceFolder may itself throw ContentTypeNotSupported or
				// RecurrenceInstanceFolderError. Its result is used only by the
				// recurring-workspace check below.
				bool instanceFolder = IsInstanceFolder();
				if (masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.MeetingWorkspaceWithRecurrence)
				{
					//If target site is a recurring site, we need to make sure we do not copy over the root folder
					if (targetObjectType == PowerControlsObjectType.ListFolderInstance ||
						targetObjectType == PowerControlsObjectType.DiscussionBoardItem ||
						targetObjectType == PowerControlsObjectType.DocumentLibraryFolder)
					{
						//We are trying to copy into an Instance
						if (!instanceFolder && ListFlags.NonSeriesList(masterCopyManager.TargetListInfo.Flags))
						{
							//trying to copy non-instances over
							if (IsDiscussion())
							{
								// in the instance we are copying into on a recurring site, make sure the discussion we are copying has
								//an instance id that refers to an object of the same InstanceId on the recurring site
								if (sourceFolder.InstanceID != null ? !masterCopyManager.TargetMeetingInstanceFolders.Contains((int)sourceFolder.InstanceID) : true)
								{
									// Thrown when the discussion has no InstanceID, or when its
									// InstanceID is not one of the target site's meeting instance
									// folders.
									throw new ProcessStatusException(SharePointProcessStatus.RecurrenceInstanceFolderError, ProcessStatusSeverity.InstanceAndDescendents);
								}
							}
							else
							{
								// Copying a non-instance, non-discussion folder into the
								// non-series list of a recurring site would place it at the
								// library root, so it is refused along with its descendants.
								throw new ProcessStatusException(SharePointProcessStatus.RecurringMeetingLibraryRootCopy, ProcessStatusSeverity.InstanceAndDescendents);
							}
						}
					}
				}

				if (masterCopyManager.OriginalSourceObjectType != PowerControlsObjectType.DocumentLibraryFolder)
				{
					// May append the hidden meeting folder name to targetDirName and
					// targetWebRelativePath. It must run before the path length check and before
					// the builder receives targetWebRelativePath.
					CheckMeetingWorkspaceFolder();
				}
				//do this after the copying of documents is enabled so the target object type will be correct
				MasterCopyManager.CheckPathLength(targetDirName, NewDirLeafName);

				// Missing author or editor ids fall back to the admin user id, so authorId has a
				// value when the attachment code below reads authorId.Value.
				int? authorId = sourceFolder.AuthorId;
				int? editorId = sourceFolder.EditorId;
				if (authorId == null)
				{
					authorId = SharePointConstants.ADMIN_USER_ID;
				}
				if (editorId == null)
				{
					editorId = SharePointConstants.ADMIN_USER_ID;
				}
				List<int> userIds;
				Dictionary<string, string> fieldValueMap;
				List<LookupListMapType> lookupListMap;
				// Fills the maps for the folder's current UI version. userIds and lookupListMap
				// are only used after the builder exists, because each call adds them to it.
				GetFieldValueMappings(sourceFolder.UIVersion, sourceFolder.IsCurrentVersion, out fieldValueMap, out userIds, out lookupListMap);

				// The current version always goes in with an empty link list and Approved
				// moderation status. Earlier versions carry their own moderation status in
				// AddVersions.
				builder = ExportPackageBuilderFactory.GetExportFolderPackageBuilder(
					masterCopyManager.TargetInformation,
					temporaryFolder,
					masterCopyManager.TargetSiteCollectionUrl, 
					masterCopyManager.TargetListInfo.ParentWebUrl, 
					targetWebRelativePath,
					sourceFolder.LeafName, 
					sourceFolder.Id, 
					sourceFolder.ListId, 
					sourceFolder.WebId, 
					sourceFolder.ParentId, 
					sourceFolder.DoclibRowId,
					authorId,
					editorId,
					sourceFolder.ContentTypeId, 
					sourceFolder.MetaInfo, 
					sourceFolder.UIVersionString, 
					masterCopyManager.SourceListFields, 
					fieldValueMap, 
					new List<TargetLinkInfo>(), 
					sourceFolder.Created, 
					sourceFolder.Modified, 
					ModerationStatusType.Approved, 
					masterCopyManager.Cache,
					dispFormHidden);
				if (IsDiscussion())
				{
					// The thread index is set only for discussion folders, where the content type
					// contains the discussion content type id.
					builder.SetThreadIndex(sourceFolder.ThreadIndex);
				}
				// Author and editor are added first, then every user id found in user-type fields
				// of the current version.
				masterCopyManager.AddUserToPackage(builder, authorId);
				masterCopyManager.AddUserToPackage(builder, editorId);

				foreach (int id in userIds)
				{
					masterCopyManager.AddUserToPackage(builder, id);
				}

				AddLookupListMapData(lookupListMap, builder);
				// For profile and discussion-board folder types the folder's content type
				// definition is added. The path from FixDocumentTemplatePath is tried first. If
				// the builder rejects it, the published definition of the base content type is
				// read from the source and tried instead.
				if (masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.HiddenLateDocumentProfileFolder ||
					masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.LateDocumentProfileFolder ||
					masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.FolderDiscussionBoardItem ||
					masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.DocumentDiscussionBoardItem)
				{
					string sourceFileName = FixDocumentTemplatePath(sourceFolder.DirName, sourceFolder.LeafName, sourceFolder.Id, FolderType, masterCopyManager.SourceListInfo.ContentTypes);

					if (!builder.AddContentTypeFromListOfContentTypes(sourceFolder.ContentTypeId, sourceFileName))
					{
						using (DataTable dtContentTypeInformation = masterCopyManager.SourceDataProvider.GetContentTypeInformation(sourceFolder.SiteId, (int)PublishedStatusOption.Published, sourceFolderContentTypeIdInfo.BaseContentTypeId))
						{
							if (dtContentTypeInformation != null && dtContentTypeInformation.Rows.Count > 0)
							{
								// Only the Definition column of the first returned row is used. An
								// empty definition is skipped without error.
								string additionalContentTypeFileName = DbConvert.To<string>(dtContentTypeInformation.Rows[0]["Definition"]);

								if (!string.IsNullOrEmpty(additionalContentTypeFileName))
								{
									builder.AddContentTypeFromListOfContentTypes(sourceFolder.ContentTypeId, additionalContentTypeFileName);
								}
							}
						}
					}
				}

				// Runs after the builder exists, because AddVersions adds users, versions and
				// lookup items to it. It does nothing unless there is more than one user data row
				// and the target list has versioning enabled.
				AddVersions();
				#region Attachments
				if (sourceFolder.HasAttachment)
				{
					// A folder with attachments cannot go to a list without attachment support.
					// Only this instance fails (Instance severity), so its items and subfolders
					// are still copied.
					if (!ListFlags.EnableAttachments(masterCopyManager.TargetListInfo.Flags))
					{
						throw new ProcessStatusException(SharePointProcessStatus.ListDoesNotSupportAttachments, 
							ProcessStatusSeverity.Instance, 
							string.Format("Copying of folder {0} failed  because the target list doesn't support attachments.", SourceDirLeafName));
					}
					foreach (DataRow drAttachment in sourceFolder.Attachments.Rows)
					{
						string attachmentLeafName = DbConvert.To<string>(drAttachment["LeafName"]);
						// The path is built in this order: target dir name, the attachments folder
						// name, the source item's DoclibRowId, then the attachment's leaf name.
						string newAttFilePath = SharePointStaticFunctions.CombineSharePointPaths(targetDirName, 
							SharePointConstants.ATTACHMENTS_FOLDER_NAME, 
							sourceFolder.DoclibRowId,
							attachmentLeafName);
						// The builder returns the local file path where the attachment content
						// must be written. The folder's author is used as both author and editor
						// of every attachment.
						string attachmentFullPath = builder.AddAttachment(attachmentLeafName, newAttFilePath, 
							authorId.Value, 
							authorId.Value, 
							null, 
							DbConvert.To<DateTime>(drAttachment["TimeCreated"]), 
							DbConvert.To<DateTime>(drAttachment["TimeLastModified"]));
						// A failed write stops only this instance; items and subfolders are still
						// copied afterwards.
						if (!WriteAttachmentToFile(attachmentFullPath, attachmentLeafName))
						{
							throw new ProcessStatusException(SharePointProcessStatus.GenericError,
								ProcessStatusSeverity.Instance,
								string.Format("Copying of folder {0} failed because attachment {1} could not be written.", SourceDirLeafName, attachmentLeafName));
						}
					}
				}
				#endregion

				// The web URL for the folder's forms is the target parent web URL, the relative
				// path and the folder's leaf name joined together.
				string formWebPartsWebUrl = SharePointStaticFunctions.CombineSharePointPaths(masterCopyManager.TargetListInfo.ParentWebUrl, targetWebRelativePath, sourceFolder.LeafName);
                // Custom permissions are added only when IsSiteCopied reports false for the
                // folder's web.
                if (!masterCopyManager.IsSiteCopied(sourceFolder.WebId))
                {
                    AddCustomPermissions(builder, sourceFolder.SiteId, sourceFolder.WebId, sourceFolder.Id, sourceFolder.DirName, sourceFolder.LeafName,
                        CustomPermsScopeType.ItemAndFolder, formWebPartsWebUrl);
                }
				// Compiling comes last, so every version, user, lookup, attachment and permission
				// added above is part of the package.
				builder.CompilePackage();
			}
			catch (ProcessStatusException pse)
			{
				Logger.Write(string.Format("{0} - ProcessStatusException '{1}' creating folder {2}. Message={3}",
					METHOD, pse.Status, SourceDirLeafName, string.IsNullOrEmpty(pse.Message) ? "none" : pse.Message), TraceLevel.Verbose);
				// These inherited fields are read by the finally block below, by the second phase,
				// and by callers through ProcessStatusSeverity.
				processStatus = pse.Status;
				processStatusSeverity = pse.Severity;
				processErrorMessages = pse.AdditionalMessages;
				processErrorInserts = pse.MessageInserts;
			}
			catch (Exception ex)
			{
				Logger.Fail(string.Format("{0} - Exception creating folder {1}: {2}", METHOD, SourceDirLeafName, ex), false);
				// Any exception that is not a status exception aborts the whole copy, not just
				// this folder.
				processStatus = SharePointProcessStatus.GenericError;
				processStatusSeverity = ProcessStatusSeverity.Abort;
			}
			finally
			{
				// Reports the final status together with any inserts and messages. When nothing
				// failed, this is whatever processStatus already held.
				masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName, 
					sourceFolder.Id, FolderType, processStatus, processErrorInserts, processErrorMessages);
				// A duplicate is reported twice, first as DuplicateObject and then as
				// CopyCompletedDuplicateItemNotCopied. processStatus keeps the second value.
				if (processStatus == SharePointProcessStatus.DuplicateObject)
				{
					processStatus = SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied;
					masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName,
						sourceFolder.Id, FolderType, processStatus);
				}
                if (IsDiscussion())
                {
                    // Discussion folders are also reported under a discussion item type:
                    // FolderDiscussionBoardItem when the folder type is the hidden profile folder,
                    // DocumentDiscussionBoardItem otherwise.
                    PowerControlsObjectType objectType = FolderType == PowerControlsObjectType.HiddenLateDocumentProfileFolder ? PowerControlsObjectType.FolderDiscussionBoardItem : PowerControlsObjectType.DocumentDiscussionBoardItem;
                    masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName, sourceFolder.Id,
                        objectType, processStatus);
                }
				if (processStatusSeverity == ProcessStatusSeverity.Abort ||
					processStatusSeverity == ProcessStatusSeverity.InstanceAndDescendents )
				{
					// With the builder cleared, Builder returns null to the manager that created
					// this one. It matches the second phase being skipped below.
					builder = null;
				}
			}
			//end of finally
			try
			{
				if (processStatusSeverity != ProcessStatusSeverity.Abort &&
					processStatusSeverity != ProcessStatusSeverity.InstanceAndDescendents)
				{
					// Only Abort from CopyItems ends the method here. AllInstances from an item
					// still lets subfolders be copied. The result of CopySubFolders is not used.
					if (CopyItems() == ProcessStatusSeverity.Abort)
					{
						return;
					}
					if (masterCopyManager.CheckForCancel(METHOD))
					{
						return;
					}
					CopySubFolders();
				}
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		/// <summary>
		/// Adds the earlier versions of the folder to the package
		/// </summary>
		private void AddVersions()
		{
			// Example: with a current UIVersion of 1024 and rows for 512 and 1024, only the 512
			// row is added. Rows with a higher UI version are skipped as well.
			if (sourceFolder.AllUserDataTable.Rows.Count > 1 && ListFlags.VersioningEnabled(masterCopyManager.TargetListInfo.Flags))
			{
				List<int> userIds = null;
				List<LookupListMapType> lookupListMap = null;
				Dictionary<string, string> fieldValueMap = null;
				foreach (DataRow versionRow in sourceFolder.AllUserDataTable.Rows)
				{
					int uiVersion = DbConvert.To<int>(versionRow["tp_UIVersion"]);
					if (uiVersion != sourceFolder.UIVersion && uiVersion <= sourceFolder.UIVersion)
					{
						bool isCurrentVersion = DbConvert.To<bool>(versionRow["tp_IsCurrentVersion"]);
						// The out variables are replaced on every iteration, so each version gets
						// its own field values, users and lookups.
						GetFieldValueMappings(uiVersion, isCurrentVersion, out fieldValueMap, out userIds, out lookupListMap);
						// A null author or editor in a version row falls back to the admin user
						// id, the same way the current version does.
						int? author = DbConvert.ToNullable<int>(versionRow["tp_Author"]);
						int? editor = DbConvert.ToNullable<int>(versionRow["tp_Editor"]);
						if (author == null)
						{
							author = SharePointConstants.ADMIN_USER_ID;
						}
						if (editor == null)
						{
							editor = SharePointConstants.ADMIN_USER_ID;
						}
						//force adding of users due to empty author and editor fields
						masterCopyManager.AddUserToPackage(builder, new Nullable<int>(author.Value));
						masterCopyManager.AddUserToPackage(builder, new Nullable<int>(editor.Value));
						foreach (int id in userIds)
						{
							masterCopyManager.AddUserToPackage(builder, new Nullable<int>(id));
						}
						// The version keeps its own string label, dates and moderation status,
						// which is cast from the stored integer.
						builder.AddItemVersion(DbConvert.To<string>(versionRow["tp_UIVersionString"]),
							masterCopyManager.SourceListFields,
							fieldValueMap,
							DbConvert.To<DateTime>(versionRow["tp_Created"]),
							DbConvert.To<DateTime>(versionRow["tp_Modified"]),
							author,
							editor,
							(ModerationStatusType)DbConvert.To<int>(versionRow["tp_ModerationStatus"]));

						// Lookup items for this version are added right after the version itself.
						AddLookupListMapData(lookupListMap, builder);
					}
				}
			}
			
		}

		/// <summary>
		/// Gets the field values, the object id's for the users,
		/// and the lookup list information
		/// </summary>
		/// <param name="uiVersion">Version number of item</param>
		/// <param name="isCurrentVersion">whether the version is the current one</param>
		/// <param name="fieldValueMap">the field values by column name</param>
		/// <param name="userIds">the ids of the users to be resolved</param>
		/// <param name="lookupListMap">the list of lookup lists to be added to the package</param>
		private void GetFieldValueMappings(int uiVersion, bool isCurrentVersion, out Dictionary<string, string> fieldValueMap, out List<int> userIds, out List<LookupListMapType> lookupListMap)
		{
			// Works on one UI version. For each mapped column it reads the raw value, turns DBNull
			// into null and finds the schema Field element whose ColName matches. Lookup,
			// LookupMulti and user-multi fields are rebuilt from junction rows, and single User
			// fields become "id;UserInfo". Non-empty results go into fieldValueMap. A failure on
			// one column is logged and that column is left out.
			const string METHOD = "FolderCopyManager.GetFieldValueMappings";
            Logger.MethodStart(METHOD);
            try
            {
                XmlElement rootElement = masterCopyManager.SourceListFields as XmlElement;
                // The out parameters are created before the loop, so the caller always gets empty,
                // non-null collections even when every column fails.
                userIds = new List<int>();
                fieldValueMap = new Dictionary<string, string>();
                lookupListMap = new List<LookupListMapType>();
                foreach (FieldColumn fieldColumn in fieldColumns)
                {
                    try
                    {
                        object fieldValue = null;
                        sourceFolder.GetFieldValueFromCopyData(fieldColumn.Name, uiVersion, out fieldValue);
                        if (fieldValue is DBNull)
                        {
                            fieldValue = null;
                        }
                        // The column name is placed directly inside the XPath predicate. A column
                        // with no schema entry keeps its raw value.
                        XmlNode fieldNode = rootElement.SelectSingleNode(string.Format("Field[@ColName='{0}']", fieldColumn.Name));
                        if (fieldNode != null)
                        {
                            XmlElement fieldElement = fieldNode as XmlElement;
                            string typeAttribute = fieldElement.GetAttribute("Type");
                            string idAttribute = fieldElement.GetAttribute("ID");
                            string multAttribute = fieldElement.GetAttribute("Mult");
                            string listAttribute = fieldElement.GetAttribute("List");
                            string colNameAttribute = fieldElement.GetAttribute("ColName");
                            if (!string.IsNullOrEmpty(typeAttribute))
                            {
                                // XmlElement.GetAttribute returns an empty string for a missing
                                // attribute. A field counts as user-multi when its Type is
                                // UserMulti, or when Mult is TRUE in any case and List is
                                // UserInfo.
                                bool userMulti = (typeAttribute == "UserMulti" || (multAttribute != null && multAttribute.ToUpper() == "TRUE" && listAttribute != null && listAttribute == "UserInfo"));
                                if ((typeAttribute == "LookupMulti" || typeAttribute == "Lookup") || userMulti)
                                {
                                    StringBuilder s = new StringBuilder();
                                    // The field ID attribute must parse as a Guid. If it does not,
                                    // the constructor throws and the column is skipped by the
                                    // catch below.
                                    using (DataTable dt = sourceFolder.GetAllUserDataJunctions(new Guid(idAttribute), isCurrentVersion, uiVersion))
                                    {
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            bool replaceLookupsWithSelf = false;
                                            Guid? listId = null;
                                            // Rows are read through DefaultView[i] rather than
                                            // dt.Rows so that the tp_Ordinal order is kept in the
                                            // joined value.
                                            dt.DefaultView.Sort = "tp_Ordinal";
                                            for (int i = 0; i < dt.Rows.Count; i++)
                                            {
                                                int id = DbConvert.To<int>(dt.DefaultView[i]["tp_Id"]);
                                                if (typeAttribute == "LookupMulti")
                                                {
                                                    // A LookupMulti entry is recorded unless the target
                                                    // is older than 2013 and the List attribute refers
                                                    // to Self. In that case the value gets a Self suffix
                                                    // instead of a list id.
                                                    if (masterCopyManager.TargetInformation.SharePointBuildVersion.Major >= (int)SharePointVersion.v2013 || !listAttribute.Contains("Self"))
                                                    {
                                                        //The source list id will not exist in the destination site a lot of times
                                                        if (listAttribute.Contains("-"))
                                                        {
                                                            listId = new Guid(listAttribute);
                                                        }
                                                        else
                                                        {
                                                            listId = sourceFolder.ListId;
                                                        }
                                                        LookupListMapType lookupInfo = new LookupListMapType();
                                                        lookupInfo.listId = listId.Value;
                                                        lookupInfo.ordinal = id;
                                                        lookupListMap.Add(lookupInfo);
                                                    }
                                                    else
                                                    {
                                                        replaceLookupsWithSelf = true;
                                                    }
                                                }
                                                else if (userMulti && !userIds.Contains(id))
                                                {
                                                    userIds.Add(id);
                                                }
                                                // Example: junction ids 3 and 5 give "3;# ;#"
                                                // followed by "5;# ;", which is "3;# ;#5;# ;" before
                                                // the suffix below is added.
                                                if (i < dt.Rows.Count - 1)
                                                {
                                                    s.AppendFormat("{0};# ;#", id);
                                                }
                                                else if (dt.Rows.Count >= 1)
                                                {
                                                    s.AppendFormat("{0};# ;", id);
                                                }
                                            }
                                            // The suffix is chosen in this order: Self, then
                                            // UserInfo, then the lookup list id. A single Lookup
                                            // field that is not user-multi gets no suffix, because
                                            // listId is only set for LookupMulti.
                                            if (replaceLookupsWithSelf)
                                            {
                                                s.Append("Self");
                                            }
                                            else if (userMulti)
                                            {
                                                s.Append("UserInfo");
                                            }
                                            else if (listId.HasValue)
                                            {
                                                s.Append(listId.Value.ToString());
                                            }
                                            fieldValue = s.ToString();
                                        }
                                        //If list does not exist for lookup (End Date in document profile), add lookup list extraction info
                                        else if ((listAttribute != null && listAttribute.Contains("-")) &&
                                            fieldValue != null && fieldValue.ToString() != string.Empty)
                                        {
                                            if (!string.IsNullOrEmpty(colNameAttribute))
                                            {
                                                LookupListMapType lookupInfo = new LookupListMapType();
                                                // Braces are stripped and the text lowercased before
                                                // parsing. int.Parse throws on a non-integer value,
                                                // and the column is then dropped by the per-column
                                                // catch.
                                                lookupInfo.listId = new Guid(listAttribute.ToLower().Replace("{", "").Replace("}", ""));
                                                lookupInfo.ordinal = int.Parse(fieldValue.ToString());
                                                lookupListMap.Add(lookupInfo);
                                                // Example: value 4 becomes "4;" followed by the list
                                                // Guid in its default string form.
                                                fieldValue = string.Format("{0};{1}", lookupInfo.ordinal, lookupInfo.listId);
                                            }
                                        }
                                        else if (fieldValue != null && fieldValue.ToString() != string.Empty)
                                        {
                                            int id = 0;
                                            if (int.TryParse(fieldValue.ToString(), out id))
                                            {
                                                fieldValue = string.Format("{0};# ;UserInfo", fieldValue);

                                                if (!userIds.Contains(id))
                                                {
                                                    userIds.Add(id);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (fieldValue != null)
                                    {
                                        if (typeAttribute == "User")
                                        {
                                            int id = 0;
                                            if (int.TryParse(fieldValue.ToString(), out id))
                                            {
                                                // For a single User field, "7" becomes "7;UserInfo".
                                                // The id is added to userIds only once.
                                                fieldValue = string.Format("{0};UserInfo", fieldValue);

                                                if (!userIds.Contains(id))
                                                {
                                                    userIds.Add(id);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Null and empty values are left out of the map. Dictionary.Add throws on
                        // a repeated column name, and the catch below logs it.
                        if (fieldValue != null && fieldValue.ToString() != string.Empty)
                        {
                            if (fieldValue is DateTime)
                            {
                                DateTime dateFieldValue = (DateTime)fieldValue;
                                // InvariantCulture gives a fixed "MM/dd/yyyy HH:mm:ss" form, so
                                // the stored text does not depend on the machine's culture.
                                fieldValueMap.Add(fieldColumn.Name, dateFieldValue.ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                fieldValueMap.Add(fieldColumn.Name, string.Format(CultureInfo.InvariantCulture, "{0}", fieldValue.ToString()));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged at Error level, and the loop moves on to the next column.
                        Logger.Write(string.Format("{0} - Exception getting field value. Name={1}. Exception: {2}", METHOD, fieldColumn.Name, ex), TraceLevel.Error);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(METHOD);
            }
		}

		/// <summary>
		/// Gets the list item data from the given lookup list information
		/// </summary>
		/// <param name="lookupListMap">the lookup list information</param>
        /// <param name="builder">the package builder</param>
        private void AddLookupListMapData(List<LookupListMapType> lookupListMap, IExportPackageBuilder builder)
		{
			// For each lookup entry, reads the referenced item's user data row from the source,
			// then its document row to learn the document id and leaf name. 2007 sources are
			// searched by dir and leaf name, later ones by doc id. The lookup list is registered
			// in the package with its target web URL. The item is then added either with the found
			// document, or with an empty URL, Guid.Empty and an empty leaf name.
			const string METHOD = "FolderCopyManager.AddLookupListMapData";
			Logger.MethodStart(METHOD);
			try
			{
				foreach (LookupListMapType lookupInfo in lookupListMap)
				{
					Nullable<Guid> targetDocID = null;
					string targetLeafName = string.Empty;
					// The column list comes from the source folder and is fetched again for every
					// lookup entry.
					string lookupAllUserDataColumns = sourceFolder.GetAllUserDataColumnNamesString();
					using (DataTable queryResults = masterCopyManager.SourceDataProvider.GetAllUserDataForItem(lookupAllUserDataColumns, sourceFolder.SiteId, lookupInfo.listId, lookupInfo.ordinal))
					{
						if(queryResults != null && queryResults.Rows.Count > 0)
						{
							using (DataTable targetItem = masterCopyManager.SourceSharePointVersion == SharePointVersion.v2007 ? 
								masterCopyManager.SourceDataProvider.GetAllDocsForItem(sourceFolder.SiteId, DbConvert.To<string>(queryResults.Rows[0]["tp_DirName"]), DbConvert.To<string>(queryResults.Rows[0]["tp_LeafName"])):
								masterCopyManager.SourceDataProvider.GetAllDocsById(sourceFolder.SiteId, DbConvert.To<Guid>(queryResults.Rows[0]["tp_DocId"])))
							{
								if (targetItem != null && targetItem.Rows.Count > 0)
								{
									// Only the first row of the document query is used.
									targetDocID = DbConvert.To<Guid>(targetItem.DefaultView[0]["Id"]);
									targetLeafName = DbConvert.To<string>(targetItem.DefaultView[0]["LeafName"]);
								}
							}
						}
					}
					string targetWebUrl = masterCopyManager.GetTargetLookupListUrl(sourceFolder.SiteId, sourceFolder.WebId, lookupInfo.listId, masterCopyManager.TargetListInfo.ParentWebUrl);
					// The list is registered for every entry, including entries that repeat the
					// same list id.
					builder.AddLookupListMapToFile(lookupInfo.listId, targetWebUrl, false);
					if (targetDocID.HasValue)
					{
						builder.AddLookupItem(lookupInfo.listId, targetWebUrl, false, lookupInfo.ordinal, targetDocID, targetLeafName);
					}
					else
					{
						builder.AddLookupItem(lookupInfo.listId, string.Empty, false, lookupInfo.ordinal, new Nullable<Guid>(Guid.Empty), string.Empty);
					}
				}
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		/// <summary>
		/// Checks whether the folder already exists in the target
		/// </summary>
		private void FolderExistsCheck()
		{
			// Runs before the builder is created, so a duplicate leaves Builder null and CopyItems
			// and CopySubFolders send their packages separately.
			const string METHOD = "FolderCopyManager.FolderExistsCheck";
			Logger.MethodStart(METHOD);
			try
			{
				//check to see if the library folder already exists
				if (masterCopyManager.TargetListInfo.ListItemExists(targetDirName, sourceFolder.LeafName))
				{
					//if an article page folder, it should be set to copied success if it already exists.
					if (FolderType == PowerControlsObjectType.HiddenLateDocumentProfileFolder)
					{
						// Thrown with severity None, which still lets the existing folder's items
						// and subfolders be copied.
						throw new ProcessStatusException(SharePointProcessStatus.CopyCompletedSuccessfully, ProcessStatusSeverity.None);
					}
					else
					{
						// Instance severity: this folder is not copied, but its contents still
						// are.
						throw new ProcessStatusException(SharePointProcessStatus.DuplicateObject, ProcessStatusSeverity.Instance);
					}
				}
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		/// <summary>
		/// Checks to see if copying a discussion to a specific discussion item - if so makes sure it isn't the root
		/// </summary>
		private void CheckDiscussionCopy()
		{
			//check to see if this is a discussion folder
			if (IsDiscussion() && masterCopyManager.TargetListInfo.ServerTemplate == SharePointListServerTemplate.DiscussionBoard)
			{
				// Only applies when copying into a specific discussion, that is, when the target
				// object is a profile folder type.
				if (targetObjectType == PowerControlsObjectType.LateDocumentProfileFolder ||
					targetObjectType == PowerControlsObjectType.HiddenLateDocumentProfileFolder)
				{
					//If this is a discussion folder and the content type is the root discussion content type - throw status
					if (SharePointStaticFunctions.EqualByteArrays(sourceFolderContentTypeIdInfo.ContentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
					{
						// Uses an exact byte comparison, so only the root discussion content type
						// is refused. Derived discussion types pass this check.
						throw new ProcessStatusException(SharePointProcessStatus.DiscussionRootCopyNotAllowed, ProcessStatusSeverity.InstanceAndDescendents);
					}
				}
			}
		}


		/// <summary>
		/// Sees if the source folder is a discussion folder
		/// </summary>
		/// <returns>whether the folder is a discussion</returns>
		private bool IsDiscussion()
		{
			// Uses ContainsContentTypeId rather than the exact EqualByteArrays test used in
			// CheckDiscussionCopy.
			if (SharePointStaticFunctions.ContainsContentTypeId(sourceFolder.ContentTypeId,  ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
			{
				return true;
			}
			return false;

		}

		/// <summary>
		/// Adds the hidden meeting workspace folder to the target paths where it is needed
		/// </summary>
		private void CheckMeetingWorkspaceFolder()
		{
			//if copying to a nonrecurring site, and to a location that is an instance (only one can be)
			if (masterCopyManager.TargetWorkspaceType != MeetingWorkspaceType.MeetingWorkspace)
			{
				// Every guard below must hold: a non-recurring meeting workspace target, a
				// non-series list, a ListFolderInstance target, and a list type that requires
				// instance folders.
				return;
			}
			if (!ListFlags.NonSeriesList(masterCopyManager.TargetListInfo.Flags))
			{
				return;
			}

			if (targetObjectType != PowerControlsObjectType.ListFolderInstance)
			{
				return;
			}
			//see if this is a list that has instance folders
			if (!MasterCopyManager.ListTypeRequiresInstanceFolders(masterCopyManager.TargetListInfo.ServerTemplate))
			{
				return;
			}
			//does not need to be the _RP folder, already there
			if (sourceFolder.LeafName == SharePointConstants.MEETING_WORKSPACE_HIDDEN_FOLDER_NAME)
			{
				// The hidden folder itself is copied at its own level and is not nested inside
				// itself.
				return;
			}
			//if missing _RP folder, add it to the list before it to create
			targetWebRelativePath = SharePointStaticFunctions.CombineSharePointPaths(targetWebRelativePath, SharePointConstants.MEETING_WORKSPACE_HIDDEN_FOLDER_NAME);
			targetDirName = SharePointStaticFunctions.CombineSharePointPaths(targetDirName, SharePointConstants.MEETING_WORKSPACE_HIDDEN_FOLDER_NAME);
		}


		/// <summary>
		/// Check to see if the content type ID is allowed in the target
		/// </summary>
		/// <returns>whether the folder is a meeting instance folder</returns>
		private bool IsInstanceFolder()
		{
			// Returns true only for a recurring meeting target whose instance folders include the
			// source folder's leaf name read as a number. An allowed content type skips every
			// branch and returns false.
			const string METHOD = "FolderCopyManager.IsInstanceFolder";
			Logger.MethodStart(METHOD);
			try
			{
				bool instanceFolder = false;
				if(!masterCopyManager.ContentTypeAllowedInTarget(sourceFolderContentTypeIdInfo, false))
				{
					// An empty base content type id from a meeting workspace source marks the
					// folder as a meeting instance candidate.
					if (masterCopyManager.SourceSiteWebTemplate == SharePointSiteWebTemplate.MeetingWorkspaceSite && sourceFolderContentTypeIdInfo.BaseContentTypeId.Length == 0)
					{
						if (sourceFolder.LeafName == SharePointConstants.MEETING_WORKSPACE_HIDDEN_FOLDER_NAME)
						{
							Logger.Write(string.Format("{0} - Attempting to copy meeting instance folder '{1}'",METHOD,sourceFolder.LeafName),TraceLevel.Verbose);
						}
						else if (masterCopyManager.SourceMeetingInstanceFolders != null && masterCopyManager.SourceMeetingInstanceFolders.Contains(Convert.ToInt32(sourceFolder.LeafName)))
						{
							//this a site created from the meeting workspace web site from the meeting work space template
							if (masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.MeetingWorkspaceWithRecurrence)
							{
								//if the target site is a recurring site, and the list being copied into is a non-instance list and requires them
								if ((targetObjectType == PowerControlsObjectType.ListFolderInstance ||
									targetObjectType == PowerControlsObjectType.DiscussionBoardItem  ||
									targetObjectType == PowerControlsObjectType.DocumentLibraryFolder) &&
									(MasterCopyManager.ListTypeRequiresInstanceFolders(masterCopyManager.TargetListInfo.ServerTemplate) &&
									ListFlags.NonSeriesList(masterCopyManager.TargetListInfo.Flags)))
								{
									//The target site instance folders must also contain this instance folders ID, refers to the same instance, or throw!
									if (masterCopyManager.TargetMeetingInstanceFolders != null && masterCopyManager.TargetMeetingInstanceFolders.Contains(Convert.ToInt32(sourceFolder.LeafName)))
									{
										// This is the only branch that returns true.
										Logger.Write(string.Format("{0} - Attempting to copy meeting instance folder '{1}'",METHOD,sourceFolder.LeafName),TraceLevel.Verbose);
										instanceFolder = true;
									}
									else
									{
										//Throw that the container being copied into, and the instance folders in the source are different
										throw new ProcessStatusException(SharePointProcessStatus.RecurrenceInstanceFolderError, ProcessStatusSeverity.InstanceAndDescendents);
									}
								}
							}
							else if(masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.OtherSite)
							{
								//copying from a a site based on the meeting workspace site to a non-instance area
								Logger.Write(string.Format("{0} - Attempting to copy meeting instance folder '{1}'", METHOD, sourceFolder.LeafName), TraceLevel.Verbose);
							}
						}
						else
						{
							//source site based on the MWS site but id does not match an instance folder
							throw new ProcessStatusException(SharePointProcessStatus.ContentTypeNotSupported, ProcessStatusSeverity.InstanceAndDescendents);
						}
					}
					else
					{
						//target site does not allow content type ID
						if (!masterCopyManager.ContentTypeAllowedInTarget(sourceFolderContentTypeIdInfo, true))
						{
							// The second call passes true. The folder is refused only when both
							// calls report the content type as not allowed.
							throw new ProcessStatusException(SharePointProcessStatus.ContentTypeNotSupported, ProcessStatusSeverity.InstanceAndDescendents);
						}
					}
				}
				return instanceFolder;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		/// <summary>
		/// Copy the items, and sets the sourceFolder closed
		/// </summary>
		/// <returns>the severity that stopped the copy, or None</returns>
		private ProcessStatusSeverity CopyItems()
		{
			// The type of the first item decides the whole loop. Only when it is a document or
			// folder discussion board item are items copied, each into a LateDocumentProfileFolder
			// target under this folder's new path. Otherwise the item is disposed and nothing is
			// copied. CloseItemGet always runs in the finally block.
			const string METHOD = "FolderCopyManager.CopyItems";
			Logger.MethodStart(METHOD);
			ProcessStatusSeverity status = ProcessStatusSeverity.None;

			try
			{

				//get the data reader to copy the data
				IPowerControlsObject sourceItem;
				if (sourceFolder.GetFirstItem(out sourceItem, false))
				{
					if (sourceItem.ObjectType == PowerControlsObjectType.DocumentDiscussionBoardItem ||
						sourceItem.ObjectType == PowerControlsObjectType.FolderDiscussionBoardItem)
					{
						do
						{
							try
							{
								using (ItemCopyManager itemCopyManager = masterCopyManager.GetItemCopyManager(
									(SharePointItem)sourceItem,
									NewDirLeafName,
									NewWebRelativePath,
									PowerControlsObjectType.LateDocumentProfileFolder))
								{
									if (builder != null)
									{
										// The child writes its files into this builder's temporary
										// folder, so its package can later be merged here.
										itemCopyManager.SetTemporaryFolder(builder.GetTemporaryFolder());
									}
									itemCopyManager.CopyItem();
									// Abort or AllInstances from an item stops the loop and is
									// returned to CopyFolder.
									if (itemCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.Abort ||
										itemCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.AllInstances)
									{
										status = itemCopyManager.ProcessStatusSeverity;
										break;
									}
									// With no builder, because this folder failed for its own
									// instance or was a duplicate, each item package is sent on
									// its own unless the copy was cancelled.
									if (builder != null)
									{
										builder.MergePackage(itemCopyManager.Builder);
									}
									else
									{
										if (!masterCopyManager.CheckForCancel(METHOD))
										{
											masterCopyManager.SendPackage(itemCopyManager.Builder);
										}
									}
								}
								if (masterCopyManager.CheckForCancel(METHOD))
								{
									break;
								}
							}
							finally
							{
								// The item is disposed after each pass, including a break, before
								// GetNextItem replaces it.
								IDisposable disposableItem = sourceItem as IDisposable;
								if (disposableItem != null)
								{
									disposableItem.Dispose();
								}
								sourceItem = null;
							}
							//get the next source item
						}
						while (sourceFolder.GetNextItem(out sourceItem));
					}
					else
					{
						IDisposable disposableItem = sourceItem as IDisposable;
						if (disposableItem != null)
						{
							disposableItem.Dispose();
						}
						sourceItem = null;
					}

				}
			}
			finally
			{
				Logger.MethodEnd(METHOD);
				//close the resources
				sourceFolder.CloseItemGet();
			}
			return status;
		}

		/// <summary>
		/// Copy the subfolders of the folder
		/// </summary>
		/// <returns>the severity that stopped the copy, or None</returns>
		private ProcessStatusSeverity CopySubFolders()
		{
			// Each child folder gets its own FolderCopyManager, with this folder's new paths and
			// object type as its target. Its CopyFolder recurses in the same way. Results are
			// merged into this builder or sent separately, exactly as CopyItems does.
			const string METHOD = "FolderCopyManager.CopySubFolders";
			Logger.MethodStart(METHOD);
			ProcessStatusSeverity status = ProcessStatusSeverity.None;
			try
			{
				foreach (SharePointFolder child in sourceFolder.GetChildren(PowerControlsObjectTypes.ListFolders))
				{
					FolderCopyManager folderCopyManager =
						masterCopyManager.GetFolderCopyManager(child,
						NewDirLeafName, NewWebRelativePath, sourceFolder.ObjectType);
					if (builder != null)
					{
						folderCopyManager.SetTemporaryFolder(builder.GetTemporaryFolder());
					}
					folderCopyManager.CopyFolder();
					// Abort or AllInstances from any subfolder ends the loop. Other severities
					// only affect that subfolder.
					if (folderCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.Abort ||
						folderCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.AllInstances)
					{
						status = folderCopyManager.ProcessStatusSeverity;
						break;
					}
					if (builder != null)
					{
						builder.MergePackage(folderCopyManager.Builder);
					}
					else
					{
						if (!masterCopyManager.CheckForCancel(METHOD))
						{
							masterCopyManager.SendPackage(folderCopyManager.Builder);
						}
					}
					if (masterCopyManager.CheckForCancel(METHOD))
					{
						break;
					}
				}
				return status;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		/// <summary>
		/// Checks the target list object to see if this folder can be copied there. Presently, the source must not be a meeting workspace
		/// site type in order to verify that a target doclib allows folders to be copied in the soap copy process
		/// </summary>
		/// <returns>whether the folder may be copied to the target list</returns>
		private bool TargetListAllowsFolderCopy()
		{
			// The checks are tested in order and the first match wins. Hidden target lists,
			// discussion board sources and master page catalog sources always allow folders. A
			// meeting workspace target allows them only when the source list type requires
			// instance folders. An existing target list follows its EnableFolderCreation flag. A
			// target list that does not exist yet allows them.
			const string METHOD = "FolderCopyManager.TargetListAllowsFolderCopy";
			Logger.MethodStart(METHOD);
			try
			{
				bool listAllowsFolderCopy = true;
				if (ListFlags.HiddenList(masterCopyManager.TargetListInfo.Flags))
				{
					listAllowsFolderCopy = true;
				}
				else if (masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.DiscussionBoard)
				{
					listAllowsFolderCopy = true;
				}
				else if (masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.MasterPageCatalog)
				{
					listAllowsFolderCopy = true;
				}
				else if (masterCopyManager.TargetSiteWebTemplate == SharePointSiteWebTemplate.MeetingWorkspaceSite)
				{
					listAllowsFolderCopy = MasterCopyManager.ListTypeRequiresInstanceFolders(masterCopyManager.SourceListInfo.ServerTemplate);
				}
				else if (masterCopyManager.TargetListInfo.Exists)
				{
					listAllowsFolderCopy = ListFlags.EnableFolderCreation(masterCopyManager.TargetListInfo.Flags);
				}
				// When folders are not allowed but the folder's web is being copied, the copy goes
				// ahead and the target list's display name is reported with
				// FolderCopiedToListThatDoesNotSupportFolders.
				if (!listAllowsFolderCopy && masterCopyManager.IsSiteCopied(sourceFolder.WebId))
				{
                    masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName,
                        sourceFolder.Id, FolderType, SharePointProcessStatus.FolderCopiedToListThatDoesNotSupportFolders,
						new string[] { masterCopyManager.TargetListInfo.DisplayName });
					return true;
				}
				return listAllowsFolderCopy;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		/// <summary>
		/// Returns false when the source has no stream for the attachment name, or when
		/// WriteSourceDataToFile reports failure.
		/// </summary>
		protected bool WriteAttachmentToFile(string fullFilePath, string sourceLeafName)
		{
			const string METHOD = "FolderCopyManager.WriteAttachmentToFile";
			Logger.MethodStart(METHOD);
			bool success = false;
			try
			{
				bool streamFound = false;
				using (ISharePointDataReader dataReader = sourceFolder.GetAttachmentReader(sourceLeafName, out streamFound))
				{
					if (streamFound)
					{
						//save the contents to disk
						success = MasterCopyManager.WriteSourceDataToFile(dataReader, fullFilePath);
					}
				}
				return success;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		/// <summary>
		/// gets the type of folder
		/// </summary>
		internal PowerControlsObjectType FolderType
		{
			get
			{
				// Without source list info the plain profile folder type is used. Otherwise
				// CheckForHiddenType may switch to a hidden variant based on the source list
				// flags.
				if (masterCopyManager.SourceListInfo == null)
				{
					return PowerControlsObjectType.LateDocumentProfileFolder;
				}

				return MasterCopyManager.CheckForHiddenType(PowerControlsObjectType.LateDocumentProfileFolder, masterCopyManager.SourceListInfo.Flags);
			}
		}

		/// <summary>
		/// Gets the source folder name concatenated to its dirname
		/// </summary>
		internal string SourceDirLeafName
		{
			get
			{
				return SharePointStaticFunctions.CombineSharePointPaths(sourceFolder.DirName, sourceFolder.LeafName);
			}
		}

		/// <summary>
		/// Gets the dirname of the target
		/// </summary>
		internal string NewDirLeafName
		{
			get
			{
				// Used for the path length check and as the target dir name of every child item
				// and subfolder. It includes any hidden meeting folder added by
				// CheckMeetingWorkspaceFolder.
				return SharePointStaticFunctions.CombineSharePointPaths(targetDirName, sourceFolder.LeafName);
			}
		}
		/// <summary>
		/// Get the new webRelativeFolder  path
		/// </summary>
		internal string NewWebRelativePath
		{
			get
			{
				return SharePointStaticFunctions.CombineSharePointPaths(targetWebRelativePath, sourceFolder.LeafName);
			}
		}
		/// <summary>
		/// gets the builder
		/// </summary>
		internal IExportFolderPackageBuilder Builder
		{
			// Null until the builder is created in CopyFolder, and null again after an Abort or
			// InstanceAndDescendents outcome.
			get { return builder; }
		}

		/// <summary>
		/// Pairs a lookup list id with an item id. The ordinal field holds the junction row's tp_Id
		/// or the parsed lookup value, not the tp_Ordinal sort key.
		/// </summary>
		private struct LookupListMapType
		{
			public Guid listId;
			public int ordinal;
		}
	}
}
