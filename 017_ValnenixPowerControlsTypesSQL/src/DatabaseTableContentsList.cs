/*
 * Loads a capped copy of one table's contents into an in-memory DataTable and serves the cells to
 * the list view by row index and column name. Load asks the data provider for one row more than
 * the limit and fills the DataTable from the reader in a callback, first the columns and then the
 * rows. It then sets IsDataLimited and, if the extra row arrived, removes it. Column headers come
 * straight from the column provider. Clear or Dispose drop the loaded data, and the next Load
 * reads the table again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseTableContentsList : IPowerControlsList, ISupportAsyncOperationInfo, IDisposable
    {
        /// <summary>
        /// The most rows ever kept after loading.
        /// </summary>
        private const int MAXIMUM_ROWS = 1000;
        /// <summary>
        /// Passed to both providers as the column cap, and compared with the table's real column
        /// count to set IsDataLimited.
        /// </summary>
        private const int MAXIMUM_COLUMNS = 1024;
        /// <summary>
        /// Passed to the data provider as the length limit for values; shortened values do not set
        /// IsDataLimited.
        /// </summary>
        private const int MAXIMUM_COLUMN_LENGTH = 301;
        
        private DataTable tableContents;
        
        private TableName tableName;

        private IDbTableColumnProvider columnProvider;

        private IDbPerformActionOnTableWithResultsTruncatedProvider dataProvider;

        protected bool disposed;
        
        public DatabaseTableContentsList(IDbTableColumnProvider columnProvider, IDbPerformActionOnTableWithResultsTruncatedProvider dataProvider, TableName tableName)
        {
            this.columnProvider = columnProvider;   
            this.dataProvider = dataProvider;
            this.tableName = tableName;
        }


        public static int MaximumRows
        {
            get
            {
                return MAXIMUM_ROWS;
            }
        }
        
        public static int MaximumColumns
        {
            get
            {
                return MAXIMUM_COLUMNS;
            }
        }
        
        public static int MaximumColumnLength
        {
            get
            {
                return MAXIMUM_COLUMN_LENGTH;
            }
        }
        
        /// <summary>
        /// True when the table has more than MAXIMUM_ROWS rows or more than MAXIMUM_COLUMNS
        /// columns; it is only set by Load, so it stays false until the first load.
        /// </summary>
        public bool IsDataLimited { get; private set; }
        
        public void Load()
        {
            try
            {
                // Data is loaded only once; calling again does nothing until Clear sets the table
                // back to null.
                if ((this.tableContents == null))
                {
                    int maxRows;
                    // Asking for 1,001 rows shows whether the table holds more than 1,000 without
                    // having to count it.
                    maxRows = MAXIMUM_ROWS + 1;
                    this.tableContents = new DataTable();
                    
                    // Columns must be added before rows, because AddRowsToTable assigns each value
                    // by ordinal to the column at the same position.
                    dataProvider.PerformActionOnTableData(tableName, maxRows, MaximumColumns, MaximumColumnLength, dataReader =>
                    {
                        this.AddColumnsToTable(dataReader);
                        this.AddRowsToTable(dataReader);
                    });

                    this.ApplyLimitRules();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with its original stack; a failure during
                // loading leaves a partly filled table in place, so a later Load will not retry.
                Trace.TraceError(ex);
                throw;
            }
        }

        private void ApplyLimitRules()
        {
            // For example, 1,001 rows back means the table has more than 1,000, so the flag is set
            // and the last row is removed; 1,000 or fewer means the rows are complete.
            this.IsDataLimited = (this.tableContents.Rows.Count > MAXIMUM_ROWS);

            if ((this.IsDataLimited))
            {
                this.RemoveRedundandRow();
            }
            else
            {
                // The column count is checked only when the rows were not cut, and it is a
                // separate provider call.
                this.IsDataLimited = columnProvider.GetColumnCount(tableName) > MAXIMUM_COLUMNS;
            }
        }

        /// <summary>
        /// Removes the last row, which is the extra one fetched past the limit, leaving exactly
        /// MAXIMUM_ROWS.
        /// </summary>
        private void RemoveRedundandRow()
        {
            int index;
            index = this.tableContents.Rows.Count - 1;
            this.tableContents.Rows.RemoveAt(index);
        }
        
        /// <summary>
        /// Does nothing if nothing is loaded; otherwise it disposes the DataTable and nulls it so
        /// that the next Load reads again.
        /// </summary>
        public void Clear()
        {
            if ((this.tableContents != null))
            {
                this.tableContents.Clear();
                this.tableContents.Dispose();
                this.tableContents = null;
            }
        }
        
        public ReadOnlyCollection<ColumnInfo> GetColumnDefinitions()
        {
            try
            {
                // Fetches the columns from the provider on every call, capped to the same maximum
                // used when loading, so the headers match the loaded columns.
                var columnDefinitions = columnProvider.GetColumns(tableName, MaximumColumns);
                var columnList = new List<ColumnInfo>();

                foreach (var columnDefinition in columnDefinitions)
                {
                    // The column name is used for both the name and the display name.
                    columnList.Add(new ColumnInfo(columnDefinition.Name, columnDefinition.Name, null));
                }

                return columnList.AsReadOnly();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex);
                throw;
            }
        }

        public void ClearColumns()
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Returns 0 before Load or after Clear, and never more than MAXIMUM_ROWS.
        /// </summary>
        public int GetRowCount()
        {
            if ((this.tableContents != null))
            {
                return this.tableContents.Rows.Count;
            }
            return 0;
        }
        
        public object GetValue(int rowIndex, string columnName)
        {
            try
            {
                // Returns null when nothing is loaded; a bad row index or unknown column name
                // throws, and the error is logged and rethrown.
                if ((this.tableContents != null))
                {
                    return this.tableContents.Rows[rowIndex][columnName];
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex);
                throw;
            }
        }
        
        public object GetValueByDisplayName(int rowIndex, string displayName)
        {
            throw new NotImplementedException();
        }
        
        public bool TryGetColumnNameByDisplayName(string displayName, out string columnName)
        {
            throw new NotImplementedException();
        }
        
        public IPowerControlsObject GetItem(int rowIndex)
        {
            throw new NotImplementedException();
        }
        
        public ReadOnlyCollection<IPowerControlsObject> GetItems(int[] rowIndexes)
        {
            throw new NotImplementedException();
        }
        
        public void Sort(string columnName, SortDirection direction)
        {
            throw new NotImplementedException();
        }
        
        public string SortColumn
        {
            get { throw new NotImplementedException(); }
        }
        
        public SortDirection SortDirection
        {
            get { throw new NotImplementedException(); }
        }
        
        public AsyncOperationInfo AsyncOperationInfo { get; set; }

        /// <summary>
        /// Disposing with true clears the loaded DataTable; the flag makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!(this.disposed))
            {
                if ((disposing))
                {
                    this.Clear();
                }
                this.disposed = true;
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds one DataTable column per reader field, with the field's name and type; two fields
        /// with the same name would make Columns.Add throw.
        /// </summary>
        void AddColumnsToTable(IDataReader dataReader)
        {
            int columnCount;
            int index;
            columnCount = dataReader.FieldCount;
            for (
            index = 0; (index < columnCount); 
            index++)
            {
                Type columnType;
                columnType = dataReader.GetFieldType(index);
                this.tableContents.Columns.Add(dataReader.GetName(index), columnType);
            }
        }
        
        void AddRowsToTable(IDataReader dataReader)
        {
            int columnCount;
            
            columnCount = dataReader.FieldCount;

            // Reads to the end of the reader, so the row count is limited only by the maxRows
            // passed to the provider.
            while (dataReader.Read())
            {
                DataRow row;
                row = this.tableContents.NewRow();

                for (int index = 0; (index < columnCount); index++)
                {
                    // The value is stored as the reader returns it, so a database null is stored
                    // as DBNull.
                    row[index] = dataReader.GetValue(index);
                }
                this.tableContents.Rows.Add(row);
            }
        }
    }
}
