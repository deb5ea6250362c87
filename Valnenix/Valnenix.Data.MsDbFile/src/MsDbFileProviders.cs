using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnenix.Data.Sql;
using Valnenix.Data.SqlLib;

namespace Valnenix.Data.MsDbFile
{
    // The database file has one schema, "dbo"; the engine runs the command text on the file.

    public class MsDbFileTableNameProvider : IDbTableNameProvider
    {
        private readonly IDbConnectionManager manager;

        public MsDbFileTableNameProvider(IDbConnectionManager manager) { this.manager = manager; }

        public IList<TableName> GetTableNames()
        {
            var names = new List<TableName>();
            manager.Execute(c =>
            {
                // Names beginning with "sqlite" are the engine's internal tables and are left out;
                // results come back sorted by name.
                using (var cmd = c.CreateCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name"))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        names.Add(new TableName("dbo", reader.GetString(0)));
            });
            return names;
        }
    }

    public class MsDbFileRowCountProvider : IDbRowCountProvider
    {
        private readonly IDbConnectionManager manager;

        public MsDbFileRowCountProvider(IDbConnectionManager manager) { this.manager = manager; }

        public int GetRowCountForTable(TableName tableName)
        {
            int count = 0;
            manager.Execute(c =>
            {
                // Only the table name is bracketed; the schema is ignored because the file has
                // just one.
                using (var cmd = c.CreateCommand("SELECT COUNT(*) FROM " + DbConnectionExtensions.Bracket(tableName.Name)))
                    count = cmd.ExecuteScalar().To<int>();
            });
            return count;
        }
    }

    /// <summary>Makes a ColumnInformation from a column row (name, type, notnull, pk, hidden) of the file's catalog.</summary>
    public interface IMsDbFileColumnAdapter
    {
        ColumnInformation Adapt(IDataRecord column, int ordinalPosition);
    }

    public class MsDbFileColumnAdapter : IMsDbFileColumnAdapter
    {
        private readonly ISqlLibColumnTypeConverter typeConverter;

        public MsDbFileColumnAdapter(ISqlLibColumnTypeConverter typeConverter) { this.typeConverter = typeConverter; }

        public ColumnInformation Adapt(IDataRecord column, int ordinalPosition)
        {
            // A declared type such as "NVARCHAR(50)" or "VARBINARY(MAX) FILESTREAM" gives the SQL type "NVARCHAR" / "VARBINARY".
            string declared = column.GetString(1).ToUpperInvariant();
            // A column declared with no type gives an empty SqlType; the upper-casing also makes
            // the FILESTREAM test ignore case.
            string sqlType = declared.Split('(', ' ')[0];
            // A hidden value of 2 or more marks a generated column, reported as computed;
            // ordinalPosition is the caller's 0-based count.
            return new ColumnInformation
            {
                Name = column.GetString(0),
                SqlType = sqlType,
                Type = typeConverter.Convert(sqlType, declared.Contains("FILESTREAM")),
                IsComputed = column.GetInt32(4) >= 2,
                OrdinalPosition = ordinalPosition
            };
        }
    }

    public class MsDbFileTableColumnProvider : IDbTableColumnProvider
    {
        private readonly IDbConnectionManager manager;
        private readonly IMsDbFileColumnAdapter adapter;

        public MsDbFileTableColumnProvider(IDbConnectionManager manager, IMsDbFileColumnAdapter adapter)
        {
            this.manager = manager;
            this.adapter = adapter;
        }

        public IEnumerable<ColumnInformation> GetColumns(TableName tableName)
        {
            // int.MaxValue as the LIMIT returns every column.
            return GetColumns(tableName, int.MaxValue);
        }

        public IEnumerable<ColumnInformation> GetColumns(TableName tableName, int maxColumns)
        {
            var columns = new List<ColumnInformation>();
            manager.Execute(c =>
            {
                using (var cmd = c.CreateCommand("SELECT name, type, \"notnull\", pk, hidden FROM pragma_table_xinfo(@p0) ORDER BY cid LIMIT @p1", tableName.Name, maxColumns))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        columns.Add(adapter.Adapt(reader, columns.Count));
            });
            return columns;
        }

        public int GetColumnCount(TableName tableName)
        {
            int count = 0;
            manager.Execute(c =>
            {
                using (var cmd = c.CreateCommand("SELECT COUNT(*) FROM pragma_table_xinfo(@p0)", tableName.Name))
                    count = cmd.ExecuteScalar().To<int>();
            });
            return count;
        }
    }

    public class MsDbPerformActionOnTableProvider : IDbPerformActionOnTableProvider
    {
        private readonly IDbConnectionManager manager;

        public MsDbPerformActionOnTableProvider(IDbConnectionManager manager) { this.manager = manager; }

        public void PerformActionOnTable(TableName tableName, Action<IDataReader> action)
        {
            manager.Execute(c =>
            {
                // The reader lives only inside action and the connection lock, so the action must
                // finish reading before it returns.
                using (var cmd = c.CreateCommand("SELECT * FROM " + DbConnectionExtensions.Bracket(tableName.Name)))
                using (var reader = cmd.ExecuteReader())
                    action(reader);
            });
        }
    }

    /// <summary>The first rows and columns of a table; text columns are cut to the given length.</summary>
    public class MsDbPerformActionOnTableWithResultsTruncatedProvider : IDbPerformActionOnTableWithResultsTruncatedProvider
    {
        private readonly IDbConnectionManager manager;
        private readonly IDbTableColumnProvider columnProvider;

        public MsDbPerformActionOnTableWithResultsTruncatedProvider(IDbConnectionManager manager, IDbTableColumnProvider columnProvider)
        {
            this.manager = manager;
            this.columnProvider = columnProvider;
        }

        public void PerformActionOnTableData(TableName tableName, int maxRows, int maxColumns, int maxColumnLength, Action<IDataReader> action)
        {
            // Columns come from the column provider, limited to maxColumns, in a separate Execute
            // before the data query; only columns whose CLR type is string are wrapped in substr,
            // aliased back to their own names so readers see the same column names.
            var select = columnProvider.GetColumns(tableName, maxColumns).Select(ci => ci.Type == typeof(string)
                ? string.Format("substr({0}, 1, @p1) AS {0}", DbConnectionExtensions.Bracket(ci.Name))
                : DbConnectionExtensions.Bracket(ci.Name));
            manager.Execute(c =>
            {
                // The row limit binds to @p0 and the length to @p1; with maxRows 50 and
                // maxColumnLength 10, at most 50 rows come back with each text value cut to its
                // first 10 characters.
                using (var cmd = c.CreateCommand("SELECT " + string.Join(", ", select) + " FROM " + DbConnectionExtensions.Bracket(tableName.Name) + " LIMIT @p0", maxRows, maxColumnLength))
                using (var reader = cmd.ExecuteReader())
                    action(reader);
            });
        }
    }

    /// <summary>T-SQL that creates the table (stored columns, NOT NULL, primary key) under TableName.EscapedFullNameWithBrackets.</summary>
    public class MsDbFileTableDefinitionProvider : IDbFileTableDefinitionProvider
    {
        private readonly IDbConnectionManager manager;

        public MsDbFileTableDefinitionProvider(IDbConnectionManager manager) { this.manager = manager; }

        public string GetTableDefinition(TableName tableName)
        {
            var columns = new List<string>();
            var keys = new SortedList<int, string>();
            manager.Execute(c =>
            {
                // hidden < 2 drops generated columns, so only stored columns go into the
                // definition.
                using (var cmd = c.CreateCommand("SELECT name, type, \"notnull\", pk FROM pragma_table_xinfo(@p0) WHERE hidden < 2 ORDER BY cid", tableName.Name))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        string name = DbConnectionExtensions.Bracket(reader.GetString(0));
                        // The declared type is copied as written; notnull 1 gives NOT NULL,
                        // anything else NULL.
                        columns.Add(name + " " + reader.GetString(1) + (reader.GetInt32(2) == 1 ? " NOT NULL" : " NULL"));
                        // pk is the column's 1-based place in the primary key and 0 otherwise;
                        // keying the SortedList by it puts key columns in key order, so columns a
                        // (pk 2) and b (pk 1) give PRIMARY KEY ([b], [a]).
                        if (reader.GetInt32(3) > 0)
                            keys.Add(reader.GetInt32(3), name);
                    }
            });
            // A table without a primary key gets no PRIMARY KEY clause.
            if (keys.Count > 0)
                columns.Add("PRIMARY KEY (" + string.Join(", ", keys.Values) + ")");
            // The table name uses its full bracketed form, schema included, unlike the bare names
            // in the file's own queries.
            return "CREATE TABLE " + tableName.EscapedFullNameWithBrackets + " (" + string.Join(", ", columns) + ")";
        }
    }

    public class MsDbFileTableDependencyProvider : IDbTableDependencyProvider
    {
        private readonly IDbConnectionManager manager;

        public MsDbFileTableDependencyProvider(IDbConnectionManager manager) { this.manager = manager; }

        public IEnumerable<TableDependency> GetTableDependencies(TableName tableName)
        {
            var dependencies = new List<TableDependency>();
            manager.Execute(c =>
            {
                using (var cmd = c.CreateCommand("SELECT \"table\" FROM pragma_foreign_key_list(@p0)", tableName.Name))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        dependencies.Add(new TableDependency(new TableName("dbo", reader.GetString(0))));
            });
            return dependencies;
        }
    }
}
