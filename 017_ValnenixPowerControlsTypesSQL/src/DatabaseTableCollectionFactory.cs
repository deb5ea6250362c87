/*
 * Builds table collection nodes. Each one gets the table name provider and table factory this
 * factory was constructed with, together with the caller's display path and key.
 */
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseTableCollectionFactory : IDatabaseTableCollectionFactory
    {
        private IDbTableNameProvider tableNameProvider;
        private IDatabaseTableFactory databaseTableFactory;

        public DatabaseTableCollectionFactory(IDbTableNameProvider tableNameProvider, IDatabaseTableFactory databaseTableFactory)
        {
            this.tableNameProvider = tableNameProvider;
            this.databaseTableFactory = databaseTableFactory;
        }

        /// <summary>
        /// Each call returns a new collection; nothing is cached.
        /// </summary>
        public IPowerControlsObject CreateTableCollection(string displayPath, string key)
        {
            return new DatabaseTableCollection(tableNameProvider, databaseTableFactory, displayPath, key);
        }
    }
}
