/*
 * Represents one row of a SharePoint list, fetched through a web-service data provider, as a leaf
 * node that offers metadata, file and attachment access. The constructor checks and stores the row
 * dictionary along with its list, site and provider context. Most properties then read straight
 * from that dictionary through GetFieldValueFromItemData and GetItemValue, which fall back to
 * defaults for missing or empty values. Content comes through the provider instead:
 * ExportNativeFile and SaveAttachment download to a path, and OpenDownload wraps either one,
 * picking a temporary path when none is given and opening a reader only if a file appeared. Many
 * members throw ObjectDisposedException once the disposed flag is set, and GetEntryId rebuilds an
 * equal item from a copy of the row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Valnenix.Controls;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using System.Diagnostics;
using System.Xml;
using System.ComponentModel;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint
{ 
    // The SharePoint Adapter's representation of a SharePoint "item"--that is, either a "document" in a document library or a "list item" in an other kind of list.
    public class SharePointWSItem : IPowerControlsObject, ISharePointItem
    {
        #region Private variables
        /// <summary>
        /// Every remote call goes through this provider: the list schema lookup, attachment listing
        /// and file downloads. AsyncOperationInfo also casts it to ISupportAsyncOperationInfo.
        /// </summary>
        private ISharePointWSDataProvider sharePointWSDataStoreDataProvider;
        private bool disposed;
        /// <summary>
        /// The item's row, keyed by column name such as "ID", "tp_LeafName" or "ows_EncodedAbsUrl".
        /// Members that index it directly throw KeyNotFoundException when their key is absent.
        /// </summary>
        private Dictionary<string, object> itemData;
        private string folderUrl = String.Empty;
        /// <summary>
        /// Set only by the HasAttachment getter; once true it stays true.
        /// </summary>
        private bool hasAttachment;
        /// <summary>
        /// Set only by the HasStream getter; once true it stays true.
        /// </summary>
        private bool hasStream;
        private Guid listId;
        private string siteCollectionUrl;
        private Guid siteCollectionId;
        private string key;
        private string sortColumn = String.Empty;
        /// <summary>
        /// The constructor overwrites this 8 with its argument; the value is handed to
        /// GetFieldsColumnMappings when display names are resolved.
        /// </summary>
        private int lookupFieldThreshold = 8;
        private Guid webId;
        private SharePointWSList parentList;
        /// <summary>
        /// Name of the row column whose non-empty value marks the item as having a file; a null or
        /// empty name makes HasStream false.
        /// </summary>
        private string fileTypeColName;
        /// <summary>
        /// Drives the rows of GetMetadataForItem and the names in GetAllUserDataColumnNamesString;
        /// the constructor stores it without a check.
        /// </summary>
        private ReadOnlyCollection<ColumnInfo> parentListColumnDefs;
        #endregion

        #region Constructors
        /// <summary>
        /// Checks the required arguments in order and throws ArgumentNullException for the first
        /// that fails, so nothing is stored on failure. Empty strings and Guid.Empty count as
        /// missing; webId, fileTypeColName, parentListColumnDefs and lookupFieldThreshold are
        /// stored unchecked.
        /// </summary>
        public SharePointWSItem(SharePointWSList parentList, Guid listId, Dictionary<string, object> itemData, string folderUrl, string fileTypeColName, ISharePointWSDataProvider sharePointWSDataStoreDataProvider,
                                                        string key, string siteCollectionUrl, Guid siteCollectionId, Guid webId, ReadOnlyCollection<ColumnInfo> parentListColumnDefs, int lookupFieldThreshold)
        {
            const string methodName = "SharePointWSItem.SharePointWSItem";
            Logger.MethodStart(methodName, new object[] { parentList, listId, itemData, folderUrl, sharePointWSDataStoreDataProvider,
                                                          key, siteCollectionUrl, siteCollectionId });
            // The finally block logs the method end even when a check throws.
            try
            {
                if (parentList == null)
                {
                    Logger.Write("parentList == null", TraceLevel.Error);
                    throw new ArgumentNullException(@"parentList is null.");
                }
                if (listId == Guid.Empty)
                {
                    Logger.Write("listId == null", TraceLevel.Error);
                    throw new ArgumentNullException(@"listId is null.");
                }
                if (itemData == null)
                {
                    Logger.Write("itemData == null", TraceLevel.Error);
                    throw new ArgumentNullException(@"itemData is null.");
                }
                if (String.IsNullOrEmpty(folderUrl))
                {
                    Logger.Write("folderUrl == null", TraceLevel.Error);
                    throw new ArgumentNullException(@"folderUrl is null.");
                }
                if (sharePointWSDataStoreDataProvider == null)
                {
                    Logger.Write("sharePointWSDataStoreDataProvider == null", TraceLevel.Error);
                    throw new ArgumentNullException(@"Data provider is null.");
                }
                if (String.IsNullOrEmpty(key))
                {
                    Logger.Write("key == null", TraceLevel.Error);
                    throw new ArgumentNullException(@"key is null.");
                }
                if (String.IsNullOrEmpty(siteCollectionUrl))
                {
                    Logger.Write("siteCollectionUrl == null", TraceLevel.Error);
                    throw new ArgumentNullException(@"siteCollectionUrl is null.");
                }
                if (siteCollectionId == Guid.Empty)
                {
                    Logger.Write("siteCollectionId == Guid.Empty", TraceLevel.Error);
                    throw new ArgumentNullException(@"siteCollectionId is Guid.Empty.");
                }

                this.parentList = parentList;
                // Stores the caller's dictionary itself, so later changes by the caller show
                // through here; GetDetails hands out copies instead.
                this.itemData = itemData;
                this.parentListColumnDefs = parentListColumnDefs;
                this.listId = listId;
                this.folderUrl = folderUrl;
                this.fileTypeColName = fileTypeColName;
                this.sharePointWSDataStoreDataProvider = sharePointWSDataStoreDataProvider;
                this.siteCollectionUrl = siteCollectionUrl;
                this.siteCollectionId = siteCollectionId;
                this.key = key;
                this.webId = webId;
                this.lookupFieldThreshold = lookupFieldThreshold;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion
        #region ISharePointItem Members
        /// <summary>
        /// Builds a three-column table with one row per column definition that is flagged IsAField
        /// or named in displayNameMapping, which must not be null. For example, a definition
        /// "Title" with mapping {"Title": "Name"} gives field "Title", displayName "Name" and the
        /// row's Title value.
        /// </summary>
        public DataTable GetMetadataForItem(Dictionary<string, string> displayNameMapping)
        {
            const string methodName = "SharePointWSItem.GetMetadataForItem";
            Logger.MethodStart(methodName, new object[] { displayNameMapping });
            try
            {
                // Goes through GetDetails, so a disposed item throws here as well.
                Dictionary<string, object> metadataRowAsDictionary = GetDetails();
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("field", typeof(String));
                dataTable.Columns.Add("displayName", typeof(String));
                dataTable.Columns.Add("value", typeof(Object));

                foreach (ColumnInfo colrow in parentListColumnDefs)
                {
                    // Bitwise test of the IsAField flag; a mapping entry alone is also enough to
                    // include the column.
                    if ((colrow.flags & ColumnInfoFlags.IsAField) == ColumnInfoFlags.IsAField || displayNameMapping.ContainsKey(colrow.name))
                    {
                        DataRow dr = dataTable.NewRow();
                        dr["field"] = colrow.name;
                        if (displayNameMapping.ContainsKey(colrow.name))
                        {
                            dr["displayName"] = displayNameMapping[colrow.name];
                        }
                        else
                        {
                            dr["displayName"] = colrow.displayName;
                        }
                        // A column missing from the row leaves value as DBNull, which
                        // ExportMetadataFile writes as an empty string.
                        if (metadataRowAsDictionary.ContainsKey(colrow.name))
                        {
                            dr["value"] = metadataRowAsDictionary[colrow.name];
                        }
                        dataTable.Rows.Add(dr);
                    }
                }
                Logger.MethodEnd(methodName);
                return dataTable;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns a shallow copy, so callers can add or remove keys without touching this item's
        /// row, though the values themselves are shared.
        /// </summary>
        public Dictionary<string, object> GetDetails()
        {
            const string methodName = "SharePointWSItem.GetDetails";
            Logger.MethodStart(methodName);
            try
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSItem");
                }
                return new Dictionary<string, object>(itemData);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        /// <summary>
        /// Fetches the list schema through the provider on every call and returns the Name of the
        /// first field whose DisplayName matches exactly and case-sensitively, or null when none
        /// does.
        /// </summary>
        private string GetColumnNameByDisplayName(string displayName)
        {
            const string methodName = "SharePointWSItem.GetColumnNameByDisplayName";
            Logger.MethodStart(methodName, displayName);
            try 
            {
                string columnName = null;

                List<WSFieldColumn> fields = SharePointStaticFunctions.GetFieldsColumnMappings(sharePointWSDataStoreDataProvider.GetList(listId.ToString()), lookupFieldThreshold);
                foreach (WSFieldColumn col in fields)
                {
                    if (col.DisplayName == displayName)
                    {
                        columnName = col.Name;
                        break;
                    }
                }
                return columnName;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Like the other guarded getters below, this throws ObjectDisposedException after disposal
        /// instead of returning the stored value.
        /// </summary>
        public SharePointWSList ParentList
        {
            get
            {
                if (disposed)
                {
                    Logger.Write(@"this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException(@"SharePointWSItem");
                }
                return parentList;
            }
        }

        public string SiteCollectionUrl
        {
            get
            {
                if (disposed)
                {
                    Logger.Write(@"this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException(@"SharePointWSItem");
                }
                return siteCollectionUrl;
            }
        }

        public Guid SiteCollectionId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write(@"this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException(@"SharePointWSItem");
                }
                return siteCollectionId;
            }
        }

        public ISharePointWSDataProvider TargetDataProvider
        {
            get
            {
                if (disposed)
                {
                    Logger.Write(@"this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException(@"SharePointWSItem");
                }
                return sharePointWSDataStoreDataProvider;
            }
        }
        #endregion
        #region IPowerControlsObject Members
        /// <summary>
        /// An item is a leaf, so after the disposed check this returns a fresh empty collection
        /// whatever types and args say.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, System.ComponentModel.DoWorkEventArgs args)
        {
            const string methodName = "SharePointWSItem.GetChildren";
            Logger.MethodStart(methodName, new object[] { types, args });
            if (disposed)
            {
                Logger.Write(@"this.disposed", System.Diagnostics.TraceLevel.Error);
                throw new ObjectDisposedException(@"SharePointWSItem");
            }
            try
            {
                List<IPowerControlsObject> powerControlsObjects = new List<IPowerControlsObject>();
                return powerControlsObjects.AsReadOnly();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Passes null args to the overload above, which does not read them.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return GetChildren(types, null);
        }

        /// <summary>
        /// Returns 0 for every type once the disposed check passes.
        /// </summary>
        public int GetChildCount(PowerControlsObjectTypes types, System.ComponentModel.DoWorkEventArgs args)
        {
            const string methodName = "SharePointWSItem.GetChildCount";
            Logger.MethodStart(methodName, new object[] { types, args });
            if (disposed)
            {
                Logger.Write(@"this.disposed", System.Diagnostics.TraceLevel.Error);
                throw new ObjectDisposedException(@"SharePointFolder");
            }
            try
            {
                return 0;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return GetChildCount(types, null);
        }

        /// <summary>
        /// The result is the intersection of operations with View and Download. For example, View |
        /// Download plus any other flag gives View | Download, and a value with neither gives 0.
        /// pcObjects must not be null.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            const string methodName = "SharePointWSItem.GetOperationsAllowed";
            Logger.MethodStart(methodName, new object[] { operations, pcObjects });
            if (disposed)
            {
                Logger.Write(@"this.disposed", System.Diagnostics.TraceLevel.Error);
                throw new ObjectDisposedException(@"SharePointWSItem");
            }

            if (pcObjects == null)
            {
                Logger.Write("pcObjects == null", System.Diagnostics.TraceLevel.Error);
                throw new ArgumentNullException(@"pcObjects");
            }
            try
            {
                // Derive the full set of allowable operations from this object,
                // omitting any operations that are not in the supplied operations:
                Operations allowedOperations = 0;
                if ((operations & Operations.View) > 0)
                {
                    allowedOperations |= Operations.View;
                }
                if ((operations & Operations.Download) > 0)
                {
                    allowedOperations |= Operations.Download;
                }
                return allowedOperations;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            // Wrapping in a list means a null pcObject still passes the null check.
            return GetOperationsAllowed(operations, new List<IPowerControlsObject> { pcObject });
        }

        public Operations GetOperationsAllowed(Operations operations)
        {
            // An empty list satisfies the non-null requirement.
            return GetOperationsAllowed(operations, new List<IPowerControlsObject> { });
        }

        // The name of this item as it gets interpreted into the node text for an element of a tree interface like Power Controls.
        public string DisplayName
        {
            // Returns a single space, not a value from the row.
            get
            {
                return " ";
            }
        }

        public PowerControlsObjectType ObjectType
        {
            get
            {
                if (disposed)
                {
                    Logger.Write(@"this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException(@"SharePointWSItem");
                }
                return PowerControlsObjectType.SharePointItem;
            }
        }

        /// <summary>
        /// Items report no list here and return null.
        /// </summary>
        public IPowerControlsList List
        {
            get
            {
                return null;
            }
        }

        // Where the node is located, formatted as a single line of text with backslashes, like the Windows Explorer address bar.
        public string DisplayPath
        {
            get
            {
                return System.Web.HttpUtility.UrlDecode(this.itemData["ows_EncodedAbsUrl"].ToString().Replace("/", "\\"));
            }
        }

        // A string used to identify this object from others in the same level of the tree interface being used by Power Controls.
        public string Key
        {
            get
            {
                // Non-empty, because the constructor rejects an empty key.
                return this.key;
            }
        }

        #endregion
        #region IAsyncOperationInfo Members
        public AsyncOperationInfo AsyncOperationInfo
        {
            get
            {
                // Forwards to the provider; the cast throws InvalidCastException if the provider
                // does not implement ISupportAsyncOperationInfo.
                return ((ISupportAsyncOperationInfo)this.sharePointWSDataStoreDataProvider).AsyncOperationInfo;
            }
            set
            {
                ((ISupportAsyncOperationInfo)this.sharePointWSDataStoreDataProvider).AsyncOperationInfo = value;
            }
        }
        #endregion
        #region IExportable Members
        // Copies this item's native file over to the specified location on the local computer.
        public void ExportNativeFile(string nativeFile)
        {
            const string methodName = "SharePointWSItem.ExportNativeFile";
            Logger.MethodStart(methodName, new object[] { nativeFile});
            try
            {
                // Downloads from the row's ows_EncodedAbsUrl; the bare rethrow below leaves the
                // exception and its stack trace unchanged.
                this.sharePointWSDataStoreDataProvider.DownloadFile(this.itemData["ows_EncodedAbsUrl"].ToString(), nativeFile);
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

        // An array containing the file names of each of this item's attachments (or zero-length array if not applicable in this case).
        public string[] GetAttachmentNames()
        {
            const string methodName = "SharePointWSItem.GetAttachmentNames";
            Logger.MethodStart(methodName);
            try
            {
                short i = 0;

                // Lists attachments by list id and the row's "ID" value, then reparses the outer
                // XML so GetElementsByTagName searches the whole response.
                XmlNode xmlDoc = this.sharePointWSDataStoreDataProvider.GetAttachments(this.ListId.ToString(), this.itemData["ID"].ToString());
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlDoc.OuterXml);
                XmlNodeList attachments = doc.GetElementsByTagName("Attachment");

                // Sized to the element count, so each slot is filled exactly once in the loop.
                string[] fileNames = new string[attachments.Count];
                foreach (XmlNode attachment in attachments)
                {
                    char[] delimChars = { '/' };
                    string[] arr = attachment.InnerText.Split(delimChars);
                    // The name is the text after the last '/': ".../Attachments/3/notes.txt" gives
                    // "notes.txt", text without '/' is used whole, and a trailing '/' gives an
                    // empty name.
                    string fileName = arr[arr.Length - 1];
                    fileNames[i] = fileName;
                    i++;

                }
                return fileNames;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion
        #region ISharePointDataItem Members
        public bool HasAttachment
        {
            get 
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSItem");
                }
                // Convert.ToBoolean turns a stored bool or a nonzero number into true, parses only
                // "True"/"False" strings, and gives false for null.
                if (Convert.ToBoolean(itemData["tp_HasAttachment"]))
                {
                    this.hasAttachment = true;
                }
                return this.hasAttachment;
            }
        }

        public bool HasStream
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSItem");
                }
                // All three must hold: a column name is configured, the row has that column, and
                // its text is non-empty, for example "docx".
                if (!String.IsNullOrEmpty(fileTypeColName) && itemData.ContainsKey(fileTypeColName) && !String.IsNullOrEmpty(itemData[fileTypeColName].ToString()))
                {
                    hasStream = true;
                }
                return hasStream;
            }
        }

        public string LeafName
        {
            // Throws KeyNotFoundException when the row has no tp_LeafName.
            get { return this.itemData["tp_LeafName"].ToString(); }
        }

        public Guid ListId
        {
            get { return this.listId; }
        }

        // Export an attachment to the local computer.
        public void SaveAttachment(string attachmentName, string pathAndFile)
        {
            const string methodName = "SharePointWSItem.SaveAttachment";
            Logger.MethodStart(methodName, new object[] { attachmentName, pathAndFile });
            try
            {
                // Lists attachments exactly as GetAttachmentNames does and downloads each one
                // whose last URL segment equals attachmentName case-sensitively. If none matches,
                // nothing is written and no error is raised. If two match, the later download goes
                // to the same path.
                XmlNode xmlDoc = this.sharePointWSDataStoreDataProvider.GetAttachments(this.ListId.ToString(), this.itemData["ID"].ToString());
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlDoc.OuterXml);
                XmlNodeList attachments = doc.GetElementsByTagName("Attachment");

                foreach (XmlNode attachment in attachments)
                {
                    char[] delimChars = { '/' };
                    string[] arr = attachment.InnerText.Split(delimChars);
                    string fileName = arr[arr.Length - 1];
                    //Download the file which matches the 'attachmentName' filename
                    if (attachmentName == fileName)
                    {
                        // download file
                        sharePointWSDataStoreDataProvider.DownloadFile(attachment.InnerText, pathAndFile);

                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public Guid WebId
        {
            get
            {
                if (disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSItem");
                }
                return webId;
            }
        }

        #endregion

        /// <summary>
        /// Returns true with the stored value whenever the key exists, even if that value is
        /// DBNull. Otherwise it returns false and null. It does not check for disposal.
        /// </summary>
        public bool GetFieldValueFromItemData(string columnName, out object fieldValue)
        {
            const string methodName = "SharePointWSItem.GetFieldValueFromItemData";
            Logger.MethodStart(methodName);
            try
            {
                if (itemData.ContainsKey(columnName))
                {
                    fieldValue = itemData[columnName];
                    return true;
                }
                fieldValue = null;
                return false;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// A value of the item's row, or defaultValue when the row lacks it or holds nothing.
        /// </summary>
        private T GetItemValue<T>(string columnName, T defaultValue)
        {
            object value;
            // Missing, DBNull or empty-text values give defaultValue; anything else is converted
            // with the invariant culture. For example, GetItemValue("ID", 0) on "17" gives 17 and
            // on "" gives 0. Convert.ChangeType cannot produce a Guid, so Guid columns are read as
            // strings.
            return GetFieldValueFromItemData(columnName, out value) && !(value is DBNull) && value.ToString().Length > 0
                ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }

        /// <summary>
        /// Downloads to outputFilename, or to a temporary file when it is empty, and opens a reader
        /// on the file; null when nothing was downloaded.
        /// </summary>
        private IAttachmentReader OpenDownload(string outputFilename, SharePointAttachment attachment, Action<string> download, out bool openedOkay, out bool wroteToFile)
        {
            // With no output name the download goes to a new GUID-named file in the temp folder.
            bool temporary = String.IsNullOrEmpty(outputFilename);
            string path = temporary ? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) : outputFilename;
            download(path);
            // Success is judged only by whether the file exists afterwards; exceptions from
            // download propagate.
            openedOkay = File.Exists(path);
            // wroteToFile is true only when the caller named the path, so temporary downloads
            // never report it.
            wroteToFile = openedOkay && !temporary;
            return openedOkay ? new SharePointWSFileReader(path, temporary, attachment) : null;
        }

        #region ISharePointItem members read from the item's row

        // The web services serve the current version of an item only.
        public bool IsCurrentVersion { get { return true; } }
        /// <summary>
        /// Only the current version is served, so there are no older revisions to count.
        /// </summary>
        public int GetRevisionCount() { return 0; }

        public int Id { get { return GetItemValue("ID", 0); } }
        /// <summary>
        /// A missing or empty ows_UniqueId gives Guid.Empty; text that is not in a GUID format
        /// makes new Guid throw FormatException.
        /// </summary>
        public Guid ItemId { get { return new Guid(GetItemValue("ows_UniqueId", Guid.Empty.ToString())); } }
        /// <summary>
        /// Same parsing as ItemId, with the same Guid.Empty fallback.
        /// </summary>
        public Guid ParentId { get { return new Guid(GetItemValue("ows_ParentUniqueId", Guid.Empty.ToString())); } }
        public Guid SiteId { get { return this.siteCollectionId; } }
        public string DirName { get { return GetItemValue("tp_DirName", String.Empty); } }
        /// <summary>
        /// Leading slashes are removed, so "/sites/a/Lists/Tasks" becomes "sites/a/Lists/Tasks".
        /// </summary>
        public string ListDirName { get { return this.parentList.AbsolutePath.TrimStart('/'); } }
        /// <summary>
        /// Converted to byte: "2" gives 2, and "300" makes Convert.ChangeType throw
        /// OverflowException.
        /// </summary>
        public byte Level { get { return GetItemValue("ows__Level", (byte)1); } }
        // 512 is version 1.0.
        public int UIVersion { get { return GetItemValue("ows__UIVersion", 512); } }
        public SharePointListServerTemplate ListServerTemplate { get { return this.parentList.ListServerTemplate; } }
        /// <summary>
        /// The web-template kind is not read from the row, so it is always Unknown.
        /// </summary>
        public SharePointSiteWebTemplate SiteWebTemplate { get { return SharePointSiteWebTemplate.Unknown; } }

        public byte[] ContentTypeId
        {
            get
            {
                // Read with a null default, so a missing or empty value gives null rather than an
                // empty array.
                string contentTypeId = GetItemValue<string>("ows_ContentTypeId", null);
                return contentTypeId == null ? null : contentTypeId.HexStringToByteArray();
            }
        }

        public string GetAllUserDataColumnNamesString()
        {
            // Joins every definition's name in definition order, whatever its flags. For example,
            // ID and Title give "ID, Title", and no definitions give "".
            return string.Join(", ", this.parentListColumnDefs.Select(column => column.name));
        }

        /// <summary>
        /// Writes "Display name: value" lines ordered by display name, as the content-database item
        /// does; an existing file is not overwritten.
        /// </summary>
        public void ExportMetadataFile(string metadataFile, Dictionary<string, string> displayNameMapping)
        {
            const string methodName = "SharePointWSItem.ExportMetadataFile";
            Logger.MethodStart(methodName, metadataFile);
            try
            {
                // FileMode.CreateNew throws IOException if the file exists. The using blocks
                // dispose the writer, then the view, then the table, and StreamWriter writes
                // UTF-16 with a byte-order mark.
                using (DataTable metadataTable = GetMetadataForItem(displayNameMapping))
                using (DataView metadataView = new DataView(metadataTable) { Sort = "displayName ASC" })
                using (StreamWriter writer = new StreamWriter(new FileStream(metadataFile, FileMode.CreateNew), Encoding.Unicode))
                {
                    foreach (DataRowView metadata in metadataView)
                    {
                        object value = metadata["value"];
                        // A row with displayName "Title" and value "Plan" is written as "Title:
                        // Plan\r\n". DateTime values are shown in local time using the current
                        // culture's format, and ToLocalTime treats an Unspecified kind as UTC.
                        writer.Write(string.Format("{0}: {1}\r\n", metadata["displayName"], value is DateTime ? ((DateTime)value).ToLocalTime().ToString() : value.ToString()));
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Only the current file can be downloaded, so an older version opens nothing.
        /// </summary>
        public ISharePointDataReader GetDocStreamReader(int? version, bool isCurrentVersion, byte level, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            // Both out values are cleared first so the null branch still assigns them. HasStream
            // is read first and throws on a disposed item.
            openedOkay = wroteToFile = false;
            return HasStream && isCurrentVersion ? OpenDownload(outputFilename, default(SharePointAttachment), ExportNativeFile, out openedOkay, out wroteToFile) : null;
        }

        public IAttachmentReader GetAttachmentReader(string name, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            // The descriptor takes the site id, DirName, Level and ItemId from this item. Fields
            // not read from the row are filled with Guid.Empty, 0, null and DateTime.MinValue.
            SharePointAttachment attachment = new SharePointAttachment(Guid.Empty, this.siteCollectionId, DirName, name, 0, Level, ItemId, null, DateTime.MinValue, DateTime.MinValue);
            // Adapts SaveAttachment to a one-path download. A name that matches no attachment
            // leaves no file, so openedOkay is false and null comes back.
            return OpenDownload(outputFilename, attachment, path => SaveAttachment(name, path), out openedOkay, out wroteToFile);
        }

        /// <summary>
        /// The web services give attachment addresses only, so the size is that of the download.
        /// </summary>
        public int GetAttachmentSize(string name)
        {
            bool openedOkay, wroteToFile;
            // A null output name sends the download to a temporary file, which is read here only
            // to learn its size.
            using (IAttachmentReader reader = GetAttachmentReader(name, null, out openedOkay, out wroteToFile))
            {
                if (reader == null)
                {
                    throw new ArgumentException("Could not find attachment \"" + name + "\".");
                }

                // Size is nullable, so .Value throws InvalidOperationException if the reader
                // reports none.
                return (int)reader.Size.Value;
            }
        }

        #endregion

        #region IPowerControlsObject item enumeration: an item has no children

        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            // Delegates to GetNextItem, so the first call already reports no item.
            return GetNextItem(out childObject);
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            // An item has no children, so this always returns false with a null object.
            childObject = null;
            return false;
        }

        public void CloseItemGet()
        {
            // intentional blank-out, as in the content-database item.
        }

        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            // The parent folder counts the item; it has nothing below it to add.
        }

        /// <summary>
        /// Opening the entry id builds the item again from the same row.
        /// </summary>
        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            // Takes a copy of the row now, so this throws if the item is disposed. Every item the
            // entry id later builds shares that one copy, while the other arguments are read from
            // this instance when the lambda runs.
            Dictionary<string, object> data = GetDetails();
            return new SharePointWSEntryId(() => new SharePointWSItem(this.parentList, this.listId, data, this.folderUrl, this.fileTypeColName,
                this.sharePointWSDataStoreDataProvider, this.key, this.siteCollectionUrl, this.siteCollectionId, this.webId, this.parentListColumnDefs, this.lookupFieldThreshold));
        }

        #endregion
    }
}
