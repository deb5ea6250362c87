/*
 * Builds a table copy manager whose source-side providers come from one connection's container and
 * whose target-side providers come from another's. Each connection key is resolved on the given
 * container to a child IPcContainer. The definition, reader, column, column-gathering and
 * dependency providers are taken from the source container, and the table creator, schema creator
 * and table copier come from the target one. The source table name and copy options are passed
 * through unchanged, and the manager is returned as IProcess, so callers drive it through
 * ProcessData.
 */
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.PowerControls.IocTools.DependencyInjection;

namespace Valnenix.PowerControls.Types.SQL
{
    public static class DatabaseTableCopyToDatabaseTableCollectionManagerFactory
    {
        public static IProcess CreateDatabaseTableCopyToDatabaseTableCollectionManager(TableName sourceTableName,
            SQLCopyDataOptions sqlDataOptions,
            IPcContainer unityContainer, string sourceConnectionKey, string targetConnectionKey)
        {

            var sqlSourceProviderCreatorForConnection = unityContainer.Resolve<IPcContainer>(sourceConnectionKey);
            var sqlTargetProviderCreatorForConnection = unityContainer.Resolve<IPcContainer>(targetConnectionKey);
            
            IDbFileTableDefinitionProvider msDbFileTableDefinitionProvider = sqlSourceProviderCreatorForConnection.Resolve<IDbFileTableDefinitionProvider>();            
            IDbPerformActionOnTableProvider sourceDbPerformActionOnTableProvider = sqlSourceProviderCreatorForConnection.Resolve<IDbPerformActionOnTableProvider>();
            IDbTableColumnProvider sourceDbTableColumnProvider = sqlSourceProviderCreatorForConnection.Resolve<IDbTableColumnProvider>();
                        
            IDbTableCreator targetTableProvider = sqlTargetProviderCreatorForConnection.Resolve<IDbTableCreator>();
            IDbSchemaCreator targetDbSchemaCreator = sqlTargetProviderCreatorForConnection.Resolve<IDbSchemaCreator>();
            IDbTableCopier targetTableCopier = sqlTargetProviderCreatorForConnection.Resolve<IDbTableCopier>();

            // Column gathering and dependency lookup both describe the source table, so they are
            // resolved from the source container as well.
            IColumnsGatherer columnsGatherer = sqlSourceProviderCreatorForConnection.Resolve<IColumnsGatherer>();
            IDbTableDependencyProvider sourceTableDependencyProvider = sqlSourceProviderCreatorForConnection.Resolve<IDbTableDependencyProvider>();

            return new DatabaseTableCopyToDatabaseTableCollectionManager(sourceTableName,                
                msDbFileTableDefinitionProvider,                
                sourceDbPerformActionOnTableProvider,
                sourceDbTableColumnProvider,
                targetTableProvider,
                targetDbSchemaCreator,
                targetTableCopier,
                sqlDataOptions,
                columnsGatherer,
                sourceTableDependencyProvider);
        }
    }
}
