// web <url> [downloadFolder]: opens a web of a farm by its URL through its web services (SharePointWSDataProvider, with the
// transfer service's address and token settings from App.config), prints the counts and walks the tree like a content
// database (the web, its lists and hidden lists, folders, items with their field values, sub-webs), then downloads the
// first document and the first item's attachments into the download folder (default: the current folder).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;

static class WebCommand
{
    /// <summary>
    /// These fields are filled during the tree walk with the first item in walk order that has a
    /// document or attachments. They are read after the walk and stay null if no item matched.
    /// </summary>
    private static SharePointWSItem document, withAttachment;

    public static int Run(string[] args)
    {
        var builder = new SharePointWSConnectionStringBuilder { Url = args[1] };
        string folder = args.Length > 2 ? args[2] : Directory.GetCurrentDirectory();
        SharePointWSDataStore opened;
        try
        {
            // Building the store contacts the web, so a URL that is no web of the farm ends here
            // with a WebException and exit code 1.
            opened = new SharePointWSDataStore(new SharePointWSDataProvider(builder), builder) { Key = builder.Url };
        }
        catch (WebException ex)
        {
            Console.Error.WriteLine("{0} is not a web of the farm: {1}", builder.Url, ex.Message);
            return 1;
        }
        // The store stays open until the downloads are done, because they read through the items
        // it produced.
        using (var store = opened)
        {
            Console.WriteLine("Web {0} in site collection {1}", builder.Url, store.DisplayName);
            var counts = new PowerControlsObjectCounts();
            store.GetPowerControlsObjectCounts(null, 0, PowerControlsObjectTypes.AllObjectTypes, false, ref counts);
            Console.WriteLine("Object counts: {0} sites, {1} lists, {2} hidden lists, {3} folders, {4} hidden folders, {5} items, {6} hidden items",
                counts.NumberOfSites, counts.NumberOfLists, counts.NumberOfHiddenLists, counts.NumberOfFolders, counts.NumberOfHiddenFolders,
                counts.NumberOfItems, counts.NumberOfHiddenItems);
            // The walk must run before the downloads, since it is what sets document and
            // withAttachment.
            foreach (IPowerControlsObject site in store.GetChildren(PowerControlsObjectTypes.Site))
                PrintSite((SharePointWSSite)site, "");

            // CreateDirectory creates the folder and any missing parents, and does nothing if it
            // already exists.
            Directory.CreateDirectory(folder);
            if (document != null)
            {
                // The document is saved under its leaf name directly in the download folder.
                document.ExportNativeFile(Path.Combine(folder, document.LeafName));
                Console.WriteLine("Downloaded {0}", Path.Combine(folder, document.LeafName));
            }
            if (withAttachment != null)
                foreach (string name in withAttachment.GetAttachmentNames())
                {
                    // Each attachment is saved under its own name in the same folder as the
                    // document.
                    withAttachment.SaveAttachment(name, Path.Combine(folder, name));
                    Console.WriteLine("Downloaded attachment {0}", Path.Combine(folder, name));
                }
        }
        return 0;
    }

    private static void PrintSite(SharePointWSSite site, string indent)
    {
        Console.WriteLine("{0}Site {1} ({2}), {3} lists, {4} sub-sites", indent, site.DisplayName, site.Url, site.GetChildCount(PowerControlsObjectTypes.List),
            site.GetChildCount(PowerControlsObjectTypes.Site));
        // Each child is cast to SharePointWSList, so this relies on every child returned here
        // being a list.
        foreach (IPowerControlsObject list in site.GetChildren(PowerControlsObjectTypes.List | PowerControlsObjectTypes.Subsite))
            PrintList((SharePointWSList)list, indent + "  ");
        // Each level of sub-sites is indented two spaces more than its parent.
        foreach (IPowerControlsObject subSite in site.GetChildren(PowerControlsObjectTypes.Site))
            PrintSite((SharePointWSSite)subSite, indent + "  ");
    }

    private static void PrintList(SharePointWSList list, string indent)
    {
        Console.WriteLine("{0}{1} {2}, {3}", indent, list.Hidden ? "Hidden list" : "List", list.DisplayName, list.ListServerTemplate);
        // A container's own items are printed before its folders, so they appear above the
        // subfolders' output.
        PrintItems(list, indent + "  ");
        foreach (IPowerControlsObject folder in list.GetChildren(PowerControlsObjectTypes.Folder))
            PrintFolder((SharePointWSFolder)folder, indent + "  ");
    }

    private static void PrintFolder(SharePointWSFolder folder, string indent)
    {
        Console.WriteLine("{0}Folder {1}, {2} folders, {3} items", indent, folder.DisplayName, folder.GetChildCount(PowerControlsObjectTypes.Folder),
            folder.GetChildCount(PowerControlsObjectTypes.TypeFile));
        PrintItems(folder, indent + "  ");
        foreach (IPowerControlsObject child in folder.GetChildren(PowerControlsObjectTypes.Folder))
            PrintFolder((SharePointWSFolder)child, indent + "  ");
    }

    private static void PrintItems(IPowerControlsObject container, string indent)
    {
        IPowerControlsObject child;
        try
        {
            // GetFirstItem and GetNextItem return false when no item is left, which ends the loop.
            // An empty container prints nothing.
            for (bool more = container.GetFirstItem(out child, false); more; more = container.GetNextItem(out child))
            {
                var item = (SharePointWSItem)child;
                Console.WriteLine("{0}Item {1}{2}{3}", indent, item.LeafName, item.HasStream ? ", document" : "", item.HasAttachment ? ", with attachments" : "");
                // An empty dictionary is passed to GetMetadataForItem. Each returned row supplies
                // the displayName and value columns printed here, and DateTime values are
                // shortened to the minute.
                foreach (DataRow field in item.GetMetadataForItem(new Dictionary<string, string>()).Rows)
                    Console.WriteLine("{0}  {1} = {2}", indent, field["displayName"], field["value"] is DateTime ? ((DateTime)field["value"]).ToString("yyyy-MM-dd HH:mm") : field["value"]);
                if (document == null && item.HasStream)
                    document = item;
                if (withAttachment == null && item.HasAttachment)
                    withAttachment = item;
            }
        }
        finally
        {
            // CloseItemGet runs even if printing an item throws, so the item enumeration is always
            // closed.
            container.CloseItemGet();
        }
    }
}
