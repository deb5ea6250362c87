/*
 * Wraps one stored row from a content database as a browsable object. The constructor checks and
 * unpacks the row's tp_ values. Later calls lazily pull attachments, field definitions, copy
 * tables and link targets through the injected ISharePointItemDataProvider, and cache each in a
 * field until Clear, ClearColumns or Dispose drops it. The item also serves as its own list of
 * revision rows: derived types fill revisionData, and the list members index it, sort it and
 * rebuild its rows as sibling items through CreateSharePointItemInstance. The export paths stream
 * the native file or an attachment to disk in fixed blocks, then stamp creation, write and access
 * times; ExportMetadataFile writes one "Display: value" line per field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.Data.SharePoint;
using System.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using System.ComponentModel;
using System.Xml;
using System.Globalization;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using System.Collections.ObjectModel;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Abstract base. Derived types supply the storage-specific reads (document and attachment
    /// streams, copy tables, revision count, web parts, user-data junctions) and the factory that
    /// builds sibling items. Most public members first throw ObjectDisposedException once Dispose
    /// has run.
    /// </summary>
    public abstract class SharePointItem : IPowerControlsObject, IPowerControlsList, Valnenix.Controls.ISupportAsyncOperationInfo,
        IDisposable, IPowerControlsSharePointCopy, IPlatformVersion, ISharePointItem, ISharePointVersion
    { 
        /// <summary>
        /// tp_ID of the row. It builds the attachment folder URL in GetAttachments and appears in
        /// log lines.
        /// </summary>
        protected int                       id;
        protected Guid                      listId              = Guid.Empty;
        protected Guid                      siteId              = Guid.Empty;
        protected Guid                      parentId            = Guid.Empty;
        protected string                    dirName             = string.Empty;
        protected string                    leafName            = string.Empty;
        protected Guid                      webId               = Guid.Empty;
        /// <summary>
        /// Decides in GetMetadataForItem whether tp_InstanceID is added, and is passed on when
        /// column definitions are built from revisionData.
        /// </summary>
        protected ListFlags.Flag            listFlags           = 0;
        /// <summary>
        /// Null until LoadHasStreamAndId fills it. The ItemId property triggers that load.
        /// GetTargetLinks reads this field directly, so it sees null if nothing has loaded it yet.
        /// </summary>
        protected Guid?                     itemId              = null;
        /// <summary>
        /// Holds null when the row's tp_ContentTypeId was DBNull or null; see
        /// GetContentTypeIDValue.
        /// </summary>
        protected byte[]                    contentTypeId       = null;
        /// <summary>
        /// Starts from tp_HasAttachment. The HasAttachment getter lowers it to false once the
        /// attachment query finds no rows, and it never goes back to true.
        /// </summary>
        protected bool                      hasAttachment       = false;
        protected string                    sortColumn          = string.Empty;
        protected string                    listDirName         = string.Empty;
        protected int                       uiVersion;
        protected string                    uiVersionString;
        protected DateTime                  createdTime;
        protected DateTime                  modifiedTime;
        protected SharePointListServerTemplate listServerTemplate;
        protected SharePointSiteWebTemplate siteWebTemplate     = SharePointSiteWebTemplate.Unknown;
        protected string                    key                 = string.Empty;
        protected byte                      level;
        /// <summary>
        /// isCurrentVersion comes from tp_IsCurrentVersion and isCurrent from tp_IsCurrent. The two
        /// are kept apart. IsCurrentVersion also picks where CheckinComment is read from and is
        /// passed to GetDocStreamReader.
        /// </summary>
        protected bool                      isCurrentVersion    = false;
        protected bool                      isCurrent           = false;
        /// <summary>
        /// Three states: null means not yet loaded, and HasStream then calls LoadHasStreamAndId. If
        /// the load leaves it null, .Value throws InvalidOperationException.
        /// </summary>
        protected bool?                     hasStream           = null;
        protected string                    platformVersion     = string.Empty;
        /// <summary>
        /// The -1 defaults stand only until the constructor overwrites both fields with the
        /// caller's values. The getters return whatever was passed, unchanged.
        /// </summary>
        protected int                       productVersion      = -1; 
        protected int                       webUiVersion          = -1;
        /// <summary>
        /// The caller's dictionary, held by reference and not copied. Later changes made by the
        /// caller show through GetFieldValueFromItemData and GetMetadataForItem. GetDetails hands
        /// out a copy instead.
        /// </summary>
        protected Dictionary<string, object> itemData            = null;
        /// <summary>
        /// Maps table names to tables. GetFieldValueFromCopyData looks up the keys AllUserData,
        /// AllDocVersions and AllDocs. LoadCopyInfo fills it. Clear and Dispose dispose every table
        /// and set the map to null.
        /// </summary>
        protected Dictionary<string, System.Data.DataTable>     copyData = null;

        /// <summary>
        /// Current rows of the AllDocs and AllUserData copy tables. The Setup*, Created, Modified,
        /// Author and other getters read them after calling LoadCopyInfo. Clear resets both to
        /// null.
        /// </summary>
        protected System.Data.DataRow       allDocsCurrentRow       = null;
        protected System.Data.DataRow       allUserDataCurrentRow   = null;

        protected ISharePointItemDataProvider
                                            dataProvider        = null;
        /// <summary>
        /// Must be set before GetAllUserDataColumnNamesString is called; that method throws while
        /// this is null.
        /// </summary>
        protected string[]                  defaultAllUserDataColumns    = null;

        /// <summary>
        /// May arrive already filled through the constructor, and is then used as given. When null,
        /// GetFieldsColumnMappings builds it once from the list schema. ClearColumns sets it back
        /// to null to force a rebuild on the next call.
        /// </summary>
        protected List<FieldColumn>         fieldsColumns       = null;
        /// <summary>
        /// Cache for GetColumnDefinitions. Once set, even to an empty list, it is reused until
        /// ClearColumns clears it.
        /// </summary>
        protected List<ColumnInfo>          columnDefs          = null;
        /// <summary>
        /// Backs the IPowerControlsList view of the item. The sort that Sort sets on its
        /// DefaultView decides which row a rowIndex in GetValue, GetItem and GetItems refers to.
        /// </summary>
        protected System.Data.DataTable     revisionData        = null;
        protected SortDirection             sortDir             = SortDirection.Unknown;

        /// <summary>
        /// Lazily built by GetAttachments and keyed by each attachment's LeafName. It is never
        /// cleared, so a later attachment query is not repeated.
        /// </summary>
        private Dictionary<string, SharePointAttachment> attachments     = null;
        protected string                    displayPath         = string.Empty;
        protected bool                      disposed            = false;
        protected int                       currentRevisionIndex= 0;
        protected bool                      containedInHiddenList = false;
        /// <summary>
        /// Cache for GetTargetLinks. It stays set, even when empty, for the life of the object.
        /// </summary>
        protected List<TargetLinkInfo>      targetLinks            = null;

 
        /// <summary>
        /// Each required tp_ key is checked before any is read, so a missing key fails with an
        /// ArgumentException naming it rather than a KeyNotFoundException. The reads below unbox,
        /// so each value must already have the exact CLR type: int for tp_ID and tp_UIVersion, byte
        /// for tp_Level, bool for the flags, DateTime for the times. An int in tp_Level, or DBNull
        /// in tp_Modified, passes the checks and then throws InvalidCastException.
        /// </summary>
        public SharePointItem(Dictionary<string, object> itemData, Guid webId, Guid parentId, 
            string listDirName,
            ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns, string key, 
            SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList, int productVersion, int webUiVersion)
        {
            string methodName = "SharePointItem::SharePointItem";
            Logger.MethodStart(methodName, itemData, webId, dataProvider);

            if (itemData == null)
            {
                Logger.Write("itemData == null", TraceLevel.Error);
                throw new ArgumentNullException("itemData");
            }
            if (!itemData.ContainsKey("tp_ID"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_ID\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_ID is missing.");
            }
            if (!itemData.ContainsKey("tp_ListId"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_ListId\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_ListId is missing.");
            }
            // ListId and SiteId must hold a non-empty GUID, not just be present. A DBNull value
            // here fails the cast with InvalidCastException before the empty check is reached.
            if ((Guid)itemData["tp_ListId"] == Guid.Empty)
            {
                Logger.Write("(Guid)itemData[\"tp_ListId\"] == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("tp_ListId is Empty.");
            }
            if (!itemData.ContainsKey("tp_SiteId"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_SiteId\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_SiteId is missing.");
            }
            if ((Guid)itemData["tp_SiteId"] == Guid.Empty)
            {
                Logger.Write("(Guid)itemData[\"tp_SiteId\"] == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("tp_SiteId is Empty.");
            }
            if (!itemData.ContainsKey("tp_DirName"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_DirName\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_DirName is missing.");
            }
            if (!itemData.ContainsKey("tp_LeafName"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_LeafName\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_LeafName is missing.");
            }
            if (!itemData.ContainsKey("tp_ContentTypeId"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_ContentTypeId\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_ContentTypeId is missing.");
            }
            if (!itemData.ContainsKey("tp_HasAttachment"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_HasAttachment\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_HasAttachment is missing.");
            }
            if (!itemData.ContainsKey("tp_Level"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_Level\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_Level is missing.");
            }
            if (!itemData.ContainsKey("tp_Version"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_Version\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_Version is missing.");
            }
            if (!itemData.ContainsKey("tp_IsCurrentVersion"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_IsCurrentVersion\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_IsCurrentVersion is missing.");
            }
            if (!itemData.ContainsKey("tp_IsCurrent"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_IsCurrent\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_IsCurrent is missing.");
            }
            if (!itemData.ContainsKey("tp_UIVersion"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_UIVersion\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_UIVersion is missing.");
            }
            if (!itemData.ContainsKey("tp_UIVersionString"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_UIVersionString\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_UIVersionString is missing.");
            }
            if (!itemData.ContainsKey("tp_Created"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_Created\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_Created is missing.");
            }
            if (!itemData.ContainsKey("tp_Modified"))
            {
                Logger.Write("itemData.ContainsKey(\"tp_Modified\") == false", TraceLevel.Error);
                throw new ArgumentException("tp_Modified is missing.");
            }
            // webId and parentId must be non-empty. listDirName and fieldsColumns are not checked.
            // key may be an empty string but not null, and displayPath may be neither null nor
            // empty.
            if (webId == Guid.Empty)
            {
                Logger.Write("webId == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("webId cannot be empty.");
            }
            if (parentId == Guid.Empty)
            {
                Logger.Write("parentId == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("parentId cannot be empty.");
            }
            if (string.IsNullOrEmpty(displayPath))
            {
                Logger.Write("displayPath is null or empty.", TraceLevel.Error);
                throw new ArgumentException("displayPath cannot be null or empty.");
            }
            if (key == null)
            {
                Logger.Write("key == null", TraceLevel.Error);
                throw new ArgumentNullException("key");
            }
            if (dataProvider == null)
            {
                Logger.Write("dataProvider == null", TraceLevel.Error);
                throw new ArgumentNullException("dataProvider");
            }

            // Stored before the field reads below so that GetContentTypeIDValue, which reads
            // this.itemData, can see it.
            this.itemData = itemData;

            this.id         = (int)itemData["tp_ID"];
            this.listId     = (Guid)itemData["tp_ListId"];
            this.siteId     = (Guid)itemData["tp_SiteId"];
            // A string cast passes null through but throws on DBNull, so tp_DirName, tp_LeafName
            // and tp_UIVersionString may be null but not DBNull.
            this.dirName    = (string)itemData["tp_DirName"];
            this.leafName   = (string)itemData["tp_LeafName"];
            // Content type is the one value that may be DBNull or null; the helper turns both into
            // a null array.
            this.contentTypeId = GetContentTypeIDValue();
            this.level      = (byte)itemData["tp_Level"];
            this.isCurrentVersion = (bool)itemData["tp_IsCurrentVersion"];
            this.uiVersion          = (int)itemData["tp_UIVersion"];
            this.uiVersionString    = (string)itemData["tp_UIVersionString"];
            this.createdTime        = (DateTime)itemData["tp_Created"];
            this.modifiedTime       = (DateTime)itemData["tp_Modified"];

            this.webId = webId;
            this.parentId = parentId;
            this.listDirName = listDirName;
            this.listFlags = listFlags;
            this.listServerTemplate = listServerTemplate;
            this.dataProvider = dataProvider;

            this.hasAttachment = (bool)itemData["tp_HasAttachment"];
            
            this.key = key;

            this.siteWebTemplate = siteWebTemplate;
            this.displayPath = displayPath;
            this.fieldsColumns = fieldsColumns;
            this.containedInHiddenList = containedInHiddenList;

            this.productVersion = productVersion;
            this.webUiVersion = webUiVersion;

            this.isCurrent = (bool)itemData["tp_IsCurrent"];

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Returns null for DBNull or null. Any other value must be a byte[], or the cast throws
        /// InvalidCastException. The array itself is kept, not copied, so it is the same instance
        /// stored in itemData.
        /// </summary>
        private byte[] GetContentTypeIDValue()
        {
            byte[] value = null;

            if (itemData["tp_ContentTypeId"] != DBNull.Value && itemData["tp_ContentTypeId"] != null)
            {
                value = (byte[])itemData["tp_ContentTypeId"];
            }
            return value;
        }


        #region IParentalPowerControlsObject Members

        /// <summary>
        /// ItemId may first run LoadHasStreamAndId, so the first call can cause two provider
        /// queries. The provider is keyed by site, web and the item's GUID, not by tp_ID.
        /// </summary>
        public IDataReader GetEventReceivers()
        {
            string methodName = "SharePointItem::GetEventReceivers";
            Logger.MethodStart(methodName);

            Logger.MethodEnd(methodName);
            return dataProvider.GetEventReceivers(siteId, webId, ItemId);
        }

        /// <summary>
        /// Builds the column list from the defaults plus every mapped field.
        /// GetFieldsColumnMappings may query the list schema on the first call. It throws a plain
        /// Exception while defaultAllUserDataColumns is null.
        /// </summary>
        public string GetAllUserDataColumnNamesString()
        {
            if (defaultAllUserDataColumns == null)
            {
                throw new Exception("'defaultAllUserDataColumns' member is null.");
            }
            return SharePointStaticFunctions.BuildAllUserDataColumnNamesString(defaultAllUserDataColumns,
                                                                             GetFieldsColumnMappings());
        }

        /// <summary>
        /// Scoped to the site only; the item's list and web play no part. The filters go to the
        /// provider unchanged.
        /// </summary>
        public List<string> GetUserCBANames(List<string> userInfoServerFilters)
        {
            string methodName = "SharePointSite::GetUserCBANames";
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

        #endregion

        #region IDocumentData Members

        /// <summary>
        /// Hands back a new dictionary so callers can add or remove keys without changing itemData,
        /// which the item still uses for lookups.
        /// </summary>
        public Dictionary<string, object> GetDetails()
        {
            string methodName = "SharePointItem::GetDetails";
            Logger.MethodStart(methodName);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }


            // The copy constructor copies the key/value pairs only. Reference values such as the
            // tp_ContentTypeId byte array stay shared with itemData.
            Dictionary<string, object> details = new Dictionary<string, object>(this.itemData);

            Logger.MethodEnd(methodName);
            return details;
        }

        /// <summary>
        /// Returns the keys of the cached attachment map, in the dictionary's enumeration order. An
        /// item without attachments yields an empty array, not null.
        /// </summary>
        public string[] GetAttachmentNames()
        {
            string methodName = "SharePointItem::GetAttachmentNames";
            Logger.MethodStart(methodName);


            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            // Called for its side effect of filling the attachments field; the next lines read
            // that field directly.
            GetAttachments();

            string[] names = new string[attachments.Keys.Count];
            attachments.Keys.CopyTo(names, 0);

            Logger.MethodEnd(methodName);
            return names;

        }

        /// <summary>
        /// Looks the name up in the cached map. Keys are LeafName values compared with the default,
        /// case-sensitive string comparer. The size is the stored Size column, not a measured
        /// length.
        /// </summary>
        public int GetAttachmentSize(string name)
        {
            string methodName = "SharePointItem::GetAttachmentSize";
            Logger.MethodStart(methodName, name);


            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            // An unknown name throws ArgumentException, so check GetAttachmentNames first when the
            // name comes from outside.
            if (GetAttachments().ContainsKey(name) == false)
            {
                Logger.Write("attachments.ContainsKey(\"" + name + "\") == false", TraceLevel.Error);
                throw new ArgumentException("Could not find attachment \"" + name + "\".");
            }


            SharePointAttachment attachment = attachments[name];

            Logger.MethodEnd(methodName, attachment.size);
            return attachment.size;

        }
        /// <summary>
        /// Copies one named attachment to pathAndFile. The derived reader either writes the file
        /// itself or hands back data to copy here. Unlike ExportNativeFile, a reader that reports
        /// openedOkay false leaves no file and raises no error.
        /// </summary>
        public void SaveAttachment(string attachment, string pathAndFile)
        {
            string methodName = "SharePointItem.SaveAttachment";
            Logger.MethodStart(methodName, attachment);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            // The disposed check runs first, so a disposed item throws ObjectDisposedException
            // even when both arguments are null.
            if (attachment == null)
            {
                Logger.MethodEnd(methodName);
                throw new ArgumentNullException("attachment");
            }

            if (pathAndFile == null)
            {
                Logger.MethodEnd(methodName);
                throw new ArgumentNullException("pathAndFile");
            }

            bool openedOkay = false;

            try
            {
                bool wroteToFile = false;
                // The out flags control what follows. openedOkay false skips everything.
                // wroteToFile true means the reader already produced the output file, so only the
                // file times are set.
                using (IAttachmentReader attachmentReader = GetAttachmentReader(attachment, pathAndFile, out openedOkay, out wroteToFile))
                {
                    if (openedOkay)
                    {
                        if (!wroteToFile)
                        {
                            // CreateNew throws IOException if pathAndFile already exists, so an
                            // existing file is never overwritten. The catch below logs that error
                            // and rethrows it.
                            using (FileStream fileStream = new FileStream(pathAndFile, System.IO.FileMode.CreateNew))
                            {
                                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fileStream))
                                {
                                    int currentBytesRead = 0;
                                    int bufferSize = 65536; // 0x10000
                                    long startIndex = 0;

                                    byte[] buffer = new byte[bufferSize];

                                    // Reads whole blocks at advancing offsets and stops after the
                                    // first short read. For 150,000 bytes the reads return 65,536,
                                    // 65,536 and 18,928, and the third ends the loop. For exactly
                                    // 131,072 bytes a third read returning 0 is needed before the
                                    // loop ends.
                                    do
                                    {
                                        attachmentReader.ReadDataIntoBuffer(startIndex, bufferSize, buffer, out currentBytesRead);
                                        writer.Write(buffer, 0, currentBytesRead);

                                        startIndex += currentBytesRead;
                                    }
                                    while (currentBytesRead == bufferSize);
                                }
                            }
                        }
                        // Final tasks -- setting file times (create, access and last write).
                        if (File.Exists(pathAndFile))
                        {
                            // The UTC setters are used, so the attachment's stored times are taken
                            // as UTC.
                            File.SetCreationTimeUtc(pathAndFile, attachmentReader.Attachment.createTime);
                            File.SetLastWriteTimeUtc(pathAndFile, attachmentReader.Attachment.modifiedTime);
                            //If the item's create time is greater than modified time, then the access time should be set to the create time,
                            //otherwise it should be set to the modified time.
                            if (this.createdTime > this.modifiedTime)
                            {
                                // The choice between the two attachment times is made by comparing
                                // the item's own createdTime and modifiedTime, not the
                                // attachment's. For example, an item created at 10:00 and modified
                                // at 09:00 gives the attachment's createTime as the access time.
                                File.SetLastAccessTimeUtc(pathAndFile, attachmentReader.Attachment.createTime);
                            }
                            else
                            {
                                File.SetLastAccessTimeUtc(pathAndFile, attachmentReader.Attachment.modifiedTime);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs the message with the attachment name. The bare throw keeps the original
                // exception and stack trace for the caller.
                Logger.Write(
                    string.Format(
                        "{0}: Error saving attachment {1}: {2}",
                        methodName,
                        attachment,
                        ex.Message),
                    TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Contract as used by SaveAttachment: openedOkay reports whether data can be read, and
        /// wroteToFile reports that outputFilename already holds the full content. The returned
        /// reader is disposed by the caller.
        /// </summary>
        public abstract IAttachmentReader GetAttachmentReader(string name, string outputFilename, out bool openedOkay, out bool wroteToFile);

        /// <summary>
        /// Same out-flag contract as GetAttachmentReader. ExportNativeFile passes a null version
        /// together with the item's own IsCurrentVersion and Level.
        /// </summary>
        public abstract ISharePointDataReader GetDocStreamReader(int? version, bool isCurrentVersion, byte level, string outputFilename, out bool openedOkay, out bool wroteToFile);

        //Generates a list of fields and metadata for the given item, and returns it as a datatable.
        public DataTable GetMetadataForItem(Dictionary<string, string> displayNameMapping)
        {
            string methodName = "SharePointItem.GetMetadataForItem";
            Logger.MethodStart(methodName);

            // Each mapped field becomes a row named by its column name (ColName), so a tp_ value
            // only matches when a mapping uses that exact name. The tp_ keys added below fill the
            // gaps.
            List<FieldColumn> fieldColumns = GetFieldsColumnMappings();
            Dictionary<string, object> itemData = GetDetails();

            DataTable metadataTable = new DataTable();
            metadataTable.Columns.Add("field", typeof(string));
            metadataTable.Columns.Add("displayName", typeof(string));
            metadataTable.Columns.Add("value", typeof(object));

            foreach (FieldColumn column in fieldColumns)
            {
                object value = null;
                // itemData is tried first. Copy data is tried only when the key is missing, and is
                // read at this item's uiVersion and the column's RowOrdinal (0 unless changed
                // elsewhere). A field found in neither place gets no row at all.
                if (itemData.TryGetValue(column.Name, out value) ||
                    GetFieldValueFromCopyData(column.Name, this.uiVersion, out value, column.RowOrdinal))
                {
                    DataRow row = metadataTable.NewRow();
                    row["field"] = column.Name;
                    row["displayName"] = column.DisplayName;
                    row["value"] = value;

                    metadataTable.Rows.Add(row);
                }
            }

            // A DataView tracks rows added to its table, so each AddRowForKey call sees rows added
            // by the earlier calls. The sort on field is what FindRows searches by.
            using (System.Data.DataView tempTable = new System.Data.DataView(metadataTable))
            {
                tempTable.Sort = "field ASC";
                AddRowForKey("tp_HasAttachment", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_LeafName", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_ContentType", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_UIVersionString", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_Modified", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_Created", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_Author", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_Editor", displayNameMapping, itemData, metadataTable, tempTable);
                AddRowForKey("tp_DirName", displayNameMapping, itemData, metadataTable, tempTable);
                // tp_InstanceID is added only for lists that ListFlags.NonSeriesList accepts, and
                // then only if itemData holds the key.
                if (ListFlags.NonSeriesList(this.listFlags))
                {
                    AddRowForKey("tp_InstanceID", displayNameMapping, itemData, metadataTable, tempTable);
                }
            }

            Logger.MethodEnd(methodName);
            return metadataTable;
        }

        /// <summary>
        /// Writes the item's document content to nativeFile, then stamps the file with the item's
        /// own created and modified times. It throws FileLoadException when the reader cannot be
        /// opened.
        /// </summary>
        public void ExportNativeFile(string nativeFile)
        {
            string methodName = "SharePointItem.ExportNativeFile";
            Logger.MethodStart(methodName, nativeFile);

            bool openedOkay = false;
            bool wroteToFile = false;

            try
            {
                // A null version together with this item's IsCurrentVersion and Level selects the
                // stream for the revision this object was built from.
                using (ISharePointDataReader itemReader = GetDocStreamReader(null, this.IsCurrentVersion, this.Level, nativeFile, out openedOkay, out wroteToFile))
                {
                    if (openedOkay)
                    {
                        if (!wroteToFile)
                        {
                            // CreateNew refuses to overwrite: an existing nativeFile raises
                            // IOException before any data is read.
                            using (FileStream fileStream = new FileStream(nativeFile, System.IO.FileMode.CreateNew))
                            {
                                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fileStream))
                                {
                                    int currentBytesRead = 0;
                                    int bufferSize = 65536; // 0x10000
                                    long startIndex = 0;

                                    byte[] buffer = new byte[bufferSize];

                                    // Same block copy as in SaveAttachment. For a 70,000-byte
                                    // document the reads return 65,536 and then 4,464, and the
                                    // short read ends the loop.
                                    do
                                    {
                                        itemReader.ReadDataIntoBuffer(startIndex, bufferSize, buffer, out currentBytesRead);
                                        writer.Write(buffer, 0, currentBytesRead);

                                        startIndex += currentBytesRead;
                                    }
                                    while (currentBytesRead == bufferSize);
                                }
                            }
                        }
                        // Final tasks -- setting file times (create, access and last write).
                        if (File.Exists(nativeFile))
                        {
                            // The item's tp_Created and tp_Modified values are applied as UTC. The
                            // access time is the later of the two, so for created 10:00 and
                            // modified 12:00 it becomes 12:00.
                            File.SetCreationTimeUtc(nativeFile, this.createdTime);
                            File.SetLastWriteTimeUtc(nativeFile, this.modifiedTime);
                            //If the item's create time is greater than modified time, then the access time should be set to the create time,
                            //otherwise it should be set to the modified time.
                            if (this.createdTime > this.modifiedTime)
                            {
                                File.SetLastAccessTimeUtc(nativeFile, this.createdTime);
                            }
                            else
                            {
                                File.SetLastAccessTimeUtc(nativeFile, this.modifiedTime);
                            }
                        }
                    }
                    else
                    {
                        // Thrown inside the using block, so the reader is still disposed before
                        // the exception leaves the method.
                        throw new FileLoadException("Native file is not accessible");
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        //Exports the metadata for the item to a given file.
        public void ExportMetadataFile(string metadataFile, Dictionary<string, string> displayNameMapping)
        {
            string methodName = "SharePointItem.ExportMetadataFile";
            Logger.MethodStart(methodName, metadataFile);

            try
            {
                // The table is built fresh on each call and disposed here. The output is ordered
                // by display name, not by internal column name. For example, "Created" comes
                // before "Modified" whatever their tp_ names are.
                using (DataTable metadataTable = GetMetadataForItem(displayNameMapping))
                {
                    using (DataView metadataView = new DataView(metadataTable))
                    {
                        metadataView.Sort = "displayName ASC";
                        // CreateNew again: an existing metadata file throws IOException and
                        // nothing is written.
                        using (FileStream metadataFileStream = new FileStream(metadataFile, System.IO.FileMode.CreateNew))
                        {
                            // Encoding.Unicode writes UTF-16 little-endian text with a byte-order
                            // mark at the start.
                            using (System.IO.StreamWriter metadataStreamWriter = new StreamWriter(metadataFileStream, Encoding.Unicode))
                            {
                                foreach (DataRowView metadata in metadataView)
                                {
                                    string metadataValue = "";
                                    // Dates are moved to the machine's local time zone and
                                    // formatted with the current culture. ToLocalTime treats a
                                    // value whose Kind is Unspecified as UTC, so a stored 12:00
                                    // shows as 14:00 on a UTC+2 machine.
                                    if (metadata["value"] is System.DateTime)
                                    {
                                        DateTime dateTime = (DateTime)metadata["value"];
                                        dateTime = dateTime.ToLocalTime();
                                        metadataValue = dateTime.ToString();
                                    }
                                    else
                                    {
                                        metadataValue = metadata["value"].ToString();
                                    }
                                    // Each line has the form "Display name: value" followed by
                                    // CRLF. A DBNull value prints as an empty string after the
                                    // colon.
                                    metadataStreamWriter.Write(string.Format("{0}: {1}\r\n", metadata["displayName"].ToString(), metadataValue));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The finalizer path passes false, which only marks the object disposed and never touches
        /// the DataTables, since they may already have been finalized.
        /// </summary>
        ~SharePointItem()
        {
            // Calling Dispose() to release the object handle
            Dispose(false);
        }

        /// <summary>
        /// Only an explicit Dispose(true) disposes revisionData and every copy table. Repeated
        /// calls do nothing once disposed is set. Derived overrides should call this base version
        /// so the flag still gets set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.revisionData != null)
                    {
                        this.revisionData.Dispose();
                        this.revisionData = null;
                    }
                    if (this.copyData != null)
                    {
                        foreach (DataTable table in copyData.Values)
                        {
                            table.Dispose();
                        }
                        copyData = null;
                    }
                }

                this.disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Storage-specific reads supplied by derived types. Both GetAllUserDataJunctions overloads
        /// take a field GUID, and the second also takes a UI version.
        /// </summary>
        internal abstract DataRow[] GetWebParts(int uiVersion, byte level);
        public abstract DataTable GetAllUserDataJunctions(Guid fieldId);
        public abstract DataTable GetAllUserDataJunctions(Guid fieldId, int uiVersion);


        /// <summary>
        /// Opens a new stream query on every call and copies up to length bytes of the Content
        /// column, starting at byte startIndex, into the front of buffer. When no row comes back or
        /// Content is DBNull, bytesRead keeps the value the caller passed in.
        /// </summary>
        private void ReadAttachmentDataIntoBuffer(long startIndex, int length, ref SharePointAttachment attachment, byte[] buffer, ref int bytesRead)
        {
            using (IDataReader reader = dataProvider.GetStream(attachment.siteId, attachment.parentId, attachment.id, attachment.level))
            {
                if (reader.Read())
                {
                    int bufferIndex = reader.GetOrdinal("Content");
                    if (!reader.IsDBNull(bufferIndex))
                    {
                        bytesRead = (int)reader.GetBytes(bufferIndex, startIndex, buffer, 0, length);
                        Logger.Write("Read " + bytesRead.ToString() + " bytes.");
                    }
                }
            }
        }

        /// <summary>
        /// Shared argument check for block reads of a named attachment. length is passed by ref and
        /// may be lowered here, so callers must use the returned value.
        /// </summary>
        protected SharePointAttachment ValidateArgsAndGetAttachment(string name, long startIndex, ref int length)
        {
            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (GetAttachments().ContainsKey(name) == false)
            {
                Logger.Write("attachments.ContainsKey(\"" + name + "\") == false", TraceLevel.Error);
                throw new ArgumentException("Could not find attachment \"" + name + "\".");
            }


            SharePointAttachment attachment = attachments[name];

            // startIndex may equal attachment.size, which allows a read at the very end. For a
            // 1,000-byte attachment, 0 through 1,000 pass and 1,001 throws.
            if ((startIndex < 0) || (startIndex > attachment.size))
            {
                Logger.Write("startIndex < 0 || startIndex > attachment.size", TraceLevel.Error);

                string message = string.Format("Index {0} is either negative or above rows count.",
                    startIndex.ToString());
                throw new ArgumentOutOfRangeException("startIndex",
                    message);
            }

            // Each request is limited to 4,096 bytes; 0 is allowed.
            if ((length < 0) || (length > 4096))
            {
                Logger.Write("length < 0 || length > 4096", TraceLevel.Error);
                throw new ArgumentException("length is either negative or greater than 4096.");
            }

            // Clamped against the whole attachment size: a 1,000-byte attachment asked for 4,096
            // bytes gets length 1,000.
            if (length > attachment.size)
            {
                length = attachment.size;
            }

            return attachment;


        }
        /// <summary>
        /// Builds the name-to-display mapping once from the list's tp_Fields schema text, then
        /// returns the cached list on later calls. An empty result is cached too and is not queried
        /// again until ClearColumns sets the list to null.
        /// </summary>
        public List<FieldColumn> GetFieldsColumnMappings()
        {
            string methodName = "SharePointItem::GetFieldsColumnMappings";
            Logger.MethodStart(methodName);

            if (fieldsColumns == null)
            {

                this.fieldsColumns = new List<FieldColumn>();

                string fieldsString = string.Empty;

                // Only the first row is read. No row, or an empty value, leaves fieldsString empty
                // and yields an empty mapping list.
                using (IDataReader reader = dataProvider.GetFields(webId, listId))
                {
                    if (reader.Read())
                    {
                        fieldsString = DbConvert.To<string>(((IDataRecord)reader)["tp_Fields"]);
                    }
                }

                if (!string.IsNullOrEmpty(fieldsString))
                {
                    // Everything before the first '<' is dropped so that only the XML part is
                    // parsed. The text must contain a '<', since IndexOf gives -1 otherwise and
                    // Substring(-1) throws ArgumentOutOfRangeException.
                    int offset = fieldsString.IndexOf('<');
                    string schemaFragment = fieldsString.Substring(offset);

                    // The schema is a run of sibling elements with no single root. Wrapping them
                    // in one header element makes the text a well-formed document, so LoadXml
                    // accepts it.
                    string schemaString = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
                        "<header>", schemaFragment, "</header>");

                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities while
                    // it loads the schema.
                    doc.XmlResolver = null;
                    doc.LoadXml(schemaString);

                    // With no declaration in front, the first child is always the header wrapper,
                    // and its children are the Field and FieldRef elements.
                    XmlNode fieldNode = doc.FirstChild;

                    if (fieldNode != null)
                    {
                        foreach (XmlNode childNode in fieldNode.ChildNodes)
                        {
                            // Text, comments and unknown elements are logged as warnings and
                            // skipped rather than failing the whole schema.
                            if (IsValidFieldElementNode(childNode))
                            {
                                string columnName = string.Empty;
                                string name = string.Empty;
                                string displayName = string.Empty;

                                // Only the ColName, Name and DisplayName attributes are read; all
                                // others are ignored.
                                foreach (XmlAttribute attr in childNode.Attributes)
                                {
                                    switch (attr.Name)
                                    {
                                        case ("ColName"):
                                            columnName = attr.Value;
                                            break;
                                        case ("Name"):
                                            name = attr.Value;
                                            break;
                                        case ("DisplayName"):
                                            displayName = attr.Value;
                                            break;
                                        default:
                                            break;

                                    }

                                }

                                // Fields without a ColName are left out. The display name falls
                                // back to Name, then ColName. For example, ColName="nvarchar3"
                                // with Name="Status" and no DisplayName maps to display name
                                // "Status".
                                if (!string.IsNullOrEmpty(columnName))
                                {
                                    if (string.IsNullOrEmpty(displayName))
                                    {
                                        if (string.IsNullOrEmpty(name))
                                        {
                                            displayName = columnName;
                                        }
                                        else
                                        {
                                            displayName = name;
                                        }
                                    }
                                    // By default, row ordinal is assigned to 0 value. It will be changed if is needed.
                                    this.fieldsColumns.Add(new FieldColumn(columnName, displayName, 0));
                                }
                            }
                        }
                    }
                }
            }

            Logger.MethodEnd(methodName);
            return fieldsColumns;
        }

        /// <summary>
        /// Accepts only element nodes named exactly Field or FieldRef, compared case-sensitively.
        /// </summary>
        private bool IsValidFieldElementNode(XmlNode node)
        {
            string methodName = "SharePointItem::IsValidFieldElementNode";
            Logger.MethodStart(methodName);

            bool validFieldElementNode = false;

            if (node.NodeType == XmlNodeType.Element &&
                (node.Name.Equals("Field") ||
                 node.Name.Equals("FieldRef")))
            {
                validFieldElementNode = true;
            }
            else
            {
                Logger.Write(string.Format("Unrecognized field node.  ListID: {0}  Node: {1}", this.listId, node.ToString()), TraceLevel.Warning);
            }

            Logger.MethodEnd(methodName);
            return validFieldElementNode;
        }

        /// <summary>
        /// Expected to fill copyData and the two current rows. Every caller runs it before reading
        /// them, so repeated calls must cost little after the first.
        /// </summary>
        protected abstract void LoadCopyInfo();

        /// <summary>
        /// Reads only the in-memory itemData, never copy data. A missing key throws
        /// ArgumentException, while a present key holding DBNull returns DBNull.
        /// </summary>
        public object GetFieldValueObject(string columnName)
        {
            object result;
            if (!GetFieldValueFromItemData(columnName, out result))
            {
                throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
            }
            return result;
        }

        /// <summary>
        /// Returns true for any present key, even when its value is null or DBNull.
        /// </summary>
        public bool GetFieldValueFromItemData(string columnName, out object fieldValue)
        {
            if (itemData.ContainsKey(columnName))
            {
                fieldValue = itemData[columnName];
                return true;
            }
            fieldValue = null;
            return false;
        }

        /// <summary>
        /// Searches the copy tables in a fixed order: AllUserData, then AllDocVersions, then
        /// AllDocs. The first source that yields a value wins. A true result may still carry
        /// DBNull.
        /// </summary>
        public bool GetFieldValueFromCopyData(string columnName, int uiVersion, out object fieldValue,
            int rowOrdinalNumber = 0)
        {
            fieldValue = null;
            LoadCopyInfo();

            if (copyData.ContainsKey("AllUserData"))
            {
                // Table AllUserData doesn't contain columns which begins with 0. That's why the suffix is removed
                string userDataColumnName = rowOrdinalNumber > 0 ? 
                    MultiOrdinalRowsDataMerger.GetColumnNameWithoutOrdinalSuffix(columnName) : columnName;

                // AllUserData is used only when it has the column. Otherwise the search moves
                // straight on to the document tables.
                if (copyData["AllUserData"].Columns.Contains(userDataColumnName))
                {
                    // With uiVersion 512 and ordinal 0, the filter is "tp_UIVersion = 512 AND
                    // tp_RowOrdinal = 0", which picks that version's base row.
                    string filter = string.Format("{0} = {1} AND {2} = {3}", 
                        "tp_UIVersion", uiVersion, 
                        "tp_RowOrdinal", rowOrdinalNumber);
                    DataRow[] userDataFilteredRows = copyData["AllUserData"].Select(filter);
                    // Exactly one matching row is required. None, or several, fall through to the
                    // document tables instead of guessing.
                    if (userDataFilteredRows != null && userDataFilteredRows.Count() == 1)
                    {
                        fieldValue = userDataFilteredRows[0][userDataColumnName];
                        return true;
                    }
                }
            }

            // Both document-table lookups get the original columnName, not the name with its
            // ordinal suffix removed.
            bool foundValue = false;
            if (!foundValue && copyData.ContainsKey("AllDocVersions"))
            {
                foundValue = GetAllDocVersionsField(columnName, uiVersion, out fieldValue);
            }

            if (!foundValue && copyData.ContainsKey("AllDocs"))
            {
                foundValue = GetAllDocsField(columnName, uiVersion, out fieldValue);
            }

            return foundValue;
        }

        /// <summary>
        /// Expected to set itemId and hasStream. ItemId and HasStream call it when their field is
        /// still null.
        /// </summary>
        protected abstract void LoadHasStreamAndId();

        protected abstract bool GetAllDocVersionsField(string columnName, int uiVersion, out object fieldValue);
        protected abstract bool GetAllDocsField(string columnName, int uiVersion, out object fieldValue);

        // Attachment-specific

        protected Dictionary<string, SharePointAttachment> GetAttachments()
        {
            string methodName = "SharePointItem::GetAttachments";
            Logger.MethodStart(methodName);

            // The attachment query runs once per object. An empty result is cached as well, so
            // attachments added later are not seen.
            if (attachments == null)
            {
                attachments = new Dictionary<string, SharePointAttachment>();

                // Uses the invariant culture. For example, listDirName "Lists/Tasks" and Id 7 give
                // "Lists/Tasks/Attachments/7". this.Id throws ObjectDisposedException after
                // Dispose.
                string attachmentUrl = string.Format(CultureInfo.InvariantCulture, "{0}/Attachments/{1}", listDirName, this.Id.ToString());

                using (IDataReader reader = dataProvider.GetAttachments(siteId, attachmentUrl))
                {
                    while (reader.Read())
                    {
                        Guid id = DbConvert.To<Guid>(((IDataRecord)reader)["Id"]);
                        // These locals hide the fields of the same names, so each attachment
                        // records its own row's site and parent, not the item's.
                        Guid siteId = DbConvert.To<Guid>(((IDataRecord)reader)["SiteId"]);
                        string dirName = DbConvert.To<string>(((IDataRecord)reader)["DirName"]);
                        string internalLeafName = DbConvert.To<string>(((IDataRecord)reader)["LeafName"]);
                        int size = DbConvert.To<int>(((IDataRecord)reader)["Size"]);
                        byte attLevel = DbConvert.To<byte>(((IDataRecord)reader)["Level"]);
                        Guid parentId = DbConvert.To<Guid>(((IDataRecord)reader)["ParentId"]);
                        DateTime timeCreated = DbConvert.To<DateTime>(((IDataRecord)reader)["TimeCreated"]);
                        DateTime timeLastModified = DbConvert.To<DateTime>(((IDataRecord)reader)["TimeLastModified"]);
                        int? internalVersion = null;
                        // Reading a column the result set lacks throws
                        // ArgumentOutOfRangeException. That exception is caught so InternalVersion
                        // stays null when the column is absent.
                        try
                        {
                            internalVersion = DbConvert.ToNullable<int>(((IDataRecord)reader)["InternalVersion"]);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            //There is no InternalVersion column in the SQL view.
                        }

                        SharePointAttachment attachment = new SharePointAttachment(id, siteId, dirName, internalLeafName,
                            size, attLevel,
                            parentId, internalVersion, timeCreated, timeLastModified);
                        // Keys are leaf names. Two rows with the same LeafName make Dictionary.Add
                        // throw ArgumentException, and the map is then left half-filled.
                        attachments.Add(internalLeafName, attachment);

                        Logger.Write(string.Format("Added attachment '{0}'.  ID: {1}  ItemID: {2}",
                            internalLeafName, id.ToString("B"), this.id.ToString()));
                    }
                }

                if (attachments.Count == 0)
                {
                    Logger.Write(string.Format("No attachments found.  DirName: {0}  ItemId: {1}",
                                attachmentUrl, this.id.ToString()));
                }
            }

            Logger.MethodEnd(methodName);
            return attachments;
        }

        /// <summary>
        /// Returns the ColName of the first mapping whose display name matches exactly (ordinal,
        /// case-sensitive), or null when none matches. It may load the mappings on first use.
        /// </summary>
        private string GetColumnNameByDisplayName(string displayName)
        {
            string pcObjectColName = null;

            foreach (FieldColumn fieldsColumn in GetFieldsColumnMappings())
            {
                if (fieldsColumn.DisplayName == displayName)
                {
                    pcObjectColName = fieldsColumn.Name;
                    break;
                }
            }

            return pcObjectColName;
        }

        /// <summary>
        /// Adds a fallback row only when itemData holds the key and no row with that field name
        /// exists yet. The label comes from displayNameMapping when present, else the raw key.
        /// displayNameMapping must not be null once a row is added.
        /// </summary>
        private static void AddRowForKey(string columnName, Dictionary<string, string> displayNameMapping,
            Dictionary<string, object> itemData, DataTable allData, DataView sortedView)
        {
            if (itemData.ContainsKey(columnName) &&
                (sortedView.FindRows(columnName)).Length == 0)
            {
                DataRow tempRow = allData.NewRow();
                tempRow["field"] = columnName;
                if (displayNameMapping.ContainsKey(columnName))
                {
                    tempRow["displayName"] = displayNameMapping[columnName];
                }
                else
                {
                    tempRow["displayName"] = columnName;
                }
                tempRow["value"] = itemData[columnName];
                allData.Rows.Add(tempRow);
            }
        }

        #region ISharePointItem Members

        public abstract void Load();

        public abstract string MetaInfo
        {
            get;
        }

        public abstract bool CanHaveEventReceiverRemoteUrl
        {
            get;
        }

        public abstract IEntryId<IPowerControlsObject> GetEntryId();

        /// <summary>
        /// Resolves the item's outgoing links to relative paths plus target GUIDs, and caches the
        /// list. It reads the itemId field, not the ItemId property, so read ItemId or HasStream
        /// first; otherwise an empty list is cached and returned for good.
        /// </summary>
        public List<TargetLinkInfo> GetTargetLinks()
        {
            string methodName = "SharePointItem::GetTargetLinks";
            Logger.MethodStart(methodName);

            if (targetLinks == null)
            {
                targetLinks = new List<TargetLinkInfo>();
                if (this.itemId != null)
                {
                    using (IDataReader reader = dataProvider.GetLinks(siteId, parentId, itemId.Value, dirName, leafName))
                    {
                        while (reader.Read())
                        {
                            string targetDirName = DbConvert.To<string>(((IDataRecord)reader)["TargetDirName"]);
                            string targetLeafName = DbConvert.To<string>(((IDataRecord)reader)["TargetLeafName"]);

                            // Link rows with an empty target folder or file name are skipped
                            // without being looked up.
                            if (targetDirName != string.Empty && targetLeafName != string.Empty)
                            {
                                using (IDataReader innerReader = dataProvider.GetAllDocsForItem(siteId, targetDirName, targetLeafName))
                                {
                                    // Only the first matching document is used, and a target that
                                    // no longer exists adds nothing.
                                    if (innerReader.Read())
                                    {

                                        Guid targetItemId = DbConvert.To<Guid>(((IDataRecord)innerReader)["Id"]);
                                        string targetFolderName = DbConvert.To<string>(((IDataRecord)innerReader)["DirName"]);
                                        string targetFileName = DbConvert.To<string>(((IDataRecord)innerReader)["LeafName"]);

                                        // A target in folder "sites/a/Docs" named "b.docx" gives
                                        // "/sites/a/Docs/b.docx".
                                        string relativeLink = @"/" + targetFolderName + @"/" + targetFileName;
                                        targetLinks.Add(new TargetLinkInfo(relativeLink, targetItemId));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Logger.MethodEnd(methodName);
            return targetLinks;
        }

        #endregion

        #region IPowerControlsObject Members

        /// <summary>
        /// The identity getters below return values fixed by the constructor and differ only in the
        /// disposed check.
        /// </summary>
        public int Id
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.id;
            }
        }

        public Guid ListId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.listId;
            }
        }

        public Guid SiteId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.siteId;
            }
        }

        public Guid ItemId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                // The first read may query storage through LoadHasStreamAndId. If that still
                // leaves the field null, .Value throws InvalidOperationException.
                if (this.itemId == null)
                {
                    LoadHasStreamAndId();
                }

                return this.itemId.Value;
            }
        }

        public string DirName
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.dirName;
            }
        }

        public string LeafName
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.leafName;
            }
        }

        public Guid WebId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.webId;
            }
        }

        public Guid ParentId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.parentId;
            }
        }

        public byte[] ContentTypeId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }
                return contentTypeId;
            }
        }

        public bool HasAttachment
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                // A true flag is checked against the real attachment query once and lowered to
                // false when no rows come back. A false flag is returned without any query.
                if (hasAttachment && (GetAttachments().Count == 0))
                {
                    this.hasAttachment = false;
                }
                return this.hasAttachment;
            }
        }

        public string ListDirName
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.listDirName;
            }
        }

        public SharePointListServerTemplate ListServerTemplate
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.listServerTemplate;
            }
        }

        public SharePointSiteWebTemplate SiteWebTemplate
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }
                return this.siteWebTemplate;
            }
        }


        public byte Level
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.level;
            }
        }

        public int UIVersion
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.uiVersion;
            }
        }

        public string UIVersionString
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.uiVersionString;
            }
        }

        public bool IsCurrentVersion
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.isCurrentVersion;
            }
        }

        public bool IsCurrent
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.isCurrent;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the item represents a physical file.
        /// </summary>
        public bool HasStream
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                // Loaded on first use together with itemId, so reading either one fills both.
                if (this.hasStream == null)
                {
                    LoadHasStreamAndId();
                }

                return this.hasStream.Value;
            }
        }

        /// <summary>
        /// Virtual; returns an empty string unless the derived type sets the field or overrides the
        /// getter.
        /// </summary>
        public virtual string PlatformVersion
        {
            get
            {
                return this.platformVersion;
            }
        }

        /// <summary>
        /// Forces the copy tables to load and returns the live map, not a copy. Clear or Dispose
        /// later disposes the tables the caller holds.
        /// </summary>
        public Dictionary<string, System.Data.DataTable> CopyInfo
        {
            get
            {
                LoadCopyInfo();

                return copyData;
            }
        }

        /// <summary>
        /// These getters read the AllDocs current row, and the ones from Created on read the
        /// AllUserData current row. Each calls LoadCopyInfo first, and none checks the disposed
        /// flag.
        /// </summary>
        public string SetupPath
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.To<string>(this.allDocsCurrentRow["SetupPath"]);
            }
        }

        public string SetupPathUser
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.To<string>(this.allDocsCurrentRow["SetupPathUser"]);
            }
        }

        public byte SetupPathVersion
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.To<byte>(this.allDocsCurrentRow["SetupPathVersion"]);
            }
        }

        public string CheckinComment
        {
            get
            {
                LoadCopyInfo();

                // The current version reads AllDocs. Older versions look up AllDocVersions at this
                // UIVersion. A missing or non-string value comes back as null through the as cast.
                if (IsCurrentVersion)
                {
                    return DbConvert.To<string>(this.allDocsCurrentRow["CheckinComment"]);
                }
                object ignored = null;
                this.GetAllDocVersionsField("CheckinComment", this.UIVersion, out ignored);
                return ignored as string;
            }
        }

        public DateTime Created
        {
            get
            {
                LoadCopyInfo();
                // This reads the copy row and can differ from createdTime, which came from
                // itemData and is the value the exports stamp on files.
                return DbConvert.To<DateTime>((this.allUserDataCurrentRow["tp_Created"]));
            }
        }

        public DateTime Modified
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.To<DateTime>((this.allUserDataCurrentRow["tp_Modified"]));
            }
        }

        public int? AuthorId
        {
            get
            {
                LoadCopyInfo();
                // Nullable reads, so a DBNull author, editor or instance yields null rather than
                // throwing.
                return DbConvert.ToNullable<int>(this.allUserDataCurrentRow["tp_Author"]);
            }
        }

        public int? EditorId
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.ToNullable<int>(this.allUserDataCurrentRow["tp_Editor"]);
            }
        }

        public int? InstanceId
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.ToNullable<int>(this.allUserDataCurrentRow["tp_InstanceId"]);
            }
        }

        public byte[] ThreadIndex
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.To<byte[]>(this.allUserDataCurrentRow["tp_ThreadIndex"]);
            }
        }

        public int ModerationStatus
        {
            get
            {
                LoadCopyInfo();
                return DbConvert.To<int>(this.allUserDataCurrentRow["tp_ModerationStatus"]);
            }
        }


        public System.Data.DataRow AllDocsCurrentRow
        {
            get
            {
                LoadCopyInfo();
                return this.allDocsCurrentRow;
            }
        }

        public System.Data.DataRow AllUserDataCurrentRow
        {
            get
            {
                LoadCopyInfo();
                return this.allUserDataCurrentRow;
            }
        }

        public int ProductVersion
        {
            get
            {
                return this.productVersion;
            }
        }

        public int WebUIVersion
        {
            get
            {
                return this.webUiVersion;
            }
        }

        public abstract SharePointVersion SharePointVersion { get; }

        /// <summary>
        /// An item never has children. Both overloads return a new empty read-only collection, and
        /// the types and args are ignored.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            string methodName = "SharePointItem::GetChildren";
            Logger.MethodStart(methodName, types, args);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            List<IPowerControlsObject> childrenList = new List<IPowerControlsObject>();

            ReadOnlyCollection<IPowerControlsObject> children = childrenList.AsReadOnly();

            Logger.MethodEnd(methodName);
            return children;
        }

        /// <summary>
        /// Ignores includeDiscussionFolderAsItem. The enumeration is always empty, so the out value
        /// is null and the result false.
        /// </summary>
        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            return GetNextItem(out childObject);
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            childObject = null;
            return false;
        }

        public void CloseItemGet()
        {
            // intentional blank-out.
        }

        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            // The parent folder counts the item; its revisions are not counted as objects.
        }
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return GetChildren(types, null);
        }

        public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            string methodName = "SharePointItem::GetChildCount";
            Logger.MethodStart(methodName, types, args);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointFolder");
            }

            int childCount = 0;

            Logger.MethodEnd(methodName, childCount);
            return childCount;
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return GetChildCount(types, null);
        }

        /// <summary>
        /// Grants only Export and ExportNative, and only when they were asked for. Every other flag
        /// is masked out. The list contents play no part, but a null list throws.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            string methodName = "SharePointItem::GetOperationsAllowed";
            Logger.MethodStart(methodName, operations, pcObjects);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (pcObjects == null)
            {
                Logger.Write("pcObjects == null", TraceLevel.Error);
                throw new ArgumentNullException("pcObjects");
            }

            Operations allowed = Operations.None;

            // For a request of Export together with any other flag, only Export comes back. Asking
            // for neither of the two gives Operations.None.
            if ((operations & Operations.Export) > 0)
            {
                allowed |= Operations.Export;
            }

            if ((operations & Operations.ExportNative) > 0)
            {
                allowed |= Operations.ExportNative;
            }


            Logger.MethodEnd(methodName, allowed);
            return allowed;
        }

        /// <summary>
        /// Wraps the single object, even a null one, in a one-element list so the null-list check
        /// passes.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            List<IPowerControlsObject> pcObjects = new List<IPowerControlsObject>(
                new IPowerControlsObject[] { pcObject });
            return GetOperationsAllowed(operations, pcObjects);
        }

        public Operations GetOperationsAllowed(Operations operations)
        {
            List<IPowerControlsObject> pcObjects = new List<IPowerControlsObject>();
            return GetOperationsAllowed(operations, pcObjects);
        }

        /// <summary>
        /// Items have no display name of their own here. Any read throws NotSupportedException, so
        /// callers use DisplayPath or LeafName instead.
        /// </summary>
        public string DisplayName
        {
            get
            {
                throw new NotSupportedException("The method or operation is not supported.");
            }
        }

        /// <summary>
        /// Items from a hidden list report SPItemInHiddenList. The value was fixed by the
        /// constructor flag.
        /// </summary>
        public PowerControlsObjectType ObjectType
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                PowerControlsObjectType type = PowerControlsObjectType.SPItem;

                if (containedInHiddenList)
                {
                    type = PowerControlsObjectType.SPItemInHiddenList;
                }

                return type;
            }
        }

        /// <summary>
        /// The item is its own list of revision rows, so this returns the object itself.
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
                    throw new ObjectDisposedException("SharePointItem");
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
                    throw new ObjectDisposedException("SharePointItem");
                }
                return this.key;
            }
        }

        #endregion

        #region IPowerControlsList Members

        /// <summary>
        /// Drops the loaded revision and copy data and the sort state, so IsLoaded becomes false
        /// and GetRowCount returns 0. Field mappings, column definitions, attachments and links
        /// stay cached.
        /// </summary>
        public void Clear()
        {
            string methodName = "SharePointItem::Clear";
            Logger.MethodStart(methodName);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (this.revisionData != null)
            {
                revisionData.Clear();
                revisionData.Dispose();
                revisionData = null;
            }
            if (this.copyData != null)
            {
                foreach (DataTable table in copyData.Values)
                {
                    table.Dispose();
                }
                copyData = null;
            }

            this.allDocsCurrentRow = null;
            this.allUserDataCurrentRow = null;

            this.sortColumn = string.Empty;
            this.sortDir = SortDirection.Unknown;
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Built once from revisionData. If revisionData is still null on the first call, an empty
        /// list is cached and returned even after data loads, until ClearColumns resets it.
        /// </summary>
        public ReadOnlyCollection<ColumnInfo> GetColumnDefinitions()
        {
            string methodName = "SharePointItem::GetColumnDefinitions";
            Logger.MethodStart(methodName);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (this.columnDefs == null)
            {
                if (this.revisionData != null)
                {
                    columnDefs = SharePointStaticFunctions.GetColumnDefinitions(this.revisionData, GetFieldsColumnMappings(), 
                        this.listFlags);
                }
                else
                {
                    this.columnDefs = new List<ColumnInfo>(0);
                }
            }

            Logger.MethodEnd(methodName);
            return columnDefs.AsReadOnly();
        }

        /// <summary>
        /// Resets the mappings and definitions together so the next GetColumnDefinitions rebuilds
        /// both from fresh schema. The sort is reset too, because the sorted column may no longer
        /// be described.
        /// </summary>
        public void ClearColumns()
        {
            string methodName = "SharePointItem::ClearColumns";
            Logger.MethodStart(methodName);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (this.fieldsColumns != null)
            {
                this.fieldsColumns = null;
            }

            if (this.columnDefs != null)
            {
                this.columnDefs = null;
            }

            this.sortColumn = string.Empty;
            this.sortDir = SortDirection.Unknown;

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Counts rows in the DefaultView, so any filter on the view is applied. No revision data
        /// gives 0 rather than an exception.
        /// </summary>
        public int GetRowCount()
        {
            string methodName = "SharePointItem::GetRowCount";
            Logger.MethodStart(methodName);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            int rowCount = 0;

            if (this.revisionData != null)
            {
                rowCount = this.revisionData.DefaultView.Count;
            }

            Logger.MethodEnd(methodName, rowCount);
            return rowCount;
        }

        /// <summary>
        /// rowIndex is a position in the current DefaultView sort. After Sort on tp_UIVersion
        /// descending, index 0 is the highest version. A missing table or a bad index throws
        /// ArgumentOutOfRangeException, and an unknown column throws ArgumentException.
        /// </summary>
        public object GetValue(int rowIndex, string columnName)
        {

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (this.revisionData == null)
            {
                string message = "this.revisionData == null";
                Logger.Write(message, TraceLevel.Error);
                throw new ArgumentOutOfRangeException("rowIndex",
                    message);
            }

            if ((rowIndex < 0) || (rowIndex >= this.revisionData.DefaultView.Count))
            {
                Logger.Write("rowIndex < 0 || rowIndex >= this.revisionData.DefaultView.Count", TraceLevel.Error);

                string message = string.Format("Index {0} is either negative or above rows count.",
                    rowIndex.ToString());
                throw new ArgumentOutOfRangeException("rowIndex",
                    message);
            }

            if (!this.revisionData.Columns.Contains(columnName))
            {
                Logger.Write("this.revisionData.Columns.Contains(columnName) == false", TraceLevel.Error);
                throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
            }

            return this.revisionData.DefaultView[rowIndex][columnName];
        }

        public object GetValueByDisplayName(int rowIndex, string displayName)
        {

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (this.revisionData == null)
            {
                string message = "this.revisionData == null";
                Logger.Write(message, TraceLevel.Error);
                throw new ArgumentOutOfRangeException("rowIndex",
                    message);
            }

            if ((rowIndex < 0) || (rowIndex >= this.revisionData.DefaultView.Count))
            {
                Logger.Write("rowIndex < 0 || rowIndex >= this.revisionData.DefaultView.Count", TraceLevel.Error);

                string message = string.Format("Index {0} is either negative or above rows count.",
                    rowIndex.ToString());
                throw new ArgumentOutOfRangeException("rowIndex",
                    message);
            }


            // The display name is turned into a ColName through the field mappings, which may
            // query the schema on first use. The result must also be a column of revisionData.
            string columnName = GetColumnNameByDisplayName(displayName);
            if (columnName == null)
            {
                Logger.Write("columnName == null", TraceLevel.Error);
                throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
            }

            if (!this.revisionData.Columns.Contains(columnName))
            {
                Logger.Write("this.revisionData.Columns.Contains(columnName) == false", TraceLevel.Error);
                throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
            }

            return this.revisionData.DefaultView[rowIndex][columnName];
        }

        /// <summary>
        /// Returns false with a null name when no mapping matches. It does not check that the
        /// column exists in revisionData.
        /// </summary>
        public bool TryGetColumnNameByDisplayName(string displayName, out string columnName)
        {
            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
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
        /// Builds a new item for one revision row. All its context comes from this item; only the
        /// row values differ.
        /// </summary>
        public IPowerControlsObject GetItem(int rowIndex)
        {
            string methodName = "SharePointItem::GetItem";
            Logger.MethodStart(methodName, rowIndex);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (this.revisionData == null)
            {
                Logger.Write("this.revisionData == null", TraceLevel.Error);
                string message = string.Format("Index {0} is either negative or above rows count.", rowIndex.ToString());
                throw new ArgumentOutOfRangeException("rowIndex",
                    message);
            }

            if ((rowIndex < 0) || (rowIndex >= this.revisionData.DefaultView.Count))
            {
                Logger.Write("rowIndex < 0 || rowIndex >= this.revisionData.DefaultView.Count", TraceLevel.Error);
                string message = string.Format("Index {0} is either negative or above rows count.", rowIndex.ToString());
                throw new ArgumentOutOfRangeException("rowIndex",
                    message);
            }



            // Copies every column of the row by name. The new item's constructor then checks for
            // the required tp_ keys, so revisionData must carry them or this throws
            // ArgumentException.
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            DataRowView rowView = this.revisionData.DefaultView[rowIndex];
            foreach (DataColumn column in this.revisionData.Columns)
            {
                itemData.Add(column.ColumnName, rowView[column.ColumnName]);
            }

            // Shares this item's fieldsColumns list and data provider with the new item, so
            // neither owns them alone.
            SharePointItem item = 
                CreateSharePointItemInstance(itemData, webId, parentId, listDirName, listFlags, listServerTemplate,
                    dataProvider, this.DisplayPath, fieldsColumns, key, siteWebTemplate, this.containedInHiddenList,
                    this.productVersion,
                    this.webUiVersion);

            Logger.MethodEnd(methodName);
            return item;
        }

        /// <summary>
        /// Factory for sibling items built from revision rows, called by GetItem.
        /// </summary>
        protected abstract SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId, Guid parentId, string listDirName, 
            ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, 
            ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns,
            string key, SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList, int productVersion, int webUiVersion);

        /// <summary>
        /// Resolves each index in the order given, against the current sort. One bad index throws
        /// and returns nothing, even for the indexes already resolved.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetItems(int[] rowIndexes)
        {
            string methodName = "SharePointItem::GetItems";
            Logger.MethodStart(methodName, rowIndexes);

            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            List<IPowerControlsObject> itemList = new List<IPowerControlsObject>();

            foreach (int index in rowIndexes)
            {
                IPowerControlsObject listObject = GetItem(index);
                if (listObject != null)
                {
                    itemList.Add(listObject);
                }
            }

            Logger.MethodEnd(methodName);
            return itemList.AsReadOnly();
        }

        /// <summary>
        /// Sets the DefaultView sort, which changes what every later rowIndex refers to. The column
        /// must exist in revisionData.
        /// </summary>
        public void Sort(string columnName, SortDirection direction)
        {
            string methodName = "SharePointItem::Sort";
            Logger.MethodStart(methodName, columnName, direction);


            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointItem");
            }

            if (this.revisionData == null)
            {
                Logger.Write("this.revisionData == null", TraceLevel.Error);
                throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
            }

            if (!this.revisionData.Columns.Contains(columnName))
            {
                Logger.Write("this.revisionData.Columns.Contains(columnName) == false", TraceLevel.Error);
                throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
            }

            // Any direction other than Descending sorts ascending, Unknown included, but the
            // direction passed in is what SortDirection later reports.
            string sortDirString = "ASC";
            if (direction == SortDirection.Descending)
            {
                sortDirString = "DESC";
            }

            string sortString = string.Format(CultureInfo.InvariantCulture, "{0} {1}", columnName, sortDirString);

            // Built with the invariant culture, for example "tp_UIVersion DESC".
            revisionData.DefaultView.Sort = sortString;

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
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.sortDir;
            }
        }

        public string SortColumn
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return this.sortColumn;
            }
        }

        /// <summary>
        /// The full set of revisions is always present, never a truncated page.
        /// </summary>
        public bool IsDataLimited
        {
            get
            {
                return false;
            }
        }

        public int CurrentRevisionIndex
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointItem");
                }

                return currentRevisionIndex;
            }
        }

        /// <summary>
        /// True once revisionData holds a table, including an empty one. It does not check the
        /// disposed flag.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return this.revisionData != null;
            }
        }

        #endregion

        #region IPowerControlsSharePointCopy Members

        public abstract int GetRevisionCount();
        #endregion

        #region ISupportDataLink Members

        /// <summary>
        /// Passes straight through to the provider; the item adds no state.
        /// </summary>
        public ISharePointCopyDataProvider GetCopyProvider()
        {
            return dataProvider.GetSharePointCopyDataProvider();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the tables once and suppresses the finalizer, which then has nothing left to
        /// release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region ISupportAsyncOperationInfo Members

        /// <summary>
        /// Stores nothing locally: both the getter and the setter act on the data provider, which
        /// must implement ISupportAsyncOperationInfo or the cast throws InvalidCastException.
        /// </summary>
        Valnenix.Controls.AsyncOperationInfo Valnenix.Controls.ISupportAsyncOperationInfo.AsyncOperationInfo
        {
            // The data provider must set and release the Control's underlying AsyncOperationInfo object.
            get
            {
                return ((Valnenix.Controls.ISupportAsyncOperationInfo)dataProvider).AsyncOperationInfo;
            }
            set
            {
                ((Valnenix.Controls.ISupportAsyncOperationInfo)dataProvider).AsyncOperationInfo = value;
            }
        }

        #endregion
    }
}
