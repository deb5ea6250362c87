/*
 * Represents one list item read from a SharePoint 2010 content database through a data provider,
 * on top of the shared SharePointItem base. The constructor takes the document id from the item's
 * column dictionary. Load then builds a cached revision table: it merges two revision queries,
 * folds ordinal rows into single entries when fields span several rows, and adds resolved author,
 * editor, path, content type and version-string columns. LoadCopyInfo separately fills a lazily
 * built dictionary of tables that MetaInfo, GetWebParts and the AllDocs field lookups read from.
 * Stream and attachment readers come from 2010-specific reader classes and are returned only when
 * they report a successful open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// The 2013 item in the next file derives from this class and inherits its loading logic,
    /// overriding only entry ids, readers, version flags and the platform version.
    /// </summary>
    internal class SharePointItem2010 : SharePointItem
    {
        #region constructors
        /// <summary>
        /// All arguments go to the base constructor first; this constructor then requires a
        /// tp_DocId entry in itemData. A missing key is logged and raises ArgumentException. The
        /// value is unboxed straight to Guid, so it must hold a boxed Guid; a DBNull or string
        /// value throws InvalidCastException.
        /// </summary>
        public SharePointItem2010(Dictionary<string, object> itemData, Guid webId, Guid parentId, string listDirName,
            ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, ISharePointItemDataProvider dataProvider,
            string displayPath, List<FieldColumn> fieldsColumns, string key, SharePointSiteWebTemplate siteWebTemplate,
            bool containedInHiddenList,
            int productVersion, int webUiVersion)
            : base(itemData, webId, parentId, listDirName, listFlags,
            listServerTemplate, dataProvider, displayPath, fieldsColumns,
            key, siteWebTemplate, containedInHiddenList, productVersion, webUiVersion)
        {
            if (!itemData.ContainsKey("tp_DocId"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_DocId\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_DocId is missing.");
            }
            // itemId is later read through .Value in LoadHasStreamAndId, LoadCopyInfo and
            // GetWebParts, so those calls rely on this assignment.
            this.itemId = (Guid)itemData["tp_DocId"];
            // Selects the 2010 set of default AllUserData column names for this instance.
            this.defaultAllUserDataColumns = SharePointStaticFunctions.DEFAULT_ALL_USER_DATA_COLUMNS_2010;
        }
        #endregion constructors

        /// <summary>
        /// Gets an entry ID for this instance.
        /// </summary>
        /// <returns>Returns an entry ID for this instance.</returns>
        public override IEntryId<IPowerControlsObject> GetEntryId()
        {
            // Builds the entry id from the same values this item was constructed with, except
            // fieldsColumns, which is not passed on.
            return new SharePointItemEntryId2010(this.itemData, this.webId, this.parentId, this.listDirName, this.listFlags, this.listServerTemplate, this.dataProvider,
                this.displayPath, this.key, this.siteWebTemplate, this.containedInHiddenList, this.productVersion, this.webUiVersion) as IEntryId<IPowerControlsObject>;
        }

        /// <summary>
        /// Gets the meta information.
        /// </summary>
        /// <value>The meta information.</value>
        public override string MetaInfo
        {
            get
            {
                // LoadCopyInfo caches allDocsCurrentRow, the single AllDocs row with
                // IsCurrentVersion = 1. MetaInfo is read from that row and converted to a string
                // with UTF-8.
                LoadCopyInfo();
                return DbConvert.To<string>(this.allDocsCurrentRow["MetaInfo"], System.Text.Encoding.UTF8);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this item can have an event receiver remote URL.
        /// </summary>
        /// <value><c>true</c> if the item can have an event receiver remote URL; otherwise, <c>false</c>.</value>
        public override bool CanHaveEventReceiverRemoteUrl
        {
            get
            {
                // For 2010 items this is false; the 2013 subclass returns true.
                return false;
            }
        }

        /// <summary>
        /// Gets the SharePoint version.
        /// </summary>
        /// <value>The SharePoint version.</value>
        public override SharePointVersion SharePointVersion
        {
            get
            {
                return SharePointVersion.v2010;
            }
        }

        /// <summary>
        /// Loads the source items revision data for this instance.
        /// </summary>
        public override void Load()
        {
            string METHOD_NAME = "SharePointItem::Load";
            Logger.MethodStart(METHOD_NAME);

            // Revision loading is refused once the item has been disposed.
            if (this.disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            // revisionData is built only once; later calls skip the queries and keep the cached
            // table.
            if (this.revisionData == null)
            {
                // Get the revision data for this item
                string columnsToSelect = this.GetAllUserDataColumnNamesString();
                // Ordinal rows exist when any field mapping has RowOrdinal > 0. That means one
                // logical revision is stored across several physical rows, which must be folded
                // back together below.
                List<FieldColumn> fieldsColumns = GetFieldsColumnMappings();
                bool hasOrdinalRows = ((fieldsColumns != null) && fieldsColumns.Exists(c => c.RowOrdinal > 0));
                // Revisions come from two provider queries over the same columns. GetRevisionCount
                // adds up the counts from the same two sources.
                DataTable aud = dataProvider.GetRevisions(columnsToSelect, siteId, listId, id, hasOrdinalRows);
                using (DataTable aud2 = dataProvider.GetRevisions2(columnsToSelect, siteId, listId, id, hasOrdinalRows))
                {
                    // A null second result leaves aud as it is. Otherwise Merge copies the second
                    // table's rows into aud before the using block disposes aud2.
                    if (aud2 != null)
                    {
                        // Merge the data
                        aud.Merge(aud2);
                    }
                }

                if (hasOrdinalRows)
                {
                    using (MultiOrdinalRowsDataMerger morder = new MultiOrdinalRowsDataMerger())
                    {
                        try
                        {
                            // processAllRevisions: true asks the merger to fold ordinal rows for
                            // every revision, not only the current one.
                            this.revisionData = morder.MergeItemsFromOrdinalRowsIntoSingleEntry(aud, fieldsColumns, processAllRevisions: true);
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and then rethrown unchanged, so revisionData
                            // stays null and the next Load call retries.
                            Logger.Write(string.Format("An exception occurred while composing data with ordinal rows: {0}",
                                ex.Message), TraceLevel.Error);
                            throw;
                        }
                    }
                }
                else
                {
                    // Without ordinal rows, the merged query result becomes the revision table
                    // directly.
                    this.revisionData = aud;
                }

                // tp_Author and tp_Editor hold numeric user ids, so resolved names go into
                // temporary underscore columns. The columns are swapped by renaming at the end of
                // Load.
                this.revisionData.Columns.Add("_tp_Author", typeof(string));
                this.revisionData.Columns.Add("_tp_Editor", typeof(string));
                this.revisionData.Columns.Add("tp_DirName", typeof(string));
                this.revisionData.Columns.Add("tp_LeafName", typeof(string));
                this.revisionData.Columns.Add("tp_ContentType", typeof(string));
                this.revisionData.Columns.Add("tp_UIVersionString", typeof(string));

                // A row position counter. When a row turns out to be the current revision, its
                // position is copied into the field of the same name.
                int currentRevisionIndex = 0;
                foreach (DataRow row in this.revisionData.Rows) // for each revision ...
                {
                    // Query the site data table to return the username by the ID of the user
                    int userid = DbConvert.To<int>(row["tp_Author"]);
                    SharePointUserInformation aUserInfo = default(SharePointUserInformation);
                    // When the user can't be found, _tp_Author stays DBNull for that revision.
                    if (dataProvider.TryGetUserInformation(siteId, userid, out aUserInfo))
                    {
                        row["_tp_Author"] = aUserInfo.Title;
                    }

                    // Query also the username by the ID of the user who has made the current revision
                    userid = DbConvert.To<int>(row["tp_Editor"]);
                    SharePointUserInformation eUserInfo = default(SharePointUserInformation);
                    // The editor is resolved the same way, with a separate out variable; a failed
                    // lookup leaves _tp_Editor as DBNull.
                    if (dataProvider.TryGetUserInformation(this.SiteId, userid, out eUserInfo))
                    {
                        row["_tp_Editor"] = eUserInfo.Title;
                    }

                    // Get the item file and directory names
                    Guid revDocId = DbConvert.To<Guid>(row["tp_DocId"]);
                    // The directory and leaf names come from AllDocs, keyed by the revision's own
                    // doc id and parent id. If the reader returns no row, tp_DirName and
                    // tp_LeafName stay DBNull.
                    Guid revParentId = DbConvert.To<Guid>(row["tp_ParentId"]);
                    using (IDataReader reader = dataProvider.GetAllDocsForItem(this.SiteId, revParentId, revDocId))
                    {
                        if (reader.Read())
                        {
                            string dirName = DbConvert.To<string>(reader["DirName"]);
                            string leafName = DbConvert.To<string>(reader["LeafName"]);
                            row["tp_DirName"] = dirName;
                            row["tp_LeafName"] = leafName;
                        }
                    }

                    // Get the content type
                    byte[] contentTypeId = DbConvert.To<byte[]>(row["tp_ContentTypeId"]);
                    // A missing content type id is stored as an empty string. A known id goes
                    // through GetContentTypeName, which can itself return null.
                    if (contentTypeId != null)
                    {
                        row["tp_ContentType"] = GetContentTypeName(contentTypeId);
                    }
                    else
                    {
                        row["tp_ContentType"] = string.Empty;
                    }

                    // Compute the UI version string
                    row["tp_UIVersionString"] = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.AllUserData.Compute_tp_UIVersionString(row);

                    // Check whether it has an attachment
                    bool hasAttachment = DbConvert.To<bool>(row["tp_HasAttachment"]);
                    // The stored attachment flag is checked against the actual attachment list. A
                    // true flag with zero attachments is rewritten to false, and a false flag is
                    // never checked.
                    if (hasAttachment)
                    {
                        hasAttachment = (GetAttachments().Count > 0);
                        row["tp_HasAttachment"] = hasAttachment;
                    }

                    bool isCurrent = DbConvert.To<bool>(row["tp_isCurrent"]);
                    bool isCurrentVersion = DbConvert.To<bool>(row["tp_IsCurrentVersion"]);
                    // Only a row flagged as both tp_isCurrent and tp_IsCurrentVersion marks the
                    // current revision. If several rows match, the last one wins. If none match,
                    // the field keeps its earlier value.
                    if ((isCurrent && isCurrentVersion))
                    {
                        this.currentRevisionIndex = currentRevisionIndex;
                    }

                    currentRevisionIndex++;
                }

                // Now, rename some columns which will become the values we require later
                this.revisionData.Columns["tp_Author"].ColumnName = "AuthorId";
                // The order matters. tp_Author must first be renamed to AuthorId, or renaming
                // _tp_Author to tp_Author would clash with an existing column name and throw
                // DuplicateNameException. The same holds for the editor pair.
                this.revisionData.Columns["_tp_Author"].ColumnName = "tp_Author";
                this.revisionData.Columns["tp_Editor"].ColumnName = "EditorId";
                this.revisionData.Columns["_tp_Editor"].ColumnName = "tp_Editor";
            }

            Logger.MethodEnd(METHOD_NAME);
        }

        /// <summary>
        /// Gets a reader for this item's attachment.
        /// </summary>
        /// <param name="name">Attachment name.</param>
        /// <param name="outputFilename">Output filename.</param>
        /// <param name="openedOkay">out boolean indicating whether the attachment was opened for reading.</param>
        /// <param name="wroteToFile">out boolean indicating whether the attachment was written to output file.</param>
        /// <returns>Returns an attachment reader for this item's attachment.</returns>
        public override IAttachmentReader GetAttachmentReader(string name, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            string METHOD_NAME = "SharePointItem2010.GetAttachmentReader";
            Logger.MethodStart(METHOD_NAME, name);

            // Index 0 and attachCount are passed to the base validation, which returns the
            // attachment matching name.
            int attachCount = 0;
            SharePointAttachment attachment = ValidateArgsAndGetAttachment(name, 0, ref attachCount);
            wroteToFile = false;
            // The 2010 attachment reader opens the content itself and reports through openedOkay
            // and wroteToFile whether it opened and whether it wrote outputFilename.
            IAttachmentReader attachmentReader = new SharePointAttachmentReader2010(attachment, dataProvider, outputFilename, out openedOkay, out wroteToFile);
            // On a failed open the caller gets null instead of a reader. wroteToFile keeps
            // whatever the reader's constructor set.
            if (openedOkay == false)
            {
                Logger.Write(METHOD_NAME + " : failed to open the attachment for reading.");
                attachmentReader = null;
            }

            Logger.MethodEnd(METHOD_NAME);
            return attachmentReader;
        }

        /// <summary>
        /// Gets a document stream reader.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="isCurrentVersion">The is current version.</param>
        /// <param name="level">The level.</param>
        /// <param name="outputFilename">The output filename.</param>
        /// <param name="openedOkay">if set to <c>true</c> [opened okay].</param>
        /// <param name="wroteToFile">if set to <c>true</c> [wrote to file].</param>
        /// <returns></returns>
        public override ISharePointDataReader GetDocStreamReader(int? version, bool isCurrentVersion, byte level,
            string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            string METHOD_NAME = "SharePointItem2010.GetDocStreamReader";
            Logger.MethodStart(METHOD_NAME);

            wroteToFile = false;
            // The 2010 stream reader receives the item's stream flag, UI version, site, parent and
            // item ids. The version and isCurrentVersion arguments pick which copy of the document
            // it opens.
            var docStreamReader = new SharePointDocStreamReader2010(this.HasStream, this.UIVersion, isCurrentVersion, version,
                this.SiteId, this.ParentId, this.ItemId, level, dataProvider, outputFilename, out openedOkay, out wroteToFile);
            // When the stream could not be opened, the method returns null; openedOkay tells the
            // caller why.
            if (openedOkay == false)
            {
                Logger.Write(METHOD_NAME + ": failed to open the doc stream for reading.");
                docStreamReader = null;
            }

            Logger.MethodEnd(METHOD_NAME);
            return docStreamReader;
        }

        /// <summary>
        /// Gets the revision count.
        /// </summary>
        /// <returns>Returns the revision count.</returns>
        public override int GetRevisionCount()
        {
            string METHOD_NAME = "SharePointItem2010.GetRevisionCount";
            Logger.MethodStart(METHOD_NAME);

            // Counting is refused once the item has been disposed.
            if (this.disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem2010");
            }

            // The total is the sum of the two sources Load merges. For example, 3 rows from the
            // first query and 2 from the second give 5.
            int docCount = dataProvider.GetRevisionCount(this.siteId, this.listId, this.id);
            var onRowsCount = dataProvider.GetRevisionCount2(this.siteId, this.listId, this.id);
            docCount += onRowsCount;
            Logger.Write($"{METHOD_NAME} - Total revisions: {docCount}", TraceLevel.Verbose);

            Logger.MethodEnd(METHOD_NAME);
            return docCount;
        }

        #region AllUserData
        /// <summary>
        /// Gets the junctions for the given field for all item versions.
        /// </summary>
        /// <param name="fieldId">The field id.</param>
        /// <returns>
        /// Returns a DataTable containing the junctions for the given field for all item versions.
        /// </returns>
        public override DataTable GetAllUserDataJunctions(Guid fieldId)
        {
            // The dataProvider must implement ISharePointCopyDataProvider, since the as cast
            // yields null otherwise and the call throws NullReferenceException. This overload uses
            // the item's own uiVersion.
            return (this.dataProvider as ISharePointCopyDataProvider).GetAllUserDataJunctions(this.siteId, this.isCurrentVersion, this.uiVersion,
                this.ItemId, this.parentId, fieldId);
        }

        /// <summary>
        /// Gets the junctions for the given field for the given item version.
        /// </summary>
        /// <param name="fieldId">The field id.</param>
        /// <param name="uiVersion">The UI version.</param>
        /// <returns>
        /// Returns a DataTable containing the junctions for the given field for the given item version.
        /// </returns>
        public override DataTable GetAllUserDataJunctions(Guid fieldId, int uiVersion)
        {
            // Same query as the other overload, but with the caller's UI version; the item's own
            // isCurrentVersion flag is still passed.
            return (this.dataProvider as ISharePointCopyDataProvider).GetAllUserDataJunctions(this.siteId, this.isCurrentVersion, uiVersion,
                this.ItemId, this.parentId, fieldId);
        }
        #endregion AllUserData

        #region protected functions
        /// <summary>
        /// Creates a SharePoint item instance.
        /// </summary>
        /// <param name="itemData">Item data.</param>
        /// <param name="webId">Web ID.</param>
        /// <param name="parentId">Parent ID.</param>
        /// <param name="listDirName">List directory name.</param>
        /// <param name="listFlags">List flags.</param>
        /// <param name="listServerTemplate">List server template.</param>
        /// <param name="dataProvider">Data provider.</param>
        /// <param name="displayPath">Display path.</param>
        /// <param name="fieldsColumns">Fields columns.</param>
        /// <param name="key">Key.</param>
        /// <param name="siteWebTemplate">Site web template.</param>
        /// <param name="containedInHiddenList">bool indicating whether the item is contained in a hidden list.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="webUiVersion">Web UI version.</param>
        /// <returns>Returns a SharePoint item instance.</returns>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData, Guid webId, Guid parentId,
            string listDirName, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns,
            string key, SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList,
            int productVersion, int webUiVersion)
        {
            // Overrides the base factory so that items created through it are SharePointItem2010
            // instances with the same argument set.
            SharePointItem item = new SharePointItem2010(itemData, webId, parentId, listDirName, listFlags,
                listServerTemplate, dataProvider, displayPath, fieldsColumns, key, siteWebTemplate, containedInHiddenList,
                productVersion, webUiVersion);
            return item;
        }

        /// <summary>
        /// Loads the doc's has stream flag and id.
        /// </summary>
        protected override void LoadHasStreamAndId()
        {
            // The flag defaults to false and stays false when AllDocs has no row for this item.
            this.hasStream = false;

            // First go to AllDocs table to find out whether this item has a stream
            using (IDataReader reader = dataProvider.GetAllDocsForItem(this.siteId, this.parentId, this.itemId.Value))
            {
                if (reader.Read())
                {
                    // Compute_HasStream yields an int; any positive value counts as having a
                    // stream.
                    int hasStreamTemp = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.AllDocs.Compute_HasStream(reader);
                    this.hasStream = (hasStreamTemp > 0);
                }
            }
        }

        /// <summary>
        /// Gets the webparts for the item.
        /// </summary>
        /// <param name="uiVersion">The UI version.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        internal override DataRow[] GetWebParts(int uiVersion, byte level)
        {
            string METHOD_NAME = "SharePointItem2010.GetWebParts";
            Logger.MethodStart(METHOD_NAME);

            try
            {
                DataRow[] webpartRows = null;

                // Makes sure copyData exists, because the web part tables are cached in it.
                LoadCopyInfo();

                ISharePointCopyDataProvider iSharePointCopyDataProvider = dataProvider as ISharePointCopyDataProvider;
                DataTable webpartsTableCurrent = null;
                DataTable webpartsTableNonCurrent = null;
                // The current web part table is fetched at most once per item and cached under
                // WebPartsCurrent. A null result is not cached, so the query repeats on the next
                // call.
                if (!copyData.ContainsKey("WebPartsCurrent"))
                {
                    webpartsTableCurrent = iSharePointCopyDataProvider.GetWebPartsForItem(this.siteId, true, this.itemId.Value);
                    if (webpartsTableCurrent != null)
                    {
                        copyData.Add("WebPartsCurrent", webpartsTableCurrent);
                    }
                }
                else
                {
                    webpartsTableCurrent = copyData["WebPartsCurrent"];
                }

                // The non-current table is cached the same way under WebPartsNonCurrent; the false
                // argument selects non-current rows.
                if (!copyData.ContainsKey("WebPartsNonCurrent"))
                {
                    webpartsTableNonCurrent = iSharePointCopyDataProvider.GetWebPartsForItem(this.siteId, false, this.itemId.Value);
                    if (webpartsTableNonCurrent != null)
                    {
                        copyData.Add("WebPartsNonCurrent", webpartsTableNonCurrent);
                    }
                }
                else
                {
                    webpartsTableNonCurrent = copyData["WebPartsNonCurrent"];
                }

                // Filter web parts by current version and version
                if (uiVersion == this.uiVersion && (isCurrentVersion == true))
                {
                    if (webpartsTableCurrent != null && (webpartsTableCurrent.Rows.Count > 0))
                    {
                        webpartRows = webpartsTableCurrent.Select();
                    }
                }
                else
                {
                    if (webpartsTableNonCurrent != null && (webpartsTableNonCurrent.Rows.Count > 0))
                    {
                        // Non-current rows are filtered by page version. A request for uiVersion
                        // 512 selects rows where tp_PageVersion=512, and no match gives an empty
                        // array.
                        webpartRows = webpartsTableNonCurrent.Select($"{"tp_PageVersion"}={uiVersion}");
                    }
                }

                // The result is null when the chosen table is missing or empty, and an empty array
                // when the filter matches nothing.
                return webpartRows;
            }
            finally
            {
                // The method end is logged even when a provider call throws.
                Logger.MethodEnd(METHOD_NAME);
            }
        }
        #endregion protected functions

        #region private functions
        /// <summary>
        /// Gets copy info for the current item.
        /// </summary>
        protected override void LoadCopyInfo()
        {
            string METHOD_NAME = "SharePointItem2010.LoadCopyInfo";
            Logger.MethodStart(METHOD_NAME);

            try
            {
                // Loading copy data is refused once the item has been disposed.
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                // copyData is built once. A non-null dictionary means a complete earlier load,
                // because a failed load resets it to null in the catch block.
                if (copyData == null)
                {
                    var iSharePointCopyDataProvider = dataProvider as ISharePointCopyDataProvider;
                    // Without the copy interface nothing is loaded and copyData stays null.
                    // MetaInfo, GetWebParts and the field lookups index copyData directly.
                    if (iSharePointCopyDataProvider != null)
                    {
                        this.copyData = new Dictionary<string, DataTable>();

                        // AllDocs is required; a null table is reported through LogAndThrow.
                        DataTable allDocs = iSharePointCopyDataProvider.GetAllDocsForItem(this.siteId, this.parentId, this.itemId.Value);
                        if (allDocs == null)
                        {
                            SharePointStaticFunctions.LogAndThrow(METHOD_NAME, $"Couldn't get the AllDocs data for item {this.itemId.Value}");
                        }

                        // Adds two computed columns. HasStream holds the result of
                        // Compute_HasStream for each row, and UIVersionString holds that row's
                        // version string.
                        allDocs.Columns.Add("HasStream", typeof(int));
                        // Column which holds the combination of Major/Minor version as one value
                        allDocs.Columns.Add("UIVersionString", typeof(string));
                        foreach (DataRow row in allDocs.Rows)
                        {
                            // Compute the value for the HasStream column
                            row["HasStream"] = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.AllDocs.Compute_HasStream(row);

                            // Compute the UI Version string
                            row["UIVersionString"] = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.AllDocs.Compute_UIVersionString(row);
                        }

                        // AllDocs is cached only when it has rows. An empty table is disposed and
                        // reported, so the later lookups never see an empty AllDocs entry.
                        if (allDocs.Rows.Count > 0)
                        {
                            this.copyData.Add("AllDocs", allDocs);

                            // Plus return and save the curent row
                            DataRow[] rows = allDocs.Select($"{"IsCurrentVersion"} = 1");
                            if ((rows != null) && (rows.Length == 1))
                            {
                                this.allDocsCurrentRow = rows[0];
                            }
                        }
                        else
                        {
                            ((IDisposable) allDocs).Dispose();
                            SharePointStaticFunctions.LogAndThrow(METHOD_NAME, $"Couldn't get the AllDocs data for item {this.itemId.Value}");
                        }

                        // AllDocVersions is optional. When the result is null or empty no key is
                        // added, which is why GetAllDocVersionsField checks ContainsKey first.
                        DataTable allDocVersions = iSharePointCopyDataProvider.GetAllDocVersions(this.siteId, this.itemId.Value);
                        if (allDocVersions != null)
                        {
                            if (allDocVersions.Rows.Count > 0)
                            {
                                this.copyData.Add("AllDocVersions", allDocVersions);
                            }
                            else
                            {
                                ((IDisposable) allDocVersions).Dispose();
                            }
                        }

                        // Now get the AllUserData values
                        string columnsToSelect = GetAllUserDataColumnNamesString();
                        using (var aud = iSharePointCopyDataProvider.GetAllUserDataForItem(columnsToSelect, this.siteId, this.listId, this.id))
                        {
                            if (aud != null)
                            {
                                // The second AllUserData query runs only when the first returned a
                                // table, and its rows are merged into the first.
                                using (var aud2 = iSharePointCopyDataProvider.GetAllUserDataForItem2(columnsToSelect, this.siteId, this.ListId, this.id))
                                {
                                    if (aud2 != null)
                                    {
                                        // Merge the data
                                        aud.Merge(aud2);
                                    }
                                }
                            }

                            // A missing AllUserData table is reported through LogAndThrow before
                            // its rows are read.
                            if (aud == null)
                            {
                                SharePointStaticFunctions.LogAndThrow(METHOD_NAME, $"Couldn't get the AllUserData data for item {this.itemId.Value}");
                            }

                            if (aud.Rows.Count > 0)
                            {
                                // Keeps versions up to the item's own, newest first, so row 0 is
                                // the item's version or the nearest older one. With uiVersion 1024
                                // and rows 512, 1024 and 1536, the result is 1024 then 512.
                                string filterBy = $"{"tp_UIVersion"} <= {this.uiVersion}";
                                string sortBy = $"{"tp_UIVersion"} DESC";
                                var sorted_aud = SharePointStaticFunctions.SelectDataTable(aud, filterBy, sortBy);
                                sorted_aud.Columns.Add("tp_UIVersionString", typeof(string));
                                foreach (DataRow row in sorted_aud.Rows)
                                {
                                    row["tp_UIVersionString"] = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.AllUserData.Compute_tp_UIVersionString(row);
                                }

                                // The filtered and sorted table is cached, not aud, which the
                                // using block disposes. If the filter leaves no rows,
                                // allUserDataCurrentRow is not set.
                                this.copyData.Add("AllUserData", sorted_aud);
                                if (sorted_aud.Rows.Count > 0)
                                {
                                    this.allUserDataCurrentRow = sorted_aud.Rows[0];

                                    // Check for an attachment folder
                                    bool? hasattachment = DbConvert.ToNullable<bool>(this.allUserDataCurrentRow["tp_HasAttachment"]);
                                    if ((hasattachment.HasValue) && hasattachment.Value)
                                    {
                                        // The attachment folder path is the list directory, then
                                        // the attachments folder constant, then the item id.
                                        string attachDirName = $"{listDirName}/{Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.SharePointConstants.ATTACHMENTS_FOLDER_NAME}/{this.id}";
                                        DataTable dt = iSharePointCopyDataProvider.GetAllDocsForItemAttachment(this.siteId, attachDirName);
                                        if (dt != null)
                                        {
                                            this.copyData.Add("Attachments", dt);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SharePointStaticFunctions.LogAndThrow(METHOD_NAME, $"Couldn't get the AllUserData data for item {this.itemId.Value}");
                            }
                        }

                        // DocComments is loaded only when SharePointVersion reports 2019 or
                        // Subscription Edition. The v2010 and v2013 values returned by the classes
                        // in these files skip this step.
                        if (SharePointVersion == SharePointVersion.v2019 || SharePointVersion == SharePointVersion.vSubscriptionEdition)
                        {
                            // Load the DocComments table if it is available
                            var dt = iSharePointCopyDataProvider.GetDocCommentsForItem(this.siteId, this.ItemId);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                this.copyData.Add("DocComments", dt);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure drops the partly filled dictionary, so the next call rebuilds
                // everything from the provider; the exception is rethrown.
                Logger.Fail($"{METHOD_NAME} - Failed to get the source data: {ex}");
                this.copyData = null;
                throw;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME);
            }
        }

        /// <summary>
        /// Gets field value from the All Doc Version table.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="uiVersion">UI version.</param>
        /// <param name="fieldValue">Field value.</param>
        /// <returns>bool indicating whether field value was found.</returns>
        protected override bool GetAllDocVersionsField(string columnName, int uiVersion, out object fieldValue)
        {
            // The lookup needs a cached AllDocVersions table that has the column and exactly one
            // row for the version. For example, uiVersion 512 builds the filter "UIVersion = 512",
            // and two matching rows return false.
            fieldValue = null;
            if (copyData.ContainsKey("AllDocVersions") && (copyData["AllDocVersions"].Columns.Contains(columnName)) == true)
            {
                string filter = $"{"UIVersion"} = {uiVersion}";
                DataRow[] rows = copyData["AllDocVersions"].Select(filter);
                if ((rows != null) && (rows.Count() == 1))
                {
                    // MetaInfo is converted to a string with UTF-8, as the MetaInfo property does;
                    // other columns return the raw cell value.
                    if (columnName == "MetaInfo")
                    {
                        fieldValue = DbConvert.To<string>(rows[0][columnName], System.Text.Encoding.UTF8);
                    }
                    else
                    {
                        fieldValue = rows[0][columnName];
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets field value from the AllDocs table.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="uiVersion">UI version.</param>
        /// <param name="fieldValue">Field value.</param>
        /// <returns>bool indicating whether field value was found.</returns>
        protected override bool GetAllDocsField(string columnName, int uiVersion, out object fieldValue)
        {
            // Unlike the AllDocVersions lookup, this one indexes the AllDocs entry without
            // ContainsKey. It relies on LoadCopyInfo having cached a non-empty AllDocs table.
            fieldValue = null;
            if ((copyData["AllDocs"].Columns.Contains(columnName)) == true)
            {
                string filter = $"{"UIVersion"} = {uiVersion}";
                DataRow[] rows = copyData["AllDocs"].Select(filter);
                // A missing column, no row for the version, or several rows for it all return
                // false with fieldValue null.
                if ((rows != null) && (rows.Count() == 1))
                {
                    if (columnName == "MetaInfo")
                    {
                        fieldValue = DbConvert.To<string>(rows[0][columnName], System.Text.Encoding.UTF8);
                    }
                    else
                    {
                        fieldValue = rows[0][columnName];
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves a display name for a content type id. It returns null when the provider lacks
        /// the site interface or GetAllContentTypes fails.
        /// </summary>
        private string GetContentTypeName(byte[] contentTypeId)
        {
            string contentTypeName = null;

            ISharePointSiteDataProvider iSharePointSiteDataProvider = dataProvider as ISharePointSiteDataProvider;

            if (iSharePointSiteDataProvider != null)
            {
                Dictionary<byte[], string> AllContentTypes = null;
                if (iSharePointSiteDataProvider.GetAllContentTypes(this.siteId, out AllContentTypes))
                {
                    // The id is split into list, content type and base parts; empty parts are
                    // skipped by the GetLength checks.
                    var typeIds = SharePointStaticFunctions.GetContentTypeIdInfo(contentTypeId);
                    // The most specific match wins. The list-level id is tried first, then the
                    // content type id, then the base id.
                    if ((typeIds.ListContentTypeId.GetLength(0) > 0) && (AllContentTypes.ContainsKey(typeIds.ListContentTypeId)))
                    {
                        contentTypeName = AllContentTypes[typeIds.ListContentTypeId];
                    }
                    else if ((typeIds.ContentTypeId.GetLength(0) > 0) && (AllContentTypes.ContainsKey(typeIds.ContentTypeId)))
                    {
                        contentTypeName = AllContentTypes[typeIds.ContentTypeId];
                    }
                    else if ((typeIds.BaseContentTypeId.GetLength(0) > 0) && (AllContentTypes.ContainsKey(typeIds.BaseContentTypeId)))
                    {
                        contentTypeName = AllContentTypes[typeIds.BaseContentTypeId];
                    }
                    else
                    {
                        // When none of the three ids is known, the list's tp_Title is used as the
                        // name, and the result stays null if the list row is missing.
                        using (IDataReader reader = iSharePointSiteDataProvider.GetListById(this.siteId, this.listId))
                        {
                            if (reader.Read())
                            {
                                contentTypeName = reader["tp_Title"].ToString();
                            }
                        }
                    }
                }
            }

            return contentTypeName;
        }
        #endregion functions
    }
}
