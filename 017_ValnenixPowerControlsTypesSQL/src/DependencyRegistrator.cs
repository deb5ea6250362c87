/*
 * Fills a dependency container for one data source, either a database file or a SQL Server
 * connection. Each public method first registers the parts common to both through
 * CommonDependencies. It then maps the data access interfaces to the implementations for that kind
 * of source. The key is stored in the container as its ContainerIdentity instance.
 */
using Microsoft.Practices.Unity;
using Valnenix.Data;
using Valnenix.Data.MsDbFile;
using Valnenix.Data.MsSql;
using Valnenix.Data.Sql;
using Valnenix.Data.SqlLib;
using Valnenix.PowerControls.IocTools.DependencyInjection;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DependencyRegistrator : IDependencyRegistrator
    {
        private void CommonDependencies(IPcContainer unityContainer, string key)
        {
            // DatabaseDataStore gets a container-controlled lifetime, Unity's
            // one-instance-per-container policy. The two interface mappings below point at this
            // type so they can resolve to that same store.
            unityContainer.RegisterType<DatabaseDataStore>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IPowerControlsDataStore, DatabaseDataStore>();
            unityContainer.RegisterType<IPowerControlsObject, DatabaseDataStore>();
            unityContainer.RegisterType<IDatabaseTableCollectionFactory, DatabaseTableCollectionFactory>();
            unityContainer.RegisterType<IDatabaseTableContentsListFactory, DatabaseTableContentsListFactory>();
            unityContainer.RegisterType<IDatabaseTableFactory, DatabaseTableFactory>();
            unityContainer.RegisterType<IDbExecutor, DbExecutor>();
            unityContainer.RegisterType<IDbDisplayProperties, DbDisplayProperties>();
            unityContainer.RegisterType<IDbSpecificDataReaderFactory, DbSpecificDataReaderFactory>();
            unityContainer.RegisterType<IDbTreatUnsupportedAsBinaryDataReaderFactory, DbTreatUnsupportedAsBinaryDataReaderFactory>();
            // Registered as an instance, so every resolve of IContainerIdentity in this container
            // returns the one object holding this key.
            unityContainer.RegisterInstance<IContainerIdentity>(new ContainerIdentity(key));
        }

        public void RegisterMsDbFileDependecies(IPcContainer unityContainer, string key)
        {
            CommonDependencies(unityContainer, key);
            // File sources pair PersistentDbConnectionProvider with PersistentConnectionManager;
            // SQL Server sources use OpenCloseConnectionManager instead.
            unityContainer.RegisterType<IDbConnectionProvider, PersistentDbConnectionProvider>();
            unityContainer.RegisterType<IDbConnectionManager, PersistentConnectionManager>();
            unityContainer.RegisterType<IDbRowCountProvider, MsDbFileRowCountProvider>();
            unityContainer.RegisterType<IDbTableNameProvider, MsDbFileTableNameProvider>();
            unityContainer.RegisterType<ISqlLibColumnTypeConverter, SqlLibColumnTypeConverterTreatFileStreamAsUnsupported>();
            unityContainer.RegisterType<IDbTableColumnProvider, MsDbFileTableColumnProvider>();
            unityContainer.RegisterType<IDbPerformActionOnTableWithResultsTruncatedProvider, MsDbPerformActionOnTableWithResultsTruncatedProvider>();
            unityContainer.RegisterType<IDbPerformActionOnTableProvider, MsDbPerformActionOnTableProvider>();
            // Only the file variant registers IColumnsGatherer and the table definition and
            // dependency providers below.
            unityContainer.RegisterType<IColumnsGatherer, ColumnsGatherer>();
            unityContainer.RegisterType<IMsDbFileColumnAdapter, MsDbFileColumnAdapter>();
            unityContainer.RegisterType<IMsDbFileGetSqlLibVersionAdaptor, MsDbFileGetSqlLibVersionAdaptor>();
            unityContainer.RegisterType<IDbDataSourceProvider, MsDbFileDataSourceProvider>();
            unityContainer.RegisterType<IDbFileTableDefinitionProvider, MsDbFileTableDefinitionProvider>();
            unityContainer.RegisterType<IDbTableDependencyProvider, MsDbFileTableDependencyProvider>();
        }

        public void RegisterSqlServerDependecies(IPcContainer unityContainer, string connectionString, string key)
        {
            CommonDependencies(unityContainer, key);
            // The SQL Server object provider is a container-wide singleton, unlike the per-resolve
            // types registered around it.
            unityContainer.RegisterType<IPowerControlsObjectProvider, SqlServerManualPCObjectProvider>(new ContainerControlledLifetimeManager());
            // The connection provider is built here from the connection string and registered as a
            // single instance, so all consumers in this container share the same connection
            // settings.
            unityContainer.RegisterInstance<IDbConnectionProvider>(new SqlServerConnectionProvider(connectionString));
            unityContainer.RegisterType<IDbConnectionManager, OpenCloseConnectionManager>();
            unityContainer.RegisterType<IDbRowCountProvider, SqlRowCountProvider>();
            unityContainer.RegisterType<IDbTableNameProvider, SqlTableNameProvider>();
            unityContainer.RegisterType<IDbTableColumnProvider, SqlTableColumnProvider>();
            unityContainer.RegisterType<IDbPerformActionOnTableWithResultsTruncatedProvider, SqlTableDataProvider>();
            // Table creation, schema creation and table copying are registered only for SQL Server
            // sources.
            unityContainer.RegisterType<IDbTableCreator, SqlTableCreator>();
            unityContainer.RegisterType<IDbSchemaCreator, SqlSchemaCreator>();
            unityContainer.RegisterType<IDbTableCopier, SqlTableCopier>();
        }
    }
}
