/*
 * The rows and columns behind a node's grid. Values are read by row index and either column key
 * name or header text, and rows map back to tree nodes.
 */
using System.Collections.ObjectModel;

namespace Valnenix.PowerControls.Types
{
    /// <summary>The grid contents of a node: rows of values under column definitions.</summary>
    public interface IPowerControlsList
    {
        void Load();
        void Clear();
        ReadOnlyCollection<ColumnInfo> GetColumnDefinitions();
        void ClearColumns();
        int GetRowCount();
        object GetValue(int rowIndex, string columnName);
        /// <summary>
        /// Finds the column by its header text, not by its key name.
        /// </summary>
        object GetValueByDisplayName(int rowIndex, string displayName);
        /// <summary>
        /// Follows the Try pattern: returns whether a column has that header text and gives its key
        /// name through the out parameter.
        /// </summary>
        bool TryGetColumnNameByDisplayName(string displayName, out string columnName);
        IPowerControlsObject GetItem(int rowIndex);
        /// <summary>
        /// Returns one node for each of the given row indexes.
        /// </summary>
        ReadOnlyCollection<IPowerControlsObject> GetItems(int[] rowIndexes);
        void Sort(string columnName, SortDirection direction);
        string SortColumn { get; }
        SortDirection SortDirection { get; }
        bool IsDataLimited { get; }
    }
}
