/*
 * Reads the contents of one SharePoint 2010 folder straight from the content database through an
 * ISharePointFolderDataProvider, and turns them either into a DataTable or into SharePointItem
 * objects. Folder rows arrive mixed in with item rows and have to be filtered out. To do that,
 * BuildChildItemInfoCache first fills a per-folder cache from AllDocs that maps each child doc id
 * to its leaf name and Type. IsFolderRow and GetSharePointItemFromReader both look rows up in that
 * cache, and Load and LoadFolderAsItem drop it when they finish. A discussion folder can be
 * offered as its own first item, read through GetFolderAsItem, and author and editor ids are
 * replaced with user titles. LoadCopyInfo separately caches the folder's current AllDocs row and
 * its AllUserData versions, filtered by version, for copying.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.Controls;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// A class encapsulating SharePoint folder.
    /// </summary>
    internal class SharePointFolder2010 : SharePointFolder
    {
        #region "CACHED ITEM INFO"
        /// <summary>
        /// Maps each child's AllDocs Id (tp_DocId) to its leaf name and Type, plus one entry for
        /// this folder's own id. It is null until BuildChildItemInfoCache runs, and Load,
        /// LoadFolderAsItem and CleanUp set it back to null, so every path that looks rows up must
        /// rebuild it first.
        /// </summary>
        private Dictionary<Guid, ItemInfo> childItemInfo;
        #endregion

        #region "CONSTRUCTORS"
        /// <summary>
        /// Forwards every argument except parentId to the base constructor, then requires a
        /// non-empty parentId, because GetFolderAsItem, GetAllDocsForItem, GetAllUserDataJunctions
        /// and GetFolderCountById all pass it. The 2010 default column set is assigned after the
        /// base constructor has run.
        /// </summary>
        public SharePointFolder2010(Guid id,
            Guid siteId,
            Guid parentId,
            string dirName,
            string leafName,
            string listDirName,
            string displayPath,
            Guid webId,
            Guid listId,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Enumerations.SharePointFolderType folderType,
            ISharePointFolderDataProvider dataProvider,
            List<FieldColumn> fieldsColumns,
            string key,
            bool containedInHiddenList,
            int productVersion,
            int webUiVersion)
            : base(id, siteId, dirName, leafName, listDirName, displayPath, webId, listId, listFlags, listServerTemplate, siteWebTemplate, folderType, dataProvider, fieldsColumns, key, containedInHiddenList, productVersion, webUiVersion)
        {
            if (parentId == Guid.Empty)
            {
                Logger.Write("parentId == Guid.Empty", System.Diagnostics.TraceLevel.Error);
                throw new ArgumentException("parentId cannot be empty.");
            }

            this.parentId = parentId;
            this.defaultAllUserDataColumns = SharePointStaticFunctions.DEFAULT_ALL_USER_DATA_COLUMNS_2010;
        }
        #endregion
        #region "OVERRIDABLE METHODS"
        /// <summary>
        /// Fills listData only once; if listData is already set, the call just logs and returns.
        /// The steps run in a fixed order, each relying on what the earlier ones put in the table:
        /// column names and cache, the item table, the optional discussion head row, the added
        /// columns, per-row enrichment, folder-row removal and finally the column renames.
        /// </summary>
        public override void Load()
        {
            string myName = "SharePointFolder::Load";
            Logger.MethodStart(myName);

            #region "ARGUMENT/STATE CHECK"

            if (disposed)
            {
                Logger.Write("this.disposed", System.Diagnostics.TraceLevel.Error);
                throw new ObjectDisposedException("SharePointFolder");
            }

            #endregion

            List<FieldColumn> missingColumns = null;

            if (listData == null)
            {
                // missingColumns comes back from the base helper and decides below whether rows
                // with ordinals must be merged.
                string allUserDataColumnNames = GetAllUserDataColumnNamesString(out missingColumns);

                // The cache must exist before the rows are enriched, since tp_LeafName and the
                // folder test both look up each row's tp_DocId in it.
                BuildChildItemInfoCache();

                // This code gets the Items with the special row data composition
                // feature, which will internally merge the rows with ordinal
                // columns into a single entry for return.
                listData = PrepareListDataTableProperly(missingColumns, allUserDataColumnNames);

                // Check cancellation
                if (dataProvider.AsyncOperationInfo != null && dataProvider.AsyncOperationInfo.Canceled)                
                {
                    Logger.Write(string.Format("{0} - User cancelled.", myName));
                    // Clearing listData on cancel makes a later Load start over instead of using a
                    // half-built table.
                    listData = null;
                    Logger.MethodEnd(myName);
                    return;
                }

                // Set only when the folder itself is a discussion and was inserted as row 0; it is
                // then passed to every folder-row test below.
                bool isDiscussionHeadRow = false;

                #region "Create discussion folder as an item"

                // include the discussion itself as the first item                                        

                using (IDataReader reader = this.dataProvider.GetFolderAsItem(allUserDataColumnNames, this.siteId, this.parentId, this.id))
                {
                    if (reader.Read())
                    {
                        Byte[] folderContentTypeId = DbConvert.To<byte[]>(reader["tp_ContentTypeId"]);

                        // the following field is needed for SP2010 datatypes
                        this.folderInstanceId = DbConvert.ToNullable<int>(reader["tp_InstanceID"]);

                        if (SharePointStaticFunctions.ContainsContentTypeId(folderContentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
                        {
                            // BeginLoadData and EndLoadData wrap the insert, so constraints and
                            // indexes are checked once when loading ends.
                            listData.BeginLoadData();

                            DataRow row = listData.NewRow();
                            // Values are copied by position, so the GetFolderAsItem reader must
                            // return its columns in the same order as listData; both are requested
                            // with allUserDataColumnNames.
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                row[i] = reader[i];
                            }

                            // Inserting at index 0 makes the discussion the table's first item,
                            // ahead of the child rows.
                            listData.Rows.InsertAt(row, 0);

                            listData.EndLoadData();

                            isDiscussionHeadRow = true;
                        }
                    }
                }
                #endregion

                // Folder rows are only collected here and removed after the loop, because removing
                // from listData.Rows while a foreach walks it would make the enumerator throw.
                List<DataRow> missingFieldsToDeleteRows = new List<DataRow>();

                #region "Add the new columns that are composed for each item"

                // we add the new columns to get associated values from the related
                // tables into the list data table.
                listData.Columns.Add("_tp_Author", typeof(string));
                // _tp_Author and _tp_Editor temporarily hold the user titles; they take the
                // tp_Author and tp_Editor names only after the integer id columns are renamed away
                // at the end.
                listData.Columns.Add("_tp_Editor", typeof(string));
                listData.Columns.Add("tp_DirName", typeof(string));
                listData.Columns.Add("tp_LeafName", typeof(string));
                listData.Columns.Add("tp_ContentType", typeof(string));
                listData.Columns.Add("tp_UIVersionString", typeof(string));

                #endregion

                // When this returns null, the loop leaves every added column empty and no folder
                // rows are removed.
                ISharePointItemDataProvider dataProvider2 = dataProvider.GetSharePointItemDataProvider();

                // now, we iterate over all item data row to 
                // fill up the needed information
                foreach (DataRow listDataRow in listData.Rows)
                {
                    // if the provider implements ISharePointItemDataProvider,
                    // we can do more...
                    if (dataProvider2 != null)
                    {
                        // we need to comput the tp_DirName and tp_LeafName
                        Guid childItemId = DbConvert.To<Guid>(listDataRow["tp_DocId"]);
                        // Every row gets the same directory, the full path of this folder.
                        listDataRow["tp_DirName"] = fullDirName;

                        // Indexing the cache throws KeyNotFoundException if GetAllDocsForItems did
                        // not return this row's tp_DocId for this folder.
                        listDataRow["tp_LeafName"] = childItemInfo[childItemId].leafName;


                        // tp_ContentTypeId is a byte array containing
                        // the type id of the item
                        Byte[] contentTypeId = DbConvert.To<byte[]>(listDataRow["tp_ContentTypeId"]);

                        // A row is a folder when the base content-type test says so or when its
                        // cached AllDocs Type is 1.
                        if (IsFolderRow(isDiscussionHeadRow, contentTypeId, childItemId))
                        {
                            // record the folder row so we can remove it later.
                            missingFieldsToDeleteRows.Add(listDataRow);
                        }
                        else
                        {
                            // tp_Author, tp_Editor are user ids
                            int author = DbConvert.To<int>(listDataRow["tp_Author"]);
                            SharePointUserInformation userInfo;
                            // If the lookup fails, _tp_Author stays null, so after the rename
                            // tp_Author is empty while AuthorId still holds the id.
                            if (dataProvider.TryGetUserInformation(this.siteId, author, out userInfo))
                            {
                                listDataRow["_tp_Author"] = userInfo.Title;
                            }

                            int editor = DbConvert.To<int>(listDataRow["tp_Editor"]);
                            SharePointUserInformation userInfo2;
                            // The editor lookup works the same way; a failed lookup leaves the
                            // title empty.
                            if (dataProvider.TryGetUserInformation(this.SiteId, editor, out userInfo2))
                            {
                                listDataRow["_tp_Editor"] = userInfo2.Title;
                            }

                            // compute tp_UIVersionString
                            listDataRow["tp_UIVersionString"] = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.AllUserData.Compute_tp_UIVersionString(listDataRow);

                            // set the tp_ContentType property. We leave it
                            // null when cannot build it.
                            if (contentTypeId != null)
                            {
                                // GetContentTypeName can itself return null, so tp_ContentType may
                                // stay empty even when an id is present.
                                listDataRow["tp_ContentType"] = this.GetContentTypeName(contentTypeId);
                            }
                        }
                    }
                }

                // clear out the folder rows
                foreach (DataRow folderRow in missingFieldsToDeleteRows)
                {
                    listData.Rows.Remove(folderRow);
                }

                #region "Rename the finalized columns"

                // The integer column must be renamed first, because renaming _tp_Author to
                // tp_Author while tp_Author still exists would throw DuplicateNameException.
                // Example: before, tp_Author holds 7 and _tp_Author the title; after, AuthorId
                // holds 7 and tp_Author the title.
                listData.Columns["tp_Author"].ColumnName = "AuthorId";
                listData.Columns["_tp_Author"].ColumnName = "tp_Author";

                // The editor columns use the same two-step rename, in the same order.
                listData.Columns["tp_Editor"].ColumnName = "EditorId";
                listData.Columns["_tp_Editor"].ColumnName = "tp_Editor";

                #endregion

                #region "Free memory"

                // The cache is dropped only on this completed path; the cancel return above leaves
                // it in place.
                this.childItemInfo = null;
                #endregion
            }
            Logger.MethodEnd(myName);
        }


        /// <summary>
        /// Merges a ordinal items columns into a single table.
        /// </summary>
        /// <param name="columnsMappings">A list of columns mappings.</param>
        /// <param name="columnNames">A string of columns names.</param>
        /// <returns>A data table holding the items.</returns>
        private DataTable PrepareListDataTableProperly(List<FieldColumn> columnsMappings, string columnNames)
        {
            DataTable table = null;
            
            // Merging is needed only when a missing column has RowOrdinal above 0, which means an
            // item's values are spread over several AllUserData rows. A null list, or one whose
            // ordinals are all 0, takes the plain GetItems path. Example: one column with
            // RowOrdinal 1 sends the call to GetItemsWithOrdinalRows and the merger.
            if (columnsMappings != null && columnsMappings.Exists(c => c.RowOrdinal > 0))
            {
                DataTable dataData = dataProvider.GetItemsWithOrdinalRows(columnNames, siteId, id, listId);

                // The using block disposes the merger whether merging succeeds or throws; the
                // catch only adds a log line and rethrows the original exception.
                using (MultiOrdinalRowsDataMerger merger = new MultiOrdinalRowsDataMerger())
                {
                    try
                    {
                        table = merger.MergeItemsFromOrdinalRowsIntoSingleEntry(dataData, columnsMappings, false);
                    }
                    catch (Exception exc)
                    {
                        Logger.Write(string.Format("An exception occurred while composing data with ordinal rows: {0}", exc.Message), System.Diagnostics.TraceLevel.Error);
                        throw;
                    }
                }
            }
            else
            {
                // if no files have ordinals, perform standard action.
                table = dataProvider.GetItems(columnNames, siteId, id, listId);
            }
            return table;
        }

        /// <summary>
        /// Here id is the integer item id (tp_ID), while this.id is still the folder's Guid. The
        /// folder itself is returned when its tp_ID matches and it carries the discussion content
        /// type. Otherwise a reader for that single item is opened, read with GetNextItem and
        /// closed again before returning.
        /// </summary>
        public override bool GetItemById(int id, out IPowerControlsObject childObject)
        {
            string myName = "SharePointFolder::GetItemById";

            Logger.MethodStart(myName);

            childObject = null;
            bool success = false;

            #region "ARGUMENT/STATE CHECK"

            if (this.disposed)
            {
                Logger.Write("this.disposed", System.Diagnostics.TraceLevel.Error);
                throw new ObjectDisposedException("SharePointFolder");
            }

            #endregion

            // we need to recompute child item info, since now we 
            // have been working on a different folder
            this.BuildChildItemInfoCache();

            // again, get all user data column names string
            string allUserDataColumnNames = this.GetAllUserDataColumnNamesString();

            using (IDataReader itemReader = dataProvider.GetFolderAsItem(allUserDataColumnNames, this.siteId, this.parentId, this.id))
            {
                if (itemReader.Read())
                {
                    Byte[] folderContentTypeId = DbConvert.To<byte[]>(itemReader["tp_ContentTypeId"]);
                    int folderId = DbConvert.To<int>(itemReader["tp_ID"]);

                    if (folderId == id && SharePointStaticFunctions.ContainsContentTypeId(folderContentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
                    {
                        // Set only on the path where the folder row itself becomes the item.
                        this.listProviderIsDiscussionRoot = true;
                        childObject = GetSharePointItemFromReader(itemReader);
                        success = true;
                    }
                }
            }

            if (childObject == null)
            {
                // The reader is stored in listProviderReader, the field ReadToNextNonFolderRow
                // reads from, before GetNextItem is called; CloseItemGet then ends that read.
                this.listProviderReader = dataProvider.GetItemById(allUserDataColumnNames, this.listId, id);
                success = this.GetNextItem(out childObject);

                this.CloseItemGet();
            }
            Logger.MethodEnd(myName);
            return success;
        }

        /// <summary>
        /// Starts going through the folder's items. When includeDiscussionFolderAsItem is true and
        /// the folder is a discussion, the folder itself is the first item. The children reader is
        /// opened in every case and left open in listProviderReader for the rest of the walk.
        /// </summary>
        public override bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            string myName = "SharePointFolder::GetFirstItem";

            Logger.MethodStart(myName);

            childObject = null;
            bool success = false;

            #region "ARGUMENT/STATE CHECK"

            if (this.disposed)
            {
                Logger.Write("this.disposed", System.Diagnostics.TraceLevel.Error);
                throw new ObjectDisposedException("SharePointFolder");
            }

            #endregion

            string allUserDataColumnNames = this.GetAllUserDataColumnNamesString();

            // we need to recompute child item info, since now we 
            // have been working on a different folder
            this.BuildChildItemInfoCache();

            if (includeDiscussionFolderAsItem)
            {

                using (IDataReader itemReader = dataProvider.GetFolderAsItem(allUserDataColumnNames, this.siteId, this.parentId, this.id))
                {
                    if (itemReader.Read())
                    {
                        Byte[] folderContentTypeId = DbConvert.To<byte[]>(itemReader["tp_ContentTypeId"]);

                        if (SharePointStaticFunctions.ContainsContentTypeId(folderContentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
                        {
                            this.listProviderIsDiscussionRoot = true;
                            childObject = GetSharePointItemFromReader(itemReader);

                            success = true;
                        }
                    }
                }
            }

            this.listProviderReader = dataProvider.GetItemsAsReader(allUserDataColumnNames, this.siteId, this.id, this.listId);

            if (childObject == null)
            {

                // The first child row becomes the first item only when no discussion head was
                // produced.
                success = this.GetNextItem(out childObject);
            }
            Logger.MethodEnd(myName);
            return success;
        }

        // This method needs to be overridden since SharePoint 2010 version
        // put the folders on the same AllUserData table.
        protected override bool ReadToNextNonFolderRow(bool currentIsDiscussionTopic)
        {

            // Returns true only when the reader is left on a non-folder row; rows with a null
            // tp_ContentTypeId or tp_SiteId are not tested and count as non-folder. Example: with
            // rows folder, folder, item, two skips follow the first Read and the loop stops on the
            // item, giving true. With a single folder row, the second Read returns false and so
            // does the method.
            bool foundNonFolderRow = false;

            bool anotherRow = this.listProviderReader.Read();
            bool skipFolderRow = false;

            if (anotherRow)
            {
                do
                {
                    skipFolderRow = false;
                    // filter out the folders
                    if (!this.listProviderReader.IsDBNull(this.listProviderReader.GetOrdinal("tp_ContentTypeId"))
                        && !this.listProviderReader.IsDBNull(this.listProviderReader.GetOrdinal("tp_SiteId")))
                    {
                        Byte[] rowContentTypeId = DbConvert.To<byte[]>(this.listProviderReader["tp_ContentTypeId"]);
                        Guid childItemId = DbConvert.To<Guid>(this.listProviderReader["tp_DocId"]);

                        if (this.IsFolderRow(currentIsDiscussionTopic, rowContentTypeId, childItemId))
                        {
                            skipFolderRow = true;
                            anotherRow = this.listProviderReader.Read();
                        }
                        
                    }
                } while (skipFolderRow && anotherRow);
            }

            if (anotherRow && !skipFolderRow)
            {
                foundNonFolderRow = true;
            }

            return foundNonFolderRow;

        }

        /// <summary>
        /// Builds one SharePointItem from the reader's current row. Every column is copied by name,
        /// the author and editor ids become user titles with the ids kept under AuthorId and
        /// EditorId, and the computed fields and display path are added. childItemInfo must hold
        /// this row's tp_DocId, so the cache has to be built before this is called.
        /// </summary>
        protected override SharePointItem GetSharePointItemFromReader(IDataReader reader)
        {
            ISharePointItemDataProvider itemProvider = dataProvider.GetSharePointItemDataProvider();


            // declare and initiate item data field dictionary            
            Dictionary<string, object> itemData = new Dictionary<string, object>();

            int tp_AuthorIndex = reader.GetOrdinal("tp_Author");
            int tp_EditorIndex = reader.GetOrdinal("tp_Editor");

           
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string fieldName = reader.GetName(i);

                // When a user lookup fails, neither the title nor the id is stored, so the item
                // has no tp_Author (or tp_Editor) entry at all.
                if (i == tp_AuthorIndex)
                {
                    // tp_Author is a user id
                    int authorId = DbConvert.To<int>(reader[i]);
                    SharePointUserInformation userInfo;
                    // we need to assign the author's name instead
                    if(dataProvider.TryGetUserInformation(this.siteId, authorId, out userInfo))
                    {
                        itemData.Add(fieldName, userInfo.Title);
                        itemData.Add("AuthorId", authorId);
                    }
                }
                else if (i == tp_EditorIndex)
                {
                    // tp_Editor is a user id
                    int editorId = DbConvert.To<int>(reader[i]);
                    SharePointUserInformation userInfo2;
                    // we need to assign the editor's name instead
                    if (dataProvider.TryGetUserInformation(this.siteId, editorId, out userInfo2))
                    {
                        itemData.Add(fieldName, userInfo2.Title);
                        itemData.Add("EditorId", editorId);
                    }
                }
                else
                {
                    // Dictionary.Add throws on a repeated key, so the reader must not already
                    // return columns named AuthorId, EditorId or any of the names added below.
                    itemData.Add(fieldName, reader[i]);
                }
            }

            // we need to add the tp_DirName and tp_LeafName field datas
            Guid childItemId = DbConvert.To<Guid>(reader["tp_DocId"]);

            itemData.Add("tp_DirName", this.fullDirName);            
            // The folder's own entry, added by BuildChildItemInfoCache, lets a row whose tp_DocId
            // is this.id resolve to this folder's leafName.
            itemData.Add("tp_LeafName", childItemInfo[childItemId].leafName);        

            // we compute the tp_UIVersionString
            itemData.Add("tp_UIVersionString", CopyManager.v2007.Tables.AllUserData.Compute_tp_UIVersionString(reader));

            // we compute tp_ContentType
            if (reader.GetOrdinal("tp_ContentTypeId") >= 0)
            {
                Byte[] contentTypeId = DbConvert.To<byte[]>(reader["tp_ContentTypeId"]);
                string tp_ContentType = this.GetContentTypeName(contentTypeId);                
                itemData.Add("tp_ContentType", tp_ContentType);
            }

            // we need to compute the display path based upon this folder type
            string displayPath = string.Empty;
            // Items in a list root folder share its display path, while items in a normal folder
            // get the folder name appended. Example: DisplayPath "Docs" and DisplayName "Q1" give
            // "Docs\Q1" on Windows. Any other folder type throws before an item is created.
            switch (folderType)
            {
                case Enumerations.SharePointFolderType.ListRootFolder:
                    displayPath = DisplayPath;
                    break;
                case Enumerations.SharePointFolderType.NormalFolder:
                    displayPath = String.Format("{0}{1}{2}", DisplayPath, System.IO.Path.DirectorySeparatorChar, DisplayName);
                    break;
                default:
                    throw new InvalidOperationException("Unknown folder type");
            }

            // The item is built through the overridable factory, so the 2013 subclass gets its own
            // item type from this same code.
            return CreateSharePointItemInstance(itemData,
                this.webId,
                this.id,
                this.listDirName,
                this.listFlags,
                this.ListServerTemplate,
                itemProvider,
                displayPath,
                this.fieldsColumns,
                this.key,
                this.siteWebTemplate,
                this.containedInHiddenList,
                this.productVersion,
                this.webUiVersion);
        }


        public override DataTable GetAllUserDataJunctions(Guid fieldId, bool isCurrentVersion, int uiVersion)
        {
            // dataProvider must implement ISharePointCopyDataProvider, since the as cast gives
            // null otherwise.
            ISharePointCopyDataProvider copyDataProvider = dataProvider as ISharePointCopyDataProvider;            
            return copyDataProvider.GetAllUserDataJunctions(this.siteId, isCurrentVersion, uiVersion, this.id, this.parentId, fieldId);
        }

        public override string MetaInfo
        {
            get
            {
                // LoadCopyInfo queries only while allDocsRow is null, so repeated reads reuse the
                // cached row; the MetaInfo bytes are decoded as UTF-8.
                LoadCopyInfo();
                return DbConvert.To<string>(allDocsRow["MetaInfo"], Encoding.UTF8);
            }
        }

        public override SPDeployment.SharePointVersion SharePointVersion
        {
            get
            {
                // SharePointFolder2013 overrides this to report v2013.
                return SPDeployment.SharePointVersion.v2010;
            }
        }

        #region cached folder creation

        /// <summary>
        /// Loads the cached folder item.
        /// </summary>
        protected override void LoadFolderAsItem()
        {
            // The cache is built only when the folder row exists; it is used to build and load the
            // cached item and then dropped. When no row is read, folderItemCache is left as it
            // was.
            string allUserDataColumnNames = this.GetAllUserDataColumnNamesString();

            using (IDataReader itemReader = this.dataProvider.GetFolderAsItem(allUserDataColumnNames, this.siteId, this.parentId, this.id))
            {
                if (itemReader.Read())
                {
                    // we need to recompute child item info, since now we 
                    // have been working on a different folder
                    this.BuildChildItemInfoCache();                    

                    this.folderItemCache = GetSharePointItemFromReader(itemReader);
                    this.folderItemCache.Load();

                    this.childItemInfo = null;
                }
            }
        }

        /// <summary>
        /// This class returns SharePointFolder2010 with the arguments passed through unchanged;
        /// SharePointFolder2013 overrides it to return its own type.
        /// </summary>
        protected override SharePointFolder CreateSharePointFolderInstance(Guid id,
            Guid siteId,
            Guid parentId,
            string dirName,
            string leafName,
            string listDirName,
            string displayPath,
            Guid webId,
            Guid listId,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Enumerations.SharePointFolderType folderType,
            ISharePointFolderDataProvider dataProvider,
            List<FieldColumn> fieldsColumns,
            string key,
            bool containedInHiddenList,
            int productVersion,
            int webUiVersion)
        {
            return new SharePointFolder2010(id, siteId, parentId, dirName, leafName, listDirName, displayPath, webId, listId, listFlags, listServerTemplate, siteWebTemplate, folderType, dataProvider, fieldsColumns, key, containedInHiddenList, productVersion, webUiVersion);
        }

        /// <summary>
        /// This factory is called at the end of GetSharePointItemFromReader, and here it returns
        /// SharePointItem2010.
        /// </summary>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            string listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            List<FieldColumn> fieldsColumns,
            string key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            bool containedInHiddenList,
            int productVersion,
            int webUiVersion)
        {
            return new SharePointItem2010(itemData,
                webId, 
                parentId, 
                listDirName, 
                listFlags,
                listServerTemplate, 
                dataProvider as ISharePointItemDataProvider, 
                displayPath,
                fieldsColumns,
                key,
                siteWebTemplate,
                containedInHiddenList,
                productVersion,
                webUiVersion);
        }
        /// <summary>
        /// Gets a reader that contains all child folders
        /// </summary>
        protected override IDataReader GetChildFoldersReader()
        {
            // Unlike the count query below, the child folder list is requested without parentId.
            return this.dataProvider.GetFoldersById(this.siteId, this.id);
        }

        protected override IDataReader GetChildFoldersCountReader()
        {
            return dataProvider.GetFolderCountById(siteId, parentId, id);
        }

        protected override void CleanUp()
        {
            // Drops the cache so the per-folder AllDocs data is not kept between uses.
            this.childItemInfo = null;
        }

        #endregion
        #endregion

        /// <summary>
        /// Loads the folder's current AllDocs row, its AllUserData versions up to that row's
        /// UIVersion, and any attachments. Later calls do nothing while allDocsRow is set. On any
        /// failure allDocsRow is reset to null before the exception is rethrown, so the next call
        /// tries again.
        /// </summary>
        protected override void LoadCopyInfo()
        {
            string myName = "SharePointFolder2010.LoadCopyInfo";

            Logger.MethodStart(myName);

            try
            {
                #region "ARGUMENT/STATE CHECK"

                if (this.disposed)
                {
                    Logger.Write("this.disposed", System.Diagnostics.TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointFolder2010");
                }
                #endregion

                // This is the same as cast as in GetAllUserDataJunctions, so the provider must
                // implement ISharePointCopyDataProvider.
                ISharePointCopyDataProvider copyDataProvider = dataProvider as ISharePointCopyDataProvider;

                if (allDocsRow == null)
                {
                    Logger.Write(string.Format("{0} - Loading copy information for {1}/{2}", myName, this.DirName, this.LeafName), System.Diagnostics.TraceLevel.Info);

                    #region "Load allDocsRow"
                    using (DataTable allDocsTable = copyDataProvider.GetAllDocsForItem(this.siteId, this.parentId, this.id))
                    {
                        if (allDocsTable == null)
                        {
                            SharePointStaticFunctions.LogAndThrow(myName, string.Format("Couldn't get the AllDocs data for folder {0}/{1}", this.DirName, this.LeafName), false);
                        }

                        // first try to find the latest row
                        DataRow[] rows = allDocsTable.Select(string.Format("{0} = 1", "IsCurrentVersion"));

                        // Exactly one row flagged IsCurrentVersion = 1 is accepted; none or
                        // several are reported as a failure.
                        if (rows != null && rows.Length == 1)
                        {
                            allDocsRow = rows[0];
                        }
                        else
                        {
                            SharePointStaticFunctions.LogAndThrow(myName, string.Format("Couldn't get the AllDocs data for folder {0}/{1}", this.DirName, this.LeafName), false);
                        }
                    }
                    #endregion

                    // DoclibRowID is the key used both for the AllUserData queries and for the
                    // attachments directory below.
                    int doclibRowIdOfItem = DbConvert.To<int>(allDocsRow["DoclibRowID"]);

                    string allUserDataColumnNames = GetAllUserDataColumnNamesString();

                    // The UIVersion of an attachment should always equal to
                    // that of the source item. Therefore, we should 
                    // limit the folder row and get rid of the issue
                    // of inconsistent UIVersion of attachments.
                    //
                    int itemVersion = DbConvert.To<int>(allDocsRow["UIVersion"]);

                    #region "Load allUserDataTable"
                    // Two queries are combined: the second result is merged into the first only
                    // when the first is non-null, and a null first result is reported below.
                    using (DataTable allItemVersions = copyDataProvider.GetAllUserDataForFolder(allUserDataColumnNames, SiteId, this.ListId, doclibRowIdOfItem))
                    {
                        if (allItemVersions != null)
                        {
                            using (DataTable folderItemVersions = copyDataProvider.GetAllUserDataForFolder2(allUserDataColumnNames, this.SiteId, this.ListId, doclibRowIdOfItem))
                            {
                                if (folderItemVersions != null)
                                {
                                    allItemVersions.Merge(folderItemVersions);
                                }                                
                            }
                        }   
                     
                        

                        if (allItemVersions == null)
                        {
                            SharePointStaticFunctions.LogAndThrow(myName, string.Format("Couldn't get the AllUserData data for item {0}:{1}", this.ListId, doclibRowIdOfItem), false);
                        }

                        // Keeps only versions not newer than the AllDocs row, sorted newest first.
                        // Example: tp_UIVersion values 1, 2 and 3 with UIVersion 2 leave rows 2
                        // and 1, so row 0 below is version 2.
                        string filter = string.Format("{0} <= {1}", "tp_UIVersion", itemVersion);
                        string sort = string.Format("{0} DESC", "tp_UIVersion");

                        allUserDataTable = SharePointStaticFunctions.SelectDataTable(allItemVersions, filter, sort);
                    }

                    #region "Adding calculated columns"
                    // The version string is computed for every retained row, not only for the
                    // current one.
                    allUserDataTable.Columns.Add("tp_UIVersionString", typeof(string));

                    foreach (DataRow row in allUserDataTable.Rows)
                    {
                        row["tp_UIVersionString"] = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.AllUserData.Compute_tp_UIVersionString(row);
                    }
                    #endregion

                    #endregion

                    if (allUserDataTable.Rows.Count > 0)
                    {
                        // Because of the descending sort, row 0 is the newest version that is not
                        // above the AllDocs UIVersion.
                        this.allUserDataCurrentRow = allUserDataTable.Rows[0];

                        if (DbConvert.To<Boolean>(this.allUserDataCurrentRow["tp_HasAttachment"]))
                        {
                            // Attachments are looked up only when the current version says it has
                            // any, in a directory combined from listDirName, the attachments
                            // folder name and DoclibRowID.
                            string directoryName = SharePointStaticFunctions.CombineSharePointPaths(this.listDirName,
                                Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.SharePointConstants.ATTACHMENTS_FOLDER_NAME,
                                doclibRowIdOfItem);

                            this.attachments = copyDataProvider.GetAllDocsForItemAttachment(siteId, directoryName);
                        }
                    }
                    else
                    {
                        SharePointStaticFunctions.LogAndThrow(myName, string.Format("Couldn't get the AllUserData data for item {0}:{1}", this.ListId, doclibRowIdOfItem), false);
                    }
                }
                return;            

            }
            catch(Exception exc)
            {
                Logger.Fail(string.Format("{0} - Failed to get the source data: {1}", myName, exc), false);
                allDocsRow = null;
                throw;
            }
            finally
            {
                Logger.MethodEnd(myName);
            }
        }

        protected override int GetRowOrdinalFromReader()
        {
            // Reads tp_RowOrdinal from allUserDataCurrentRow rather than from a reader, so
            // LoadCopyInfo must have set that row first.
            return DbConvert.To<byte>(allUserDataCurrentRow["tp_RowOrdinal"]);
        }

        /// <summary>
        /// Returns null unless dataProvider implements ISharePointSiteDataProvider and
        /// GetAllContentTypes succeeds. The id is split into list, content type and base parts,
        /// which are tried in that order; the first non-empty part found in the site's names wins.
        /// Otherwise the list's tp_Title is used, or null if no list row is read.
        /// </summary>
        private string GetContentTypeName(Byte[] contentTypeId)
        {
            string tp_ContentType = null;

            // in SP2010, this provider should be able to provider this info
            ISharePointSiteDataProvider provider = dataProvider as ISharePointSiteDataProvider;
            
            if (provider != null)
            {                
                Dictionary<Byte[], string> contentTypes = null;
                if (provider.GetAllContentTypes(siteId, out contentTypes))
                {
                    // use the name of the most specific known content type id,
                    // falling back to the list title.
                    CopyManager.ContentTypeIdInfo id = SharePointStaticFunctions.GetContentTypeIdInfo(contentTypeId);

                    if (id.ListContentTypeId.GetLength(0) > 0 && contentTypes.ContainsKey(id.ListContentTypeId))
                    {
                        tp_ContentType = contentTypes[id.ListContentTypeId];
                    }
                    else if (id.ContentTypeId.GetLength(0) > 0 && contentTypes.ContainsKey(id.ContentTypeId))
                    {
                        tp_ContentType = contentTypes[id.ContentTypeId];
                    }
                    else if (id.BaseContentTypeId.GetLength(0) > 0 && contentTypes.ContainsKey(id.BaseContentTypeId))
                    {
                        tp_ContentType = contentTypes[id.BaseContentTypeId];
                    }
                    else
                    {
                        // check the list name
                        using (IDataReader reader = provider.GetListById(siteId, listId))
                        {
                            tp_ContentType = reader.Read() ? reader["tp_Title"].ToString() : null;
                        }
                    }
                }
            }

            return tp_ContentType;
        }

        /// <summary>
        /// The cache lookup runs only when the base test says the row is not a folder. This
        /// folder's own cache entry has Type 0, so it never matches that second test. docId must be
        /// in childItemInfo, or the indexer throws.
        /// </summary>
        private bool IsFolderRow(bool currentIsDiscussionTopic,
           Byte[] contentTypeId,
           Guid docId)
        {
            bool isFolderRow = false;

            if (IsFolderRow(currentIsDiscussionTopic, contentTypeId))
            {
                isFolderRow = true;
            }
            else if (this.childItemInfo[docId].type == 1)
            {
                isFolderRow = true;
            }

            return isFolderRow;
        }

        /// <summary>
        /// Rebuilds childItemInfo from scratch for this folder, replacing any earlier dictionary.
        /// When AllDocs returns the same Id more than once, the first row's leaf name and Type are
        /// kept. The folder's own id is then added with its leafName and Type 0, unless AllDocs
        /// already listed it.
        /// </summary>
        private void BuildChildItemInfoCache()
        {
            string myName = "SharePointFolder2010.BuildChildItemLeafNames";

            Logger.MethodStart(myName);

            // clients use this piece of data to compute the tp_LeafName field 
            // for each item.
            try
            {
                this.childItemInfo = new Dictionary<Guid, ItemInfo>();
                using (IDataReader reader = dataProvider.GetAllDocsForItems(siteId, id))
                {
                    int indexId = reader.GetOrdinal("Id");
                    int indexLeaf = reader.GetOrdinal("LeafName");
                    int indexType = reader.GetOrdinal("Type");

                    while (reader.Read())
                    {
                        // Id, LeafName and Type are read with typed getters, so these columns must
                        // come back as a Guid, a string and a byte.
                        Guid docId = reader.GetGuid(indexId);

                        if (!this.childItemInfo.ContainsKey(docId))
                        {                           
                            ItemInfo childInfo;                                
                                childInfo.leafName = reader.GetString(indexLeaf);
                                childInfo.type = reader.GetByte(indexType);

                            this.childItemInfo.Add(docId, childInfo);
                        }
                    }
                }
                // add an entry to the dictionary for item id
                // whose LeafName always equals the 
                // field of this folder.
                if (!this.childItemInfo.ContainsKey(this.id))
                {
                    ItemInfo folderInfo;
                    folderInfo.leafName = this.leafName;
                    folderInfo.type = 0;
                    this.childItemInfo.Add(this.id, folderInfo);
                }
            }
            finally
            {
                Logger.MethodEnd(myName);
            }
        }
    }
}
