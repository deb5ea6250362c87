// The calling program's part for database files: check the files, open them in a per-connection
// container, show database -> Tables -> tables with row counts, and export the first table as CSV.
using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using Valnenix.Controls;
using Valnenix.Data.Sql;
using Valnenix.PowerControls.IocTools.DependencyInjection;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SQL;
using Valnenix.PowerControls.Types.SQL.DbFile;
using Valnenix.PowerControls.Types.SQL.Export.CSV;

static class Program
{
    static int Main(string[] args)
    {
        // Every command-line argument is handed to the checker as a database file path.
        var info = new MsDbFileInfoProvider().GetInfo(args.ToList(), null, null);
        Console.WriteLine("Check: {0}, {1}, {2} data file(s), {3} log file(s)", info.Result, info.DbVersion, info.FileCount, info.LogCount);
        // Exit code 1 is returned if the check failed or the detected database version is not
        // supported.
        if (info.Result != MsDbFileInfo.InfoResult.Success || !SupportedSqlLibVersions.IsVersionSupported(info.DbVersion))
            return 1;

        var container = new PcContainer();
        // The connection string names the primary data file. It, and the dependencies registered
        // next, must be in the container before anything is resolved from it.
        container.RegisterInstance(new DbConnectionStringBuilder { ["Data Source"] = info.PathToPrimaryDbFile });
        new DependencyRegistrator().RegisterMsDbFileDependecies(container, info.PathToPrimaryDbFile);
        var store = container.Resolve<IPowerControlsDataStore>();
        Console.WriteLine(store.FullDisplayName);
        // ToList runs the whole SelectMany at once, so all collection names print first and the
        // tables follow in the loop below.
        var tables = store.GetChildren(PowerControlsObjectTypes.TableCollection).SelectMany(c =>
        {
            Console.WriteLine("  " + c.DisplayName);
            return c.GetChildren(PowerControlsObjectTypes.IMPORTDEFINITION);
        }).Cast<DatabaseTable>().ToList();
        foreach (var table in tables)
            Console.WriteLine("    {0} ({1} rows)", table.DisplayName, table.GetChildCount(PowerControlsObjectTypes.PowerControlsListItemBasic));
        // With no tables there is nothing to export, and the program exits with code 0.
        if (tables.Count == 0)
            return 0;

        var first = tables[0];
        // The counts are filled in beforehand with one table and its row count. The CSV goes to
        // standard output as UTF-8 without a byte order mark.
        var export = new DatabaseTableExportProcess(first.TableName, Console.OpenStandardOutput(),
            new SQLCopyDataOptions { Counts = new PowerControlsObjectCounts { NumberOfSqlTables = 1, NumberOfSqlRows = first.GetChildCount(PowerControlsObjectTypes.PowerControlsListItemBasic) } },
            container.Resolve<IDbTableColumnProvider>(), container.Resolve<IDbPerformActionOnTableProvider>(), new CsvOptions { Encoding = new UTF8Encoding(false) }) { AsyncOperationInfo = new AsyncOperationInfo() };
        Exception error = null;
        // Only the completed event's error decides the exit code, which is 1 when an error was
        // reported.
        export.CompletedEvent += (s, e) => error = e.Error;
        Console.WriteLine("CSV of {0}:", first.DisplayName);
        export.ProcessData();
        // This adds a line break after the CSV output.
        Console.WriteLine();
        return error == null ? 0 : 1;
    }
}
