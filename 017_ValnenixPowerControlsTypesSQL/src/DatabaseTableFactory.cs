/*
 * Creates the tree object for one database table and passes it the contents list factory and row
 * count provider, along with the table name, the parent's display path and the key.
 * DatabaseTableCollection calls CreateTable once per table name.
 */
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.PowerControls.Types;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseTableFactory : IDatabaseTableFactory
    {
        private IDbRowCountProvider dbRowCountProvider;
        private IDatabaseTableContentsListFactory tableContentsListFactory;

        public DatabaseTableFactory(IDatabaseTableContentsListFactory tableContentsListFactory, IDbRowCountProvider dbRowCountProvider)
        {
            this.tableContentsListFactory = tableContentsListFactory;
            this.dbRowCountProvider = dbRowCountProvider;
        }

        public IPowerControlsObject CreateTable(TableName tableName, string displayPath, string key)
        {
            return new DatabaseTable(tableContentsListFactory, dbRowCountProvider, tableName, displayPath, key);
        }
    }
}
