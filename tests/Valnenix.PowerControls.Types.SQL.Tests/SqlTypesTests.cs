/*
 * Tests the SQL types against a SQLite file given an .mdf name. MakeDb writes Customers and Orders
 * tables, plus any extra SQL, and stores a DatabaseVersion value in user_version. Open builds a
 * PcContainer holding the file's connection string and the DB-file registrations under a key. Each
 * test then resolves from that container the data store, table lists, export providers or file
 * info it checks. The tests cover browsing with row counts, cutting values and limiting rows in
 * the contents grid, CSV export with cancellation and a chosen encapsulator, copy factory lookup
 * by key, file checks, the manual databases node, and listing local instances from the registry.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.Logging;
using Valnenix.PowerControls.IocTools.DependencyInjection;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SQL;
using Valnenix.PowerControls.Types.SQL.DbFile;
using Valnenix.PowerControls.Types.SQL.Export.CSV;
using Xunit;

public class SqlTypesTests
{
    /// <summary>
    /// 400 characters fills the Name column exactly. The grid is expected to cut this value, while
    /// the CSV export keeps all of it.
    /// </summary>
    static readonly string LongName = new string('x', 400);

    // A SQLite file standing in for the database files: Customers, and Orders with a foreign key to it.
    static string MakeDb(string extraSql = "")
    {
        // A new GUID name for each call keeps tests from sharing a database file.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mdf");
        using (var c = new SqliteConnection("Data Source=" + path))
        {
            c.Open();
            using (var cmd = c.CreateCommand())
            {
                // ChecksDatabaseFiles reads user_version back as Sql2019. Extra (SQL_VARIANT) and
                // the generated NameLen column are the columns the export writes as <UNSUPPORTED>
                // and <COMPUTED>. extraSql runs after the base script, so it can use both tables.
                cmd.CommandText = "PRAGMA user_version = " + (int)DatabaseVersion.Sql2019 + ";"
                    + "CREATE TABLE Customers (Id INT PRIMARY KEY, Name NVARCHAR(400) NOT NULL, Extra SQL_VARIANT, NameLen INT GENERATED ALWAYS AS (length(Name)));"
                    + "INSERT INTO Customers (Id, Name) VALUES (1, 'Ann'), (2, '" + LongName + "');"
                    + "CREATE TABLE Orders (Id INT PRIMARY KEY, CustomerId INT REFERENCES Customers(Id), Placed DATETIME);"
                    + "INSERT INTO Orders VALUES (1, 1, '2024-01-02 03:04:05'), (2, 1, '2024-02-03 00:00:00'), (3, 2, '2024-03-04 00:00:00');" + extraSql;
                cmd.ExecuteNonQuery();
            }
        }
        return path;
    }

    static IPcContainer Open(string path, string key)
    {
        var container = new PcContainer();
        // The data source entry carries the file path into the container for the registrations
        // that follow.
        container.RegisterInstance(new DbConnectionStringBuilder { ["Data Source"] = path });
        // The key given here comes back as the store's Key, which the tests use to tell stores
        // apart.
        new DependencyRegistrator().RegisterMsDbFileDependecies(container, key);
        return container;
    }

    static IList<IPowerControlsObject> Tables(IPowerControlsDataStore store)
    {
        // The tables are the IMPORTDEFINITION children of the store's single TableCollection node.
        return store.GetChildren(PowerControlsObjectTypes.TableCollection).Single().GetChildren(PowerControlsObjectTypes.IMPORTDEFINITION);
    }

    [Fact]
    public void BrowsesDatabaseTablesWithRowCounts()
    {
        string path = MakeDb();
        var container = Open(path, "db1");
        var store = container.Resolve<IPowerControlsDataStore>();

        // The store is expected to be the same instance whether it is resolved as a data store or
        // as a plain object.
        Assert.Same(store, container.Resolve<IPowerControlsObject>());
        Assert.Equal("db1", store.Key);
        Assert.Equal(Path.GetFileNameWithoutExtension(path), store.DisplayName);
        Assert.Equal("Tables", store.GetChildren(PowerControlsObjectTypes.TableCollection).Single().DisplayName);
        // Each table shows as "schema.name:rows": Customers has 2 rows and Orders 3, under the
        // schema dbo.
        Assert.Equal(new[] { "dbo.Customers:2", "dbo.Orders:3" },
            Tables(store).Select(t => t.DisplayName + ":" + t.GetChildCount(PowerControlsObjectTypes.PowerControlsListItemBasic)));
    }

    [Fact]
    public void ContentsGridCutsValuesAndLimitsRows()
    {
        // The recursive CTE counts from 1 while n < 1001, so it inserts 1001 rows into Numbers.
        // That is one more than the grid is expected to load.
        var store = Open(MakeDb("CREATE TABLE Numbers (N INT); WITH RECURSIVE s(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM s WHERE n < 1001) INSERT INTO Numbers SELECT n FROM s;"), "db2")
            .Resolve<IPowerControlsDataStore>();
        var lists = Tables(store).ToDictionary(t => t.DisplayName, t => t.List);
        foreach (var list in lists.Values)
            list.Load();

        var customers = lists["dbo.Customers"];
        Assert.Equal(new[] { "Id", "Name", "Extra", "NameLen" }, customers.GetColumnDefinitions().Select(c => c.name));
        Assert.Equal(2, customers.GetRowCount());
        // The 400-character name is expected back cut to 301 characters, while the row count stays
        // 2 and the data is not flagged as limited.
        Assert.Equal(301, ((string)customers.GetValue(1, "Name")).Length);
        Assert.False(customers.IsDataLimited);
        Assert.Equal(1000, lists["dbo.Numbers"].GetRowCount());
        // Numbers shows 1000 of its 1001 rows, and IsDataLimited reports the cut.
        Assert.True(lists["dbo.Numbers"].IsDataLimited);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ExportsTableToCsvWithProcessSummary(bool cancel)
    {
        // Each case uses its own key and its own new file.
        var container = Open(MakeDb(), cancel ? "db4" : "db3");
        var output = new MemoryStream();
        var table = new TableName("dbo", "Customers");
        // The counts of one table and two rows are expected to reach the summary's initial counts
        // through BeginEvent.
        var process = new DatabaseTableExportProcess(table, output,
            new SQLCopyDataOptions { Counts = new PowerControlsObjectCounts { NumberOfSqlTables = 1, NumberOfSqlRows = 2 } },
            container.Resolve<IDbTableColumnProvider>(), container.Resolve<IDbPerformActionOnTableProvider>(), new CsvOptions());
        process.AsyncOperationInfo = new AsyncOperationInfo();
        // Cancelling before ProcessData still lets the header and the first row be written. The
        // expected CSV then stops after row 1.
        if (cancel)
            process.AsyncOperationInfo.Cancel();
        var summary = new SqlProcessManagerInfo();
        var updates = new List<SqlProcessUpdateArgs>();
        process.BeginEvent += (s, e) => summary.OnProcessBegin(e);
        process.UpdateEvent += (s, e) => updates.Add((SqlProcessUpdateArgs)e);
        process.CompletedEvent += (s, e) => summary.OnProcessCompleted(e);

        process.ProcessData();

        // Rows are joined by "\n", with no line ending after the last one. Both special columns
        // are written as markers instead of their values.
        string csv = "Id,Name,Extra,NameLen\n1,Ann,<UNSUPPORTED>,<COMPUTED>" + (cancel ? "" : "\n2," + LongName + ",<UNSUPPORTED>,<COMPUTED>");
        Assert.Equal(csv, new StreamReader(new MemoryStream(output.ToArray())).ReadToEnd());
        // The first update names the columns that will not be exported as values, joined by a
        // comma and a space.
        Assert.Equal("Extra, NameLen", updates[0].ObjectDisplayName);
        // One TableRow update is expected for each row written: 1 when cancelled, otherwise 2.
        Assert.Equal(cancel ? 1 : 2, updates.Count(u => u.ObjectType == PowerControlsObjectType.TableRow));
        Assert.Equal(2, summary.InitialObjectCounts[PowerControlsObjectType.Row]);
        Assert.Equal(1, summary.InitialObjectCounts[PowerControlsObjectType.Table]);
        Assert.Null(summary.CompletedException);
        // Canceled follows the cancel flag, and no exception is recorded in either case.
        Assert.Equal(cancel, summary.Canceled);
    }

    [Fact]
    public void ExportQuotesFieldsWithTheChosenEncapsulator()
    {
        var container = Open(MakeDb("INSERT INTO Customers (Id, Name) VALUES (3, 'a,b');"), "db5");
        var output = new MemoryStream();
        // The row with 'a,b' contains the separator, so it is expected to be wrapped in the
        // single-quote encapsulator. The unquoted fields are not.
        new DatabaseTableExportProcess(new TableName("dbo", "Customers"), output, new SQLCopyDataOptions(),
            container.Resolve<IDbTableColumnProvider>(), container.Resolve<IDbPerformActionOnTableProvider>(), new CsvOptions { Encapsulator = '\'' })
            { AsyncOperationInfo = new AsyncOperationInfo() }.ProcessData();

        Assert.EndsWith("\n3,'a,b',<UNSUPPORTED>,<COMPUTED>", new StreamReader(new MemoryStream(output.ToArray())).ReadToEnd());
    }

    [Fact]
    public void TableCopyFactoryTakesConnectionsRegisteredByKey()
    {
        // The program container holds one connection container per key. The factory is given the
        // keys "source" and "target" to find them.
        var program = new PcContainer();
        program.RegisterInstance<IPcContainer>("source", Open(MakeDb(), "source"));
        var target = new PcContainer();
        new DependencyRegistrator().RegisterSqlServerDependecies(target, "Data Source=localhost;Integrated Security=true", "target");
        program.RegisterInstance<IPcContainer>("target", target);

        // Only the type of the manager returned is asserted.
        Assert.IsType<DatabaseTableCopyToDatabaseTableCollectionManager>(DatabaseTableCopyToDatabaseTableCollectionManagerFactory
            .CreateDatabaseTableCopyToDatabaseTableCollectionManager(new TableName("dbo", "Customers"), new SQLCopyDataOptions(), program, "source", "target"));
    }

    [Theory]
    [InlineData(true, MsDbFileInfo.InfoResult.Success)]
    [InlineData(false, MsDbFileInfo.InfoResult.FileNotFound)]
    public void ChecksDatabaseFiles(bool exists, MsDbFileInfo.InfoResult expected)
    {
        // The missing case uses a fresh GUID path in the temp folder, so no file can exist there.
        string path = exists ? MakeDb() : Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdf");
        var info = new MsDbFileInfoProvider().GetInfo(new List<string> { path }, null, null);

        Assert.Equal(expected, info.Result);
        Assert.Equal(exists ? DatabaseVersion.Sql2019 : DatabaseVersion.Unknown, info.DbVersion);
        // For an existing single file, that file is reported as the primary database file. For a
        // missing one, the path is null and the version is Unknown.
        Assert.Equal(exists ? path : null, info.PathToPrimaryDbFile);
    }

    [Fact]
    public void ManualDatabasesNodeAddsAndRemovesDatabases()
    {
        // Databases added to or removed from the provider are expected to show up as children of
        // the node built on it. Removal goes by store key.
        var provider = new SqlServerManualPCObjectProvider();
        var node = new SqlDatabaseInstance("SQL Server databases", provider, "root");
        provider.AddNode(Open(MakeDb(), "a").Resolve<IPowerControlsDataStore>());
        provider.AddNode(Open(MakeDb(), "b").Resolve<IPowerControlsDataStore>());
        provider.RemoveNode("a");

        Assert.Equal(new[] { "b" }, node.GetChildren(PowerControlsObjectTypes.None).Select(o => o.Key));
    }

    [Fact]
    public void ManualDatabasesNodeWithoutDatabasesHasNoFirstItem()
    {
        IPowerControlsObject first;
        // With no databases, GetFirstItem returns false and sets its out value to null.
        Assert.False(new SqlDatabaseInstance("SQL Server databases", new SqlServerManualPCObjectProvider(), "root").GetFirstItem(out first, false));
        Assert.Null(first);
    }

    /// <summary>
    /// Collects messages of every level in one list.
    /// </summary>
    class ListLog : List<string>, ILog
    {
        public void Info(string message) { Add(message); }
        public void Error(string message) { Add(message); }
        public void Debug(string message) { Add(message); }
    }

    [Fact]
    public void ListsLocalInstancesFromRegistry()
    {
        const string root = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        try
        {
            // Each value maps an instance name to a folder key. GONE has no folder key created for
            // it, and the test expects it to be left out. The default instance MSSQLSERVER is
            // expected as the bare machine name, and other instances as "machine\name".
            using (var names = Registry.LocalMachine.CreateSubKey(root + @"\Instance Names\SQL"))
            {
                names.SetValue("MSSQLSERVER", "MSSQL16.MSSQLSERVER");
                names.SetValue("EXPRESS", "MSSQL16.EXPRESS");
                names.SetValue("GONE", "MSSQL16.GONE");
            }
            Registry.LocalMachine.CreateSubKey(root + @"\MSSQL16.MSSQLSERVER").Close();
            Registry.LocalMachine.CreateSubKey(root + @"\MSSQL16.EXPRESS").Close();
            var aggregator = new ServerInstancesAggregator(new ListLog());

            aggregator.LoadLocalInstances(new LocalInstancesLoader());

            Assert.Equal(new[] { Environment.MachineName, Environment.MachineName + @"\EXPRESS" }, aggregator.LocalServerInstances);
        }
        finally
        {
            // Deletes the whole root, including the instance keys, without throwing if it is
            // already gone, so a failed run leaves nothing behind.
            Registry.LocalMachine.DeleteSubKeyTree(root, false);
        }
    }
}
