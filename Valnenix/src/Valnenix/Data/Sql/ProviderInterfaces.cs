using System;
using System.Collections.Generic;
using System.Data;

namespace Valnenix.Data.Sql
{
    public interface IDbConnectionProvider
    {
        IDbConnection GetConnection();
    }

    /// <summary>Runs an action on an open connection; the manager decides when it is opened and closed.</summary>
    public interface IDbConnectionManager
    {
        void Execute(Action<IDbConnection> action);
    }

    public interface IDbExecutor
    {
        T ExecuteScalar<T>(string sql);
    }

    public interface IDbTableNameProvider
    {
        IList<TableName> GetTableNames();
    }

    public interface IDbTableColumnProvider
    {
        IEnumerable<ColumnInformation> GetColumns(TableName tableName);
        IEnumerable<ColumnInformation> GetColumns(TableName tableName, int maxColumns);
        int GetColumnCount(TableName tableName);
    }

    public interface IDbRowCountProvider
    {
        int GetRowCountForTable(TableName tableName);
    }

    /// <summary>Reads at most maxRows rows of the first maxColumns columns, text values cut to maxColumnLength characters.</summary>
    public interface IDbPerformActionOnTableWithResultsTruncatedProvider
    {
        void PerformActionOnTableData(TableName tableName, int maxRows, int maxColumns, int maxColumnLength, Action<IDataReader> action);
    }

    /// <summary>Reads all rows and columns; the connection stays open while the action runs.</summary>
    public interface IDbPerformActionOnTableProvider
    {
        void PerformActionOnTable(TableName tableName, Action<IDataReader> action);
    }

    /// <summary>The T-SQL that creates a table; it names the table as TableName.EscapedFullNameWithBrackets.</summary>
    public interface IDbFileTableDefinitionProvider
    {
        string GetTableDefinition(TableName tableName);
    }

    public interface IDbTableCreator
    {
        void CreateTable(string tableDefinition);
        bool TableExists(TableName tableName);
    }

    public interface IDbSchemaCreator
    {
        bool SchemaExists(string schema);
        void CreateSchema(string schema);
    }

    public interface IDbTableCopier
    {
        void CopyToTarget(TableName tableName, int batchSize, IDataReader sourceRows, IEnumerable<string> columnsToMap = null);
        event EventHandler<DbRowCopyEventArgs> DbRowsCopied;
        event EventHandler<DbRowCopyEventArgs> DbXRowsCopiedFailed;
    }

    /// <summary>The tables a table refers to through its foreign keys.</summary>
    public interface IDbTableDependencyProvider
    {
        IEnumerable<TableDependency> GetTableDependencies(TableName tableName);
    }

    public interface IDbVersionInformationProvider
    {
        string GetServerVersion();
        bool IsSupported();
    }

    public interface IDatabasesProvider
    {
    }

    /// <summary>The data source (for database files: the primary file) a connection is opened on.</summary>
    public interface IDbDataSourceProvider
    {
        string GetDataSource();
    }

    public interface IDbSpecificDataReaderFactory
    {
    }

    public interface IDbTreatUnsupportedAsBinaryDataReaderFactory
    {
    }
}
