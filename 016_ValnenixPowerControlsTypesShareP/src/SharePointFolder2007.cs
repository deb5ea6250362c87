/*
 * Loads the child items of a SharePoint 2007 folder from a data provider, either all at once into
 * a DataTable (Load) or one row at a time through a reader (GetFirstItem, GetItemById and
 * ReadToNextNonFolderRow). Before child rows are read, BuildChildItemInfoCache fills a lookup of
 * AllDocs entries under the folder, and IsFolderRow uses that lookup to drop rows that are
 * folders. Author and editor ids are replaced with user titles from the provider, and a computed
 * tp_UIVersionString is added. LoadCopyInfo separately caches the folder's AllDocs row, its
 * AllUserData version rows and its attachments for the copy utilities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint
{
	/// <summary>
	/// Represents a SharePoint folder in the VirtualServer.
	/// </summary>
	internal class SharePointFolder2007 : SharePointFolder
	{
		/// <summary>
		/// Maps the combined DirName/LeafName path of each AllDocs entry under this folder to its
		/// leaf name and AllDocs type. It is null until BuildChildItemInfoCache runs and is set
		/// back to null by CleanUp, so IsFolderRow may only be called between those two.
		/// </summary>
		private Dictionary<string, ItemInfo> childItemInfo;

		/// <summary>
		/// Initializes a new instance of the SharePointFolder2007 class.
		/// </summary>
		/// <param name="id">The DirName/LeafName</param>
		/// <param name="siteId">The siteId of the item's site.</param>
		/// <param name="parentId">The id of the parent list.</param>
		/// <param name="dirName">The DirName of the folder.</param>
		/// <param name="leafName">The LeafName of the folder.</param>
		/// <param name="listDirName">The DirName of the list.</param>
		/// <param name="displayPath">The display path for the utilities.</param>
		/// <param name="webId">The webId of the folder's web.</param>
		/// <param name="listId">The id of the list containing the folder.</param>
		/// <param name="listFlags">The Flags for the containing list.</param>
		/// <param name="listServerTemplate">The SharePointListServerTemplate for the containing list.</param>
		/// <param name="siteWebTemplate">The SharePointSiteWebTemplate for the folder's web.</param>
		/// <param name="folderType">The SharePointFolderType of the folder.</param>
		/// <param name="dataProvider">The dataprovider.</param>
		/// <param name="fieldsColumns">The FieldsColumns for utilities.</param>
		/// <param name="key">The key into the FilesAndFolders table for utilities.</param>
		/// <param name="containedInHiddenList">Indicates whether the item 's list or document library has been hidden</param>
		/// <param name="productVersion">The view version, either is ProductVersion2007 or ProductVersionLucerne.</param>
		public SharePointFolder2007(Guid id,
									Guid siteId,
									Guid parentId,
									string dirName,
									string leafName,
									string listDirName,
									string displayPath,
									Guid webId,
									Guid listId,
									ListFlags.Flag listFlags,
									SharePointListServerTemplate listServerTemplate,
									SharePointSiteWebTemplate siteWebTemplate,
									SharePointFolderType folderType,
									ISharePointFolderDataProvider dataProvider,
									List<FieldColumn> fieldsColumns,
									string key,
									bool containedInHiddenList,
									int productVersion)
			: base(id,
				siteId,
				dirName,
				leafName,
				listDirName,
				displayPath,
				webId,
				listId,
				listFlags,
				listServerTemplate,
				siteWebTemplate,
				folderType,
				dataProvider,
				fieldsColumns,
				key,
				containedInHiddenList,
				productVersion,
				productVersion)
		{
			// The base constructor does not take parentId, so it is checked and stored here; an
			// empty Guid is logged and rejected before the instance is usable.
			if (parentId == Guid.Empty)
			{
				Logger.Write("parentId == Guid.Empty", TraceLevel.Error);
				throw new ArgumentException("parentId cannot be empty.");
			}
			this.parentId = parentId;
			// Selects the 2007 default AllUserData column set used when the column name string is
			// built.
			defaultAllUserDataColumns = SharePointStaticFunctions.DEFAULT_ALL_USER_DATA_COLUMNS_2007;
		}

		public override void Load()
		{
			string methodName = "SharePointFolder::Load";
			Logger.MethodStart(methodName);
			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			// listData acts as a cache: once it is filled, later Load calls only log and return.
			if (listData == null)
			{
				List<FieldColumn> columnsMappings = null;
				// The column mappings are returned alongside the name string so
				// PrepareListDataTableProperly can tell whether any field is stored in extra
				// ordinal rows.
				string allUserDataColumnNames = GetAllUserDataColumnNamesString(out columnsMappings);
				// The child lookup must be built before the filtering loop below, because
				// IsFolderRow reads it for every row.
				BuildChildItemInfoCache();
				listData = PrepareListDataTableProperly(columnsMappings, allUserDataColumnNames);

				// check whether the process has been canceled by the user.
				if (dataProvider.AsyncOperationInfo != null && dataProvider.AsyncOperationInfo.Canceled)
				{
					Logger.Write(string.Format("{0} - User cancelled.", methodName));
					// Clearing listData leaves the folder unloaded so a later Load call starts
					// over; CleanUp is not reached on this path.
					listData = null;
					Logger.MethodEnd(methodName);
					return;
				}

				// Set only when the folder's own row was inserted as a discussion topic; it is
				// passed to IsFolderRow in place of currentIsDiscussionTopic.
				bool hadDiscussionRootRow = false;
				using (IDataReader folderReader = dataProvider.GetFolderAsItem(allUserDataColumnNames, siteId,
					dirName, leafName))
				{
					if (folderReader.Read())
					{
						byte[] contentTypeId =
							DbConvert.To<byte[]>(folderReader[SPWebService.StorageSchema.Columns.ContentTypeId]);
						// The folder's InstanceID is kept whether or not the folder turns out to
						// be a discussion.
						folderInstanceId = folderReader[SPWebService.StorageSchema.Columns.InstanceID].ToNullable<int>();
						//t has to be the Discussion Folder, so should add it to ListData.
						if (SharePointStaticFunctions.ContainsContentTypeId(contentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
						{
							listData.BeginLoadData();
							DataRow newRow = listData.NewRow();
							// Values are copied by position, so the folder reader's field order
							// must match the leading columns of listData; both come from the same
							// allUserDataColumnNames list.
							for (int index = 0; index < folderReader.FieldCount; ++index)
							{
								newRow[index] = folderReader[index];
							}
							// Inserting at index 0 puts the discussion root ahead of its replies
							// in the table.
							listData.Rows.InsertAt(newRow, 0);
							listData.EndLoadData();
							hadDiscussionRootRow = true;
						}
					}
				}

				// Postprocess list data table to handle the dynamic columns.
				// Also filter out the folder items
				List<DataRow> rowsToRemove = new List<DataRow>();
                // tp_Author and tp_Editor hold integer user ids. Titles are written into these
                // string columns, then the id columns are removed and these are renamed, so the
                // table exposes titles under the original names. A cell stays DBNull when the user
                // lookup fails.
                listData.Columns.Add("_tp_Author", typeof(String));
                listData.Columns.Add("_tp_Editor", typeof(String));
                listData.Columns.Add("tp_UIVersionString", typeof(String));
				// Rows are only collected here and removed after the loop, because removing rows
				// from a DataRowCollection while enumerating it throws.
				foreach (DataRow row in listData.Rows)
				{
					byte[] contentTypeId = DbConvert.To<byte[]>(row["tp_ContentTypeId"]);
					string rowDirName = DbConvert.To<string>(row["tp_DirName"]);
					string rowLeafName = DbConvert.To<string>(row["tp_LeafName"]);

					// A row counts as a folder when its content type says so or the child lookup
					// marks its path as an AllDocs folder.
					if (IsFolderRow(hadDiscussionRootRow, contentTypeId, rowDirName, rowLeafName))
					{
						rowsToRemove.Add(row);
						continue;
					}
					
                    int authorId = DbConvert.To<int>(row["tp_Author"]);
					SharePointUserInformation authorInformation = default(SharePointUserInformation);
                    if (dataProvider.TryGetUserInformation(this.siteId, authorId, out authorInformation))
                    {
						row["_tp_Author"] = authorInformation.Title;
                    }

                    int editorId = DbConvert.To<int>(row["tp_Editor"]);
					SharePointUserInformation lastUserInformation = default(SharePointUserInformation);
                    if (dataProvider.TryGetUserInformation(this.SiteId, editorId, out lastUserInformation))
                    {
						row["_tp_Editor"] = lastUserInformation.Title;
                    }
					row["tp_UIVersionString"] = AllUserData.Compute_tp_UIVersionString(row);
				}
				foreach (DataRow row in rowsToRemove)
				{
					listData.Rows.Remove(row);
				}
                // Each id column is removed before its replacement is renamed, since the new name
                // would otherwise clash with the existing column.
                listData.Columns.Remove("tp_Author");
                listData.Columns["_tp_Author"].ColumnName = "tp_Author";
                listData.Columns.Remove("tp_Editor");
                listData.Columns["_tp_Editor"].ColumnName = "tp_Editor";
                // The child lookup is no longer needed once folder rows are filtered.
                CleanUp();
			}

			Logger.MethodEnd(methodName);
		}

		/// <summary>
		/// Picks one of two queries. If any mapped field has RowOrdinal above zero (for example a
		/// field stored in ordinal row 1), an item's values are spread across several AllUserData
		/// rows, so those rows are fetched and merged into one row per item. Otherwise a plain
		/// GetItems query is used. Merge failures are logged and rethrown unchanged.
		/// </summary>
		private DataTable PrepareListDataTableProperly(List<FieldColumn> columnsMappings, string columnNames)
		{
			DataTable listData = null;
			// there are custom fields that storing data in ordinal rows.
			// we need to refine the reader to coalesce these fields together. 
			if (columnsMappings != null && columnsMappings.Exists(c => c.RowOrdinal > 0))
			{
				DataTable ordinalRows = dataProvider.GetItemsWithOrdinalRows(columnNames, siteId, fullDirName);
				using (MultiOrdinalRowsDataMerger merger = new MultiOrdinalRowsDataMerger())
				{
					try
					{
						listData = merger.MergeItemsFromOrdinalRowsIntoSingleEntry(
							ordinalRows,
							columnsMappings
							, false // notice this must be false because the data already netted.
							);
					}
					catch (Exception ex)
					{
						Logger.Write(
							string.Format("An exception occurred while composing data with ordinal rows: {0}",
										  ex.Message), TraceLevel.Error);
						throw;
					}
				}
			}
			else
			{
				listData = dataProvider.GetItems(columnNames, siteId, fullDirName);
			}
			return listData;
		}
		/// <summary>
		/// Gets a PowerControl by its unique ID. Notice that this GetItemById will find two kinds of items:
		///		1. Ordinary items by unique id.
		///		2. The first Discussion item by id.(VItem:10756817)
		/// </summary>
		/// <param name="id">The id of the item in the list.</param>
		/// <param name="childObject">The PowerControls Object</param>
		/// <returns>True is there is none or more PowerControls</returns>
		public override bool GetItemById(int id, out IPowerControlsObject childObject)
		{
			// First checks whether the folder itself is a discussion root whose tp_ID equals id;
			// if so, that folder row is returned as the item. Otherwise the list is queried for id
			// and the result is read through GetNextItem, after which CloseItemGet releases the
			// reader.
			string methodName = "SharePointFolder::GetItemById";
			Logger.MethodStart(methodName);
			childObject = null;
			bool hasMore = false;
			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			// Built before any row is read, since IsFolderRow looks child paths up in it.
			BuildChildItemInfoCache();

			string columnNames = GetAllUserDataColumnNamesString();

			using (IDataReader itemsReader = dataProvider.GetFolderAsItem(columnNames, siteId, dirName, leafName))
			{
				if (itemsReader.Read())
				{
					byte[] contentTypeId =
						DbConvert.To<byte[]>(itemsReader["tp_ContentTypeId"]);
					int itemId = DbConvert.To<int>(itemsReader["tp_ID"]);
					if (itemId == id &&
						   SharePointStaticFunctions.ContainsContentTypeId(contentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
					{
						// Marks that the current item came from the discussion root row and not
						// from the children reader.
						listProviderIsDiscussionRoot = true;
						childObject = GetSharePointItemFromReader(itemsReader);
						hasMore = true;
					}
				}
			}

			if (childObject == null)
			{
				// listProviderReader is the shared reader that GetNextItem consumes, so it has to
				// be assigned before that call.
				listProviderReader = dataProvider.GetItemById(columnNames, listId, id);
				hasMore = GetNextItem(out childObject);
				CloseItemGet();
			}

			Logger.MethodEnd(methodName);
			return hasMore;
		}

		public override bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
		{
			// When includeDiscussionFolderAsItem is set and the folder is a discussion root, the
			// folder itself is returned first with true. The children reader is opened in every
			// case and is left open, so later reads continue with the children.
			string methodName = "SharePointFolder::GetFirstItem";
			Logger.MethodStart(methodName);
			childObject = null;
			bool hasMore = false;
			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			string columnNames = GetAllUserDataColumnNamesString();

			BuildChildItemInfoCache();

			if (includeDiscussionFolderAsItem)
			{
				using (IDataReader rootFolderReader = dataProvider.GetFolderAsItem(columnNames, siteId,
					dirName, leafName))
				{
					if (rootFolderReader.Read())
					{
						byte[] contentTypeId =
							DbConvert.To<byte[]>(
								rootFolderReader["tp_ContentTypeId"]);
						if (SharePointStaticFunctions.ContainsContentTypeId(contentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
						{
							listProviderIsDiscussionRoot = true;
							childObject = GetSharePointItemFromReader(rootFolderReader);
							hasMore = true;
						}
					}
				}
			}

			// Opened even when the discussion root was already returned, so the next read resumes
			// with the first child.
			listProviderReader = dataProvider.GetItemsAsReader(columnNames, siteId, fullDirName);

			if (childObject == null)
			{
				hasMore = GetNextItem(out childObject);
			}
			Logger.MethodEnd(methodName);
			return hasMore;
		}

		/// <summary>
		/// Skip all rows under a folder
		/// </summary>
		protected override bool ReadToNextNonFolderRow(bool currentIsDiscussionTopic)
		{
			// Advances listProviderReader past rows missing any key column and past folder rows,
			// stopping on the first non-folder row, and returns true only when the reader sits on
			// such a row. For example, with rows [folder, row with null tp_DirName, item], the
			// folder is passed over, the null row is skipped and the loop stops on the item with
			// found true. An exhausted reader returns false.
			bool found = false;
			//get the first row.
			bool more = listProviderReader.Read();

			bool isFolderRow = false;
			while (more)
			{
				// Rows missing any column needed for the folder test cannot be classified, so they
				// are skipped without changing isFolderRow.
				if (listProviderReader.IsDBNull(listProviderReader.GetOrdinal("tp_ContentTypeId")) ||
					listProviderReader.IsDBNull(listProviderReader.GetOrdinal("tp_DirName")) ||
					listProviderReader.IsDBNull(listProviderReader.GetOrdinal("tp_LeafName")) ||
					listProviderReader.IsDBNull(listProviderReader.GetOrdinal("tp_SiteId")))
				{
					// silently skips the rows we don't recognize
					more = listProviderReader.Read();
					continue;
				}
				byte[] contentTypeId = DbConvert.To<byte[]>(
					listProviderReader["tp_ContentTypeId"]);
				string rowDirName = DbConvert.To<string>(
					listProviderReader["tp_DirName"]);
				string rowLeafName = DbConvert.To<string>(
					listProviderReader["tp_LeafName"]);

				if (IsFolderRow(currentIsDiscussionTopic, contentTypeId, rowDirName, rowLeafName))
				{
					isFolderRow = true;
				}
				else
				{
					isFolderRow = false;
					break;
				}

				more = listProviderReader.Read();
			}

			// more is still true only when the loop ended on the break, which is the one place
			// isFolderRow is set to false.
			if (more && !isFolderRow)
			{
				found = true;
			}

			return found;
		}

		/// <summary>
		/// Copies each reader column into a dictionary by name, putting user titles in place of the
		/// author and editor ids. A column whose user lookup fails is left out of the dictionary
		/// entirely, unlike Load, which leaves DBNull. Duplicate names throw from Dictionary.Add.
		/// </summary>
		protected override SharePointItem GetSharePointItemFromReader(IDataReader reader)
		{
			ISharePointItemDataProvider itemDataProvider = dataProvider.GetSharePointItemDataProvider();
			Dictionary<string, object> itemData = new Dictionary<string, object>();
			int authorOrdinal = reader.GetOrdinal(SharePointConstants.AllUserDataColumns.TP_AUTHOR);
			int lastEditedUserOrdinal = reader.GetOrdinal(SharePointConstants.AllUserDataColumns.TP_EDITOR);
			for (int i = 0; i < reader.FieldCount; ++i)
			{
				string name = reader.GetName(i);
				if (i == authorOrdinal)
				{
					int authorId = DbConvert.To<int>(reader[i]);
					SharePointUserInformation authorInformation = default(SharePointUserInformation);
					if (dataProvider.TryGetUserInformation(this.siteId, authorId, out authorInformation))
					{
						itemData.Add(name, authorInformation.Title);
					}
				}
				else if (i == lastEditedUserOrdinal)
				{
					int lastUserId = DbConvert.To<int>(reader[i]);
					SharePointUserInformation lastUserInformation = default(SharePointUserInformation);
					if (dataProvider.TryGetUserInformation(this.siteId, lastUserId, out lastUserInformation))
					{
						itemData.Add(name, lastUserInformation.Title);
					}
				}
				else
				{
					itemData.Add(name, reader[i]);
				}
			}
			itemData.Add("tp_UIVersionString", AllUserData.Compute_tp_UIVersionString(reader));

			// For a list root the items share the folder's own DisplayPath. For a normal folder
			// the folder's name is appended: DisplayPath "Docs" and DisplayName "Reports" give
			// "Docs\Reports" where the separator is a backslash. Any other folder type throws.
			string rootFolderDisplayPath = string.Empty;
			switch (folderType)
			{
				case SharePointFolderType.ListRootFolder:
					rootFolderDisplayPath = DisplayPath;
					break;
				case SharePointFolderType.NormalFolder:
					rootFolderDisplayPath = string.Format("{0}{1}{2}", DisplayPath, Path.DirectorySeparatorChar, DisplayName);
					break;
				default:
					throw new InvalidOperationException("Unknown folder type");
			}

			return CreateSharePointItemInstance(itemData, this.webId, this.id, this.listDirName,
				this.listFlags, this.ListServerTemplate, itemDataProvider, rootFolderDisplayPath, this.fieldsColumns, this.key,
				this.siteWebTemplate, containedInHiddenList, productVersion, webUiVersion);
		}

		public override DataTable GetAllUserDataJunctions(Guid fieldId, bool isCurrentVersion, int uiVersion)
		{
			// The provider is cast to ISharePointCopyDataProvider, which throws
			// InvalidCastException when the provider does not implement it.
			return ((ISharePointCopyDataProvider)dataProvider).GetAllUserDataJunctions(siteId, isCurrentVersion, uiVersion, dirName, leafName, fieldId);
		}

		#region Utility function

		public override string MetaInfo
		{
			get
			{
				// Copy information is loaded on first access, so reading MetaInfo can raise the
				// same errors as LoadCopyInfo.
				LoadCopyInfo();
				// The stored MetaInfo value is converted to a string using UTF-8.
				return DbConvert.To<string>(allDocsRow["MetaInfo"], Encoding.UTF8);
			}
		}

		public override SharePointVersion SharePointVersion
		{
			get { return SharePointVersion.v2007; }
		}

		/// <summary>
		/// Reads the folder's own AllUserData row and caches it as a loaded item. The child lookup
		/// is built just for that call and then cleared. If the reader returns no row,
		/// folderItemCache is left as it was.
		/// </summary>
		protected override void LoadFolderAsItem()
		{
			string columnNames = GetAllUserDataColumnNamesString();
			using (IDataReader folderReader = dataProvider.GetFolderAsItem(columnNames, siteId, dirName, leafName))
			{
				if (folderReader.Read())
				{
					BuildChildItemInfoCache();
					folderItemCache = GetSharePointItemFromReader(folderReader);
					folderItemCache.Load();
					CleanUp();
				}
			}
		}

		/// <summary>
		/// Factory that lets shared base logic create child folders of the 2007 kind.
		/// </summary>
		protected override SharePointFolder CreateSharePointFolderInstance(Guid id, Guid siteId, Guid parentId, string dirName,
			string leafName, string listDirName, string displayPath, Guid webId, Guid listId, ListFlags.Flag listFlags,
			SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate, SharePointFolderType folderType,
			ISharePointFolderDataProvider dataProvider, List<FieldColumn> fieldsColumns, string key, bool containedInHiddenList, int productVersion, int webUiVersion)
		{
			return new SharePointFolder2007(id, siteId, parentId, dirName, leafName, listDirName,
				displayPath, webId, listId,
				listFlags,
				listServerTemplate,
				siteWebTemplate,
				folderType,
				dataProvider,
				fieldsColumns,
				key,
				containedInHiddenList, productVersion);
		}

		/// <summary>
		/// Factory that lets shared base logic create 2007 items from the column dictionary built
		/// above.
		/// </summary>
		protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData, Guid webId, Guid parentId,
			string listDirName, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate,
			ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns, string key, 
			SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList, int productVersion, int webUiVersion)
		{
			return new SharePointItem2007(itemData, webId, parentId, listDirName,
				listFlags, 
				listServerTemplate, dataProvider, displayPath, fieldsColumns, key, siteWebTemplate, containedInHiddenList, productVersion);
		}

		/// <summary>
		/// Children are looked up by this folder's full path, that is, its DirName combined with
		/// its LeafName.
		/// </summary>
		protected override IDataReader GetChildFoldersReader()
		{
			return dataProvider.GetFolders(siteId, fullDirName);
		}

		protected override IDataReader GetChildFoldersCountReader()
		{
			// Unlike the folder list above, the count query takes DirName and LeafName separately.
			return dataProvider.GetFolderCount(siteId, dirName, leafName);
		}

		protected override void CleanUp()
		{
			childItemInfo = null;
		}

		/// <summary>
		/// Runs once while allDocsRow is null. It requires exactly one AllDocs row, then uses its
		/// DoclibRowID and UIVersion to pick AllUserData version rows. On any exception allDocsRow
		/// is reset, so the next call tries again.
		/// </summary>
		protected override void LoadCopyInfo()
		{
			string methodName = "SharePointFolder2007.LoadCopyInfo";
			Logger.MethodStart(methodName);
			try
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointFolder2007");
				}

				ISharePointCopyDataProvider copyDataProvider = (dataProvider as ISharePointCopyDataProvider);
				if (allDocsRow == null)
				{
					Logger.Write(string.Format("{0} - Loading copy information for {1}/{2}",
						methodName, DirName, LeafName), TraceLevel.Info);

					#region AllDocs

					using (DataTable data = copyDataProvider.GetAllDocsForItem(SiteId, DirName, LeafName))
					{
						// Anything other than exactly one AllDocs row for the folder is treated as
						// a failure.
						if (data == null || data.Rows.Count != 1)
						{
							SharePointStaticFunctions.LogAndThrow(methodName,
								string.Format("Couldn't get the AllDocs data for folder {0}/{1}", DirName, LeafName), false);
						}
						allDocsRow = data.Rows[0];
					}

					#endregion

					#region AllUserData

					int id = DbConvert.To<int>(allDocsRow["DoclibRowID"]);

					string allUserDataColumnNames = GetAllUserDataColumnNamesString();

					int uiVersion = DbConvert.To<int>(allDocsRow["UIVersion"]);

					using (DataTable data = copyDataProvider.GetAllUserDataForFolder(allUserDataColumnNames, SiteId, ListId, id))
					{
						if (data == null)
						{
							SharePointStaticFunctions.LogAndThrow(methodName,
								string.Format("Couldn't get the AllUserData data for item {0}:{1}", ListId, id), false);
						}
						// Keeps versions at or below the current UIVersion, newest first, so
						// Rows[0] is the current version. For example, UIVersion 512 with stored
						// versions 256, 512 and 1024 keeps 512 then 256, and 512 becomes the
						// current row.
						string filter = string.Format("{0} <= {1}", "tp_UIVersion", uiVersion);
						string sort = string.Format("{0} DESC", "tp_UIVersion");
						allUserDataTable = SharePointStaticFunctions.SelectDataTable(data, filter, sort);
					}

					allUserDataTable.Columns.Add("tp_UIVersionString", typeof(string));
					foreach (DataRow row in allUserDataTable.Rows)
					{
						row["tp_UIVersionString"] = AllUserData.Compute_tp_UIVersionString(row);
					}

					if (allUserDataTable.Rows.Count > 0)
					{
						allUserDataCurrentRow = allUserDataTable.Rows[0];

						// Attachments are read from the list's attachments folder under a
						// subfolder named by the row id, and only when the current version has
						// tp_HasAttachment set.
						if (DbConvert.To<bool>(allUserDataCurrentRow["tp_HasAttachment"]))
						{
							string attachmentDirName =
								SharePointStaticFunctions.CombineSharePointPaths(listDirName, SharePointConstants.ATTACHMENTS_FOLDER_NAME, id);
							attachments = copyDataProvider.GetAllDocsForItemAttachment(siteId, attachmentDirName);
						}
					}
					else
					{
						// An empty filtered result means no version at or below UIVersion exists,
						// which is treated as a failure.
						SharePointStaticFunctions.LogAndThrow(methodName,
							string.Format("Couldn't get the AllUserData data for item {0}:{1}", ListId, id), false);
					}
					#endregion
				}
			}
			catch (Exception ex)
			{
				Logger.Fail(string.Format("{0} - Failed to get the source data: {1}", methodName, ex), false);
				allDocsRow = null;
				throw;
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		#endregion

		protected override int GetRowOrdinalFromReader()
		{
			// Reads tp_RowOrdinal from the current version row, so LoadCopyInfo must have run
			// first.
			return DbConvert.To<int>(allUserDataCurrentRow["tp_RowOrdinal"]);
		}

		/// <summary>
		/// The base overload first checks the content type together with the discussion flag. If
		/// that is not conclusive, the row's combined path is looked up in the child cache, and
		/// only an entry typed as an AllDocs folder counts. Paths missing from the cache are
		/// treated as items.
		/// </summary>
		private bool IsFolderRow(bool currentIsDiscussionTopic, byte[] contentTypeId, string fullDirName, string leafName)
		{
			bool isFolderRow = false;
			if (IsFolderRow(currentIsDiscussionTopic, contentTypeId))
			{
				isFolderRow = true;
			}
			else // scan the AllDocs to see whether it is a folder rows.
			{
				string itemFullDirName = SharePointStaticFunctions.CombineSharePointPaths(fullDirName, leafName);
				if (childItemInfo.ContainsKey(itemFullDirName)
					&& childItemInfo[itemFullDirName].type == (byte)AllDocsType.Folder)
				{
					isFolderRow = true;
				}
			}
			return isFolderRow;
		}

		/// <summary>
		/// Replaces the lookup on every call with the AllDocs entries stored under this folder's
		/// full path. When a path appears more than once, its first row is kept. The folder's own
		/// path is then added as an Item entry if it is not already present.
		/// </summary>
		private void BuildChildItemInfoCache()
		{
			// The logged name differs from the method name, so search logs for this string.
			string methodName = "SharePointFolder2007.BuildChildItemLeafNames";
			Logger.MethodStart(methodName);
			try
			{
				string childFldFullDirName = SharePointStaticFunctions.CombineSharePointPaths(this.dirName, this.leafName);
				childItemInfo = new Dictionary<string, ItemInfo>();
				using (IDataReader dataReader = dataProvider.GetAllDocsForItems(this.siteId, childFldFullDirName))
				{
					int dirNameOrdinal = dataReader.GetOrdinal("DirName");
					int leafNameOrdinal = dataReader.GetOrdinal("LeafName");
					int typeOrdinal = dataReader.GetOrdinal("Type");
					while (dataReader.Read())
					{
						string rowDirName = dataReader.GetString(dirNameOrdinal);
						string rowLeafName = dataReader.GetString(leafNameOrdinal);
						string itemFullDirName = SharePointStaticFunctions.CombineSharePointPaths(rowDirName, rowLeafName);
						if (!childItemInfo.ContainsKey(itemFullDirName))
						{
							ItemInfo info;
							info.leafName = dataReader.GetString(leafNameOrdinal);
							info.type = dataReader.GetByte(typeOrdinal);
							childItemInfo.Add(itemFullDirName, info);
						}
					}
				}

				if (!childItemInfo.ContainsKey(childFldFullDirName))
				{
					ItemInfo info;
					info.leafName = this.leafName;
					info.type = (byte)AllDocsType.Item;
					childItemInfo.Add(childFldFullDirName, info);
				}
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}
	}
}
