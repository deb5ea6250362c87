/*
 * Creates a contents list for a named table and wires it to the column provider and the
 * truncated-results data provider that the container injects. Under the SQL Server registration,
 * that data provider is SqlTableDataProvider.
 */
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.PowerControls.Types;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseTableContentsListFactory : IDatabaseTableContentsListFactory
    {
        private IDbTableColumnProvider tableColumnProvider;
        private IDbPerformActionOnTableWithResultsTruncatedProvider tableDataProvider;

        public DatabaseTableContentsListFactory(IDbTableColumnProvider tableColumnProvider, IDbPerformActionOnTableWithResultsTruncatedProvider tableDataProvider)
        {
            this.tableColumnProvider = tableColumnProvider;
            this.tableDataProvider = tableDataProvider;
        }

        public IPowerControlsList CreateTableContentsList(TableName tableName)
        {
            return new DatabaseTableContentsList(tableColumnProvider, tableDataProvider, tableName);
        }
    }
}
