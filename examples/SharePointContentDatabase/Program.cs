// The SharePoint library's example: the calling program's part. The first argument names the command, and each
// command lives in its own file (browse: BrowseCommand.cs, web: WebCommand.cs, content: ContentCommand.cs,
// search: SearchCommand.cs, export: ExportCommand.cs, copy: CopyCommand.cs).
using System;

static class Program
{
    static int Main(string[] args)
    {
        // With no arguments the switch sees an empty string, matches no case and falls through to
        // the usage text.
        switch (args.Length > 0 ? args[0] : string.Empty)
        {
            case "browse":
                if (args.Length == 2)
                    return BrowseCommand.Run(args[1]);
                break;
            case "web":
                if (args.Length == 2 || args.Length == 3)
                    return WebCommand.Run(args);
                break;
            case "content":
                // The content command takes the file plus up to two optional arguments, so it
                // accepts 2 to 4 arguments.
                if (args.Length >= 2 && args.Length <= 4)
                    return ContentCommand.Run(args);
                break;
            case "search":
                if (args.Length == 3 || args.Length == 4)
                    return SearchCommand.Run(args);
                break;
            case "export":
                if (args.Length == 3 || args.Length == 4)
                    return ExportCommand.Run(args);
                break;
            case "copy":
                // Copy needs the file, at least one source path and the target URL, so it needs at
                // least 4 arguments. For example, "copy f a b url" is 5 arguments with two source
                // paths.
                if (args.Length >= 4)
                    return CopyCommand.Run(args);
                break;
        }
        // This is reached for an unknown command or a wrong argument count.
        Console.Error.WriteLine("Usage: SharePointContentDatabase.exe browse <content database file>");
        Console.Error.WriteLine("       SharePointContentDatabase.exe web <web URL> [download folder]");
        Console.Error.WriteLine("       SharePointContentDatabase.exe content <content database file> [FILESTREAM container folder] [configure]");
        Console.Error.WriteLine("       SharePointContentDatabase.exe search <content database file> <words> [full]");
        Console.Error.WriteLine("       SharePointContentDatabase.exe export <content database file> <target folder> [FILESTREAM container folder]");
        Console.Error.WriteLine("       SharePointContentDatabase.exe copy <content database file> <source path>... <target web or list URL>");
        // Exit code 2 marks a usage error, which the commands' own failure code 1 does not use.
        return 2;
    }
}
