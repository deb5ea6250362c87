using System;
using System.Collections.Generic;
using EvalEngine;

// Builds three computed columns over one row served by a callback and prints their values.
class Program
{
    static readonly Dictionary<string, string> row = new Dictionary<string, string> { { "Qty", "3" }, { "Price", "20" }, { "Title", "Report" } };

    static string GetValue(string name, ref bool isNull)
    {
        string value;
        isNull = !row.TryGetValue(name, out value);
        return value;
    }

    static void Main(string[] args)
    {
        var columns = new List<SVariable> {
            new SVariable { varName = "Qty", type = EVarType.T_INT },
            new SVariable { varName = "Price", type = EVarType.T_INT },
            new SVariable { varName = "Title", type = EVarType.T_STRING },
            new SVariable { varName = "Total", type = EVarType.T_INT },
            new SVariable { varName = "Size", type = EVarType.T_STRING },
            new SVariable { varName = "Label", type = EVarType.T_STRING } };
        using (var builder = new EvalBuilder())
        {
            builder.Init("ExampleRow", columns, args.Length > 0 && args[0] == "appdomain");
            builder.AddColumn("Total", "[Qty] * [Price]");
            builder.AddColumn("Size", "CASE WHEN [Total] >= 50 THEN 'large' ELSE 'small' END");
            builder.AddColumn("Label", "reverse([Title]) + '-' + CONVERT(NVARCHAR, [Qty])");
            builder.RegisterColValCB(GetValue);
            if (!builder.Build(AppDomain.CurrentDomain.BaseDirectory))
            {
                Console.WriteLine("Build failed.");
                Environment.Exit(1);
            }
            foreach (string column in new[] { "Total", "Size", "Label" })
                Console.WriteLine("{0} = {1}", column, builder.Eval(column));
        }
    }
}
