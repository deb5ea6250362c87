// copy <file> <source path>... <target URL>: copies a site, a list, a folder or chosen items of a content database file
// into a farm. The source paths are server-relative URLs in the file (sites/demo/team, sites/demo/Lists/Projects,
// sites/demo/Shared Documents/Reports, sites/demo/Lists/Projects/1_.000; several paths: items). The target URL is a web
// of the farm (sites, lists, folders go there) or a list (folders, items), opened through its web services. The copy
// runs through the process provider (CopySharePoint2007); its progress is printed, and a question (an object that is
// already there) is answered from the console: o(verwrite, the default), c(ontinue: skip it), r(ename) or x (cancel).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

static class CopyCommand
{
    public static int Run(string[] args)
    {
        string file = args[1], url = args[args.Length - 1];
        var paths = args.Skip(2).Take(args.Length - 3).Select(p => p.Trim('/')).ToList();
        IPowerControlsDataStore opened = BrowseCommand.Open(file);
        if (opened == null)
            return 1;
        using (IPowerControlsDataStore store = opened)
        {
            var sources = new List<IPowerControlsObject>();
            foreach (IPowerControlsObject database in store.GetChildren(PowerControlsObjectTypes.Content))
                Find(database.GetChildren(PowerControlsObjectTypes.Site), paths, sources);
            if (sources.Count != paths.Count || (sources.Count > 1 && sources.Any(s => !(s is SharePointItem))))
            {
                Console.Error.WriteLine("Give one site, list or folder, or items, that are in {0}", file);
                return 1;
            }
            IPowerControlsObject target = OpenTarget(url);
            if (target == null)
                return 1;

            IProcessProvider provider = SharePointProcessManagerProviderFactory.CreateSharePointProcessManagerProvider(ProcessTypeAndVersion.CopySharePoint2007);
            var info = new SharePointProcessManagerInfo();
            provider.BeginEvent += (s, e) => info.OnProcessBegin(e);
            provider.UpdateEvent += (s, e) => Update(info, (CopyUpdateProgressArgs)e);
            provider.CompletedEvent += (s, e) => info.OnProcessCompleted(e);
            provider.ProcessData(sources.Count == 1 && !(sources[0] is SharePointItem) ? (object)sources[0] : sources, target,
                new CopyDataOptions { CopyOptions = new Service.Types.CopyOptions { UpdateVersions = Service.Types.SPXUpdateVersions.Overwrite } });

            Console.WriteLine("Copied: {0} sites, {1} lists, {2} folders, {3} items, {4} versions{5}", info.CopiedNumberOfSites, info.CopiedNumberOfLists,
                info.CopiedNumberOfFolders, info.CopiedNumberOfItems, info.CopiedNumberOfRevisions, info.CompletedException == null ? "" : "; failed: " + info.CompletedException.Message);
            return info.CompletedException == null ? 0 : 1;
        }
    }

    /// <summary>The objects of the paths: sites, lists (not hidden ones), folders and items, by their server-relative URLs.</summary>
    private static void Find(IEnumerable<IPowerControlsObject> children, List<string> paths, List<IPowerControlsObject> found)
    {
        foreach (IPowerControlsObject child in children)
        {
            var site = child as SharePointSite;
            string path = site != null ? site.FullDirName : child is SharePointList ? ((SharePointList)child).FullDirName : ((SharePointFolder)child).FullDirName;
            if (paths.Contains(path.Trim('/'), StringComparer.OrdinalIgnoreCase))
                found.Add(child);
            var items = child as IPowerControlsList;
            if (items != null)
            {
                items.Load();
                foreach (SharePointItem item in Enumerable.Range(0, items.GetRowCount()).Select(items.GetItem))
                    if (paths.Contains(item.DirName.Trim('/') + "/" + item.LeafName, StringComparer.OrdinalIgnoreCase))
                        found.Add(item);
            }
            Find(child.GetChildren(site != null ? PowerControlsObjectTypes.Site | PowerControlsObjectTypes.List : PowerControlsObjectTypes.Folder), paths, found);
        }
    }

    /// <summary>The web of the farm at the URL, or the list at it (the web is the longest leading part that opens).</summary>
    private static IPowerControlsObject OpenTarget(string url)
    {
        var uri = new Uri(url);
        for (string web = url.TrimEnd('/'); web.Length >= uri.GetLeftPart(UriPartial.Authority).Length; web = web.Substring(0, Math.Max(0, web.LastIndexOf('/'))))
        {
            SharePointWSSite site;
            try
            {
                var builder = new SharePointWSConnectionStringBuilder { Url = web };
                site = (SharePointWSSite)new SharePointWSDataStore(new SharePointWSDataProvider(builder), builder) { Key = web }.GetChildren(PowerControlsObjectTypes.Site).Single();
            }
            catch (WebException)
            {
                continue;
            }
            if (web.Length == url.TrimEnd('/').Length)
                return site;
            SharePointWSList list = site.GetChildren(PowerControlsObjectTypes.AllLists).OfType<SharePointWSList>()
                .FirstOrDefault(l => string.Equals(l.AbsolutePath.TrimEnd('/'), Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (list != null)
                return list;
            break;
        }
        Console.Error.WriteLine("{0} is no web or list of the farm", url);
        return null;
    }

    private static void Update(SharePointProcessManagerInfo info, CopyUpdateProgressArgs e)
    {
        info.OnProcessUpdate(e);
        Console.WriteLine("{0} {1}/{2}{3}", e.ProcessStatus, e.DirName, e.LeafName,
            e.FormatInserts == null || e.FormatInserts.Length == 0 ? "" : ": " + string.Join("; ", e.FormatInserts));
        if (e.ProcessStatus == SharePointProcessStatus.DuplicateObject || e.ProcessStatus == SharePointProcessStatus.DuplicateRecycleBinObject)
        {
            Console.Write("Already there: o(verwrite), c(ontinue), r(ename) or x (cancel)? ");
            string answer = Console.ReadLine() ?? "o";
            e.CopyErrorAction = answer.StartsWith("c") ? CopyErrorActions.Continue : answer.StartsWith("r") ? CopyErrorActions.Rename
                : answer.StartsWith("x") ? CopyErrorActions.Cancel : CopyErrorActions.Overwrite;
        }
    }
}
