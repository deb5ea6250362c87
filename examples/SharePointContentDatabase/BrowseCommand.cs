// browse <file>: opens a content database from its file, prints the store's properties and counts, walks the tree
// (content database, sites, sub-sites, lists and hidden lists, folders, items with their field values) and prints
// the revisions of the item with the most versions.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;

static class BrowseCommand
{
    private static SharePointItem versionedItem;
    private static int versionedItemRevisions;

    public static int Run(string file)
    {
        IPowerControlsDataStore opened = Open(file);
        if (opened == null)
            return 1;
        using (IPowerControlsDataStore store = opened)
        {
            Console.WriteLine("Store {0} ({1}), {2}, {3}", store.DisplayName, store.FullDisplayName, store.DataStoreType, store.DataStoreAccessMode);
            IPowerControlsDataStoreProperties properties = store.GetProperties();
            foreach (string key in properties.GetKeys())
                Console.WriteLine("  {0} = {1}", key, properties.GetValue(key));
            PrintCounts("Child counts", store.GetChildCounts());
            var counts = new PowerControlsObjectCounts();
            store.GetPowerControlsObjectCounts(null, 0, PowerControlsObjectTypes.AllObjectTypes, false, ref counts);
            PrintCounts("Object counts", counts);

            foreach (IPowerControlsObject database in store.GetChildren(PowerControlsObjectTypes.Content))
            {
                Console.WriteLine("Content database {0}", database.DisplayName);
                foreach (IPowerControlsObject site in database.GetChildren(PowerControlsObjectTypes.Site))
                    PrintSite((SharePointSite)site, "  ");
            }
            if (versionedItem != null)
                PrintRevisions(versionedItem);
        }
        return 0;
    }

    /// <summary>The content database of a file (its key set), or null when it cannot be opened (said on the console).</summary>
    public static IPowerControlsDataStore Open(string file)
    {
        var builder = new SPSqlLibConnectionStringBuilder();
        builder.AddBackupFiles(new[] { file });
        try
        {
            IPowerControlsDataStore store = new SharePointDataStoreFactory().Open(builder, null);
            store.Key = string.Empty;
            return store;
        }
        catch (Exception ex) when (ex is DbException || ex is NotSupportedException)
        {
            Console.Error.WriteLine("Cannot open {0}: {1}", file, ex.Message);
            return null;
        }
    }

    private static void PrintCounts(string title, PowerControlsObjectCounts counts)
    {
        Console.WriteLine("{0}: {1} sites, {2} lists, {3} hidden lists, {4} folders, {5} hidden folders, {6} items, {7} hidden items", title,
            counts.NumberOfSites, counts.NumberOfLists, counts.NumberOfHiddenLists, counts.NumberOfFolders, counts.NumberOfHiddenFolders,
            counts.NumberOfItems, counts.NumberOfHiddenItems);
    }

    private static void PrintSite(SharePointSite site, string indent)
    {
        Console.WriteLine("{0}Site {1} ({2}), template {3}, {4}, {5} lists, {6} sub-sites", indent, site.DisplayName, site.FullDirName, site.WebTemplate,
            site.SharePointVersion, site.GetChildCount(PowerControlsObjectTypes.List), site.GetChildCount(PowerControlsObjectTypes.Site));
        foreach (IPowerControlsObject list in site.GetChildren(PowerControlsObjectTypes.AllLists))
            PrintList((SharePointList)list, indent + "  ");
        foreach (IPowerControlsObject subSite in site.GetChildren(PowerControlsObjectTypes.Site))
            PrintSite((SharePointSite)subSite, indent + "  ");
    }

    private static void PrintList(SharePointList list, string indent)
    {
        bool hidden = list.ObjectType == PowerControlsObjectType.HiddenContainer;
        Console.WriteLine("{0}{1} {2}, {3}", indent, hidden ? "Hidden list" : "List", list.DisplayName, list.ListServerTemplate);
        PrintItems((IPowerControlsList)list, indent + "  ");
        foreach (IPowerControlsObject folder in list.GetChildren(hidden ? PowerControlsObjectTypes.HiddenFolder : PowerControlsObjectTypes.Folder))
            PrintFolder((SharePointFolder)folder, hidden, indent + "  ");
    }

    private static void PrintFolder(SharePointFolder folder, bool hidden, string indent)
    {
        Console.WriteLine("{0}Folder {1}, {2} folders", indent, folder.DisplayName, folder.GetChildCount(PowerControlsObjectTypes.Folder | PowerControlsObjectTypes.HiddenFolder));
        PrintItems(folder, indent + "  ");
        foreach (IPowerControlsObject child in folder.GetChildren(hidden ? PowerControlsObjectTypes.HiddenFolder : PowerControlsObjectTypes.Folder))
            PrintFolder((SharePointFolder)child, hidden, indent + "  ");
    }

    /// <summary>The items of a list's root folder or of a folder, as its grid holds them: the list's fields with their values.</summary>
    private static void PrintItems(IPowerControlsList items, string indent)
    {
        items.Load();
        List<ColumnInfo> fields = items.GetColumnDefinitions().Where(c => (c.flags & ColumnInfoFlags.IsAField) != 0).ToList();
        for (int row = 0; row < items.GetRowCount(); row++)
        {
            var item = (SharePointItem)items.GetItem(row);
            int revisions = item.GetRevisionCount();
            Console.WriteLine("{0}Item {1}, {2} revisions, modified {3} by {4}: {5}", indent, items.GetValue(row, "tp_LeafName"), revisions,
                Format(items.GetValue(row, "tp_Modified")), items.GetValue(row, "tp_Editor"),
                string.Join("; ", fields.Select(f => f.displayName + " = " + Format(items.GetValue(row, f.name)))));
            if (revisions > Math.Max(1, versionedItemRevisions))
            {
                versionedItem = item;
                versionedItemRevisions = revisions;
            }
        }
    }

    private static void PrintRevisions(SharePointItem item)
    {
        item.Load();
        Console.WriteLine("Revisions of {0}:", item.LeafName);
        for (int row = 0; row < item.GetRowCount(); row++)
            Console.WriteLine("  {0}  modified {1}  by {2}{3}", item.GetValue(row, "tp_UIVersionString"), Format(item.GetValue(row, "tp_Modified")),
                item.GetValue(row, "tp_Editor"), row == item.CurrentRevisionIndex ? "  (current)" : string.Empty);
    }

    private static string Format(object value)
    {
        return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm") : Convert.ToString(value);
    }
}
