/*
 * Static helpers and process-wide settings for copying SharePoint list data: column-name lists and
 * size limits, path joining, byte-array comparison, content type id parsing, building ColumnInfo
 * lists for DataTables, decoding blob info from data readers, and filtering tables. The settings
 * are public writable static fields, so a change made by one caller is seen by every later caller
 * in the process. Two families of column helpers sit side by side: GetFieldsColumnMappings,
 * removeDuplicates and GetWSColumnDefinitions work on WSFieldColumn lists, while
 * BuildAllUserDataColumnNamesString and GetColumnDefinitions work on FieldColumn lists. Several
 * helpers report entry and exit through Logger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Globalization;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using System.Xml;
using System.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables;

namespace Valnenix.PowerControls.Types.SharePoint
{
   internal static class SharePointStaticFunctions
   {
      #region Static fields

      /// <summary>
      /// Default column list for the 2007 layout. BuildAllUserDataColumnNamesString emits each of
      /// these names, in this order, unless a field column already maps to it.
      /// </summary>
      public static readonly string[] DEFAULT_ALL_USER_DATA_COLUMNS_2007 = new string[]
      {
         "tp_ID",
         "tp_ListId",
         "tp_SiteId",
         "tp_RowOrdinal",
         "tp_Version",
         "tp_Author",
         "tp_Editor",
         "tp_Modified",
         "tp_Created",
         "tp_HasAttachment",
         "tp_IsCurrent",
         "tp_DirName",
         "tp_LeafName",
         "tp_ContentType",
         "tp_ContentTypeId",
         "tp_DeleteTransactionId",
         "tp_Level",
         "tp_IsCurrentVersion",
         "tp_UIVersion",
         "tp_GUID",
         "tp_ModerationStatus",
         "tp_Size",
         "tp_Ordering",
         "tp_ThreadIndex",
         "tp_InstanceID",
         "tp_CopySource",
         "tp_HasCopyDestinations",
         "tp_WorkflowVersion",
         "tp_WorkflowInstanceID"
      };

      /// <summary>
      /// Plays the same role for the 2010 layout. Unlike the 2007 list, it has no tp_DirName,
      /// tp_LeafName or tp_ContentType, and it adds tp_ParentId and tp_DocId at the end.
      /// </summary>
      public static readonly string[] DEFAULT_ALL_USER_DATA_COLUMNS_2010 = new string[]
      {
         "tp_ID",
         "tp_ListId",
         "tp_SiteId",
         "tp_RowOrdinal",
         "tp_Version",
         "tp_Author",
         "tp_Editor",
         "tp_Modified",
         "tp_Created",
         "tp_HasAttachment",
         "tp_IsCurrent",
         // no tp_AppAuthor
         // no tp_AppEditor
         "tp_ContentTypeId",
         "tp_DeleteTransactionId",
         "tp_Level",
         "tp_IsCurrentVersion",
         "tp_UIVersion",
         "tp_GUID",
         "tp_ModerationStatus",
         "tp_Size",
         "tp_Ordering",
         "tp_ThreadIndex",
         "tp_InstanceID",
         "tp_CopySource",
         "tp_HasCopyDestinations",
         "tp_WorkflowVersion",
         "tp_WorkflowInstanceID",
         "tp_ParentId",
         "tp_DocId"
      };

      /// <summary>
      /// Values that GetFieldsColumnMappings refuses to take as a field's ColName. If every
      /// ColName-style attribute of a field holds one of these values, the field is skipped.
      /// Membership is tested case-sensitively with the default string comparer.
      /// </summary>
      public static readonly HashSet<string> unwantedWSColumns = new HashSet<string>()
      {
         "tp_ContentTypeId",
         "tp_ID",
         "tp_HasCopyDestinations",
         "tp_CopySource",
         "tp_ModerationStatus",
         "tp_CheckoutUserId",
         "tp_Level",
         "tp_IsCurrent",
         "tp_IsCurrentVersion",
         "tp_Version",
         "tp_UIVersion",
         "tp_InstanceID",
         "tp_ItemOrder",
         "tp_GUID",
         "tp_WorkflowVersion",
         "tp_WorkflowInstanceID",
         "tp_ThreadIndex"
      };
        /// <summary>
        /// STORE_BLOB_ID_LENGTH and STORE_POOL_ID_LENGTH size the read buffers in DecodeBlobInfo. A
        /// longer id is read only up to this many bytes.
        /// </summary>
        public static readonly int SHARE_POINT_MAX_PATH = 400;
        public static readonly int RBS_ID_LENGTH = 64;
        public static readonly int STORE_BLOB_ID_LENGTH = 255;
        public static readonly int STORE_POOL_ID_LENGTH = 255;

        /// <summary>
        /// Path.GetTempPath is called once, when the class is first initialized; assigning a new
        /// value later replaces it for every caller.
        /// </summary>
        public static string TemporaryRootFolder = System.IO.Path.GetTempPath();
        public static bool DeleteTemporaryFolders = true;
        /// <summary>
        /// That is 300,000,000 bytes, roughly 286 MiB.
        /// </summary>
        public static int ChunkSizeInBytes = 300000000;
        public static int ContentTypeBatchSize = 10;
        public static int FieldBatchSize = 40;
        public static int ManifestObjectsPerFile = 1000;
        public static bool ShowWarningsInCopyProgress = false;
        public static FilterPagesListId FilterPagesListId = FilterPagesListId.Default;
        public static bool DisableExperienceDowngradeCopy = true;
        public static bool DisableUnsupportedUpgradeCopy = true;
        public static bool AllowAutoMasterPageUpdate = true;
        /// <summary>
        /// The version string is parsed once, at type initialization. Version instances compare
        /// component by component and numerically, so 14.0.5138.5001 is above 14.0.600.0.
        /// </summary>
        public static Version MinVersionMixedModeAuthenticationCopy = new Version("14.0.5138.5001");
      
      #endregion

      #region Static functions

      /// <summary>
      /// Walks every column name and compares it using the current culture, ignoring case, so
      /// asking for "TP_ID" finds a column named tp_ID. A reader with FieldCount 0 gives false.
      /// </summary>
      public static bool ReaderContainsField(IDataReader reader, string fieldName)
      {
         for (int i = 0; i < reader.FieldCount; ++i)
         {
            var readerfieldName = reader.GetName(i);
            if (readerfieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
               return true;
         }
         return false;
      }

      /// <summary>
      /// Null or empty input becomes "/". Otherwise a slash is added only when one is missing:
      /// "sites/a" gives "/sites/a", and "/a" is returned unchanged.
      /// </summary>
      public static string PrependSlash(string path)
      {
         if (string.IsNullOrEmpty(path))
         {
            path = "/";
         }
         else if (!path.StartsWith("/"))
         {
            path = "/" + path;
         }
         return path;
      }

      /// <summary>
      /// Joins two segments with one slash at the seam. "a/" and "/b", "a" and "/b", and "a" and
      /// "b" all give "a/b". If dirName is null or empty, leafName is returned as is, even when
      /// leafName is null. Only one slash is trimmed at the seam, so "a//" and "/b" still give
      /// "a///b".
      /// </summary>
      public static string CombineSharePointPaths(string dirName, string leafName)
      {
         const string functionName = "SharePointStaticFunctions::CombineSharePointPaths";
         Logger.MethodStart(functionName);

         string combinedUrl = string.Empty;
         if (string.IsNullOrEmpty(dirName))
         {
            combinedUrl = leafName;
         }
         else if (string.IsNullOrEmpty(leafName))
         {
            combinedUrl = dirName;
         }
         else if (dirName.EndsWith("/") &&
            leafName.StartsWith("/"))
         {
            // Both sides carry a slash, so the leaf's leading slash is dropped to keep only one.
            combinedUrl = dirName + leafName.Substring(1);
         }
         else if (dirName.EndsWith("/") ||
            leafName.StartsWith("/"))
         {
            // Exactly one side carries the slash, so plain concatenation already gives a single
            // slash.
            combinedUrl = dirName + leafName;
         }
         else
         {
            combinedUrl = dirName + "/" + leafName;
         }

         Logger.MethodEnd(functionName);
         return combinedUrl;
      }

      /// <summary>
      /// Folds the items left to right through the two-string overload. Null items are skipped and
      /// every other item is converted with ToString. For example, ("a", null, 5, "/b") gives
      /// "a/5/b". Because the fold starts from the empty string, the first item passes through
      /// without a leading slash. An empty list returns an empty string.
      /// </summary>
      public static string CombineSharePointPaths(params object[] list)
      {
         string combinedPath = string.Empty;
         for (int i = 0; i < list.Length; i++)
         {
            if (list[i] != null)
            {
               combinedPath = CombineSharePointPaths(combinedPath, list[i].ToString());
            }
         }
         return combinedPath;
      }

      /// <summary>
      /// Compares byte by byte and returns at the first difference. A null on either side gives
      /// false, even when both are null. Two empty arrays compare equal.
      /// </summary>
      public static bool EqualByteArrays(byte[] a, byte[] b)
      {
         const string functionName = "SharePointStaticFunctions::EqualByteArrays";
         Logger.MethodStart(functionName);

         if (a == null || b == null)
         {
            Logger.MethodEnd(functionName);
            return false;
         }

         if (a.Length != b.Length)
         {
            Logger.MethodEnd(functionName);
            return false;
         }

         for (int i = 0; i < a.Length; i++)
         {
            if (a[i] != b[i])
            {
               Logger.MethodEnd(functionName);
               return false;
            }
         }

         Logger.MethodEnd(functionName);
         return true;
      }

      /// <summary>
      /// Prefix test: true when sourceContentTypeId begins with every byte of contentTypeId. For
      /// example, {1,2,3} contains {1,2} but not {2,3}. A null on either side gives false, and so
      /// does a contentTypeId longer than the source. An empty contentTypeId throws instead of
      /// returning.
      /// </summary>
      public static bool ContainsContentTypeId(byte[] sourceContentTypeId, byte[] contentTypeId)
      {
         const string functionName = "SharePointStaticFunctions::ContainsContentTypeId";
         Logger.MethodStart(functionName);

         if (sourceContentTypeId == null || contentTypeId == null)
         {
            Logger.MethodEnd(functionName);
            return false;
         }

         if (contentTypeId.Length < 1)
         {
            throw new Exception(string.Format("{0} - contentTypeId's length is less than 1.", functionName));
         }

         if (sourceContentTypeId.Length < contentTypeId.Length)
         {
            Logger.MethodEnd(functionName);
            return false;
         }

         for (int i = 0; i < contentTypeId.Length; i++)
         {
            if (sourceContentTypeId[i] != contentTypeId[i])
            {
               Logger.MethodEnd(functionName);
               return false;
            }
         }

         Logger.MethodEnd(functionName);
         return true;
      }

      /// <summary>
      /// Builds a comma-separated column list in two passes. The first pass emits the default
      /// columns that no field column maps to. The second pass emits each non-computed field column
      /// once. A field with RowOrdinal above 0 is keyed by its name without the ordinal suffix, so
      /// repeated ordinals of one base column appear only once. Example: with defaults {tp_ID,
      /// tp_Size} and fields tp_Size and nvarchar1, neither computed, the result is "tp_ID,
      /// tp_Size, nvarchar1".
      /// </summary>
      public static string BuildAllUserDataColumnNamesString(string[] defaultColumns, List<FieldColumn> fieldsColumns)
      {
         const string functionName = "SharePointStaticFunctions::BuildAllUserDataColumnNamesString";
         Logger.MethodStart(functionName);

         var dataMerger = new MultiOrdinalRowsDataMerger();
         var sb = new System.Text.StringBuilder();
         var colMap = new Dictionary<string, string>();

         // This loop only records which base names the fields use; it emits nothing. Computed
         // fields are recorded here too, so a default column with the same name as a computed
         // field is left out of both passes.
         foreach (var fieldsColumn in fieldsColumns)
         {
            var colName = fieldsColumn.Name;
            if (fieldsColumn.RowOrdinal > 0)
               colName = dataMerger.GetColumnNameWithoutOrdinalSuffix(fieldsColumn);
            if (!colMap.ContainsKey(colName))
               colMap.Add(colName, fieldsColumn.DisplayName);
         }

         foreach (string columnName in defaultColumns)
         {
            if (!colMap.ContainsKey(columnName))
            {
               if (sb.Length == 0)
               {
                  sb.Append(columnName);
               }
               else
               {
                  sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", columnName);
               }
            }
         }

         // Clearing the map lets the second pass drop repeated field names on its own, independent
         // of the first pass.
         colMap.Clear();
         foreach (var fieldsColumn in fieldsColumns)
         {
            // Ignore the column if it is a computed column.
            if (!AllUserData.ComputedColumns.Contains(fieldsColumn.Name))
            {
               var colName = fieldsColumn.Name;
               if (fieldsColumn.RowOrdinal > 0)
                  colName = dataMerger.GetColumnNameWithoutOrdinalSuffix(fieldsColumn);
               if (!colMap.ContainsKey(colName))
               {
                  colMap.Add(colName, fieldsColumn.DisplayName);
                  if (sb.Length == 0)
                  {
                     sb.Append(colName);
                  }
                  else
                  {
                     sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", colName);
                  }
               }
            }
         }

         Logger.MethodEnd(functionName, sb.ToString());
         return sb.ToString();
      }

      /// <summary>
      /// Keeps the first WSFieldColumn for each ColName, in input order. A later repeat is kept
      /// only when its RowOrdinal is above 0, renamed with that ordinal appended by
      /// MultiOrdinalRowsDataMerger. Repeats with ordinal 0 are dropped.
      /// </summary>
      public static List<WSFieldColumn> removeDuplicates(List<WSFieldColumn> fieldsColumns)
      {
         var hashTable = new Dictionary<string, int>();
         var returnList = new List<WSFieldColumn>();
         foreach (WSFieldColumn fieldColumn in fieldsColumns)
         {
            if (!hashTable.ContainsKey(fieldColumn.ColName))
            {
               hashTable.Add(fieldColumn.ColName, 0);
               returnList.Add(fieldColumn);
            }
            else
            {
               if (fieldColumn.RowOrdinal > 0)
               {
                  var colName = fieldColumn.ColName;
                  colName = MultiOrdinalRowsDataMerger.AppendOrdinalSuffixToColumnName(fieldColumn.ColName,
                     fieldColumn.RowOrdinal);
                  var colCopy = fieldColumn;
                  colCopy.ColName = colName;
                  // Dictionary.Add throws if the suffixed name is already in the map, for example
                  // when two repeats share the same ordinal.
                  hashTable.Add(colCopy.ColName, 0);
                  returnList.Add(colCopy);
               }
            }
         }
         return returnList;
      }

      /// <summary>
      /// Renders the bytes as an upper-case hex literal for SQL text: {0x0A, 0xFF} gives "0x0AFF".
      /// Null gives null, and an empty array gives just "0x".
      /// </summary>
      public static string ConvertByteArrayToString(byte[] bytes)
      {
         if (bytes == null)
         {
            return null;
         }

         string s = System.BitConverter.ToString(bytes).ToUpper();

         // Hyphens need to be removed for SQL.
         s = string.Format("0x{0}", s.Replace("-", ""));
         return s;
      }

      /// <summary>
      /// Walks the DataTable columns in order. Each column whose name equals a field's Name,
      /// case-sensitively, gets one ColumnInfo per matching field, flagged IsAField and carrying
      /// that field's DisplayName. A column that no field matches keeps its own name as its display
      /// name.
      /// </summary>
      public static List<ColumnInfo> GetColumnDefinitions(DataTable data, 
                                          List<FieldColumn> fieldColumns,
                                          ListFlags.Flag listFlags)
      {
         const string functionName = "SharePointStaticFunctions::GetColumnDefinitions";
         Logger.MethodStart(functionName);

         var returnList = new List<ColumnInfo>(data.Columns.Count);

         // loop through every column and match it to it's corresponding fieldsColumn

         foreach (DataColumn column in data.Columns)
         {
            var colName = column.ColumnName;
            var colType = column.DataType;
            var displayName = colName;

            bool found = false;

            foreach (FieldColumn fieldsColumn in fieldColumns)
            {
               ColumnInfoFlags flags = 0;

               if (fieldsColumn.Name == colName)
               {
                  displayName = fieldsColumn.DisplayName;
                  flags |= ColumnInfoFlags.IsAField;

                  // Only the ntext prefix is checked here, whereas GetColumnFlags also recognizes
                  // nvarchar, int, float and other type prefixes.
                  if (colName.StartsWith("ntext", StringComparison.OrdinalIgnoreCase))
                  {
                     flags |= ColumnInfoFlags.DataType_NText;
                  }
                  returnList.Add(new ColumnInfo(colName, displayName, colType, flags));
                  found = true;
               }
            }

            if (!found)
            {
               bool add = false;
               // The comparison is ordinal and case-sensitive. An unmatched tp_InstanceID column
               // is added only when ListFlags.NonSeriesList holds for listFlags; every other
               // unmatched column is always added.
               if (colName.Equals("tp_InstanceID"))
               {
                  if (ListFlags.NonSeriesList(listFlags))
                  {
                     add = true;
                  }
               }
               else
               {
                  add = true;
               }

               if (add)
               {

                  ColumnInfoFlags flags = 0;
                  if (colName.StartsWith("ntext", StringComparison.OrdinalIgnoreCase))
                  {
                     flags |= ColumnInfoFlags.DataType_NText;
                  }
                  returnList.Add(new ColumnInfo(colName, displayName, colType, flags));
               }
            }
         }

         Logger.MethodEnd(functionName);
         return returnList;
      }

      /// <summary>
      /// Appends a ColumnInfo whose name and type come from the DataColumn and whose display name
      /// comes from the field. The flags are derived from the field's ColName rather than the
      /// column name. Returns the same list it was given.
      /// </summary>
      private static List<ColumnInfo> AddRow(DataColumn column, WSFieldColumn fieldColumn, List<ColumnInfo> returnList)
      {
         Type type = column.DataType;

         ColumnInfoFlags flags = GetColumnFlags(fieldColumn.ColName, true);

         returnList.Add(new ColumnInfo(column.ColumnName, fieldColumn.DisplayName, type, flags));

         return returnList;
      }

      /// <summary>
      /// Derives type flags from the name's prefix, ignoring case: "nvarchar3" gets
      /// DataType_NVarChar and "float1" gets DataType_Float. A name with no known prefix, such as
      /// tp_ID, gets no type flag. When isAFieldsColumn is true, IsAField is also set.
      /// </summary>
      private static ColumnInfoFlags GetColumnFlags(string colName, bool isAFieldsColumn)
      {
         ColumnInfoFlags flags = 0;

         if (isAFieldsColumn)
         {
            // tp_DirName never gets IsAField, even when it comes from a field list.
            if (!colName.Equals("tp_DirName", StringComparison.OrdinalIgnoreCase))
            {
               flags |= ColumnInfoFlags.IsAField;
            }
         }

         if (colName.StartsWith("ntext", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_NText;
         }
         if (colName.StartsWith("nvarchar", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_NVarChar;
         }
         if (colName.StartsWith("sql_variant", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_SQLVariant;
         }
         if (colName.StartsWith("int", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_Int;
         }
         if (colName.StartsWith("float", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_Float;
         }
         if (colName.StartsWith("datetime", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_DateTime;
         }
         if (colName.StartsWith("bit", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_Bit;
         }
         if (colName.StartsWith("uniqueidentifier", StringComparison.OrdinalIgnoreCase))
         {
            flags |= ColumnInfoFlags.DataType_UniqueIdentifier;
         }

         return flags;
      }

      /// <summary>
      /// Adds entries in field order first, then appends the table columns that no field names, and
      /// finally keeps only the first entry for each display name. A field whose ColName is not in
      /// the table still gets an entry, backed by a new string-typed DataColumn created with an
      /// empty expression.
      /// </summary>
      public static List<ColumnInfo> GetWSColumnDefinitions(DataTable data, List<WSFieldColumn> fieldColumns)
      {
         const string functionName = "SharePointStaticFunctions::GetWSColumnDefinitions";
         Logger.MethodStart(functionName);

         List<ColumnInfo> returnList = new List<ColumnInfo>(data.Columns.Count);
         string colNames = "";

         foreach (WSFieldColumn fieldColumn in fieldColumns)
         {
            if (data.Columns.Contains(fieldColumn.ColName))
            {
               returnList = AddRow(data.Columns[fieldColumn.ColName], fieldColumn, returnList);
            }
            else
            {
               returnList = AddRow(new DataColumn(fieldColumn.ColName, typeof(string), ""), fieldColumn, returnList);
            }
            // Names are accumulated as "a;b;", so the second loop can test membership by searching
            // for "name;".
            colNames += fieldColumn.ColName + ";";
         }

         foreach (DataColumn column in data.Columns)
         {
            if (colNames.IndexOf(column.ColumnName + ";") == -1)
            {
               // A column that exists only in the table is not a field, so it gets type flags but
               // never IsAField, and its display name is its column name.
               ColumnInfoFlags flags = GetColumnFlags(column.ColumnName, false);

               returnList.Add(new ColumnInfo(column.ColumnName,
                                             column.ColumnName,
                                             column.DataType,
                                             flags));
            }
         }

         // Find and remove duplicate ColInfos, which cause a copy failure on the Write.
         Dictionary<string, int> hashTable = new Dictionary<string, int>();

         // The comparison on displayName is case-sensitive and earlier entries win. A field's
         // entry therefore beats a table-only column that shows the same name.
         List<ColumnInfo> returnedList = new List<ColumnInfo>();

         foreach (ColumnInfo fieldColumn in returnList)
         {
            if (!hashTable.ContainsKey(fieldColumn.displayName))
            {
               hashTable.Add(fieldColumn.displayName, 0);
               returnedList.Add(fieldColumn);
            }
         }

         Logger.MethodEnd(functionName);
         return returnedList;
      }

      /// <summary>
      /// Finds the first child of parentNode named Fields, in any case. Each Field or FieldRef
      /// under it that yields a usable ColName becomes a WSFieldColumn, in document order. If there
      /// is no Fields element, the result is an empty list. Fields carrying a List attribute are
      /// counted against lookupFieldThreshold: with a threshold of 2, the third such field and
      /// every one after it are skipped with a warning. A threshold of 0 skips all of them.
      /// </summary>
      public static List<WSFieldColumn> GetFieldsColumnMappings(XmlNode parentNode, int lookupFieldThreshold)
      {
         const string functionName = "SharePointWSItem.GetFieldsColumnMappings";
         Logger.MethodStart(functionName, parentNode);

         try
         {
            var fieldsColumns = new List<WSFieldColumn>();

            // locate the <Fields> element
            System.Xml.XmlNode xmlFieldsParent = null;
            foreach (XmlNode node1 in parentNode.ChildNodes)
            {
               if (node1.Name.Equals("Fields", System.StringComparison.InvariantCultureIgnoreCase))
               {
                  xmlFieldsParent = node1;
                  break;
               }
            }

            if (xmlFieldsParent != null)
            {
               int lookupFields = 0;

               foreach (XmlNode node1 in xmlFieldsParent.ChildNodes)
               {
                  if (IsValidFieldElementNode(node1))
                  {
                     string colName = string.Empty;
                     string type = string.Empty;
                     string name = string.Empty;
                     string displayName = string.Empty;
                     byte rowOrdinal = 0;
                     bool isList = false;  // determines if this is a lookup column or not

                     // loop through the elements' attributes
                     foreach (System.Xml.XmlAttribute attr in node1.Attributes)
                     {
                        // The first attribute whose name starts with ColName and whose value is
                        // not in unwantedWSColumns wins; later ones are ignored. An attribute can
                        // set colName here and also match a case of the switch below.
                        if (attr.Name.StartsWith("ColName") &&
                           string.IsNullOrEmpty(colName) && !unwantedWSColumns.Contains(attr.Value))
                           colName = attr.Value;
                        switch (attr.Name)
                        {
                           case "Type": type = attr.Value; break;
                           case "Name": name = attr.Value; break;
                           case "DisplayName": displayName = attr.Value; break;
                           case "RowOrdinal":
                              // A missing or unparsable RowOrdinal, or a value outside 0 to 255,
                              // leaves the ordinal at 0.
                              if (!Byte.TryParse(attr.Value, out rowOrdinal))
                                 rowOrdinal = 0;
                              break;
                           // Only the attribute's presence matters; its value is never read.
                           case "List": isList = true; break;
                           default: break;
                        }
                     }

                     if (!string.IsNullOrEmpty(colName))
                     {
                        // The display name falls back to Name, then to ColName.
                        if (string.IsNullOrEmpty(displayName))
                        {
                           if (string.IsNullOrEmpty(name))
                           {
                              displayName = colName;
                           }
                           else
                           {
                              displayName = name;
                           }
                        }

                        // These built-in columns always use the column name as their display name,
                        // overriding both DisplayName and Name.
                        if (colName == "tp_HasAttachment"
                           || colName == "tp_LeafName"
                           || colName == "tp_ContentType"
                           || colName == "tp_UIVersionString"
                           || colName == "tp_Modified"
                           || colName == "tp_Created"
                           || colName == "tp_Author"
                           || colName == "tp_Editor"
                           )
                        {
                           displayName = colName;
                        }

                        // Limit the number of lookup columns since too many can slow downloads to a crawl.
                        bool goodToGo = true;
                        if (isList)
                        {
                           if (lookupFields < lookupFieldThreshold)
                           {
                              lookupFields++;
                           }
                           else
                           {
                              goodToGo = false;
                              Logger.Write(string.Format("Function: {0} - Maximum lookup fields exceeded.  Column '{1}' will not be displayed",
                                 functionName, colName), TraceLevel.Warning);
                           }
                        }

                        if (goodToGo)
                        {
                           fieldsColumns.Add(new WSFieldColumn(type, name, displayName, colName, rowOrdinal));
                        }
                     }
                  }
               }
            }

            return fieldsColumns;
         }
         finally
         {
            // The finally block runs on both normal return and exception, so every MethodStart
            // here is paired with a MethodEnd.
            Logger.MethodEnd(functionName);
         }
      }

      /// <summary>
      /// Adds the item only when List.Contains finds no equal item, where equality is whatever
      /// WSFieldColumn's Equals defines.
      /// </summary>
      static void ConditionallyAddToFieldColumns(List<WSFieldColumn> fieldsColumns, WSFieldColumn fieldColumnToAdd)
      {
         if (!fieldsColumns.Contains(fieldColumnToAdd))
         {
            fieldsColumns.Add(fieldColumnToAdd);
         }
      }

      /// <summary>
      /// Accepts only element nodes whose name is exactly Field or FieldRef, case-sensitively.
      /// Anything else, including text and comment nodes, is logged as a warning and rejected.
      /// </summary>
      static bool IsValidFieldElementNode(XmlNode node)
      {
         const string functionName = "SharePointStaticFunctions::IsValidFieldElementNode";
         Logger.MethodStart(functionName);

         bool isValid = false;

         if (node.NodeType == XmlNodeType.Element)
         {
            if (node.Name.Equals("Field") || node.Name.Equals("FieldRef"))
            {
               isValid = true;
            }
         }

         if (!isValid)
         {
            Logger.Write(string.Format("Unrecognized field node.  Function: {0}  Node: {1}", functionName, node.ToString()), TraceLevel.Warning);
         }

         Logger.MethodEnd(functionName);
         return isValid;
      }

      /// <summary>
      /// Copies the bytes that come before the first zero: {1, 1, 0, 5} gives {1, 1}. An empty
      /// array, or one that starts with zero, gives null. An array with no zero byte is copied
      /// whole.
      /// </summary>
      public static byte[] GetContentTypeIdPrefix(byte[] contentTypeId)
      {
         byte[] tp_ContentTypeIdPrefix = null;

         // find index of first byte that has a value  of zero (contentTypeId was initialized to all zeros).
         int i = 0;
         for (i = 0; i < contentTypeId.GetLength(0) && contentTypeId[i] != 0; i++) { }

         if (i > 0)
         {
            tp_ContentTypeIdPrefix = new byte[i];

            for (int j = 0; j < i; j++)
            {
               tp_ContentTypeIdPrefix[j] = contentTypeId[j];
            }
         }

         return tp_ContentTypeIdPrefix;
      }

      /// <summary>
      /// Cuts the array at its last zero byte: {1, 0, 2, 0, 3} gives {1, 0, 2} and true. With no
      /// zero byte, the out value stays null and the method returns false. A single zero at index 0
      /// gives an empty array and true.
      /// </summary>
      public static bool GetParentContentTypeId(byte[] contentTypeId, out byte[] parentContentTypeId)
      {
         parentContentTypeId = null;
         int parentIdIndex = Array.FindLastIndex(contentTypeId, new Predicate<byte>(IsByteZero));
         
         if (parentIdIndex >= 0)
         {
            parentContentTypeId = new byte[parentIdIndex];
            Array.Copy(contentTypeId, parentContentTypeId, parentIdIndex);
         }
         else return false;

         return true;
      }

      /// <summary>
      /// Returns a new list whose only element is the array that was passed in.
      /// </summary>
      public static List<byte[]> GetAllParentContentTypes(byte[] contentTypeId)
      {
         List<byte[]> parentContentTypes = new List<byte[]>();
         parentContentTypes.Add(contentTypeId);

         return parentContentTypes;
      }

      static bool IsByteZero(byte b)
      {
         return (b == 0);
      }

      /// <summary>
      /// Always ends by throwing. It builds "method - message", substituting UnknownFunction or
      /// NoErrorMessageProvided for a null or empty part, passes that text to Logger.Fail, then
      /// throws a plain Exception with the same text.
      /// </summary>
      public static void LogAndThrow(string methodName, string errorMessage, bool includeStackTrace = false)
      {
         string message = string.Format("{0} - {1}", 
            (string.IsNullOrEmpty(methodName))? "UnknownFunction" : methodName,
            (string.IsNullOrEmpty(errorMessage)) ? "NoErrorMessageProvided" : errorMessage);

         Logger.Fail(message, includeStackTrace);
         throw new Exception(message);
      }

      public static ContentTypeIdInfo GetContentTypeIdInfo(string contentTypeId)
      {
         // The array holds (length - 1) / 2 bytes. For "0x0101", length 6 gives 2 bytes.
         byte[] contentTypeIdBytes = new byte[(contentTypeId.Length - 1) / 2]; //1 leading character, 2 characters per byte.
         
         for (int i = 1; i < contentTypeId.Length /2; i++)
         {
              // For i = 1, Substring(2 * i, 2) starts at index 2, so the first two characters are
              // never read. "0x0101" yields {0x01, 0x01}. A pair that is not hex makes
              // Convert.ToByte throw.
              contentTypeIdBytes[i - 1] = Convert.ToByte(contentTypeId.Substring(2 * i, 2), 16);
         }

         return GetContentTypeIdInfo(contentTypeIdBytes);
      }

      /// <summary>
      /// Parses the supplied content type Id into the base content Id
      /// and content type Id.
      /// </summary>
      /// <param name="contentTypeId"></param>
      /// <returns></returns>
      public static ContentTypeIdInfo GetContentTypeIdInfo(byte[] contentTypeId)
      {
         const string functionName = "SharePointStaticFunctions::GetContentTypeIdInfo";
         Logger.MethodStart(functionName);

         ContentTypeIdInfo conentTypeInfo = new ContentTypeIdInfo();

         try
         {
            byte byteDelimiter = 0;
            // Pieces are kept in order under the keys "0", "1", "2" and so on, with one key per
            // segment.
            Dictionary<string, List<byte>> pieces = new Dictionary<string, List<byte>>();
            int i = 0;
            int guidLength = new Guid().ToByteArray().Length;
            pieces.Add(i.ToString(), new List<byte>());

            foreach (byte b in contentTypeId)
            {
               if (b == byteDelimiter)
               {
                  // Piece 0 ends at the first zero byte. In later pieces, a zero counts as data
                  // until the current piece holds a full Guid's 16 bytes; only then does a zero
                  // open a new piece.
                  if (i >= 1 && pieces[i.ToString()].Count < guidLength)
                  {
                     pieces[i.ToString()].Add(b);
                  }
                  else
                  {
                     i++;
                     pieces.Add(i.ToString(), new List<byte>());
                  }
               }
               else
                  pieces[i.ToString()].Add(b);
            }

            List<byte> listContentTypeIdBytes = new List<byte>();

            // Worked example: for {1, 1, 0, 16 bytes A, 0, 16 bytes B}, the pieces are {1, 1}, A
            // and B. The base is {1, 1}, and ContentTypeId is {1, 1, 0, A}, which joins every
            // piece except the last, with no delimiter after the second-to-last. ListContentTypeId
            // is the whole input. With no zero byte at all, only one piece exists, so
            // ContentTypeId ends up empty.
            for (int j = 0; j < pieces.Count; j++)
            {
               if (j == 0)
               {
                  conentTypeInfo.BaseContentTypeId = pieces[j.ToString()].ToArray();
               }
               if (j != pieces.Count - 1)
               {
                  listContentTypeIdBytes.AddRange(pieces[j.ToString()].ToArray());

                  //if this is the 2nd to last position, don't append the final delimiter.
                  if (j != pieces.Count - 2)
                  {
                     listContentTypeIdBytes.Add(byteDelimiter);
                  }
               }
               else
               {
                  conentTypeInfo.ContentTypeId = listContentTypeIdBytes.ToArray();
                  conentTypeInfo.ListContentTypeId = contentTypeId;
               }
            }

            // CustomContentTypeId is set only when there are three or more pieces; one or two
            // pieces leave it untouched.
            if (pieces.Count >= 3)
            {
               conentTypeInfo.CustomContentTypeId = true;
            }
         }
         finally
         {
            Logger.MethodEnd(functionName);
         }

         return conentTypeInfo;
      }

      /// <summary>
      /// Reads length bytes starting at startingIndex as a big-endian number: {0x00, 0x00, 0x01,
      /// 0x02} gives 258. On little-endian machines the copy is reversed before BitConverter reads
      /// it. A length below 4 makes ToInt32 throw. With a longer length on a little-endian machine,
      /// only the last four bytes of the range count.
      /// </summary>
      public static int ByteArrayToInt32(byte[] array, int startingIndex, int length)
      {
         byte[] target = new byte[length];
         Array.Copy(array, startingIndex, target, 0, length);
         if (BitConverter.IsLittleEndian)
            Array.Reverse(target);

         return BitConverter.ToInt32(target, 0);
      }

      /// <summary>
      /// Works the same way as ByteArrayToInt32, but ToInt64 needs a length of at least 8 bytes.
      /// </summary>
      public static Int64 ByteArrayToInt64(byte[] array, int startingIndex, int length)
      {
         byte[] target = new byte[length];
         Array.Copy(array, startingIndex, target, 0, length);
         if (BitConverter.IsLittleEndian)
            Array.Reverse(target);

         return BitConverter.ToInt64(target, 0);
      }

      /// <summary>
      /// Reads from the row the reader is currently on. store_blob_id and store_pool_id are copied
      /// into arrays trimmed to the byte count that GetBytes reports, at most 255 each.
      /// blob_store_id is unboxed to short, so it must be stored as Int16; any other type,
      /// including DBNull, makes the cast throw.
      /// </summary>
      internal static void DecodeBlobInfo(ref byte[] storeBlobId, ref byte[] storePoolId, ref short blobStoreId,
         System.Data.IDataReader blobInfoReader)
      {
         int ordStoreBlobId = blobInfoReader.GetOrdinal("store_blob_id");
         byte[] id = new byte[SharePointStaticFunctions.STORE_BLOB_ID_LENGTH];
         long storeBlobIdLen = blobInfoReader.GetBytes(ordStoreBlobId, 0, id, 0, SharePointStaticFunctions.STORE_BLOB_ID_LENGTH);
         storeBlobId = new byte[storeBlobIdLen];
         Array.Copy(id, 0, storeBlobId, 0, storeBlobIdLen);

         int ordBlobStoreId = blobInfoReader.GetOrdinal("blob_store_id");
         blobStoreId = (short)blobInfoReader.GetValue(ordBlobStoreId);

         int ordStorePoolId = blobInfoReader.GetOrdinal("store_pool_id");
         byte[] poolId = new byte[SharePointStaticFunctions.STORE_POOL_ID_LENGTH];
         long storePoolIdLen = blobInfoReader.GetBytes(ordStorePoolId, 0, poolId, 0, SharePointStaticFunctions.STORE_POOL_ID_LENGTH);
         storePoolId = new byte[storePoolIdLen];
         Array.Copy(poolId, 0, storePoolId, 0, storePoolIdLen);
      }

      /// <summary>
      /// Unboxes pool_id from the current row, so the value must be stored as Int32.
      /// </summary>
      internal static int DecodeBlobPoolID(System.Data.IDataReader poolInfoReader)
      {
         int ordPoolId = poolInfoReader.GetOrdinal("pool_id");
         return (int)(poolInfoReader.GetValue(ordPoolId));
      }

      /// <summary>
      /// After checking both providers and storeBlobId, wraps them together with storeBlobId and
      /// blobStoreId in a SharePointRBSDatabaseDataProvider and hands that to
      /// rbsProvider.GetDataReader. The reader it returns, along with its streamColumn and
      /// wroteToFile values, passes straight back to the caller. storePoolId, outputFilename and
      /// rbsProvider are passed through without checks.
      /// </summary>
      public static System.Data.IDataReader FindBlobStream(ISharePointContentDatabaseDataProvider contentDbProvider, ISharePointItemDataProvider itemDataProvider,
         byte[] storeBlobId, byte[] storePoolId, short blobStoreId, IRBSProviderList rbsProvider,
         string outputFilename, out int streamColumn, out bool wroteToFile)
      {            
         if (contentDbProvider == null)
         {
            throw new ArgumentNullException("'contentDbProvider' cannot be null.");
         }

         if (itemDataProvider == null)
         {
            throw new ArgumentNullException("'itemDataProvider' cannot be null.");
         }

         if (storeBlobId == null)
         {
            throw new ArgumentException("'storeBlobId' is invalid.");
         }

         streamColumn = -1;
         SharePointRBSDatabaseDataProvider d = new SharePointRBSDatabaseDataProvider(contentDbProvider, itemDataProvider, storeBlobId, blobStoreId);
         return rbsProvider.GetDataReader(d, storePoolId, outputFilename, out streamColumn, out wroteToFile);
      }

      /// <summary>
      /// Returns a new table with the source's schema, since Clone copies structure and not rows,
      /// holding copies of the rows that match selectQuery. Rows come in sortExpr order when one is
      /// given; otherwise Select's default order is used. The source table is not modified.
      /// </summary>
      public static DataTable SelectDataTable(DataTable sourceTable, string selectQuery, string sortExpr)
      {
         if (sourceTable == null)
            throw new ArgumentNullException("sourceTable");
         if (string.IsNullOrEmpty(selectQuery))
            throw new ArgumentException("'selectQuery' cannot be null or empty.");

         DataRow[] filteredRows = null;
         if (sortExpr != null)
            filteredRows = sourceTable.Select(selectQuery, sortExpr);
         else
            filteredRows = sourceTable.Select(selectQuery);
         DataTable returnTable = sourceTable.Clone();

         // Loop through every row in the filteredRows and import it into the returnTable
         foreach (DataRow row in filteredRows)
            returnTable.ImportRow(row);

         return returnTable;
      }

      /// <summary>
      /// Parses both strings as System.Version and returns CompareTo's sign. "14.0.5138" against
      /// "14.0.600" is positive because components compare numerically, and "1.0" against "1.0.0"
      /// is negative because a missing build number ranks lower. A null or malformed string throws.
      /// </summary>
      public static int CompareVersionStrings(string version1, string version2)
      {
         var v1 = new System.Version(version1);
         var v2 = new System.Version(version2);
         return v1.CompareTo(v2);
      }

      #endregion
   }
}
