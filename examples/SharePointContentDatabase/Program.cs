// The SharePoint library's example: the calling program's part. The first argument names the command, and each
// command lives in its own file (web: WebCommand.cs).
using System;

static class Program
{
    static int Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : string.Empty)
        {
            case "web":
                if (args.Length == 2 || args.Length == 3)
                    return WebCommand.Run(args);
                break;
        }
        Console.Error.WriteLine("Usage: SharePointContentDatabase.exe web <web URL> [download folder]");
        return 2;
    }
}
