/*
 * Loads and serves one SharePoint 2007 list item's data: its revision history, readers for
 * attachments and the document stream, its web parts, and copy data drawn from the AllDocs,
 * AllDocVersions and AllUserData tables. All data comes through the injected data provider.
 * Methods that need copy data call LoadCopyInfo first, which fills the copyData dictionary and the
 * current AllDocs and AllUserData rows once and then reuses them. Load caches revisionData in the
 * same way and replaces author and editor IDs with user titles. Load, GetRevisionCount and
 * LoadCopyInfo throw ObjectDisposedException once the item is disposed.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using Valnenix.Data;
    using Valnenix.Data.SharePoint;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
    using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

    class SharePointItem2007 : SharePointItem
    {
        /// <summary>
        /// All arguments go to the base constructor unchanged, except that productVersion is passed
        /// twice: once as the product version and once as the web UI version.
        /// </summary>
        public SharePointItem2007(Dictionary<string, object> itemData, Guid webId, Guid parentId, string listDirName, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns, string key, SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList, int productVersion)
            : base(itemData, webId, parentId, listDirName, listFlags, listServerTemplate, dataProvider, displayPath, fieldsColumns, key, siteWebTemplate, containedInHiddenList, productVersion, productVersion)
        {
            // This runs after the base constructor has finished, so any code in the base
            // constructor that reads defaultAllUserDataColumns still sees the value it had before
            // this line.
            this.defaultAllUserDataColumns = SharePointStaticFunctions.DEFAULT_ALL_USER_DATA_COLUMNS_2007;
        }

        public override IEntryId<IPowerControlsObject> GetEntryId()
        {
            const string ClassMethod = "SharePointItem2007.GetEntryId";
            Logger.MethodStart(ClassMethod);

            Logger.MethodEnd(ClassMethod);
            // The entry id is built from the item's current field values, including webUiVersion,
            // so it carries enough to rebuild an equivalent 2007 item.
            return new SharePointItemEntryId2007(this.itemData, this.webId, this.parentId, this.listDirName, this.listFlags, this.listServerTemplate, this.dataProvider,
                                         this.displayPath, this.key, this.siteWebTemplate, this.containedInHiddenList, this.productVersion, this.webUiVersion);
        }

        public override void Load()
        {
            const string ClassMethod = "SharePointItem2007.Load";
            Logger.MethodStart(ClassMethod);

            if (this.disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            // Revision data is loaded only once and then cached. If loading throws, revisionData
            // stays null, so the next call to Load tries again from the start.
            if (this.revisionData == null)
            {
                string userDataColumnNamesString = this.GetAllUserDataColumnNamesString();
                List<FieldColumn> fieldsColumnMappings = this.GetFieldsColumnMappings();
                // A null mapping list counts as having no ordinal rows. If any mapping has
                // RowOrdinal above zero, the provider is told to return the extra rows, and they
                // are merged below.
                bool hasOrdinalRows = fieldsColumnMappings != null && fieldsColumnMappings.Exists(c => c.RowOrdinal > 0);
                DataTable sourceTable = this.dataProvider.GetRevisions(userDataColumnNamesString, this.siteId, this.listId, this.id, hasOrdinalRows);
                if (hasOrdinalRows)
                {
                    // The using block disposes the merger even when the merge fails and the
                    // exception is rethrown after logging.
                    using (MultiOrdinalRowsDataMerger merger = new MultiOrdinalRowsDataMerger())
                    {
                        try
                        {
                            this.revisionData = merger.MergeItemsFromOrdinalRowsIntoSingleEntry(sourceTable, fieldsColumnMappings, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(string.Format("An exception occurred while composing data with ordinal rows: {0}", ex.Message), TraceLevel.Error);
                            throw;
                        }
                    }
                }
                else
                {
                    this.revisionData = sourceTable;
                }
                // Temporary string columns are added because the original author and editor
                // columns hold integer user IDs. A DataColumn's type cannot be changed once the
                // table has data, so the names go into new columns and the old columns are swapped
                // out after the loop.
                this.revisionData.Columns.Add("_tp_Author", typeof(string));
                this.revisionData.Columns.Add("_tp_Editor", typeof(string));
                this.revisionData.Columns.Add(AllDocData.Column.tp_UIVersionString, typeof(string));
                int rowNumber = 0;
                foreach (DataRow row in this.revisionData.Rows)
                {
                    // If the provider does not know a user ID, the temporary column for that row
                    // stays DBNull. After the swap, that row's author or editor becomes DBNull
                    // rather than keeping the ID.
                    int userId = DbConvert.To<int>(row[AllDocData.Column.tp_Author]);
                    SharePointUserInformation user;
                    if (this.dataProvider.TryGetUserInformation(this.siteId, userId, out user))
                    {
                        row["_tp_Author"] = user.Title;
                    }
                    userId = DbConvert.To<int>(row[AllDocData.Column.tp_Editor]);
                    // The editor lookup uses the SiteId property, while the author lookup uses the
                    // siteId field.
                    if (this.dataProvider.TryGetUserInformation(this.SiteId, userId, out user))
                    {
                        row["_tp_Editor"] = user.Title;
                    }

                    row[AllDocData.Column.tp_UIVersionString] = AllUserData.Compute_tp_UIVersionString(row);
                    bool hasAttachment = DbConvert.To<bool>(row[AllDocData.Column.tp_HasAttachment]);
                    if (hasAttachment)
                    {
                        // A stored attachment flag is checked against the attachments that
                        // actually exist, and the row is corrected if there are none. The check
                        // runs only for rows whose flag is already true, so a false flag is never
                        // set to true.
                        hasAttachment = this.GetAttachments().Count > 0;
                        row[AllDocData.Column.tp_HasAttachment] = hasAttachment;
                    }
                    bool tp_isCurrent = DbConvert.To<bool>(row[AllDocData.Column.tp_isCurrent]);
                    bool tp_IsCurrentVersion = DbConvert.To<bool>(row[AllDocData.Column.tp_IsCurrentVersion]);
                    // When several rows are marked both current and current version, the last one
                    // wins. For example, if rows 1 and 3 both qualify, currentRevisionIndex ends
                    // at 3. If no row qualifies, the index is left unchanged.
                    if (tp_isCurrent && tp_IsCurrentVersion)
                    {
                        this.currentRevisionIndex = rowNumber;
                    }
                    rowNumber++;
                }
                // The integer columns are removed before the temporary columns are renamed, so the
                // renamed columns do not clash with an existing name. Callers then read the author
                // and editor titles under the usual column names.
                this.revisionData.Columns.Remove(AllDocData.Column.tp_Author);
                this.revisionData.Columns["_tp_Author"].ColumnName = AllDocData.Column.tp_Author;
                this.revisionData.Columns.Remove(AllDocData.Column.tp_Editor);
                this.revisionData.Columns["_tp_Editor"].ColumnName = AllDocData.Column.tp_Editor;
            }
            Logger.MethodEnd(ClassMethod);
        }

        public override IAttachmentReader GetAttachmentReader(string name, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            const string ClassMethod = "SharePointItem2007.GetAttachmentReader";
            Logger.MethodStart(ClassMethod, new string[] { name });

            wroteToFile = false;
            int fileSize = 0;
            // The attachment is looked up and checked with index 0 before the reader is built. The
            // reader reports through openedOkay whether it could open the data.
            IAttachmentReader fileReader = new SharePointAttachmentReader2007(this.ValidateArgsAndGetAttachment(name, 0, ref fileSize), this.dataProvider, out openedOkay);
            // When the reader could not open, the method returns null, so callers must check both
            // openedOkay and the returned value. wroteToFile is always false here.
            if (!openedOkay)
            {
                Logger.Write(ClassMethod + " : failed to open the attachment for reading.");
                fileReader = null;
            }
            Logger.MethodEnd(ClassMethod);
            return fileReader;
        }

        public override ISharePointDataReader GetDocStreamReader(int? version, bool isCurrentVersion, byte level, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            const string ClassMethod = "SharePointItem2007.GetDocStreamReader";
            Logger.MethodStart(ClassMethod);

            wroteToFile = false;
            // The reader gets the item's stream flag, UI version, site, parent and item id, plus
            // the version and level the caller asked for. A null version is passed through as it
            // is.
            ISharePointDataReader fileReader = new SharePointDocStreamReader2007(this.HasStream, this.UIVersion, isCurrentVersion, version, this.SiteId, this.ParentId, this.ItemId, level,
                                                                                 this.dataProvider, out openedOkay);
            if (!openedOkay)
            {
                Logger.Write(ClassMethod + ": failed to open the doc stream for reading.");
                fileReader = null;
            }
            Logger.MethodEnd(ClassMethod);
            return fileReader;
        }

        public override int GetRevisionCount()
        {
            const string ClassMethod = "SharePointItem2007.GetRevisionCount";
            Logger.MethodStart(ClassMethod);

            if (this.disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem2007");
            }

            // The count is requested from the provider on every call and never cached. It can
            // therefore differ from the number of rows that Load cached in revisionData.
            int revisionCount = this.dataProvider.GetRevisionCount(this.siteId, this.listId, this.id);
            Logger.Write(string.Format("{0} - Total revisions: {1}", ClassMethod, revisionCount), TraceLevel.Verbose);
            Logger.MethodEnd(ClassMethod);
            return revisionCount;
        }

        public override DataTable GetAllUserDataJunctions(Guid fieldId)
        {
            // The provider must implement ISharePointCopyDataProvider for this call to work. This
            // overload uses the item's own UI version; the next overload takes a UI version from
            // the caller.
            return (this.dataProvider as ISharePointCopyDataProvider).GetAllUserDataJunctions(this.siteId, this.isCurrentVersion, this.uiVersion, this.dirName, this.leafName, fieldId);
        }

        public override DataTable GetAllUserDataJunctions(Guid fieldId, int uiVersion)
        {
            return (this.dataProvider as ISharePointCopyDataProvider).GetAllUserDataJunctions(this.siteId, this.isCurrentVersion, uiVersion, this.dirName, this.leafName, fieldId);
        }

        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData, Guid webId, Guid parentId, string listDirName, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, ISharePointItemDataProvider dataProvider,
                                                                       string displayPath, List<FieldColumn> fieldsColumns, string key, SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList, int productVersion, int webUiVersion)
        {
            const string ClassMethod = "SharePointItem2007.CreateSharePointItemInstance";
            Logger.MethodStart(ClassMethod);

            // A new 2007 item is built from the given arguments. Its constructor supplies
            // productVersion as its web UI version.
            SharePointItem item = new SharePointItem2007(itemData, webId, parentId, listDirName, listFlags, listServerTemplate, dataProvider, displayPath, fieldsColumns, key, siteWebTemplate, containedInHiddenList, productVersion);

            Logger.MethodEnd(ClassMethod);
            return item;
        }
 
        protected override void LoadHasStreamAndId()
        {
            // The defaults are set first. If the provider returns no row, the item has no stream
            // and an itemId of Guid.Empty. Because itemId then has a value, LoadCopyInfo will not
            // call this method again.
            this.hasStream = false;
            this.itemId = Guid.Empty;
            using (IDataReader reader = this.dataProvider.GetAllDocsForItem(this.siteId, this.dirName, this.leafName))
            {
                // Only the first row the reader returns is used, and any further rows are ignored.
                if (reader.Read())
                {
                    int HasStream = AllDocs.Compute_HasStream(reader);
                    this.hasStream = HasStream > 0;
                    this.itemId = DbConvert.To<Guid>(reader[AllDocData.Column.Id]);
                }
            }
        }

        internal override DataRow[] GetWebParts(int uiVersion, byte level)
        {
            const string ClassMethod = "SharePointItem2007.GetWebParts";
            Logger.MethodStart(ClassMethod);

            try
            {
                // Web parts are returned only for this item's own UI version and level. Any other
                // combination gives null without touching the provider.
                if (uiVersion != this.uiVersion || level != this.level)
                {
                    return null;
                }

                DataRow[] webParts = null;
                List<DataRow> partsList = new List<DataRow>();
                // Get the items copy info, if not already read
                this.LoadCopyInfo();

                ISharePointCopyDataProvider copyDataProvider = this.dataProvider as ISharePointCopyDataProvider;
                DataTable wpItems = null;

                // Get the webpart items, cached in the copy data
                if (!this.copyData.ContainsKey("WebParts"))
                {
                    wpItems = copyDataProvider.GetWebPartsForItem(this.siteId, this.itemId.Value);
                    if (wpItems != null)
                    {
                        this.copyData.Add("WebParts", wpItems);
                    }
                }
                else
                {
                    wpItems = this.copyData["WebParts"];
                }

                if (wpItems != null)
                {
                    // When the item's UI version is 512 or higher, level 1 rows are added first.
                    // The personalized or shared rows below are added after them.
                    if (this.uiVersion >= 512)
                    {
                        // Show all web parts, only level 1 web parts
                        string filter = string.Format("{0}={1}", WpPersonalizationData.Column.tp_Level, 1);
                        DataRow[] items = wpItems.Select(filter);
                        if ((items != null) && (items.Length > 0))
                        {
                            partsList.AddRange(items);
                        }
                    }
          
                    // Show personalized web parts first
                    string query = string.Format("{0}={1}", WpPersonalizationData.Column.tp_Level, 255);
                    DataRow[] items1 = wpItems.Select(query);
                    // Level 2 rows are used only when no level 255 row exists, so the result never
                    // mixes those two levels.
                    if ((items1 != null) && (items1.Length > 0))
                    {
                        partsList.AddRange(items1);
                    }
                    else
                    {
                        // show shared web parts 
                        query = string.Format("{0}={1}", WpPersonalizationData.Column.tp_Level, 2);
                        items1 = wpItems.Select(query);

                        if ((items1 != null) && (items1.Length > 0))
                        {
                            partsList.AddRange(items1);
                        }
                    }
                }

                // An empty result is returned as null rather than as an empty array.
                if (partsList.Count > 0)
                    webParts = partsList.ToArray();
                return webParts;
            }
            finally
            {
                Logger.MethodEnd(ClassMethod);
            }
        }

        protected override void LoadCopyInfo()
        {
            // Load all copy related info from AllDocs and AllUserData tables
            const string ClassMethod = "SharePointItem2007.LoadCopyInfo";
            Logger.MethodStart(ClassMethod);

            try
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                // All copy data is loaded once, while copyData is null. If the provider does not
                // implement ISharePointCopyDataProvider, copyData stays null and nothing is
                // loaded.
                if (this.copyData == null)
                {
                    ISharePointCopyDataProvider copyDataProvider = this.dataProvider as ISharePointCopyDataProvider;
                    if (copyDataProvider != null)
                    {
                        this.copyData = new Dictionary<string, DataTable>();

                        // get itemId - AllDocs.Id
                        if (!this.itemId.HasValue)
                        {
                            this.LoadHasStreamAndId();
                        }

                        // get AllDocs - properties gotten from here = tp_ID=ItemID, Id=itemId, ParentId=ListId, Level, Checkout-related info, LinkFilename(LeafName/DirName), TimelastModified, DocFlags&FileFlags(Level), CorrelationId, AllDocs.Version as UIVersion
                        DataTable allDocs = copyDataProvider.GetAllDocsForItem(this.siteId, this.parentId, this.itemId.Value);
                        if (allDocs == null)
                        {
                            SharePointStaticFunctions.LogAndThrow(ClassMethod, "Couldn't get the AllDocs data for item " + this.itemId.Value.ToString(), false);
                        }

                        // Two derived columns, HasStream and UIVersionString, are added and then
                        // filled for every row from that row's own values.
                        allDocs.Columns.Add(AllDocData.Column.HasStream, typeof(int));
                        allDocs.Columns.Add(AllDocData.Column.UIVersionString, typeof(string));

                        foreach (DataRow row in allDocs.Rows)
                        {
                            row[AllDocData.Column.HasStream] = AllDocs.Compute_HasStream(row);
                            row[AllDocData.Column.UIVersionString] = AllDocs.Compute_UIVersionString(row);
                        }
                        if (allDocs.Rows.Count > 0)
                        {
                            this.copyData.Add("AllDocs", allDocs);

                            // The current AllDocs row is stored only when exactly one row has
                            // IsCurrentVersion = 1. With zero or several such rows,
                            // allDocsCurrentRow keeps its previous value.
                            DataRow[] rows = allDocs.Select(string.Format("{0} = 1", AllDocData.Column.IsCurrentVersion));
                            if (rows != null && rows.Length == 1)
                            {
                                this.allDocsCurrentRow = rows[0];
                            }
                        }
                        else
                        {
                            allDocs.Dispose();
                            SharePointStaticFunctions.LogAndThrow(ClassMethod, "Couldn't get the AllDocs data for item " + this.itemId.Value.ToString(), false);
                        }

                        // Get all versions in this doc - properties gotten from AllDocVersions = UIVersion, MetaInfo(current version), Size, VersionChangedByUserID, VersionDate, VersionComment
                        DataTable allDocVersions = copyDataProvider.GetAllDocVersions(this.siteId, this.itemId.Value);
                        if (allDocVersions != null)
                        {
                            if (allDocVersions.Rows.Count > 0)
                            {
                                // The Version column is renamed to "UIVersion" so that
                                // GetAllDocVersionsField can filter with the same column name that
                                // GetAllDocsField uses on AllDocs.
                                allDocVersions.Columns[AllDocVersionsData.Column.Version].ColumnName = "UIVersion";
                                this.copyData.Add("AllDocVersions", allDocVersions);
                            }
                            else
                            {
                                // An empty version table is disposed and not cached.
                                // GetAllDocVersionsField then returns false for every column.
                                allDocVersions.Dispose();
                            }
                        }

                        // Get the item contents from AllUserData - properties gotten from AllUserData = all fields for each Site column in the list plus the column internal names prefixed with "_" that are links to lookup field values in other list(s), Author, Editor, TimeCreated, TimeLastModified, Title(BLOB), Attachments, ContentType, and Version
                        string userDataColumnNamesString = this.GetAllUserDataColumnNamesString();
                        // The using block disposes the raw AllUserData table when the block ends.
                        // Only the filtered and sorted table from SelectDataTable is stored in
                        // copyData.
                        using (DataTable allUserData = copyDataProvider.GetAllUserDataForItem(userDataColumnNamesString, this.siteId, this.listId, this.id))
                        {
                            if (allUserData == null)
                            {
                                SharePointStaticFunctions.LogAndThrow(ClassMethod, "Couldn't get the AllUserData data for item " + this.itemId.Value.ToString(), false);
                            }


                            if (allUserData.Rows.Count > 0)
                            {
                                // Select rows <= this.uiVersion, sort the rows by tp_UIVersion in descending order
                                string filter = string.Format("{0} <= {1}", AllUserData.Column.tp_UIVersion.ToString(), this.uiVersion);
                                string sort = string.Format("{0} DESC", AllUserData.Column.tp_UIVersion.ToString());
                                DataTable allUserDataSelected = SharePointStaticFunctions.SelectDataTable(allUserData, filter, sort);
                                allUserDataSelected.Columns.Add("tp_UIVersionString", typeof(string));
                                foreach (DataRow row in allUserDataSelected.Rows)
                                {
                                    row["tp_UIVersionString"] = AllUserData.Compute_tp_UIVersionString(row);
                                }
                                this.copyData.Add("AllUserData", allUserDataSelected);
                                if (allUserDataSelected.Rows.Count > 0)
                                {
                                    this.allUserDataCurrentRow = allUserDataSelected.Rows[0];

                                    // Get all the attachment (can be multiple)
                                    bool? hasAttachment = DbConvert.ToNullable<bool>(this.allUserDataCurrentRow[AllUserData.Column.tp_HasAttachment]);
                                    if (hasAttachment.HasValue && hasAttachment.Value)
                                    {
                                        // The attachment folder path is the list directory, then
                                        // the attachments folder name, then the item id. For
                                        // example, a list directory "Lists/Tasks" and id 7 give
                                        // "Lists/Tasks/<attachments folder>/7".
                                        string dirName = string.Format("{0}/{1}/{2}", this.listDirName, Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.SharePointConstants.ATTACHMENTS_FOLDER_NAME, this.id);
                                        DataTable attachments = copyDataProvider.GetAllDocsForItemAttachment(this.siteId, dirName);
                                        if (attachments != null)
                                            this.copyData.Add("Attachments", attachments);
                                    }
                                }
                            }
                            else
                            {
                                SharePointStaticFunctions.LogAndThrow(ClassMethod, "Couldn't get the AllUserData data for item " + this.itemId.Value.ToString(), false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Failed to get the source data: {1}", ClassMethod, ex), false);
                // copyData is reset on any failure, so no partly filled cache survives. A later
                // call retries the whole load. Rows already stored in allDocsCurrentRow or
                // allUserDataCurrentRow are not cleared.
                this.copyData = null;
                throw;
            }
            finally
            {
                Logger.MethodEnd(ClassMethod);
            }
        }
       
        /// <summary>
        /// copyData must already be loaded before this is called. The method returns true only when
        /// exactly one version row has the given UIVersion. Otherwise fieldValue stays null.
        /// </summary>
        protected override bool GetAllDocVersionsField(string columnName, int uiVersion, out object fieldValue)
        {
            fieldValue = null;
            if (this.copyData.ContainsKey("AllDocVersions") && this.copyData["AllDocVersions"].Columns.Contains(columnName))
            {
                string filter = string.Format("{0} = {1}", "UIVersion", uiVersion);
                DataRow[] array = this.copyData["AllDocVersions"].Select(filter);
                if (array != null && array.Count() == 1)
                {
                    if (columnName == AllDocVersionsData.Column.MetaInfo)
                    {
                        // The MetaInfo column is decoded from its stored form to a string as
                        // UTF-8. Every other column is returned as its raw cell value.
                        fieldValue = DbConvert.To<string>(array[0][columnName], Encoding.UTF8);
                    }
                    else
                    {
                        fieldValue = array[0][columnName];
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This reads the "AllDocs" entry directly, so it relies on LoadCopyInfo having succeeded.
        /// It returns true only when exactly one AllDocs row matches the given UIVersion.
        /// </summary>
        protected override bool GetAllDocsField(string columnName, int uiVersion, out object fieldValue)
        {
            fieldValue = null;
            if (this.copyData["AllDocs"].Columns.Contains(columnName))
            {
                string filter = string.Format("{0} = {1}", "UIVersion", uiVersion);
                DataRow[] array = this.copyData["AllDocs"].Select(filter);
                if (array != null && array.Count() == 1)
                {
                    if (columnName == AllDocVersionsData.Column.MetaInfo)
                    {
                        fieldValue = DbConvert.To<string>(array[0][columnName], Encoding.UTF8);
                    }
                    else
                    {
                        fieldValue = array[0][columnName];
                    }
                    return true;
                }
            }
            return false;
        }

        public override string MetaInfo
        {
            get
            {
                // The copy info is loaded first so that allDocsCurrentRow is set. MetaInfo is then
                // read from that current AllDocs row and decoded as UTF-8.
                this.LoadCopyInfo();
                return DbConvert.To<string>(this.allDocsCurrentRow[AllDocVersionsData.Column.MetaInfo], Encoding.UTF8);
            }
        }

        /// <summary>
        /// Check if the item can have sharepoints eventreceiver remoteurl
        /// </summary>
        public override bool CanHaveEventReceiverRemoteUrl
        {
            // Items of this type always return false, whatever their list or data.
            get { return false; }
        }

        public override SharePointVersion SharePointVersion
        {
            // The value is fixed for every instance of this type and does not depend on the
            // productVersion passed to the constructor.
            get { return SharePointVersion.v2007; }
        }
    }
}
