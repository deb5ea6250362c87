/*
 * Lists the names of a table's columns that pass a caller's filter. GatherColumnNames asks the
 * injected column provider for the table's column information, keeps the columns the predicate
 * accepts, and projects each kept column to its Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.Data;
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
    public class ColumnsGatherer : IColumnsGatherer
    {
        private IDbTableColumnProvider dbTableColumnProvider;

        public ColumnsGatherer(IDbTableColumnProvider dbTableColumnProvider)
        {
            this.dbTableColumnProvider = dbTableColumnProvider;
        }

        public IEnumerable<string> GatherColumnNames(TableName tableName, Func<ColumnInformation, bool> columnsPredicate)
        {
            IEnumerable<ColumnInformation> selectedColumns = GetSelectedColumns(tableName, columnsPredicate);

            return GetColumnNames(selectedColumns);
        }

        /// <summary>
        /// The provider is queried during this call, but the filtering and the Name projection are
        /// deferred until the caller enumerates the result; a null predicate makes Where throw
        /// ArgumentNullException at once.
        /// </summary>
        private IEnumerable<ColumnInformation> GetSelectedColumns(TableName tableName, Func<ColumnInformation, bool> columnsPredicate)
        {
            return dbTableColumnProvider.GetColumns(tableName).Where(columnsPredicate);
        }

        private IEnumerable<string> GetColumnNames(IEnumerable<ColumnInformation> selectedColumns)
        {
            return selectedColumns.Select(x => x.Name);
        }
    }
}
