/*
 * Answers the same catalog and table questions as the database-file providers, for SQL Server, by
 * querying its system views through the connection manager. Tables are identified to the server by
 * their full bracketed name passed to OBJECT_ID, and the column provider's output feeds the
 * truncated-data provider's select list; the creator classes check for and create schemas and
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnenix.Data.Sql;

namespace Valnenix.Data.MsSql
{
    /// <summary>Rows of a table from the catalog's partition counts.</summary>
    public class SqlRowCountProvider : IDbRowCountProvider
    {
        private readonly IDbConnectionManager manager;

        public SqlRowCountProvider(IDbConnectionManager manager) { this.manager = manager; }

        public int GetRowCountForTable(TableName tableName)
        {
            int count = 0;
            manager.Execute(c =>
            {
                // Only heap (index_id 0) or clustered index (1) rows are summed, so each row
                // counts once across partitions and not again per nonclustered index. An unknown
                // table makes OBJECT_ID null and the sum NULL, and To<int> turns that DBNull into
                // 0.
                using (var cmd = c.CreateCommand("SELECT SUM(p.rows) FROM sys.partitions p WHERE p.object_id = OBJECT_ID(@p0) AND p.index_id IN (0, 1)", tableName.EscapedFullNameWithBrackets))
                    count = cmd.ExecuteScalar().To<int>();
            });
            return count;
        }
    }

    public class SqlTableNameProvider : IDbTableNameProvider
    {
        private readonly IDbConnectionManager manager;

        public SqlTableNameProvider(IDbConnectionManager manager) { this.manager = manager; }

        public IList<TableName> GetTableNames()
        {
            var names = new List<TableName>();
            manager.Execute(c =>
            {
                // Only base tables, not views, sorted by schema then name.
                using (var cmd = c.CreateCommand("SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_SCHEMA, TABLE_NAME"))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        names.Add(new TableName(reader.GetString(0), reader.GetString(1)));
            });
            return names;
        }
    }

    /// <summary>Columns in column_id order, with 0-based ordinals; FILESTREAM columns have the unsupported-binary type.</summary>
    public class SqlTableColumnProvider : IDbTableColumnProvider
    {
        private readonly IDbConnectionManager manager;

        public SqlTableColumnProvider(IDbConnectionManager manager) { this.manager = manager; }

        public IEnumerable<ColumnInformation> GetColumns(TableName tableName)
        {
            // int.MaxValue as TOP returns every column.
            return GetColumns(tableName, int.MaxValue);
        }

        public IEnumerable<ColumnInformation> GetColumns(TableName tableName, int maxColumns)
        {
            var columns = new List<ColumnInformation>();
            manager.Execute(c =>
            {
                // The type name comes through user_type_id, so an alias type reports its own name;
                // Type stays object except for FILESTREAM columns.
                using (var cmd = c.CreateCommand("SELECT TOP (@p1) c.name, c.is_computed, t.name, c.is_filestream FROM sys.columns c JOIN sys.types t ON t.user_type_id = c.user_type_id WHERE c.object_id = OBJECT_ID(@p0) ORDER BY c.column_id", tableName.EscapedFullNameWithBrackets, maxColumns))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        columns.Add(new ColumnInformation
                        {
                            Name = reader.GetString(0),
                            IsComputed = reader.GetBoolean(1),
                            SqlType = reader.GetString(2),
                            Type = reader.GetBoolean(3) ? typeof(UnsupportedBinarySqlType) : typeof(object),
                            OrdinalPosition = columns.Count
                        });
            });
            return columns;
        }

        public int GetColumnCount(TableName tableName)
        {
            int count = 0;
            manager.Execute(c =>
            {
                // Counts computed columns too.
                using (var cmd = c.CreateCommand("SELECT COUNT(*) FROM sys.columns WHERE object_id = OBJECT_ID(@p0)", tableName.EscapedFullNameWithBrackets))
                    count = cmd.ExecuteScalar().To<int>();
            });
            return count;
        }
    }

    /// <summary>The first rows and columns of a table, character columns cut to the given length.</summary>
    public class SqlTableDataProvider : IDbPerformActionOnTableWithResultsTruncatedProvider
    {
        /// <summary>
        /// Compared against the lower-cased SqlType; only these names are cut, so other type names,
        /// alias types included, pass through whole.
        /// </summary>
        private static readonly string[] TextTypes = { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "xml" };
        private readonly IDbConnectionManager manager;
        private readonly IDbTableColumnProvider columnProvider;

        public SqlTableDataProvider(IDbConnectionManager manager, IDbTableColumnProvider columnProvider)
        {
            this.manager = manager;
            this.columnProvider = columnProvider;
        }

        public void PerformActionOnTableData(TableName tableName, int maxRows, int maxColumns, int maxColumnLength, Action<IDataReader> action)
        {
            // Text columns are cast to NVARCHAR(MAX) so LEFT also applies to text, ntext and xml,
            // and are aliased back to their own names.
            var select = columnProvider.GetColumns(tableName, maxColumns).Select(ci => TextTypes.Contains(ci.SqlType.ToLowerInvariant())
                ? string.Format("LEFT(CAST({0} AS NVARCHAR(MAX)), @p1) AS {0}", DbConnectionExtensions.Bracket(ci.Name))
                : DbConnectionExtensions.Bracket(ci.Name));
            manager.Execute(c =>
            {
                // maxRows binds to @p0 and maxColumnLength to @p1; maxRows 20 and length 5 give at
                // most 20 rows with text values cut to 5 characters.
                using (var cmd = c.CreateCommand("SELECT TOP (@p0) " + string.Join(", ", select) + " FROM " + tableName.EscapedFullNameWithBrackets, maxRows, maxColumnLength))
                using (var reader = cmd.ExecuteReader())
                    action(reader);
            });
        }
    }

    public class SqlTableCreator : IDbTableCreator
    {
        private readonly IDbConnectionManager manager;

        public SqlTableCreator(IDbConnectionManager manager) { this.manager = manager; }

        public void CreateTable(string tableDefinition)
        {
            // The definition text runs as given, for example the CREATE TABLE a table definition
            // provider builds.
            manager.Execute(c => { using (var cmd = c.CreateCommand(tableDefinition)) cmd.ExecuteNonQuery(); });
        }

        public bool TableExists(TableName tableName)
        {
            bool exists = false;
            manager.Execute(c =>
            {
                // OBJECT_ID with type 'U' is NULL unless the name is a user table, read back as
                // DBNull.
                using (var cmd = c.CreateCommand("SELECT OBJECT_ID(@p0, 'U')", tableName.EscapedFullNameWithBrackets))
                    exists = !(cmd.ExecuteScalar() is DBNull);
            });
            return exists;
        }
    }

    public class SqlSchemaCreator : IDbSchemaCreator
    {
        private readonly IDbConnectionManager manager;

        public SqlSchemaCreator(IDbConnectionManager manager) { this.manager = manager; }

        public bool SchemaExists(string schema)
        {
            bool exists = false;
            manager.Execute(c =>
            {
                // SCHEMA_ID of an unknown schema is NULL, read back as DBNull.
                using (var cmd = c.CreateCommand("SELECT SCHEMA_ID(@p0)", schema))
                    exists = !(cmd.ExecuteScalar() is DBNull);
            });
            return exists;
        }

        public void CreateSchema(string schema)
        {
            // CREATE SCHEMA must be the only statement in its batch, so it runs through EXEC;
            // QUOTENAME brackets the name, which arrives as a parameter.
            manager.Execute(c => { using (var cmd = c.CreateCommand("DECLARE @sql NVARCHAR(300) = N'CREATE SCHEMA ' + QUOTENAME(@p0); EXEC (@sql)", schema)) cmd.ExecuteNonQuery(); });
        }
    }
}
