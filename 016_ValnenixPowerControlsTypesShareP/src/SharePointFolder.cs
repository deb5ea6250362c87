/*
 * Represents one folder of a list in a content database and serves it to browsing controls both as
 * an object and as a list source, while subclasses supply the database readers through abstract
 * hooks. Items are reached in two ways: streamed one at a time through GetFirstItem, GetNextItem
 * and CloseItemGet over a shared reader, or by row index into the listData table that Load fills
 * and that Sort, GetValue and GetItem read through its DefaultView. Child folders are built from
 * reader rows by CreateSharePointFolderInstance, which passes down the site, web, list, field
 * mappings, key and childDisplayPath so a whole subtree shares them. Field-to-column mappings and
 * content-type IDs are parsed once from list XML and cached, and per-folder metadata such as
 * author, versions and dates is loaded lazily through LoadCopyInfo. Almost every public member
 * throws ObjectDisposedException once Dispose has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint
{
	/// <summary>
	/// Abstract base that is its own list source: the List property returns this, so the object and
	/// list interfaces share the same caches, readers and sort state.
	/// </summary>
	public abstract class SharePointFolder :
		IPowerControlsObject,
		IPowerControlsList,
		Valnenix.Controls.ISupportAsyncOperationInfo,
		IDisposable,
		IPowerControlsSharePointCopy,
		IPowerControlsSharePointPaste,
		IPlatformVersion,
		ISharePointVersion
	{
		/// <summary>
		/// Never changed after construction; it is handed unchanged to child folders, to items and
		/// to the column definition builder.
		/// </summary>
		protected ListFlags.Flag listFlags;
		protected ISharePointFolderDataProvider dataProvider;
		/// <summary>
		/// Database column name to display name mappings. It may arrive already built from the
		/// parent folder, so one list's folders can share a single list object; when null,
		/// GetFieldsColumnMappings builds it from the list's field XML.
		/// </summary>
		protected List<FieldColumn> fieldsColumns;
		/// <summary>
		/// Cache for GetColumnDefinitions; it is reset to null only by ClearColumns.
		/// </summary>
		protected List<ColumnInfo> columnDefs;
		/// <summary>
		/// Cache of content type IDs filled on the first GetContentTypes call.
		/// </summary>
		protected List<string> contentTypes;
		/// <summary>
		/// Row source filled by the subclass's Load. Every row index taken by GetValue, GetItem and
		/// the search cursor is a position in its DefaultView, so it follows the current Sort.
		/// </summary>
		protected DataTable listData;
		/// <summary>
		/// Next DefaultView row for GetNextItemForSearch; GetFirstItemForSearch resets it to 0.
		/// </summary>
		protected int searchIterator;
		protected SortDirection sortDir;
		protected SharePointListServerTemplate listServerTemplate;

		protected bool disposed;

		/// <summary>
		/// Open reader shared by GetNextItem and CloseItemGet; GetNextItem throws while it is null,
		/// and CloseItemGet disposes it and sets it back to null.
		/// </summary>
		protected IDataReader listProviderReader;
		/// <summary>
		/// Passed to ReadToNextNonFolderRow on each GetNextItem call, and so to the folder-row rule
		/// in IsFolderRow.
		/// </summary>
		protected bool listProviderIsDiscussionRoot;

		protected Guid id = Guid.Empty;
		protected Guid siteId = Guid.Empty;
		protected string dirName = String.Empty;
		protected string leafName = String.Empty;
		/// <summary>
		/// Set by the constructor to dirName and leafName joined by '/', or to leafName alone when
		/// dirName is empty. GetChildFolder uses it as the parent path in its query.
		/// </summary>
		protected string fullDirName = String.Empty;
		protected string displayName = String.Empty;
		protected string displayPath = String.Empty;
		protected string listDirName = String.Empty;

		/// <summary>
		/// Exposed through InstanceID; this class never assigns it.
		/// </summary>
		protected int? folderInstanceId;

		protected Guid webId = Guid.Empty;
		protected Guid listId = Guid.Empty;
		protected string sortColumn = String.Empty;
		protected SharePointSiteWebTemplate siteWebTemplate = SharePointSiteWebTemplate.Unknown;
		protected SharePointFolderType folderType = SharePointFolderType.NormalFolder;
		protected string key = String.Empty;
		protected bool containedInHiddenList;

		/// <summary>
		/// When still Guid.Empty, the ParentId property reads the parent from the AllDocs row
		/// instead.
		/// </summary>
		protected Guid parentId = Guid.Empty;
		/// <summary>
		/// Copy data that LoadCopyInfo fills: the per-version user data table, its current row, the
		/// AllDocs row and the attachments table. The accessors below read these directly after
		/// calling LoadCopyInfo.
		/// </summary>
		protected DataTable allUserDataTable;
		protected DataRow allUserDataCurrentRow;
		protected DataRow allDocsRow;
		protected DataTable attachments;
		/// <summary>
		/// Cache for the ContentTypeId property; it stays null until the first read.
		/// </summary>
		protected byte[] contentTypeId;

		/// <summary>
		/// Must be set by the subclass before GetAllUserDataColumnNamesString is called, or that
		/// method throws.
		/// </summary>
		protected string[] defaultAllUserDataColumns;

		protected string platformVersion = String.Empty;
		protected int productVersion = -1;
		protected int webUiVersion = -1;

		/// <summary>
		/// The folder loaded as an item by LoadFolderAsItem. folderItemLoaded records that the load
		/// was tried, so it runs at most once.
		/// </summary>
		protected SharePointItem folderItemCache;
		protected bool folderItemLoaded;

		/// <summary>
		/// Display path given to child folders and items; the constructor sets it according to the
		/// folder type.
		/// </summary>
		protected string childDisplayPath;

		/// <summary>
		/// Validates ids, displayPath, key and dataProvider in order and throws on the first
		/// failure. dirName, leafName, listDirName and fieldsColumns are not checked, and a null
		/// fieldsColumns is built lazily later.
		/// </summary>
		public SharePointFolder(
			Guid id,
			Guid siteId,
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
			int productVersion,
			int webUiVersion
		)
		{
			string methodName = "SharePointFolder::SharePointFolder";
			Logger.MethodStart(methodName, new object[] { id, siteId, dirName, leafName, webId, listId, dataProvider });

			if (id == Guid.Empty)
			{
				Logger.Write("id == Guid.Empty", TraceLevel.Error);
				throw new System.ArgumentException("id cannot be empty.");
			}
			if (siteId == Guid.Empty)
			{
				Logger.Write("siteId == Guid.Empty", TraceLevel.Error);
				throw new System.ArgumentException("siteId cannot be empty.");
			}
			if (webId == Guid.Empty)
			{
				Logger.Write("webId == Guid.Empty", TraceLevel.Error);
				throw new System.ArgumentException("webId cannot be empty.");
			}
			if (listId == Guid.Empty)
			{
				Logger.Write("listId == Guid.Empty", TraceLevel.Error);
				throw new System.ArgumentException("listId cannot be empty.");
			}
			if (String.IsNullOrEmpty(displayPath))
			{
				Logger.Write("displayPath is null or empty.", TraceLevel.Error);
				throw new System.ArgumentException("displayPath cannot be null or empty.");
			}
			if (key == null)
			{
				Logger.Write("key == null", TraceLevel.Error);
				throw new System.ArgumentNullException("key");
			}
			if (dataProvider == null)
			{
				Logger.Write("dataProvider == null", TraceLevel.Error);
				throw new System.ArgumentNullException("dataProvider");
			}

			this.id = id;
			this.siteId = siteId;
			this.dirName = dirName;
			this.listDirName = listDirName;
			this.leafName = leafName;
			this.key = key;
			// For example, dirName "Lists/Tasks" and leafName "Sub" give "Lists/Tasks/Sub"; a
			// folder at the root with an empty dirName keeps just "Sub".
			if (String.IsNullOrEmpty(dirName))
			{
				this.fullDirName = leafName;
			}
			else
			{
				this.fullDirName = String.Format(CultureInfo.InvariantCulture, "{0}/{1}", dirName, leafName);
			}
			this.displayName = leafName;
			this.webId = webId;
			this.listId = listId;
			this.listFlags = listFlags;
			this.siteWebTemplate = siteWebTemplate;
			this.listServerTemplate = listServerTemplate;
			this.dataProvider = dataProvider;
			this.displayPath = displayPath;
			this.folderType = folderType;
			this.fieldsColumns = fieldsColumns;
			this.containedInHiddenList = containedInHiddenList;

			// The switch must follow the assignment of displayPath and displayName, because it
			// reads them through the DisplayPath and DisplayName properties.
			this.childDisplayPath = null;
			switch (this.folderType)
			{
				// A list root passes on its own path unchanged, so its children appear directly
				// under the list.
				case SharePointFolderType.ListRootFolder:
					this.childDisplayPath = DisplayPath;
					break;
				// A normal folder appends its own name with the platform separator, for example
				// "Site\Docs" and "Sub" give "Site\Docs\Sub" on Windows.
				case SharePointFolderType.NormalFolder:
					this.childDisplayPath = String.Format("{0}{1}{2}", DisplayPath, Path.DirectorySeparatorChar, DisplayName);
					break;
				default:
					// Any other folder type aborts construction, so a built instance always has a
					// non-null childDisplayPath.
					throw new System.InvalidOperationException("Unknown folder type");
			}

			this.productVersion = productVersion;
			this.webUiVersion = webUiVersion;

			Logger.MethodEnd(methodName);
		}

		#region IPowerControlsObject Members

		/// <summary>
		/// Set to leafName by the constructor.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.displayName;
			}
		}

		/// <summary>
		/// Items and folders of a hidden list get the separate hidden types, and counting and
		/// GetChildren use that split to filter them.
		/// </summary>
		public PowerControlsObjectType ObjectType
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				PowerControlsObjectType type = PowerControlsObjectType.Folder;
				if (this.containedInHiddenList)
				{
					type = PowerControlsObjectType.FolderInHiddenList;
				}

				return type;
			}
		}

		/// <summary>
		/// Returns this without the disposed check that the other accessors make.
		/// </summary>
		public IPowerControlsList List
		{
			get
			{
				return this;
			}
		}

		public string DisplayPath
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.displayPath;
			}
		}

		public string Key
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return key;
			}
		}

		public abstract string MetaInfo
		{
			get;
		}

		/// <summary>
		/// Drops the loaded rows and resets the sort state, then lets the subclass release its own
		/// resources through CleanUp. Until Load runs again, GetRowCount returns 0 and row
		/// accessors throw ArgumentOutOfRangeException.
		/// </summary>
		public void Clear()
		{
			string methodName = "SharePointFolder::Clear";
			Logger.MethodStart(methodName);

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new System.ObjectDisposedException("SharePointFolder");
			}

			if (this.listData != null)
			{
				this.listData.Clear();
				this.listData.Dispose();
				this.listData = null;
			}
			this.sortColumn = String.Empty;
			this.sortDir = SortDirection.Ascending;

			CleanUp();

			Logger.MethodEnd(methodName);
		}

		public abstract void Load();

		/// <summary>
		/// Subclass hook that looks up a child item by its numeric id and reports through the
		/// return value whether one was found.
		/// </summary>
		public abstract bool GetItemById(int id, out IPowerControlsObject childObject);

		/// <summary>
		/// Subclass hook that starts the streamed enumeration that GetNextItem continues and
		/// CloseItemGet ends.
		/// </summary>
		public abstract bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem);

		/// <summary>
		/// Continues the enumeration over listProviderReader, skipping folder rows through
		/// ReadToNextNonFolderRow. It returns false with childObject null once no further item row
		/// exists.
		/// </summary>
		public bool GetNextItem(out IPowerControlsObject childObject)
		{
			string methodName = "SharePointFolder::GetNextItem";
			Logger.MethodStart(methodName);

			childObject = null;

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new System.ObjectDisposedException("SharePointFolder");
			}

			if (this.listProviderReader == null)
			{
				Logger.Write("this.listProviderReader == null", TraceLevel.Error);
				throw new InvalidOperationException("Call GetFirstItem before GetNextItem.");
			}

			// The discussion flag stored on the instance is passed so the subclass applies the
			// same folder-row rule on every step.
			if (ReadToNextNonFolderRow(listProviderIsDiscussionRoot))
			{
				childObject = GetSharePointItemFromReader(listProviderReader);
			}

			Logger.MethodEnd(methodName);
			return (childObject != null);
		}

		/// <summary>
		/// Must follow every enumeration, including one that fails, as the counting code does in
		/// its finally blocks. After it runs, GetNextItem throws until GetFirstItem is called
		/// again.
		/// </summary>
		public void CloseItemGet()
		{
			string methodName = "SharePointFolder::CloseItemGet";
			Logger.MethodStart(methodName);

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new System.ObjectDisposedException("SharePointFolder");
			}

			if (this.listProviderReader != null)
			{
				listProviderReader.Dispose();
				listProviderReader = null;
			}

			CleanUp();

			Logger.MethodEnd(methodName);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The finalizer path passes false, so Dispose(bool) only marks the object disposed and
		/// touches no managed members.
		/// </summary>
		~SharePointFolder()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IPowerControlsSharePointCopy Members

		/// <summary>
		/// Delegates to the data provider without a disposed check; GetPasteProvider does the same.
		/// </summary>
		public ISharePointCopyDataProvider GetCopyProvider()
		{
			return dataProvider.GetSharePointCopyDataProvider();
		}

		#endregion

		#region IPowerControlsSharePointPaste Members

		public ISharePointPasteDataProvider GetPasteProvider()
		{
			return dataProvider.GetSharePointPasteDataProvider();
		}

		#endregion

		#region IPowerControlsList Members

		public Guid Id
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return id;
			}
		}

		public Guid SiteId
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.siteId;
			}
		}

		public string DirName
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return dirName;
			}
		}

		public string LeafName
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return leafName;
			}
		}

		public string FullDirName
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return fullDirName;
			}
		}

		public Guid WebId
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.webId;
			}
		}

		/// <summary>
		/// When no parent id is stored, it loads the copy data and converts the AllDocs ParentId
		/// column. The result is not written back to parentId, so each such read goes through
		/// LoadCopyInfo again.
		/// </summary>
		public Guid ParentId
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				// If the parent id is not stored, query it from the copy info.
				if (parentId == Guid.Empty)
				{
					LoadCopyInfo();
					return DbConvert.To<Guid>(allDocsRow["ParentId"]);
				}
				else
				{
					return parentId;
				}
			}
		}

		public Guid ListId
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.listId;
			}
		}

		public SharePointSiteWebTemplate SiteWebTemplate
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.siteWebTemplate;
			}
		}

		public SharePointListServerTemplate ListServerTemplate
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.listServerTemplate;
			}
		}

		public string ListDirName
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new System.ObjectDisposedException("SharePointFolder");
				}

				return this.listDirName;
			}
		}

		/// <summary>
		/// Unlike most accessors, this and the version properties skip the disposed check.
		/// </summary>
		public int? InstanceID
		{
			get
			{
				return this.folderInstanceId;
			}
		}

		/// <summary>
		/// Empty unless a subclass sets platformVersion or overrides the property.
		/// </summary>
		public virtual string PlatformVersion
		{
			get
			{
				return this.platformVersion;
			}
		}

		/// <summary>
		/// This and the copy-data accessors below call LoadCopyInfo first and then read its rows
		/// directly, with no disposed check.
		/// </summary>
		public DataRow AllDocsRow
		{
			get
			{
				LoadCopyInfo();
				return allDocsRow;
			}
		}

		public DataRow AllUserDataCurrentRow
		{
			get
			{
				LoadCopyInfo();
				return allUserDataCurrentRow;
			}
		}

		public DataTable AllUserDataTable
		{
			get
			{
				LoadCopyInfo();
				return allUserDataTable;
			}
		}

		public DataTable Attachments
		{
			get
			{
				LoadCopyInfo();
				return attachments;
			}
		}

		/// <summary>
		/// Read once and cached in contentTypeId.
		/// </summary>
		public byte[] ContentTypeId
		{
			get
			{
				if (this.contentTypeId == null)
				{
					LoadCopyInfo();

					// A NULL value always ends as the folder content type ID. Ordinal 0 sets it
					// directly. Any other ordinal throws NotImplementedException, which the catch
					// below turns into the same default; a failure in GetRowOrdinalFromReader does
					// too. Only the logged message differs.
					if (allUserDataCurrentRow["tp_ContentTypeId"] == DBNull.Value)
					{
						try
						{
							int rowOrdinal = GetRowOrdinalFromReader();

							if (rowOrdinal == 0)
							{
								// I don't think this should happen in native SharePoint (TFS 797 because SharePoint was treating discussions wrong),
								//  but some SQL databases were created using some different tool that isn't showing tp_ContentTypeId
								//  IF tp_RowOrdinal = 0.  I'm just going to assume it's a folder which is how SharePoint 
								//  deals with tp_RowOrdinal = 0.
								contentTypeId = ContentTypeIds.FOLDER_CONTENT_TYPE_ID;
								Logger.Write(String.Format("SharePointFolder.ContentTypeId - tp_ContentTypeId is NULL, tp_RowOrdinal is {0} at {1}. Defaulting to {2}.", rowOrdinal, fullDirName, SharePointStaticFunctions.ConvertByteArrayToString(contentTypeId)), TraceLevel.Error);
							}
							else
							{
								string exceptionMessage = String.Format("SharePointFolder.ContentTypeId - tp_ContentTypeId is NULL, tp_RowOrdinal is {0} at {1}.", rowOrdinal, fullDirName); 
								Logger.Fail(exceptionMessage, false);
								throw new NotImplementedException(exceptionMessage);
							}
						}
						catch (Exception ex)
						{
							Logger.Write(String.Format("Failed to find content type id, just defaulting to folder. Error was {0}.", ex.Message), TraceLevel.Error);
							contentTypeId = ContentTypeIds.FOLDER_CONTENT_TYPE_ID;
						}
					}
					else
					{
						// The usual path: the stored bytes are converted and cached unchanged.
						contentTypeId = DbConvert.To<byte[]>(allUserDataCurrentRow["tp_ContentTypeId"]);
					}
				}

				return this.contentTypeId;
			}
		}

		/// <summary>
		/// ToNullable turns a database NULL into null; EditorId does the same.
		/// </summary>
		public int? AuthorId
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.ToNullable<int>(allUserDataCurrentRow["tp_Author"]);
			}
		}

		public int? EditorId
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.ToNullable<int>(allUserDataCurrentRow["tp_Editor"]);
			}
		}

		/// <summary>
		/// The remaining accessors convert single columns of the current user data row; AllDocsRow
		/// supplies DoclibRowId.
		/// </summary>
		public int UIVersion
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<int>(allUserDataCurrentRow["tp_UIVersion"]);
			}
		}

		public bool IsCurrentVersion
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<bool>(allUserDataCurrentRow["tp_IsCurrentVersion"]);
			}
		}

		public bool IsCurrent
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<bool>(allUserDataCurrentRow["tp_IsCurrent"]);
			}
		}

		public string UIVersionString
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<string>(allUserDataCurrentRow["tp_UIVersionString"]);
			}
		}

		public byte[] ThreadIndex
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<byte[]>(allUserDataCurrentRow["tp_ThreadIndex"]);
			}
		}

		public DateTime Created
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<DateTime>(allUserDataCurrentRow["tp_Created"]);
			}
		}

		public DateTime Modified
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<DateTime>(allUserDataCurrentRow["tp_Modified"]);
			}
		}

		public bool HasAttachment
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<bool>(allUserDataCurrentRow["tp_HasAttachment"]);
			}
		}

		public int DoclibRowId
		{
			get
			{
				LoadCopyInfo();
				return DbConvert.To<int>(allDocsRow["DoclibRowID"]);
			}
		}

		public int ProductVersion
		{
			get
			{
				return productVersion;
			}
		}

		public int WebUIVersion
		{
			get
			{
				return webUiVersion;
			}
		}

		#endregion

		/// <summary>
		/// Resets the cursor and calls Load so listData is fresh, then returns row 0 of the current
		/// view.
		/// </summary>
		public virtual bool GetFirstItemForSearch(out IPowerControlsObject childObject)
		{
			searchIterator = 0;
			Load();
			return GetNextItemForSearch(out childObject);
		}

		/// <summary>
		/// Steps through the view by index. GetItem throws ArgumentOutOfRangeException past the
		/// last row, or when listData is null, and that is turned into false. The cursor advances
		/// even on the failed call.
		/// </summary>
		public virtual bool GetNextItemForSearch(out IPowerControlsObject childObject)
		{
			try
			{
				childObject = GetItem(searchIterator++);
			}
			catch (ArgumentOutOfRangeException)
			{
				childObject = null;
			}
			return (childObject != null);
		}

		/// <summary>
		/// Adds this folder's items and child folders to counts, recursing into child folders.
		/// counts is passed by ref, so every level adds to the same totals. With maxLevel 2 and
		/// currentLevel 0, this folder's items are counted, currentLevel becomes 1, the child
		/// folders are counted, and each child counts its own items; the children's subfolders are
		/// not listed, because 2 is not below 2. maxLevel 0 counts nothing.
		/// </summary>
		public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
		{
			// Max level is null if unlimited depth.  Level is current level to check and max is the max requested level.
			if (maxLevel == null ||
				currentLevel < (int)maxLevel)
			{
				// Plain items are counted only for a folder outside a hidden list, and only when
				// the Item flag is requested.
				if ((int)PowerControlsObjectTypes.Item == ((int)PowerControlsObjectTypes.Item & (int)types) &&
					this.containedInHiddenList == false)
				{
					try
					{
						IPowerControlsObject tempObject;
						if (GetFirstItem(out tempObject, includeDiscussionFolderAsItem))
						{
							// Only the first object's type is checked. If it is not an Item, the
							// rest are not read and that object is just disposed. Each counted
							// object is disposed as soon as it is counted.
							if (tempObject.ObjectType == PowerControlsObjectType.Item)
							{
								do
								{
									using (tempObject as IDisposable)
									{
										counts.NumberOfItems++;
									}
								} while (GetNextItem(out tempObject));
							}
							else
							{
								using (tempObject as IDisposable)
								{ }
							}
						}
					}
					finally
					{
						// The enumeration reader is closed whether counting finished or threw.
						CloseItemGet();
					}
				}

				// The same pass for folders inside a hidden list, adding to NumberOfHiddenItems.
				if ((int)PowerControlsObjectTypes.ItemInHiddenList == ((int)PowerControlsObjectTypes.ItemInHiddenList & (int)types) &&
					this.containedInHiddenList == true)
				{
					try
					{
						IPowerControlsObject tempObject;
						if (GetFirstItem(out tempObject, includeDiscussionFolderAsItem))
						{
							if (tempObject.ObjectType == PowerControlsObjectType.ItemInHiddenList)
							{
								do
								{
									using (tempObject as IDisposable)
									{
										counts.NumberOfHiddenItems++;
									}
								} while (GetNextItem(out tempObject));
							}
							else
							{
								using (tempObject as IDisposable)
								{ }
							}
						}
					}
					finally
					{
						CloseItemGet();
					}
				}

				// currentLevel is a by-value parameter, so the increment only affects the child
				// level passed down from here.
				currentLevel++;
				if (maxLevel == null ||
					currentLevel < (int)maxLevel)
				{
					if ((int)PowerControlsObjectTypes.Folder == ((int)PowerControlsObjectTypes.Folder & (int)types) &&
						this.containedInHiddenList == false)
					{
						// The direct children are counted before the recursion adds their
						// subfolders. The finally block disposes every child folder, even if the
						// recursion throws.
						ReadOnlyCollection<IPowerControlsObject> children = GetChildren(PowerControlsObjectTypes.Folder);
						try
						{
							counts.NumberOfFolders += children.Count;
							foreach (IPowerControlsObject child in children)
							{
								child.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
							}
						}
						finally
						{
							foreach (IPowerControlsObject child in children)
							{
								using (child as IDisposable)
								{ }
							}
						}
					}

					// The same pass for folders inside a hidden list, adding to
					// NumberOfHiddenFolders.
					if ((int)PowerControlsObjectTypes.FolderInHiddenList == ((int)PowerControlsObjectTypes.FolderInHiddenList & (int)types) &&
						this.containedInHiddenList == true)
					{
						ReadOnlyCollection<IPowerControlsObject> children = GetChildren(PowerControlsObjectTypes.FolderInHiddenList);
						try
						{
							counts.NumberOfHiddenFolders += children.Count;
							foreach (IPowerControlsObject child in children)
							{
								child.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
							}
						}
						finally
						{
							foreach (IPowerControlsObject child in children)
							{
								using (child as IDisposable)
								{ }
							}
						}
					}
				}
			}
		}

		public IEntryId<IPowerControlsObject> GetEntryId()
		{
			Logger.Write("NotImplementedException - SharePointFolder::GetEntryId()", TraceLevel.Error);
			throw new System.NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Only folders are returned; item flags are ignored. Hidden-list folders are returned only
		/// when this folder is in a hidden list, and plain folders only when it is not, so a flag
		/// that does not match gives an empty list. args is only passed along.
		/// </summary>
		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			string methodName = "SharePointFolder::GetChildren";
			Logger.MethodStart(methodName, new object[] { types, args });

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			List<IPowerControlsObject> children = new List<IPowerControlsObject>();

			if ((((int)types & (int)PowerControlsObjectTypes.FolderInHiddenList) == (int)PowerControlsObjectTypes.FolderInHiddenList) &&
				this.containedInHiddenList == true)
			{
				children.AddRange(GetChildFolders(args));
			}
			else if ((((int)types & (int)PowerControlsObjectTypes.Folder) == (int)PowerControlsObjectTypes.Folder) &&
				this.containedInHiddenList == false)
			{
				children.AddRange(GetChildFolders(args));
			}

			Logger.MethodEnd(methodName);
			return children.AsReadOnly();
		}

		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
		{
			return GetChildren(types, null);
		}

		/// <summary>
		/// Uses the same flag rules as GetChildren, but reads one count from the count reader
		/// instead of building folders.
		/// </summary>
		public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			string methodName = "SharePointFolder::GetChildCount";
			Logger.MethodStart(methodName, new object[] { types, args });

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			int count = 0;

			if ((((int)types & (int)PowerControlsObjectTypes.FolderInHiddenList) == (int)PowerControlsObjectTypes.FolderInHiddenList) &&
				this.containedInHiddenList == true)
			{
				count += GetChildFolderCount(args);
			}
			else if ((((int)types & (int)PowerControlsObjectTypes.Folder) == (int)PowerControlsObjectTypes.Folder) &&
				this.containedInHiddenList == false)
			{
				count += GetChildFolderCount(args);
			}

			Logger.MethodEnd(methodName, count);
			return count;
		}

		public int GetChildCount(PowerControlsObjectTypes types)
		{
			return GetChildCount(types, null);
		}

		/// <summary>
		/// Grants a requested operation according to the selection. NewFolder and Refresh are
		/// always passed through. Delete is granted for a single Folder or Item, or for several
		/// objects that are all Items; hidden-list types never qualify. For example, asking for
		/// Delete and Refresh on an Item plus a Folder returns only Refresh.
		/// </summary>
		public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
		{
			string methodName = "SharePointFolder::GetOperationsAllowed";
			Logger.MethodStart(methodName, new object[] { operations, pcObjects });

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (pcObjects == null)
			{
				Logger.Write("pcObjects == null", TraceLevel.Error);
				throw new ArgumentNullException("pcObjects");
			}

			Operations ops = (Operations)0;

			if (((int)operations & (int)Operations.NewFolder) > 0)
			{
				ops |= Operations.NewFolder;
			}

			if (((int)operations & (int)Operations.Delete) > 0)
			{
				// An empty selection matches neither branch, so Delete is not granted.
				if (pcObjects.Count == 1)
				{
					if (pcObjects[0].ObjectType == PowerControlsObjectType.Folder ||
						pcObjects[0].ObjectType == PowerControlsObjectType.Item)
					{
						ops |= Operations.Delete;
					}
				}
				else if (pcObjects.Count > 1)
				{
					bool allItems = true;
					foreach (IPowerControlsObject obj in pcObjects)
					{
						if (obj.ObjectType != PowerControlsObjectType.Item)
						{
							allItems = false;
							break;
						}
					}
					if (allItems)
					{
						ops |= Operations.Delete;
					}
				}
			}

			if (((int)operations & (int)Operations.Refresh) > 0)
			{
				ops |= Operations.Refresh;
			}

			Logger.MethodEnd(methodName, ops);
			return ops;
		}

		public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
		{
			return GetOperationsAllowed(operations, new List<IPowerControlsObject>(new IPowerControlsObject[] { pcObject }));
		}

		/// <summary>
		/// The empty list means Delete is never granted through this overload.
		/// </summary>
		public Operations GetOperationsAllowed(Operations operations)
		{
			return GetOperationsAllowed(operations, new List<IPowerControlsObject>());
		}

		#region IPowerControlsListData Members

		/// <summary>
		/// Built from the loaded table's columns together with the field mappings, then cached. If
		/// this is called before Load, the empty list is cached like a real one, and later calls
		/// return it until ClearColumns resets columnDefs.
		/// </summary>
		public ReadOnlyCollection<ColumnInfo> GetColumnDefinitions()
		{
			string methodName = "SharePointFolder::GetColumnDefinitions";
			Logger.MethodStart(methodName);

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (columnDefs == null)
			{
				if (listData != null)
				{
					columnDefs = SharePointStaticFunctions.GetColumnDefinitions(listData, GetFieldsColumnMappings(), listFlags);
				}
				else
				{
					// If data hasn't been loaded, just return an empty list.
					columnDefs = new List<ColumnInfo>(0);
				}
			}

			Logger.MethodEnd(methodName);
			return columnDefs.AsReadOnly();
		}

		/// <summary>
		/// Nulling both caches makes the next GetFieldsColumnMappings re-read and re-parse the
		/// list's field XML, and the next GetColumnDefinitions rebuild.
		/// </summary>
		public void ClearColumns()
		{
			string methodName = "SharePointFolder::ClearColumns";
			Logger.MethodStart(methodName);

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (fieldsColumns != null)
			{
				fieldsColumns = null;
			}

			if (columnDefs != null)
			{
				columnDefs = null;
			}

			this.sortColumn = String.Empty;
			this.sortDir = SortDirection.Ascending;

			Logger.MethodEnd(methodName);
		}

		public int GetRowCount()
		{
			string methodName = "SharePointFolder::GetRowCount";
			Logger.MethodStart(methodName);

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			int rc = 0;

			if (listData != null)
			{
				// Counts view rows, so it matches the index range that GetValue and GetItem
				// accept.
				rc = listData.DefaultView.Count;
			}

			Logger.MethodEnd(methodName, rc);
			return rc;
		}

		/// <summary>
		/// The index refers to the sorted view, not the table's stored order. A null listData is
		/// reported as an out-of-range index, the same as a bad index; an unknown column throws
		/// ArgumentException.
		/// </summary>
		public object GetValue(int rowIndex, string columnName)
		{
			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (this.listData == null)
			{
				Logger.Write("this.listData == null", TraceLevel.Error);
				string message = String.Format("Index {0} is either negative or above rows count.",
					rowIndex.ToString());
				throw new System.ArgumentOutOfRangeException("rowIndex", message);
			}
			if (rowIndex < 0 ||
				rowIndex >= this.listData.DefaultView.Count)
			{
				Logger.Write("rowIndex < 0 || rowIndex >= this.listData.DefaultView.Count", TraceLevel.Error);
				string message = String.Format("Index {0} is either negative or above rows count.",
					rowIndex.ToString());
				throw new System.ArgumentOutOfRangeException("rowIndex", message);
			}
			if (this.listData.Columns.Contains(columnName) == false)
			{
				Logger.Write("this.listData.Columns.Contains(columnName) == false", TraceLevel.Error);
				throw new System.ArgumentException(String.Format("Column '{0}' does not exist.", columnName), "columnName");
			}

			return this.listData.DefaultView[rowIndex][columnName];
		}

		/// <summary>
		/// Resolves the display name through the field mappings, which may trigger reading the
		/// field XML, then reads the view row like GetValue. The name must be both mapped and
		/// present in the loaded table.
		/// </summary>
		public object GetValueByDisplayName(int rowIndex, string displayName)
		{
			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (this.listData == null)
			{
				string message = "this.listData == null";
				Logger.Write(message, TraceLevel.Error);
				throw new System.ArgumentOutOfRangeException("rowIndex", message);
			}
			if (rowIndex < 0 ||
				rowIndex >= this.listData.DefaultView.Count)
			{
				Logger.Write("rowIndex < 0 || rowIndex >= this.listData.DefaultView.Count", TraceLevel.Error);
				string message = String.Format("Index {0} is either negative or above rows count.",
					rowIndex.ToString());
				throw new System.ArgumentOutOfRangeException("rowIndex", message);
			}

			string columnName;
			columnName = GetColumnNameByDisplayName(displayName);
			if (columnName == null)
			{
				Logger.Write("columnName == null", TraceLevel.Error);
				throw new System.ArgumentException(String.Format("Column '{0}' does not exist.", columnName), "columnName");
			}

			if (this.listData.Columns.Contains(columnName) == false)
			{
				Logger.Write("this.listData.Columns.Contains(columnName) == false", TraceLevel.Error);
				throw new System.ArgumentException(String.Format("Column '{0}' does not exist.", columnName), "columnName");
			}

			return this.listData.DefaultView[rowIndex][columnName];
		}

		/// <summary>
		/// Only checks the field mappings; it does not check that the loaded table has that column.
		/// </summary>
		public bool TryGetColumnNameByDisplayName(string displayName, out string columnName)
		{
			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			bool found = false;

			columnName = GetColumnNameByDisplayName(displayName);
			if (columnName != null)
			{
				found = true;
			}

			return found;
		}

		/// <summary>
		/// Copies every column of the chosen view row into a dictionary keyed by column name, then
		/// has the subclass build the item. The item gets this folder's id as its parent and
		/// childDisplayPath as its path. Each call builds a new item from a new item data provider.
		/// </summary>
		public IPowerControlsObject GetItem(int rowIndex)
		{
			string methodName = "SharePointFolder::GetItem";
			Logger.MethodStart(methodName, new object[] { rowIndex });

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (this.listData == null)
			{
				Logger.Write("this.listData == null", TraceLevel.Error);
				string message = String.Format("Index {0} is either negative or above rows count.",
					rowIndex.ToString());
				throw new System.ArgumentOutOfRangeException("rowIndex", message);
			}
			if (rowIndex < 0 ||
				rowIndex >= this.listData.DefaultView.Count)
			{
				Logger.Write("rowIndex < 0 || rowIndex >= this.listData.DefaultView.Count", TraceLevel.Error);
				string message = String.Format("Index {0} is either negative or above rows count.",
					rowIndex.ToString());
				throw new System.ArgumentOutOfRangeException("rowIndex", message);
			}

			ISharePointItemDataProvider itemProvider = this.dataProvider.GetSharePointItemDataProvider();

			// Put the SharePoint item data in a dictionary.
			Dictionary<string, object> itemData = new Dictionary<string, object>();
			DataRowView row = this.listData.DefaultView[rowIndex];
			foreach (DataColumn col in this.listData.Columns)
			{
				itemData.Add(col.ColumnName, row[col.ColumnName]);
			}

			SharePointItem item = CreateSharePointItemInstance(
				itemData, this.webId, this.id, this.listDirName, this.listFlags, this.ListServerTemplate,
				itemProvider, this.childDisplayPath, this.fieldsColumns, this.key, this.siteWebTemplate,
				this.containedInHiddenList, this.productVersion, this.webUiVersion
				);

			Logger.MethodEnd(methodName);
			return item;
		}

		/// <summary>
		/// Keeps the order of rowIndexes, and a repeated index gives a separate object. The first
		/// invalid index throws and stops the loop.
		/// </summary>
		public ReadOnlyCollection<IPowerControlsObject> GetItems(int[] rowIndexes)
		{
			string methodName = "SharePointFolder::GetItems";
			Logger.MethodStart(methodName, new object[] { rowIndexes });

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			List<IPowerControlsObject> items = new List<IPowerControlsObject>();

			foreach (int rowNum in rowIndexes)
			{
				IPowerControlsObject pcObj = GetItem(rowNum);
				if (pcObj != null)
				{
					items.Add(pcObj);
				}
			}

			Logger.MethodEnd(methodName);
			return items.AsReadOnly();
		}

		/// <summary>
		/// Sets the view's sort expression, so every later row index follows the new order. For
		/// example, Sort("tp_Modified", SortDirection.Descending) sets "tp_Modified DESC". Before
		/// Load, the call throws as if the column were missing.
		/// </summary>
		public void Sort(string columnName, SortDirection direction)
		{
			string methodName = "SharePointFolder::Sort";
			Logger.MethodStart(methodName, new object[] { columnName, direction });

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (this.listData == null)
			{
				Logger.Write("this.listData == null", TraceLevel.Error);
				throw new System.ArgumentException(String.Format("Column '{0}' does not exist.", columnName), "columnName");
			}
			if (this.listData.Columns.Contains(columnName) == false)
			{
				Logger.Write("this.listData.Columns.Contains(columnName) == false", TraceLevel.Error);
				throw new System.ArgumentException(String.Format("Column '{0}' does not exist.", columnName), "columnName");
			}

			string dir = "ASC";
			if (direction == SortDirection.Descending)
			{
				dir = "DESC";
			}

			string sortFilter = String.Format(CultureInfo.InvariantCulture, "{0} {1}", columnName, dir);
			this.listData.DefaultView.Sort = sortFilter;
			this.sortColumn = columnName;
			this.sortDir = direction;

			Logger.MethodEnd(methodName);
		}

		public SortDirection SortDirection
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointFolder");
				}

				return sortDir;
			}
		}

		public string SortColumn
		{
			get
			{
				if (disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointFolder");
				}

				return sortColumn;
			}
		}

		/// <summary>
		/// Always false: all rows of the folder are in the table.
		/// </summary>
		public bool IsDataLimited
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region ISupportAsyncOperationInfo Members

		/// <summary>
		/// Stored on the data provider, and child folders built here receive the same provider, so
		/// they see the same value.
		/// </summary>
		AsyncOperationInfo Valnenix.Controls.ISupportAsyncOperationInfo.AsyncOperationInfo
		{
			get
			{
				return dataProvider.AsyncOperationInfo;
			}
			set
			{
				dataProvider.AsyncOperationInfo = value;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Runs its body once, guarded by disposed. Tables and the reader are released only when
		/// disposing is true, on the Dispose() path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (this.listData != null)
					{
						this.listData.Dispose();
						this.listData = null;
					}

					if (this.listProviderReader != null)
					{
						this.listProviderReader.Dispose();
						this.listProviderReader = null;
					}

					if (this.folderItemCache != null)
					{
						this.folderItemCache.Dispose();
					}
					if (this.allUserDataTable != null)
					{
						this.allUserDataTable.Dispose();
						this.allUserDataTable = null;
					}
					if (this.attachments != null)
					{
						this.attachments.Dispose();
						attachments = null;
					}
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Decides whether a row's content type makes it a folder. Inside a discussion topic, a
		/// type containing the folder ID counts as a folder only if it does not also contain the
		/// discussion ID. Elsewhere, containing the folder ID is enough.
		/// </summary>
		protected bool IsFolderRow(bool currentIsDiscussionTopic, byte[] contentTypeId)
		{
			if ( currentIsDiscussionTopic && 
				 SharePointStaticFunctions.ContainsContentTypeId(contentTypeId, ContentTypeIds.FOLDER_CONTENT_TYPE_ID) &&
				!SharePointStaticFunctions.ContainsContentTypeId(contentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
			{
				return true;
			}

			if ( !currentIsDiscussionTopic && 
				 SharePointStaticFunctions.ContainsContentTypeId(contentTypeId, ContentTypeIds.FOLDER_CONTENT_TYPE_ID))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Parses the ID attribute of each ContentType or ContentTypeRef child into a list. A null
		/// or empty string gives an empty list, and malformed XML makes LoadXml throw XmlException.
		/// </summary>
		protected List<string> GetContentTypesFromXmlString(string contentTypesString)
		{
			string methodName = "SharePointStaticFunctions::GetContentTypesFromXmlString";
			Logger.MethodStart(methodName);

			// This XML is the same for Announcements, Contacts, etc., so build this information from scratch each time.
			List<string> contentTypes = new List<string>();

			if (String.IsNullOrEmpty(contentTypesString) == false)
			{
				// The fragment can hold several sibling elements; wrapping it in one root element
				// makes it a document LoadXml accepts, and that root is what FirstChild returns.
				string xmlString = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
					"<header>",
					contentTypesString,
					"</header>");

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlString);

				XmlNode headerNode = doc.FirstChild;

				if (headerNode != null)
				{
					foreach (XmlNode n in headerNode.ChildNodes)
					{
						if (IsValidContentElementNode(n))
						{
							XmlAttribute attrib = n.Attributes["ID"];
							if (attrib != null)
							{
								contentTypes.Add(attrib.Value);
							}
						}
					}
				}
			}

			Logger.MethodEnd(methodName);
			return contentTypes;
		}

		/// <summary>
		/// Accepts only ContentType or ContentTypeRef elements that carry an ID attribute. Anything
		/// else, including comments or text nodes, is logged as a warning and skipped.
		/// </summary>
		protected bool IsValidContentElementNode(XmlNode node)
		{
			string methodName = "SharePointFolder::IsValidContentElementNode";
			Logger.MethodStart(methodName);

			bool valid = false;

			if (node.NodeType == XmlNodeType.Element)
			{
				if (node.Name.Equals("ContentType") || node.Name.Equals("ContentTypeRef"))
				{
					XmlAttribute attrib = node.Attributes["ID"];
					if (attrib != null)
					{
						valid = true;
					}
				}
			}

			if (valid == false)
			{
				Logger.Write(String.Format(
					"Unrecognized content node.  Node: {0}", node.ToString()
					), TraceLevel.Warning);
			}

			Logger.MethodEnd(methodName);
			return valid;
		}

		/// <summary>
		/// Builds one NormalFolder per reader row from its Id, DirName and LeafName. Each child
		/// inherits this folder's site, web, list, provider, mappings, key and hidden-list flag,
		/// and gets this folder's id as parent. The reader is disposed even if construction throws,
		/// and the caller owns the returned folders.
		/// </summary>
		protected ReadOnlyCollection<IPowerControlsObject> GetChildFolders(DoWorkEventArgs args)
		{
			string methodName = "SharePointFolder::GetChildFolders";
			Logger.MethodStart(methodName, new object[] { args });

			List<IPowerControlsObject> folders = new List<IPowerControlsObject>();

			using (IDataReader reader = GetChildFoldersReader())
			{
				while (reader.Read())
				{
					Guid id = DbConvert.To<Guid>(reader["Id"]);
					string dirName = DbConvert.To<string>(reader["DirName"]);
					string leafName = DbConvert.To<string>(reader["LeafName"]);

					SharePointFolder folder = CreateSharePointFolderInstance(
						id, this.siteId, this.id, dirName, leafName, this.listDirName, this.childDisplayPath, 
						this.webId, this.listId, this.listFlags, this.listServerTemplate, 
						this.siteWebTemplate, SharePointFolderType.NormalFolder, 
						this.dataProvider, this.fieldsColumns, this.key, this.containedInHiddenList, 
						this.productVersion, this.webUiVersion
						);

					folders.Add(folder);
				}
			}

			Logger.MethodEnd(methodName);
			return folders.AsReadOnly();
		}

		/// <summary>
		/// Returns the int FolderChildCount column of the first row, or 0 if the reader has no
		/// rows.
		/// </summary>
		protected int GetChildFolderCount(DoWorkEventArgs args)
		{
			string methodName = "SharePointFolder::GetChildFolderCount";
			Logger.MethodStart(methodName, new object[] { args });

			int count = 0;

			using (IDataReader reader = GetChildFoldersCountReader())
			{
				if (reader.Read())
				{
					count = reader.GetInt32(reader.GetOrdinal("FolderChildCount"));
				}
			}

			Logger.MethodEnd(methodName);
			return count;
		}

		/// <summary>
		/// Builds the mappings once from the tp_Fields value of the first row the provider returns.
		/// If there is no row or the value is empty, the result is an empty list, and that empty
		/// list stays cached as well.
		/// </summary>
		public List<FieldColumn> GetFieldsColumnMappings()
		{
			string methodName = "SharePointFolder::GetFieldsColumnMappings";
			Logger.MethodStart(methodName);

			if (this.fieldsColumns == null)
			{
				this.fieldsColumns = new List<FieldColumn>();

				string xmlFieldsString = String.Empty;
				using (IDataReader reader = this.dataProvider.GetFields(siteId, webId, listId))
				{
					if (reader.Read())
					{
						xmlFieldsString = DbConvert.To<string>(reader["tp_Fields"]);
					}
				}

				// tp_Fields appears to be an invalid XML where the first attribute of the most top node appears right after
				//  the < character.  We need to get rid of this to let Microsoft's XML Document work.
				if (String.IsNullOrEmpty(xmlFieldsString) == false)
				{
					// Keeps only the text from the first '<' onward; for example "abc<Field .../>"
					// becomes "<Field .../>". The rest is wrapped in one root element so sibling
					// fields parse as a single document.
					int posOfLeftAngleBracket = xmlFieldsString.IndexOf('<');
					string tempString = xmlFieldsString.Substring(posOfLeftAngleBracket);

					string xmlString = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
						"<header>",
						tempString,
						"</header>");

					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xmlString);

					XmlNode headerNode = doc.FirstChild;

					if (headerNode != null)
					{
						foreach (XmlNode n in headerNode.ChildNodes)
						{
							if (IsValidFieldElementNode(n))
							{
								List<string> colNames = new List<string>();
								string name = String.Empty;
								string displayName = String.Empty;
								byte rowOrdinal = (byte)0;

								// Every attribute whose name starts with "ColName" adds a column,
								// so one field can map to several database columns. Name,
								// DisplayName and RowOrdinal are collected in the same pass.
								foreach (XmlAttribute attrib in n.Attributes)
								{
									if (attrib.Name.StartsWith("ColName"))
									{
										colNames.Add(attrib.Value);
									}

									switch (attrib.Name)
									{
										case "Name":
											name = attrib.Value;
											break;
										case "DisplayName":
											if (attrib.Value.StartsWith("$Resources:", StringComparison.CurrentCultureIgnoreCase))
											{
												// "$Resources:core,AttachFileDescriptionCategory;" type names 
												//  are UI strings from SharePoint.
												break;
											}
											displayName = attrib.Value;
											break;
										case "RowOrdinal":
											// A value that is not a number from 0 to 255 falls
											// back to 0, which means no ordinal suffix is added.
											if (!(Byte.TryParse(attrib.Value, out rowOrdinal)))
											{
												rowOrdinal = (byte)0;
											}
											break;
									}
								}

								foreach (string fieldName in colNames)
								{
									string finalFieldName = fieldName;

									// With a nonzero ordinal, the mapped name gets the suffix that
									// MultiOrdinalRowsDataMerger adds, so it can match the merged
									// row data's column names.
									if (rowOrdinal > 0)
									{
										finalFieldName = MultiOrdinalRowsDataMerger.AppendOrdinalSuffixToColumnName(fieldName, rowOrdinal);
									}

									if (!(String.IsNullOrEmpty(fieldName)))
									{
										// Falls back to the Name attribute, then to the column
										// name. displayName is set once per field, so every later
										// column of the same field keeps it: a field with Name
										// "Title", no DisplayName and two ColName attributes maps
										// both columns to "Title".
										if (String.IsNullOrEmpty(displayName))
										{
											if (String.IsNullOrEmpty(name))
											{
												displayName = fieldName;
											}
											else
											{
												displayName = name;
											}
										}

										// Because each column gets its own entry, two entries can
										// share one display name; GetColumnNameByDisplayName then
										// resolves that name to the later entry.
										this.fieldsColumns.Add(new FieldColumn(finalFieldName, displayName, rowOrdinal));
									}
								}
							}
						}
					}
				}
			}

			Logger.MethodEnd(methodName);
			return this.fieldsColumns;
		}

		/// <summary>
		/// Accepts Field and FieldRef elements; other nodes are logged with the list id and
		/// skipped.
		/// </summary>
		protected bool IsValidFieldElementNode(XmlNode node)
		{
			string methodName = "SharePointFolder::IsValidFieldElementNode";
			Logger.MethodStart(methodName);

			bool valid = false;

			if (node.NodeType == XmlNodeType.Element)
			{
				if (node.Name.Equals("Field") || node.Name.Equals("FieldRef"))
				{
					valid = true;
				}
			}

			if (valid == false)
			{
				Logger.Write(String.Format(
					"Unrecognized field node.  ListID: {0}  Node: {1}", listId, node.ToString()
					), TraceLevel.Warning);
			}

			Logger.MethodEnd(methodName);
			return valid;
		}

		/// <summary>
		/// Compares display names exactly and case-sensitively, and scans every entry without
		/// stopping, so the last match wins. It returns null when nothing matches.
		/// </summary>
		protected string GetColumnNameByDisplayName(string displayName)
		{
			string foundColumnName = null;

			foreach (FieldColumn col in GetFieldsColumnMappings())
			{
				if (col.DisplayName == displayName)
				{
					foundColumnName = col.Name;
				}
			}

			return foundColumnName;
		}

		public string GetAllUserDataColumnNamesString()
		{
			List<FieldColumn> columnMappings = null;
			return GetAllUserDataColumnNamesString(out columnMappings);
		}

		/// <summary>
		/// The out parameter hands back the same mappings the string was built from, so the caller
		/// can match the returned columns to display names.
		/// </summary>
		public string GetAllUserDataColumnNamesString(out List<FieldColumn> columnMappings)
		{
			if (defaultAllUserDataColumns == null)
			{
				throw new Exception("'defaultAllUserDataColumns' member is null.");
			}
			else
			{
				columnMappings = GetFieldsColumnMappings();
				return SharePointStaticFunctions.BuildAllUserDataColumnNamesString(defaultAllUserDataColumns, columnMappings);
			}
		}

		/// <summary>
		/// Looks up one child by leaf name under this folder's full path, using only the first row.
		/// The result is built like the children in GetChildFolders, or is null when no row
		/// matches.
		/// </summary>
		public SharePointFolder GetChildFolder(string leafName, DoWorkEventArgs args)
		{
			string methodName = "SharePointFolder::GetChildFolder";
			Logger.MethodStart(methodName, new object[] { leafName, args });

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			SharePointFolder sharePointFolder = null;

			using (IDataReader reader = this.dataProvider.GetFolder(this.siteId, this.fullDirName, leafName))
			{
				if (reader.Read())
				{
					Guid id = DbConvert.To<Guid>(reader["Id"]);
					string tempDirName = DbConvert.To<string>(reader["DirName"]);
					string tempLeafName = DbConvert.To<string>(reader["LeafName"]);

					sharePointFolder = CreateSharePointFolderInstance(
						id, this.siteId, this.id, tempDirName, tempLeafName, this.listDirName, this.childDisplayPath, 
						this.webId, this.listId, this.listFlags, this.listServerTemplate, 
						this.siteWebTemplate, SharePointFolderType.NormalFolder, 
						this.dataProvider, this.fieldsColumns, this.key, this.containedInHiddenList, 
						this.productVersion, this.webUiVersion
						);
				}
			}

			Logger.MethodEnd(methodName);
			return sharePointFolder;
		}

		public SharePointFolder GetChildFolder(string leafName)
		{
			return GetChildFolder(leafName, null);
		}

		/// <summary>
		/// Reads the first row's tp_ContentTypes once and caches the parsed IDs, even when the list
		/// is empty.
		/// </summary>
		public ReadOnlyCollection<string> GetContentTypes()
		{
			string methodName = "SharePointFolder::GetContentTypes";
			Logger.MethodStart(methodName);

			if (disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointFolder");
			}

			if (this.contentTypes == null)
			{
				this.contentTypes = new List<string>();

				string xmlContentTypesString = String.Empty;
				using (IDataReader reader = this.dataProvider.GetContentTypes(this.siteId, this.webId, this.listId))
				{
					if (reader.Read())
					{
						xmlContentTypesString = DbConvert.To<string>(reader["tp_ContentTypes"]);
					}
				}
				contentTypes = GetContentTypesFromXmlString(xmlContentTypesString);
			}

			Logger.MethodEnd(methodName);
			return this.contentTypes.AsReadOnly();
		}

		// Verify if the dirName/leafName combination exists
		public bool DirNameLeafNamePathExists(string dirName, string leafname)
		{
			string methodName = "SharePointFolder::DirNameLeafNamePathExists";
			Logger.MethodStart(methodName, new object[] { dirName, leafname});

			//  Check if it exist
			bool exists = false;

			// Returns true as soon as the provider yields any row for the given path; it uses the
			// paths given rather than this folder's own, and makes no disposed check.
			using (IDataReader reader = this.dataProvider.GetItemsByFolderPath(dirName, leafname))
			{
				if (reader.Read())
				{
					exists = true;
				}
			}

			Logger.MethodEnd(methodName);
			return exists;
		}

		/// <summary>
		/// Passes the filters and this folder's site id to the data provider; the finally block
		/// only ends the log entry.
		/// </summary>
		public List<string> GetUserCBANames(List<string> userInfoServerFilters)
		{
			string methodName = "SharePointFolder.GetUserCBANames";
			Logger.MethodStart(methodName);

			try
			{
				return dataProvider.GetUserCBANames(siteId, userInfoServerFilters);
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Returns the column's value from the one version row whose tp_UIVersion equals uiVersion.
		/// For example, 512 builds the filter "tp_UIVersion = 512". A missing column, no matching
		/// row or more than one match gives false with fieldValue null.
		/// </summary>
		public bool GetFieldValueFromCopyData(string columnName, int uiVersion, out object fieldValue )
		{
			fieldValue = null;

			LoadCopyInfo();

			// If allUserDataTable is null, allUserDataRow should also be null.
			if (allUserDataTable != null)
			{
				if (allUserDataTable.Columns.Contains(columnName))
				{
					string filter = String.Format("{0} = {1}", "tp_UIVersion", uiVersion);
					DataRow[] foundRows = allUserDataTable.Select(filter);

					if (foundRows != null && foundRows.Length == 1)
					{
						fieldValue = foundRows[0][columnName];
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Delegates to the folder loaded as an item, passing null for its second argument and
		/// discarding the cached flag. If no folder item exists, it returns null and openedOkay
		/// stays false.
		/// </summary>
		public ISharePointDataReader GetAttachmentReader(string name, out bool openedOkay)
		{
			openedOkay = false;
			bool cached = false;
			return FolderItem?.GetAttachmentReader(name, null, out openedOkay, out cached);
		}

		/// <summary>
		/// Loads on first access only. The loaded flag is set even if LoadFolderAsItem leaves the
		/// cache null, so the load is not retried.
		/// </summary>
		private SharePointItem FolderItem
		{
			get
			{
				if (!folderItemLoaded)
				{
					LoadFolderAsItem();
					folderItemLoaded = true;
				}

				return folderItemCache;
			}
		}

		#endregion

		#region Protected Abstract Methods

		/// <summary>
		/// Subclass hook that returns a table for the given field id and version; this class does
		/// not call it.
		/// </summary>
		public abstract DataTable GetAllUserDataJunctions(Guid fieldId, bool isCurrentVersion, int uiVersion);

		protected abstract void LoadFolderAsItem();

		protected abstract SharePointFolder CreateSharePointFolderInstance(
			Guid id,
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
			int productVersion,
			int webUiVersion
		);

		protected abstract SharePointItem CreateSharePointItemInstance(
			Dictionary<string, object> itemData,
			Guid webId,
			Guid parentId,
			string listDirName,
			ListFlags.Flag listFlags,
			SharePointListServerTemplate listServerTemplate,
			ISharePointItemDataProvider dataProvider,
			string displayPath,
			List<FieldColumn> fieldsColumns,
			string key,
			SharePointSiteWebTemplate siteWebTemplate,
			bool containedInHiddenList,
			int productVersion,
			int webUiVersion
		);

		/// <summary>
		/// Builds an item from the reader's current row; GetNextItem calls it after a successful
		/// ReadToNextNonFolderRow.
		/// </summary>
		protected abstract SharePointItem GetSharePointItemFromReader(IDataReader reader);

		/// <summary>
		/// Must advance listProviderReader to the next item row and return true, or return false at
		/// the end; GetNextItem treats false as the end of the enumeration.
		/// </summary>
		protected abstract bool ReadToNextNonFolderRow(bool currentIsDiscussionTopic);
		/// <summary>
		/// Its rows must have Id, DirName and LeafName columns, which GetChildFolders reads by
		/// name.
		/// </summary>
		protected abstract IDataReader GetChildFoldersReader();
		/// <summary>
		/// Its first row must have an int FolderChildCount column.
		/// </summary>
		protected abstract IDataReader GetChildFoldersCountReader();

		/// <summary>
		/// Called by both Clear and CloseItemGet after this class has released its own table or
		/// reader.
		/// </summary>
		protected abstract void CleanUp();

		/// <summary>
		/// Must fill allDocsRow, allUserDataCurrentRow and the related tables, because the
		/// accessors index them right after calling it.
		/// </summary>
		protected abstract void LoadCopyInfo();
		/// <summary>
		/// Used only when tp_ContentTypeId is NULL, to pick the folder default or the error path in
		/// ContentTypeId.
		/// </summary>
		protected abstract int GetRowOrdinalFromReader();

		#endregion

		#region ISharePointVersion Members

		public abstract Valnenix.PowerControls.Types.SharePoint.SPDeployment.SharePointVersion SharePointVersion
		{
			get;
		}

		#endregion

		protected struct ItemInfo
		{
			public string leafName;
			public byte type;
		}
	}
}
