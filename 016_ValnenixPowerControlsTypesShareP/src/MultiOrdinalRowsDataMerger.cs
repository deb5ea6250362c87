namespace Valnenix.PowerControls.Types.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Valnenix.Diagnostics;
    using System.Text;

    /// <summary>
    /// Builds up and supports the merging logic for handling more then 4000 columns in SharePoint
    /// Class for merging data from tables containing multiplied rows of one and the same item into a single row
    /// </summary>
    public class MultiOrdinalRowsDataMerger : IDisposable
    {
        /// <summary>
        /// Suffix used for addressing columns containing exceeding number of columns data.
        /// </summary>
        private const string SUFFIX = "__ord_";

        /// <summary>
        /// Column name containing Id value of the Item.
        /// </summary>
        private const string ID_COL_NAME = "tp_ID";

        /// <summary>
        /// Column name containing version of specific item.
        /// </summary>
        private const string VERSION_COL_NAME = "tp_Version";

        /// <summary>
        /// Column name containing ordinal rows numbers.
        /// </summary>
        private const string ORDINAL_ROWS_COL_NAME = "tp_RowOrdinal";

        /// <summary>
        /// Column name containing flag indicating whether row contains latest version of item.
        /// </summary>
        private const string IS_CURRENT_COL_NAME = "tp_IsCurrent";


        /// <summary>
        /// It merges two dimensional data (rows with multipliers and flat data with diagnostics columns) into a single flat table.
        /// </summary>
        /// <param name="sourceTableWithMultipliedRows">Underlying table with ordinal rows together with its columns mapping info.</param>
        /// <param name="columnsMappingInfo">Fields' columns info.</param>
        /// <param name="processAllRevisions">Boolean indicating if historical versions should be processed as well.</param>
        /// <returns>Flat table with merged data from both multiplied and not multiplied columns.</returns>
        public DataTable MergeItemsFromOrdinalRowsIntoSingleEntry(DataTable sourceTableWithMultipliedRows, List<FieldColumn> columnsMappingInfo, bool processAllRevisions)
        {
            string methodName = "MergeItemsFromOrdinalRowsIntoSingleEntry";
            Logger.MethodStart(methodName);

            DataTable flatTable = null;

            if (columnsMappingInfo != null && columnsMappingInfo.Exists(c => c.RowOrdinal > 0)
                && sourceTableWithMultipliedRows != null)
            {
                //Create one complete row of item, which consists from ordinal rows.
                flatTable = sourceTableWithMultipliedRows.Clone();

                //Get "multiplied rows" fields' mapping info
                List<FieldColumn> exceedingColumns = columnsMappingInfo.Where(c => c.RowOrdinal > 0).ToList();

                //Create new table structure for exceeding columns
                DataColumn[] newTableColumns = CreateAndSetColumnsSchemaInfo(exceedingColumns, sourceTableWithMultipliedRows.Columns);
                flatTable.Columns.AddRange(newTableColumns);

                // create dictionary containing all rows grouped by item ids
                EnumerableRowCollection<DataRow> underlyingTableRows = sourceTableWithMultipliedRows.AsEnumerable();
                Dictionary<int, List<DataRow>> rowsToFlatten = underlyingTableRows.GroupBy(item => item.Field<int>(ID_COL_NAME))
                    .ToDictionary(item => item.Key, item => item.ToList());
                List<Tuple<int, int>> itemsCurrentVersionsPairs = underlyingTableRows.Select(r => new Tuple<int, int>(r.Field<int>(ID_COL_NAME), r.Field<int>(VERSION_COL_NAME))).Distinct().ToList();
                Dictionary<int, int> itemsLatestVersionNumbers = GetItemsLatestVersionNumbers(itemsCurrentVersionsPairs);

                //Go through the dictionary items: [item_id, [list_of_item_rows:(ItemData || ItemData(ordinal #1) || ... || ItemData(ordinal_#n)]]
                foreach (Tuple<int, int> itemId in itemsCurrentVersionsPairs)
                {
                    //"SELECT-like" filtering of rows based on expected versions (current or all)
                    //Avoiding proceeding of deleted items.
                    if (processAllRevisions || itemId.Item2 >= itemsLatestVersionNumbers[itemId.Item1])
                    {
                        //We process main part of the row
                        DataRow importedRow = TryGetProperRowForItem(rowsToFlatten[itemId.Item1], itemId);
                        if (importedRow != null)
                        {
                            //Import proper item row into new expanded table
                            flatTable.ImportRow(importedRow);
                            int lastRowNumIdx = flatTable.Rows.Count - 1;
                            DataRow multiValsRow = flatTable.Rows[lastRowNumIdx];

                            //Using mapped extra columns info for setting of corresponding columns values
                            if (multiValsRow != null)
                            {
                                foreach (FieldColumn colInfo in exceedingColumns)
                                {
                                    //In this case, we are dealing with additional columns, so we need to get appropriate item related to this row order number
                                    DataRow actualRowItem = TryGetProperRowForItem(rowsToFlatten[itemId.Item1], itemId, colInfo.RowOrdinal);
                                    if (actualRowItem != null)
                                    {
                                        multiValsRow[colInfo.Name] = actualRowItem[GetColumnNameWithoutOrdinalSuffix(colInfo)];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Single column overloads... the most common case for everything under 4000 columns,
                // so save cycles and resources.
                flatTable = sourceTableWithMultipliedRows;
            }

            Logger.MethodEnd(methodName);
            return flatTable;
        }

        private Dictionary<int, int> GetItemsLatestVersionNumbers(List<Tuple<int, int>> itemsCurrentVersionsPairs)
        {
            return itemsCurrentVersionsPairs.GroupBy(i => i.Item1)
                .Select(i => new KeyValuePair<int, int>(i.Key, i.Max(ii => ii.Item2)))
                .ToDictionary(i => i.Key, i => i.Value);
        }

        private DataRow TryGetProperRowForItem(List<DataRow> sourceTableWithMultipliedRows, Tuple<int, int> itemId, byte ordinalRowNumber = 0)
        {
            DataRow result = null;
            try
            {
                result = GetProperRowContainingValue<byte>(sourceTableWithMultipliedRows, itemId, ordinalRowNumber);
            }
            catch (InvalidCastException)
            {
                try
                {
                    result = GetProperRowContainingValue<int>(sourceTableWithMultipliedRows, itemId, ordinalRowNumber);
                }
                catch (InvalidCastException e)
                {
                    Valnenix.Diagnostics.Logger.Write(string.Format("Invalid cast occurred while composing data from ordinal rows: {0}", e.Message), System.Diagnostics.TraceLevel.Error);
                    throw;
                }
            }
            return result;
        }

        /// <summary>Filters "multiplied rows" table and gets the DataRow containing proper inflated data</summary>
        /// <param name="sourceTableWithMultipliedRows">Underlying table with ordinal rows (with its columns mapping info).</param>
        /// <param name="itemId">Item list and "row" identifier.</param>
        /// <param name="ordinalRowNumber">Ordinal row number for data selection (0 - for default one).</param>
        /// <returns>DataRow entry containing appropriate values for current iteration or null, if no row found for a given Id</returns>
        private DataRow GetProperRowContainingValue<T>(List<DataRow> sourceTableWithMultipliedRows, Tuple<int, int> itemId, T ordinalRowNumber = default(T))
        {
            DataRow result = null;

            /*Inline filtering equivalent for "SELECT * FROM #ExpandedList  where [Item ID]= @CreatedItemId and [ordinalRowNum]=@ordinalRowNumber UNION ALL
                SELECT * FROM #ExpandedList  where [Item ID]= @CreatedItemId and [IsCurrent]='1' and [ordinalRowNum]=@ordinalRowNumber*/

            //Check for specific version in case we're going to get historical revision as well
            result = sourceTableWithMultipliedRows.FirstOrDefault(r => (int)r[VERSION_COL_NAME] == itemId.Item2 && ((T)r[ORDINAL_ROWS_COL_NAME]).Equals(ordinalRowNumber));
            if (result == null)
            {
                //Otherwise, we expect current version
                result = sourceTableWithMultipliedRows.FirstOrDefault(r => (bool)r[IS_CURRENT_COL_NAME] == true && ((T)r[ORDINAL_ROWS_COL_NAME]).Equals(ordinalRowNumber));
            }
            return result;
        }

        /// <summary>New columns schema creation in accordance with original columns.</summary>
        /// <param name="exceedingColumns">Info about columns in excess (indexes, names, etc.).</param>
        private DataColumn[] CreateAndSetColumnsSchemaInfo(List<FieldColumn> exceedingColumns, DataColumnCollection sourceTableColumns)
        {
            DataColumn[] newColumns = CreateDataColumnsWithMappedNames(exceedingColumns);
            SetTypesForExceedingColumnsAccordinglyToTheirSources(newColumns, sourceTableColumns);

            return newColumns;
        }

        /// <summary>Generates DataColumns object with exceeding columns data retrieved from  SharePoint field column instances</summary>
        /// <param name="columnsMappingInfo">SharePoint field columns related to the hacked schemas with > 4000 number of columns.</param>
        /// <returns>Array with initialized standard DataColumns</returns>
        private DataColumn[] CreateDataColumnsWithMappedNames(List<FieldColumn> columnsMappingInfo)
        {
            List<DataColumn> dataColumns = new List<DataColumn>();

            foreach (var exceedingColumn in columnsMappingInfo)
            {
                DataColumn newColumn = new DataColumn(exceedingColumn.Name);
                newColumn.Caption = exceedingColumn.DisplayName;
                dataColumns.Add(newColumn);
            }

            return dataColumns.ToArray();
        }

        /// <summary>By using DataColumn referential within original table structure we atomatically makes newly created columns 
        /// of the same data types as used within original table.</summary>
        /// <param name="exceedingColumnsToUpdate">New extra colums infrastructure where we need to set its types before native init..</param>
        /// <param name="allFieldColumns">Original columns referent.</param>
        private void SetTypesForExceedingColumnsAccordinglyToTheirSources(DataColumn[] exceedingColumnsToUpdate, DataColumnCollection allFieldColumns)
        {
            foreach (DataColumn extraColumn in exceedingColumnsToUpdate)
            {
                try
                {
                    // Exceeding columns are extra database columns holding the MVL (numerical multiplier) value making them powerless to operate 
                    // by means of the SharePoint infrastructure (or at least optimization)... We are typing them and inserting of the MVL data into 
                    // the new columns beyond the SharePoint processing.
                    extraColumn.DataType = allFieldColumns[GetColumnNameWithoutOrdinalSuffix(extraColumn.ColumnName)].DataType;
                }
                catch (Exception)
                {
                    extraColumn.DataType = typeof(string);
                }
            }
        }

        ///<summary>Method for getting orifginal columns name without appended suffix.</summary>
        ///<param name="columnInfo">Field column containing proper column naming and referencing.</param>
        ///<returns>Column name without exceeding suffix (postfix).</returns>
        public string GetColumnNameWithoutOrdinalSuffix(FieldColumn columnInfo)
        {
            //Get origianl column name string and remove suffix part
            return columnInfo.Name.Replace(SUFFIX + columnInfo.RowOrdinal, "");
        }

        /// <summary>Method for getting orifginal columns name without appended suffix.</summary>
        /// <param name="columnNameWithSuffix">Field column containing proper column naming and referencing.</param>
        /// <returns>Original column name without exceeding suffix (postfix).</returns>
        public static string GetColumnNameWithoutOrdinalSuffix(string columnNameWithSuffix)
        {
            int suffixStartIndex = columnNameWithSuffix.IndexOf(SUFFIX);

            return suffixStartIndex > 0 ? columnNameWithSuffix.Remove(suffixStartIndex) : columnNameWithSuffix;
        }

        /// <summary>Method for appending of the columns name with exceeding sufix with ordinal number.</summary>
        /// <param name="originalColumnName">Name of the original column name.</param>
        /// <param name="rowOrdinalNumber">Ordinal number of the original column containing multiplied number of columns.</param>
        /// <returns>String data with original column name and exceeding suffix including row number.</returns>
        public static string AppendOrdinalSuffixToColumnName(string originalColumnName, int rowOrdinalNumber)
        {
            StringBuilder columnNameBuilder = new StringBuilder(originalColumnName);
            columnNameBuilder.Append(SUFFIX + rowOrdinalNumber);

            return columnNameBuilder.ToString();
        }

        #region IDisposable Members

        /// <summary>
        /// Implementation the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

    } //End of the class
} //End of namespace
